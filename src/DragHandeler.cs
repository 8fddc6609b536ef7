using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// A word the child drags; dropped on a Slot it becomes that slot's child, dropped elsewhere it goes
/// back where it was. A disabled handler does not move.
/// </summary>
public class DragHandeler : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    public static GameObject itemBeingDragged;

    private Vector3 startPosition;
    private Transform startParent;

    public void OnBeginDrag(PointerEventData eventData)
    {
        if (!isActiveAndEnabled) return;
        itemBeingDragged = gameObject;
        startPosition = transform.position;
        startParent = transform.parent;
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (itemBeingDragged != gameObject) return;
        transform.position = eventData.position;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (itemBeingDragged != gameObject) return;
        itemBeingDragged = null;
        if (transform.parent == startParent)
        {
            transform.position = startPosition;
        }
    }
}
