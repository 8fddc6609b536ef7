using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;



namespace CalleRo.MediaPlayer
{
    public class ImageFromURL : MonoBehaviour
    {
        private enum AspectRatio
        {
            FitVertically
        }

        public string URL { set { url = value; if (isReady) StartCoroutine(DownloadImageFromURL(url)); } }

        [SerializeField]
        private string url;

        [SerializeField]
        private AspectRatio aspectRatio;

        private RawImage rawImage;

        private RectTransform gameObjectRectTransform;
        private RectTransform imageRectTransform;
        private bool isReady = false;


        /// <summary>
        /// A URL set before Start is downloaded here; one set after it is downloaded by the URL setter.
        /// </summary>
        private void Start()
        {
            rawImage = GetComponentInChildren<RawImage>();
            gameObjectRectTransform = GetComponent<RectTransform>();
            imageRectTransform = rawImage.gameObject.GetComponent<RectTransform>();

            StartCoroutine(DownloadImageFromURL(url));
            isReady = true;
        }

        private IEnumerator DownloadImageFromURL(string imageUrl)
        {
            UnityWebRequest request = UnityWebRequestTexture.GetTexture(imageUrl);

            yield return request.SendWebRequest();

            if (request.result == UnityWebRequest.Result.Success)
            {
                var imageTexture = DownloadHandlerTexture.GetContent(request);
                rawImage.texture = imageTexture;

                CalculateAspectRatio(imageTexture);
            }
            else
            {
                Debug.LogError("Impossible to download texture: " + request.error, this.gameObject);
            }
        }

        /// <summary>
        /// Centres the image horizontally. Example: a world rect of 200×100 and a 400×200 texture
        /// give a height factor of 2 and a width factor of 200 (the texture's width at the rect's
        /// height). newWidth is the part left uncovered on each side, (1 - 200/200)/2 = 0, so the
        /// anchors span 0 to 1; a 100×100 texture gives 0.25 to 0.75. Values other than FitVertically throw.
        /// </summary>
        private void CalculateAspectRatio(Texture texture)
        {
            if (aspectRatio == AspectRatio.FitVertically)
            {
                var rectTransformSize = GetRectWorldDimension(gameObjectRectTransform);
                var textureHeightFactor = (float)texture.height / rectTransformSize.y;
                var textureWidthFactor = (float)texture.width / textureHeightFactor;

                var newWidth = (1f - textureWidthFactor / rectTransformSize.x) / 2f;

                imageRectTransform.anchorMax = new Vector2(1f - newWidth, 1);
                imageRectTransform.anchorMin = new Vector2(newWidth, 0);
            }
            else
            {
                throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Uses world corners (bottom-left, top-left, top-right, bottom-right), so parent scaling
        /// is included in the size.
        /// </summary>
        private Vector2 GetRectWorldDimension(RectTransform rectTransform)
        {
            var rectTransformCorners = new Vector3[4];
            rectTransform.GetWorldCorners(rectTransformCorners);
            return new Vector2(rectTransformCorners[3].x - rectTransformCorners[0].x, rectTransformCorners[1].y - rectTransformCorners[0].y);
        }
    }
}
