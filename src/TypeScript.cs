/*
 * Inspector data for a choice type: its multiple-choice flag, icon and toggled icon.
 */
using UnityEngine;

public class TypeScript : MonoBehaviour
{
    [SerializeField] public bool MultipleChoice;
    [SerializeField] public Sprite Icon;
    [SerializeField] public Sprite ToggledIcon;
}
