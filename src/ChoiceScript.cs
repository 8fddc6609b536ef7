/*
 * Inspector data for one personalisation choice: its icon, lock flag, non-negative price and
 * default flag.
 */
using UnityEngine;
public class ChoiceScript : MonoBehaviour
{
    [SerializeField] public Sprite Icon;
    [SerializeField] public bool Locked;
    [Min(0)][SerializeField] public int price;
    [SerializeField] public bool isDefault;
}
