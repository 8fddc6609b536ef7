// Stand-in for the Unity engine (UnityEngine.Transform, RectTransform): the hierarchy, sibling order, positions
// with parent offset and scale (no rotation), and a RectTransform layout from anchors, pivot and size.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        internal Transform parentField;
        internal readonly List<Transform> children = new List<Transform>();
        private Vector3 localPositionField;
        private Vector3 localScaleField = Vector3.one;
        private Vector3 eulerAnglesField;

        internal Transform() { }

        public Transform parent
        {
            get { return parentField; }
            set { SetParent(value); }
        }

        internal Transform root
        {
            get
            {
                Transform t = this;
                while (t.parentField != null) t = t.parentField;
                return t;
            }
        }

        public int childCount => children.Count;

        public Transform GetChild(int index) => children[index];

        public Transform Find(string n)
        {
            Transform current = this;
            foreach (string part in n.Split('/'))
            {
                Transform next = null;
                foreach (Transform child in current.children)
                {
                    if (child.name == part) { next = child; break; }
                }
                if (next == null) return null;
                current = next;
            }
            return current;
        }

        public void SetParent(Transform p) => SetParent(p, true);

        public void SetParent(Transform p, bool worldPositionStays)
        {
            Vector3 world = position;
            SetParentInternal(p);
            if (p == null) owner.sceneName = SceneManagement.SceneManager.ActiveSceneName;
            if (worldPositionStays) position = world;
            owner.RefreshActivation();
        }

        internal void SetParentInternal(Transform p)
        {
            parentField?.children.Remove(this);
            parentField = p;
            p?.children.Add(this);
        }

        /// <summary>
        /// For an object with no parent this gives 0 and SetSiblingIndex below does nothing, where
        /// Unity numbers and reorders root objects among the roots of their scene.
        /// </summary>
        public int GetSiblingIndex() => parentField == null ? 0 : parentField.children.IndexOf(this);

        public void SetSiblingIndex(int index)
        {
            if (parentField == null) return;
            List<Transform> list = parentField.children;
            list.Remove(this);
            list.Insert(Mathf.Clamp(index, 0, list.Count), this);
        }

        public void SetAsFirstSibling() => SetSiblingIndex(0);

        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        public Vector3 localPosition
        {
            get { return localPositionField; }
            set { localPositionField = value; }
        }

        public Vector3 localScale
        {
            get { return localScaleField; }
            set { localScaleField = value; }
        }

        public Vector3 eulerAngles
        {
            get { return eulerAnglesField; }
            set { eulerAnglesField = value; }
        }

        public Vector3 lossyScale
        {
            get
            {
                Vector3 s = localScaleField;
                if (parentField != null) s = Vector3.Scale(s, parentField.lossyScale);
                return s;
            }
        }

        public Vector3 position
        {
            get
            {
                if (parentField == null) return localPositionField;
                // World position here applies only the parent's position and lossy scale;
                // eulerAngles never enters it, nor lossyScale or the world corners, whereas Unity
                // also applies every parent's rotation.
                return parentField.position + Vector3.Scale(localPositionField, parentField.lossyScale);
            }
            set
            {
                if (parentField == null) { localPositionField = value; return; }
                Vector3 s = parentField.lossyScale;
                Vector3 d = value - parentField.position;
                localPositionField = new Vector3(Div(d.x, s.x), Div(d.y, s.y), Div(d.z, s.z));
            }
        }

        private static float Div(float a, float b) => b == 0 ? 0 : a / b;

        public void Translate(Vector3 translation) => position = position + translation;
    }

    public sealed class RectTransform : Transform
    {
        public enum Axis { Horizontal, Vertical }

        private Vector2 anchorMinField = new Vector2(0.5f, 0.5f);
        private Vector2 anchorMaxField = new Vector2(0.5f, 0.5f);
        private Vector2 sizeDeltaField = new Vector2(100, 100);
        private Vector2 pivotField = new Vector2(0.5f, 0.5f);

        public Vector2 anchorMin { get { return anchorMinField; } set { anchorMinField = value; } }
        public Vector2 anchorMax { get { return anchorMaxField; } set { anchorMaxField = value; } }
        public Vector2 sizeDelta { get { return sizeDeltaField; } set { sizeDeltaField = value; } }
        public Vector2 pivot { get { return pivotField; } set { pivotField = value; } }

        public Vector2 anchoredPosition
        {
            // anchoredPosition is localPosition itself, so the offset of the anchors from the
            // parent's pivot is never applied; in Unity the two differ unless that anchor
            // reference point sits on the parent's pivot (anchors at 0,0 in a 200-wide centred
            // parent put it 100 to the left).
            get { return localPosition; }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }

        private Vector2 ParentSize
        {
            get
            {
                if (parentField is RectTransform p) return p.rect.size;
                return new Vector2(Screen.width, Screen.height);
            }
        }

        public Rect rect
        {
            get
            {
                Vector2 ps = ParentSize;
                float w = ps.x * (anchorMaxField.x - anchorMinField.x) + sizeDeltaField.x;
                float h = ps.y * (anchorMaxField.y - anchorMinField.y) + sizeDeltaField.y;
                return new Rect(-pivotField.x * w, -pivotField.y * h, w, h);
            }
        }

        public Vector2 offsetMin
        {
            get { return anchoredPosition - Vector2.Scale(sizeDeltaField, pivotField); }
            set
            {
                Vector2 d = value - offsetMin;
                sizeDeltaField = sizeDeltaField - d;
                anchoredPosition = anchoredPosition + Vector2.Scale(d, Vector2.one - pivotField);
            }
        }

        public Vector2 offsetMax
        {
            get { return anchoredPosition + Vector2.Scale(sizeDeltaField, Vector2.one - pivotField); }
            set
            {
                Vector2 d = value - offsetMax;
                sizeDeltaField = sizeDeltaField + d;
                anchoredPosition = anchoredPosition + Vector2.Scale(d, pivotField);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            Vector2 ps = ParentSize;
            int i = (int)axis;
            Vector2 sd = sizeDeltaField;
            float span = i == 0 ? ps.x * (anchorMaxField.x - anchorMinField.x) : ps.y * (anchorMaxField.y - anchorMinField.y);
            if (i == 0) sd.x = size - span; else sd.y = size - span;
            sizeDeltaField = sd;
        }

        public void GetLocalCorners(Vector3[] fourCornersArray)
        {
            Rect r = rect;
            fourCornersArray[0] = new Vector3(r.x, r.y, 0);
            fourCornersArray[1] = new Vector3(r.x, r.y + r.height, 0);
            fourCornersArray[2] = new Vector3(r.x + r.width, r.y + r.height, 0);
            fourCornersArray[3] = new Vector3(r.x + r.width, r.y, 0);
        }

        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            GetLocalCorners(fourCornersArray);
            Vector3 s = lossyScale, p = position;
            for (int i = 0; i < 4; i++) fourCornersArray[i] = p + Vector3.Scale(fourCornersArray[i], s);
        }

        internal static void CopyLayout(Transform from, Transform to)
        {
            to.localPosition = from.localPosition;
            to.localScale = from.localScale;
            to.eulerAngles = from.eulerAngles;
            if (from is RectTransform a && to is RectTransform b)
            {
                b.anchorMinField = a.anchorMinField;
                b.anchorMaxField = a.anchorMaxField;
                b.sizeDeltaField = a.sizeDeltaField;
                b.pivotField = a.pivotField;
            }
        }
    }
}
