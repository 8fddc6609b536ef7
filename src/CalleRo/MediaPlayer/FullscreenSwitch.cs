using System;
using UnityEngine;



namespace CalleRo.MediaPlayer
{
    public class FullscreenSwitch : MonoBehaviour
    {
        private Vector2 baseSize;
        private Vector2 baseAnchorMin;
        private Vector2 baseAnchorMax;
        private Vector3 basePosition;
        private Transform baseParent;

        private Transform rootParent;

        private RectTransform rectTransform;

        public static event Action ToFullScreen;
        public static event Action ToNormal;



        /// <summary>
        /// Captures the layout once so SwitchToNormal can restore it. Neither switch method may run
        /// before Start, or the saved fields are unset.
        /// </summary>
        private void Start()
        {
            rectTransform = GetComponent<RectTransform>();
            baseSize = rectTransform.sizeDelta;
            baseAnchorMin = rectTransform.anchorMin;
            baseAnchorMax = rectTransform.anchorMax;
            basePosition = rectTransform.localPosition;
            baseParent = rectTransform.transform.parent;

            Canvas rootParentCanvas = GetComponentInParent<Canvas>();
            rootParent = rootParentCanvas.rootCanvas.transform;
        }



        /// <summary>
        /// Reparents under the root canvas and stretches the anchors over its whole area, with zero
        /// size offset, so the rect covers the full canvas.
        /// </summary>
        public void SwitchToFullscreen()
        {
            rectTransform.transform.SetParent(rootParent);
            rectTransform.anchorMin = Vector2.zero;
            rectTransform.anchorMax = Vector2.one;
            rectTransform.sizeDelta = Vector2.zero;
            rectTransform.localPosition = new Vector3(0, 0, 0);
            // Static events, so every subscriber hears a switch from any instance.
            ToFullScreen?.Invoke();
        }

        public void SwitchToNormal()
        {
            // The parent is restored first so the saved local values apply relative to the original
            // parent, and the position last: anchors set after it keep the anchored position and
            // would move the element away from its saved place.
            rectTransform.transform.SetParent(baseParent);
            rectTransform.anchorMin = baseAnchorMin;
            rectTransform.anchorMax = baseAnchorMax;
            rectTransform.sizeDelta = baseSize;
            rectTransform.localPosition = basePosition;
            ToNormal?.Invoke();
        }
    }
}
