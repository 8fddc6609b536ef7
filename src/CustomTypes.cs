/*
 * Shared puzzle types: a serializable piece type pairing a name with a mask texture and display
 * sprite, plus state and anchor enums.
 */
using System;
using UnityEngine;

[Serializable]
public struct PiecesTypeData
{
    public string name;
    public Texture2D piecesElementMask;
    public Sprite imageDisplay;
}

public enum PuzzleState
{
    None, DragPiece, ReturnPiece, DropPiece, RotatePiece, PuzzleAssembled
}

public enum ScreenAnchor
{
    None = 0, TopLeft = 1, Center = 2, BottomLeft = 3
}

public enum PuzzleAnchor
{
    TopLeft, Center
}
