/*
 * An asset that holds the piece type data, created from the editor's Create menu.
 */
using UnityEngine;

[CreateAssetMenu]
public class PuzzlePiecesTypes : ScriptableObject
{
    public PiecesTypeData[] piecesType;
}
