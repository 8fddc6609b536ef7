// Stand-in for the Unity engine's event system (UnityEngine.EventSystems): the current EventSystem and its selected
// object, pointer event data, the pointer handler interfaces and the input modules. No pointer is raycast here:
// the host's part calls the handlers as a user's pointer would.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
    }

    public interface IEventSystemHandler { }

    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }

    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }

    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }

    public interface IDropHandler : IEventSystemHandler { void OnDrop(PointerEventData eventData); }

    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }

    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }

    public class EventSystem : UIBehaviour
    {
        private GameObject selected;

        public static EventSystem current { get; set; }

        public GameObject currentSelectedGameObject => selected;

        internal void SetSelected(GameObject go)
        {
            GameObject previous = selected;
            selected = go;
            // No select event goes to the newly selected object in this stub, unlike Unity, which
            // sends OnSelect to it as well as OnDeselect to the previous one.
            if (previous && previous != go) previous.GetComponent<UI.Selectable>()?.Deselected();
        }

        protected override void Awake()
        {
            if (current == null) current = this;
        }
    }

    public class BaseEventData
    {
        public GameObject selectedObject
        {
            get { return EventSystem.current ? EventSystem.current.currentSelectedGameObject : null; }
            set { if (EventSystem.current) EventSystem.current.SetSelected(value); }
        }
    }

    public class PointerEventData : BaseEventData
    {
        public Vector2 position { get; set; }

        public Camera pressEventCamera { get; internal set; }
    }

    public abstract class BaseInputModule : UIBehaviour { }

    public abstract class PointerInputModule : BaseInputModule
    {
        public const int kMouseLeftId = -1;

        private readonly Dictionary<int, PointerEventData> pointers = new Dictionary<int, PointerEventData>();

        /// <summary>The pointer data of an id, kept at the mouse position.</summary>
        protected bool GetPointerData(int id, out PointerEventData data, bool create)
        {
            bool created = false;
            if (!pointers.TryGetValue(id, out data) && create)
            {
                data = new PointerEventData();
                pointers[id] = data;
                created = true;
            }
            // Every call moves the data to the current mouse position here, while Unity's
            // GetPointerData only finds or creates the data and leaves its position alone.
            if (data != null) data.position = Input.mousePosition;
            return created;
        }
    }

    public class StandaloneInputModule : PointerInputModule { }
}
