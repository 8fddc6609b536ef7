/*
 * Shows and seeks the playback position of an AudioSource on a filled Image. Update sets the fill
 * from the current sample. A press or drag on the image maps the pointer's horizontal place to a
 * fraction, and SkipToPercent seeks to it.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace CalleRo.UI.MediaPlayer
{
    public class AudioProgressBar : MonoBehaviour, IDragHandler, IPointerDownHandler
    {
        [SerializeField]
        private AudioSource audioSource;
        [SerializeField]
        private Image progress;


        void Awake()
        {
            if (progress == null)
            {
                progress = GetComponent<Image>();
            }
        }

        void Update()
        {
            if (audioSource.clip != null && audioSource.clip.samples > 0)
            {
                // Example: sample 22050 of an 88200-sample clip gives a fill of 0.25; the samples
                // check keeps the division away from zero.
                progress.fillAmount = (float)audioSource.timeSamples / audioSource.clip.samples;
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
            // Returns when the screen point cannot be projected onto the bar's plane.
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(progress.rectTransform, eventData.position, eventData.pressEventCamera, out localPoint))
            {
                return;
            }

            var corners = new Vector3[4];
            progress.rectTransform.GetLocalCorners(corners);

            // Corner 0 is bottom-left and corner 3 bottom-right, so the left edge gives 0 and the
            // right edge 1; points beyond are clamped.
            var fillPercent = Mathf.InverseLerp(corners[0].x, corners[3].x, localPoint.x);
            SkipToPercent(fillPercent);
        }

        /// <summary>
        /// Example: 0.5 on an 88200-sample clip seeks to sample 44100. Before the clip has
        /// downloaded there is nothing to seek.
        /// </summary>
        private void SkipToPercent(float pct)
        {
            if (audioSource.clip == null)
                return;
            var newTimeSamples = audioSource.clip.samples * pct;
            audioSource.timeSamples = (int)newTimeSamples;
        }
    }
}
