/*
 * Shows a video frame that takes a URL, shows a thumbnail, then plays the video in a web view.
 * SetURL turns YouTube links into embed URLs and hands the URL to the VideoPlayer. It then starts
 * fetching a thumbnail, or defers that until OnEnable if the object is inactive. YouTube links get
 * an image from img.youtube.com; other URLs are prepared in the VideoPlayer. Both paths end by
 * restoring the play button and, when loadAutomatically is set, calling PlayVideo, which opens the
 * URL through WebViewVideos.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityEngine.Video;
using UnityEngine.Audio;

public class VideoHandler : MonoBehaviour
{
    /// <summary>
    /// The lazy id group and the optional tail accept any path after a youtube or youtu.be host, so
    /// this acts as a host test; the id itself comes from GetYoutubeVideoID.
    /// </summary>
    string regex = @"^(http(s?):\/\/)?(www\.)?youtu(be)?\.([a-z])+\/(watch(.*?)(\?|\&)v=)?(.*?)(&(.)*)?$";
    string url;
    string youtubeId;

    [SerializeField] private Image thumbnailImg;
    [SerializeField] private Button playButton;
    [SerializeField] private Image loadingVideo;
    [SerializeField] private GameObject upleft, upright, downleft, fullscreen;

    [Header("Windows Properties")]
    [SerializeField] private AudioMixer musicMixer;

    [SerializeField] private ScrubControls scrubControls;

    public bool loadAutomatically = true;

    private VideoPlayer videoPlayer;

    /// <summary>
    /// Set when SetURL runs while inactive, so the next OnEnable fetches the thumbnail.
    /// </summary>
    bool requestThumbnail;

    void Start()
    {
        playButton?.onClick.AddListener(() => { PlayVideo(); });
    }

    void OnEnable()
    {
        // Stays hidden until a download finishes and shows it again.
        thumbnailImg.gameObject.SetActive(false);
        HideFullscreenButton();

        if (requestThumbnail)
        {
            GetThumbnail();
        }
    }

    void OnDisable()
    {
        HideFullscreenButton();
        WebViewVideos.instance.HideCurrentWebView();
    }

    public void SetURL(string pVideoUrl)
    {
        // Hides the first Image found on the play button or its children until loading finishes.
        playButton.GetComponentInChildren<Image>().gameObject.SetActive(false);
        
        if(IsYoutubeVideo(pVideoUrl)) {
            url = "https://www.youtube.com/embed/" + GetYoutubeVideoID(pVideoUrl) + "?" + "&autoplay=1";
        } else {
            url = pVideoUrl;
        }
        
        // Clears the previous thumbnail and any red failure tint.
        thumbnailImg.sprite = null;
        thumbnailImg.color = Color.white;

        // Looked up and subscribed only once, so repeated SetURL calls add no duplicate
        // loopPointReached handlers.
        if(!videoPlayer) {
            videoPlayer = GetComponent<VideoPlayer>();
            videoPlayer.sendFrameReadyEvents = true;
            videoPlayer.loopPointReached += PlayVideoFinished;
        }
        
        // Set even while inactive: OnEnable's GetThumbnail prepares this url.
        videoPlayer.url = url;
        // StartCoroutine fails on an inactive object, so the work waits for OnEnable.
        if (videoPlayer.isActiveAndEnabled)
        {
            GetThumbnail();
        }
        else
        {
            requestThumbnail = true;
        }
    }

    void GetThumbnail()
    {
        // Cleared first so a later OnEnable does not fetch again.
        requestThumbnail = false;
        if (IsYoutubeVideo(url))
        {
            // youtubeId was stored by GetYoutubeVideoID during SetURL.
            StartCoroutine(DownloadThumbnail(youtubeId));
        }
        else
        {
            thumbnailImg.gameObject.SetActive(false);
            videoPlayer.Prepare();

            StartCoroutine(WaitForVideoToLoad());
        }
    }

    public void PlayVideo()
    {
        // Playback always goes through the web view; the VideoPlayer only prepares non-YouTube
        // clips for preview.
        WebViewVideos.instance.NewWebViewInFrame(url, upleft, upright, downleft);
        ShowFullScreenButton();
    }

    private void PlayVideoFinished(VideoPlayer player)
    {
        Debug.Log("Finished playing video.");
        playButton.GetComponentInChildren<Image>().gameObject.SetActive(true);
        player.Stop();
    }

    bool IsYoutubeVideo(string pUrl)
    {
        return Regex.IsMatch(pUrl, regex);
    }

    string GetYoutubeVideoID(string pYoutubeUrl)
    {
        // UriBuilder takes http:// for a link without scheme, which the pattern accepts.
        Uri uri = new UriBuilder(pYoutubeUrl).Uri;
        // For ?v=abc&t=5 this yields v=abc. A youtu.be/abc link has no v, so the last path segment
        // is used.
        var qs = System.Web.HttpUtility.ParseQueryString(uri.Query);
        string id = string.Empty;
        if (qs.AllKeys.Contains("v"))
        {
            id = qs["v"];
        }
        else
        {
            id = uri.Segments.Last();
        }
        // Kept in a field for GetThumbnail, which runs later.
        youtubeId = id;
        return id;
    }

    IEnumerator DownloadThumbnail(string pVideoId)
    {
        loadingVideo.gameObject.SetActive(true);

        var request = UnityWebRequestTexture.GetTexture("https://img.youtube.com/vi/" + pVideoId + "/maxresdefault.jpg");
        yield return request.SendWebRequest();

        while (!request.isDone) yield return null;

        // On failure, the smaller hqdefault image is tried next.
        if (request.error == null)
        {
            Texture2D texture = DownloadHandlerTexture.GetContent(request);
            Rect rec = new Rect(0, 0, texture.width, texture.height);
            thumbnailImg.sprite = Sprite.Create(texture, rec, new Vector2(0.5f, 0.5f), 1);
            thumbnailImg.preserveAspect = false;
        }
        else
        {
            var requestThumnbailDefault = UnityWebRequestTexture.GetTexture("https://img.youtube.com/vi/" + pVideoId + "/hqdefault.jpg");
            yield return requestThumnbailDefault.SendWebRequest();

            while (!requestThumnbailDefault.isDone) yield return null;
            if (requestThumnbailDefault.error == null)
            {
                Texture2D texture = DownloadHandlerTexture.GetContent(requestThumnbailDefault);
                Rect rec = new Rect(0, 0, texture.width, texture.height);
                thumbnailImg.sprite = Sprite.Create(texture, rec, new Vector2(0.5f, 0.5f), 1);
            }
            else
            {
                // A red tint with no sprite marks a missing thumbnail; SetURL resets it to white.
                thumbnailImg.color = Color.red;
                thumbnailImg.sprite = null;
                Debug.Log("No valid tumbnail found");
            }
        }

        
        loadingVideo.gameObject.SetActive(false);
        // Set for every outcome, overriding the false set after a maxres download.
        thumbnailImg.preserveAspect = true;
        thumbnailImg.gameObject.SetActive(true);
        playButton.GetComponentInChildren<Image>().gameObject.SetActive(true);
        
        if (loadAutomatically)
            PlayVideo();
    }

    IEnumerator WaitForVideoToLoad()
    {
        loadingVideo.gameObject.SetActive(true);
        while (!videoPlayer.isPrepared) yield return new WaitForEndOfFrame();
        // Play then Pause leaves the first frame showing as a still preview.
        videoPlayer.Play();
        videoPlayer.Pause();

        loadingVideo.gameObject.SetActive(false);
        playButton.GetComponentInChildren<Image>().gameObject.SetActive(true);
        if (loadAutomatically)
            PlayVideo();
    }

    private void ShowFullScreenButton()
    {
        fullscreen.SetActive(true);
    }
    
    private void HideFullscreenButton()
    {
        fullscreen.SetActive(false);
    }

    public void ShowScrubControls(bool show)
    {
        if (scrubControls != null)
            scrubControls.gameObject.SetActive(show);
    }
    
    public void MuteMixer()
    {
        // -80 dB is the mixer's lowest level and 0 dB is unity gain; SetFloat only affects an
        // exposed parameter named volume.
        musicMixer.SetFloat("volume", -80);
    }

    public void UnmuteMixer()
    {
        musicMixer.SetFloat("volume", 0);
    }
}
