using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// A place a dragged word can be dropped on: the word becomes its child. A disabled slot takes
/// nothing.
/// </summary>
public class Slot : MonoBehaviour, IDropHandler
{
    public void OnDrop(PointerEventData eventData)
    {
        if (!isActiveAndEnabled || !DragHandeler.itemBeingDragged) return;
        DragHandeler.itemBeingDragged.transform.SetParent(transform);
    }
}
