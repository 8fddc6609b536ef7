/*
 * Shows and seeks the position of a VideoPlayer on a filled Image. Update sets the fill from the
 * current frame. A press or drag maps the pointer's horizontal place on the bar to a fraction,
 * which is passed to the parent VideoFromURL's SkipToPct.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Video;

namespace CalleRo.UI.MediaPlayer
{
    public class VideoProgressBar : MonoBehaviour, IDragHandler, IPointerDownHandler
    {

        public VideoPlayer videoPlayer;
        [SerializeField]
        private Image progress;
        [SerializeField]
        private VideoFromURL video;


        void Awake()
        {
            if (progress == null)
            {
                progress = GetComponent<Image>();
            }

            // Replaces any video set in the inspector with the nearest VideoFromURL on this object
            // or its parents.
            video = GetComponentInParent<VideoFromURL>();
        }

        void Update()
        {
            if (videoPlayer.frameCount > 0)
            {
                // Example: frame 300 of 1200 fills 0.25; until frameCount is known the fill is
                // left as it is.
                progress.fillAmount = (float)videoPlayer.frame / videoPlayer.frameCount;
            }
        }

        public void OnDrag(PointerEventData eventData)
        {
            TrySkip(eventData);
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            TrySkip(eventData);
        }

        private void TrySkip(PointerEventData eventData)
        {
            Vector2 localPoint;
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(progress.rectTransform, eventData.position, eventData.pressEventCamera, out localPoint))
            {
                return;
            }

            var corners = new Vector3[4];
            progress.rectTransform.GetLocalCorners(corners);

            var fillPercent = Mathf.InverseLerp(corners[0].x, corners[3].x, localPoint.x);
            video.SkipToPct(fillPercent);
        }
    }
}
