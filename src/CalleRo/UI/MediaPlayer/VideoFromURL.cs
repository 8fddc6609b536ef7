/*
 * Plays a video from a URL in a child VideoPlayer, with play, pause and reset buttons, a
 * thumbnail, a progress bar and a loading indicator. DownloadVideoFromURL turns YouTube links into
 * a request to a relay server, prepares the player, fits the video with CalculateAspectRatio and
 * then shows the controls. The button handlers and the player's end and seek events drive playback
 * state, and SkipToPct, called by VideoProgressBar, seeks by fraction. A FullscreenSwitch change
 * refits the video to the screen or back to this object's rect.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using CalleRo.MediaPlayer;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityEngine.Video;
using YoutubePlayer;


namespace CalleRo.UI.MediaPlayer
{
    public class VideoFromURL : MonoBehaviour
    {
        private enum AspectRatio
        {
            FitVertically
        }
        /// <summary>
        /// Setting the same URL again does nothing. Before Awake has finished, only the field is
        /// stored. After that, playback stops and rewinds, the thumbnail and loading indicator
        /// show, all buttons hide, and a new download starts without being awaited.
        /// </summary>
        public string URL { 
            set 
            { 
                if (url == value)
                {
                    return;
                }

                url = value;

                if (!isReady)
                {
                    return;
                }

                videoPlayer.Stop();
                videoPlayer.frame = 0;

                thumbnailImage.gameObject.SetActive(true);
                pauseButton.gameObject.SetActive(false);
                playButton.gameObject.SetActive(false);
                resetButton.gameObject.SetActive(false);
                loading.SetActive(true);

                DownloadVideoFromURL(url);
            } 
        }

        [Header("Parameters")]
        [SerializeField]
        private string url;
        [SerializeField]
        private AspectRatio aspectRatio;


        [Header("UI")]
        [SerializeField]
        private Button playButton;
        [SerializeField]
        private Button pauseButton;
        [SerializeField]
        private Button resetButton;
        [SerializeField]
        private RawImage thumbnailImage;
        [SerializeField]
        private GameObject progressBar;
        [SerializeField]
        private GameObject loading;
        private UnityEngine.Video.VideoPlayer videoPlayer;

        private RectTransform gameObjectRectTransform;
        private RectTransform videoRectTransform;
        private Canvas rootCanvas;

        /// <summary>
        /// Matches youtube and youtu.be links, with or without scheme and www, in short or watch?v=
        /// form; a match sends the link through the relay server.
        /// </summary>
        private const string kRegex = @"^(http(s?):\/\/)?(www\.)?youtu(be)?\.([a-z])+\/(watch(.*?)(\?|\&)v=)?(.*?)(&(.)*)?$";
        /// <summary>
        /// Base address of the relay server, used both by the YoutubePlayer library and to rebuild
        /// matched links.
        /// </summary>
        private const string kYoutubeDl = "https://video-relay.example:8443";
        private bool isReady = false;

        private void Awake()
        {
            videoPlayer = GetComponentInChildren<UnityEngine.Video.VideoPlayer>();
            gameObjectRectTransform = GetComponent<RectTransform>();
            videoRectTransform = videoPlayer.GetComponent<RectTransform>();

            rootCanvas = videoPlayer.GetComponentInParent<Canvas>().rootCanvas;

            // Points the YoutubePlayer library at the same server that matched links are rewritten
            // to.
            YoutubeDl.ServerUrl = kYoutubeDl;

            playButton.gameObject.SetActive(false);
            pauseButton.gameObject.SetActive(false);
            progressBar.SetActive(false);
            // Controls stay hidden and the loading indicator shows until a download has prepared
            // the video.
            loading.SetActive(true);

            if (!string.IsNullOrEmpty(url))
            {
                thumbnailImage.gameObject.SetActive(true);
                pauseButton.gameObject.SetActive(false);

                DownloadVideoFromURL(url);
            }
            // From here on, the URL setter restarts playback instead of only storing the value.
            isReady = true;
        }

        private async void Start()
        {
            if (string.IsNullOrEmpty(url))
            {
                return;
            }
            await DownloadVideoFromURL(url);
        }

        /// <summary>
        /// Runs after Awake, so videoPlayer is set. OnDisable removes each of these handlers so
        /// that re-enabling does not add a second copy.
        /// </summary>
        private void OnEnable()
        {
            playButton.onClick.AddListener(PlayVideo);
            pauseButton.onClick.AddListener(PauseVideo);
            resetButton.onClick.AddListener(ResetVideo);

            videoPlayer.seekCompleted += OnSeekCompleted;
            videoPlayer.loopPointReached += OnVideoEnd;

            // The fullscreen events are static, so every enabled player refits on any
            // FullscreenSwitch change, not only on one that contains it.
            FullscreenSwitch.ToFullScreen += OnFullScreen;
            FullscreenSwitch.ToNormal += OnNormal;
        }

        private void OnDisable()
        {
            playButton.onClick.RemoveListener(PlayVideo);
            pauseButton.onClick.RemoveListener(PauseVideo);
            resetButton.onClick.RemoveListener(ResetVideo);

            videoPlayer.seekCompleted -= OnSeekCompleted;
            videoPlayer.loopPointReached -= OnVideoEnd;

            FullscreenSwitch.ToFullScreen -= OnFullScreen;
            FullscreenSwitch.ToNormal -= OnNormal;
        }



        private void OnFullScreen()
        {
            // In fullscreen the video is fitted to the whole screen in pixels; OnNormal refits it
            // to this object's own rect.
            CalculateAspectRatio(new Vector2(Screen.width, Screen.height));
        }

        private void OnNormal()
        {
            var rect = gameObjectRectTransform.rect;
            CalculateAspectRatio(new Vector2(rect.width, rect.height));
        }

        private void OnSeekCompleted(UnityEngine.Video.VideoPlayer source)
        {
            // Hides the indicator that SkipToPct shows, once the player has finished seeking.
            loading.gameObject.SetActive(false);
        }

        private void OnVideoEnd(UnityEngine.Video.VideoPlayer source)
        {
            // loopPointReached fires when the video reaches its end, so playback rewinds and the
            // play button shows again.
            ResetVideo();
        }



        private void PlayVideo()
        {
            videoPlayer.Play();
            thumbnailImage.gameObject.SetActive(false);
            playButton.gameObject.SetActive(false);
            pauseButton.gameObject.SetActive(true);
        }

        private void PauseVideo()
        {
            videoPlayer.Pause();
            playButton.gameObject.SetActive(true);
            pauseButton.gameObject.SetActive(false);
        }

        private void ResetVideo()
        {
            videoPlayer.Stop();
            videoPlayer.frame = 0;
            thumbnailImage.gameObject.SetActive(true);
            pauseButton.gameObject.SetActive(false);
            playButton.gameObject.SetActive(true);
        }

        private async Task DownloadVideoFromURL(string videoUrl)
        {
            // A default token, which never requests cancellation.
            CancellationToken ct = new CancellationToken();

            if (Regex.IsMatch(videoUrl, kRegex))
            {
                // Example: a link whose ID is abc becomes the server base plus
                // /watch?v=abc&cli=yt-dlp.
                videoUrl = kYoutubeDl + "/watch?v=" + GetYoutubeVideoID(videoUrl) + "&cli=yt-dlp";
                Debug.Log(videoUrl);
            }
            videoPlayer.source = VideoSource.Url;
            // The player's url is written only when it differs from the one already set.
            if (videoPlayer.url != videoUrl)
            {
                videoPlayer.url = videoUrl;
            }

            // Once the player is prepared, the video's width and height are known, which the fit
            // below needs. The controls and progress bar then show and the loading indicator
            // hides.
            await videoPlayer.PrepareAsync(ct);



            var rect = gameObjectRectTransform.rect;
            CalculateAspectRatio(new Vector2(rect.width, rect.height));

            progressBar.SetActive(true);
            loading.SetActive(false);
            resetButton.gameObject.SetActive(true);
            playButton.gameObject.SetActive(true);
        }

        /// <summary>
        /// Example: a 1920×1080 area and a 1280×720 video give a height factor of 0.667 and a width
        /// factor of 1920 (the video's width at the area's height). newWidth is the part left
        /// uncovered on each side, (1 - 1920/1920)/2 = 0, so the anchors span 0 to 1; an 800×600 area
        /// gives (1 - 1066.7/800)/2 = -0.167, the video overflowing both sides.
        /// Other values leave the anchors unchanged.
        /// </summary>
        private void CalculateAspectRatio(Vector2 size)
        {
            if (aspectRatio == AspectRatio.FitVertically)
            {
                var rectTransformSize = size;
                var textureHeightFactor = (float)videoPlayer.height / rectTransformSize.y;
                var textureWidthFactor = (float)videoPlayer.width / textureHeightFactor;

                var newWidth = (1f - textureWidthFactor / rectTransformSize.x) / 2f;

                videoRectTransform.anchorMax = new Vector2(1f - newWidth, 1);
                videoRectTransform.anchorMin = new Vector2(newWidth, 0);
            }
        }

        private IEnumerator GetYoutubeThumbnails(string youtubeURL)
        {
            string videoID = GetYoutubeVideoID(youtubeURL);

            UnityWebRequest request = UnityWebRequestTexture.GetTexture("https://img.youtube.com/vi/" + videoID + "/hqdefault.jpg");

            yield return request.SendWebRequest();

            if (request.result == UnityWebRequest.Result.Success)
            {
                Texture2D imageTexture = DownloadHandlerTexture.GetContent(request);
                thumbnailImage.texture = imageTexture;
            }
            else
            {
                Debug.LogWarning(request.error);
            }
        }

        private static string GetYoutubeVideoID(string pYoutubeUrl)
        {
            // UriBuilder takes http:// for a link without scheme, which kRegex accepts.
            var uri = new UriBuilder(pYoutubeUrl).Uri;
            var qs = System.Web.HttpUtility.ParseQueryString(uri.Query);
            // Example: a watch?v=abc&t=1 link gives abc from the query; youtu.be/abc has no v, so
            // the last path segment, abc, is used.
            return qs.AllKeys.Contains("v") ? qs["v"] : uri.Segments.Last();
        }

        private static Vector2 GetRectWorldDimension(RectTransform rectTransform)
        {
            var rectTransformCorners = rectTransform.rect;
            return new Vector2(rectTransformCorners.width, rectTransformCorners.height);
        }

        public void SkipToPct(float pct)
        {
            loading.gameObject.SetActive(true);
            // length is in seconds, so 0.25 of a 120-second video sets the time to 30; loading
            // shows until OnSeekCompleted hides it.
            var newTime = (float)(videoPlayer.length * pct);
            videoPlayer.time = newTime;
        }
    }
}
