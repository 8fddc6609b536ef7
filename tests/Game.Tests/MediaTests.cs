/*
 * Tests the media pieces of the quiz round intro and the news video player against local test
 * servers: images, sounds, videos, YouTube links and PDFs given by URL. The constructor resets the
 * scene, collects every log message into a list and maps the backend host to this test's
 * BackendServer; Dispose removes the mapping and stops the server, while tests that start a
 * thumbnail or relay server map and unmap that host themselves. EnterIntro builds the Quiz scene
 * parts, loads a one-round quiz and enters the intro state; NewsVideo builds a canvas with a
 * VideoFromURL player. Most assertions wait through EngineHost.RunUntil on a component state or on
 * a logged line such as a web view load.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using CalleRo.Firebase;
using CalleRo.MediaPlayer;
using CalleRo.UI.MediaPlayer;
using Servers;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using UnityEngine.Video;
using Xunit;

/// <summary>J26: media from a URL, as the quiz intro (Initialize_Quiz_State) and the news players use them.</summary>
public class MediaTests : IDisposable
{
    /// <summary>
    /// Given to the swipe, both arrows and the intro as their selected colour.
    /// </summary>
    private static readonly Color Selected = new Color(1f, 0.8f, 0f, 1f);
    private readonly List<string> log = new List<string>();
    /// <summary>
    /// Each test instance starts its own backend server; xUnit calls Dispose after each test, which
    /// stops it.
    /// </summary>
    private readonly BackendServer backend = BackendServer.Start();

    public MediaTests()
    {
        Scene.Reset();
        // isTutorialOn is static, so it is set off for each test instead of keeping whatever an
        // earlier test left.
        TutorialQuiz.isTutorialOn = false;
        // Several assertions below wait for a line in this list, such as an HTTP status or a web
        // view load.
        Application.logMessageReceived += (text, trace, type) => log.Add(text);
        // Requests to BackendServer.Host go to this test's server address until Dispose removes
        // the mapping.
        GameHostMap.Add(BackendServer.Host, backend.Address);
    }

    public void Dispose()
    {
        GameHostMap.Remove(BackendServer.Host);
        backend.Dispose();
    }

    [Fact]
    public void QuizIntroShowsImagePlaysSoundAndOpensVideoYoutubeAndPdf()
    {
        using var thumbnails = YoutubeImageServer.Start();
        GameHostMap.Add(YoutubeImageServer.Host, thumbnails.Address);
        // The 40 by 20 PNG lets the sprite width identify it; the 98-frame MP3 lasts about 2.56 s,
        // shown below as 0:02; the MP4 is 64 zero bytes served as video.
        backend.ServeFile("media/pic.png", new Texture2D(40, 20).EncodeToPNG(), "image/png");
        backend.ServeFile("media/intro.mp3", Mp3(98), "audio/mpeg");
        backend.ServeFile("media/clip.mp4", new byte[64], "video/mp4");
        // The sound URL ends in "$mpeg", the content subtype after the dollar; one image and two
        // videos give the three media buttons counted below.
        var round = new RoundData
        {
            name = "Round", urlSound = Url("media/intro.mp3") + "$mpeg", urlpdf = Url("media/doc.pdf"), questions = new QuestionData[0],
            images = new[] { Url("media/pic.png") }, videos = new[] { Url("media/clip.mp4"), "https://www.youtube.com/watch?v=abc123" }
        };
        Intro s = EnterIntro(round);
        // Hidden and shown again while downloading, the image downloads anew.
        s.image.gameObject.SetActive(false);
        s.image.gameObject.SetActive(true);

        // The first media button shows the image; only the arrow towards the next media is shown.
        Assert.True(EngineHost.RunUntil(() => s.image.GetComponent<Image>().sprite, 5f));
        Assert.Equal(40, s.image.GetComponent<Image>().sprite.texture.width);
        // One media button per medium: one image plus two videos makes three, and on the first
        // only the right arrow is shown.
        Assert.Equal(3, s.buttons.transform.childCount);
        Assert.False(s.left.gameObject.activeSelf);
        Assert.True(s.right.gameObject.activeSelf);

        // The sound plays by itself with its bar moving, the music muted meanwhile.
        Assert.True(EngineHost.RunUntil(() => s.audio.isPlaying && s.audio.time > 0.5f, 5f));
        // About 0.2 of the bar, since more than 0.5 s of a 2.56 s clip has played; -80 is the
        // muted mixer volume and 0 the normal one.
        Assert.True(Get<float>(Get<Scrollbar>(s.soundBar, "scrollbar"), "value") > 0.15f);
        Assert.Equal(-80f, Volume(s.music));
        // Pausing the sound brings the music back to 0.
        Get<Button>(s.soundBar, "pauseButton").onClick.Invoke();
        EngineHost.Step();
        Assert.False(s.audio.isPlaying);
        Assert.Equal(0f, Volume(s.music));
        // The value change is wrapped in pointer down and up as a drag would be; a seek to 0.5
        // must land the clip at 1 s, within two decimals, and resume playing.
        s.soundBar.OnPointerDown();
        Get<Scrollbar>(s.soundBar, "scrollbar").onValueChanged.Invoke(0.5f);
        s.soundBar.OnPointerUp();
        Assert.Equal(1f, s.audio.time, 2);
        Assert.True(s.audio.isPlaying);
        EngineHost.Step();
        Assert.Equal("0:01 / 0:02", Get<TMPro.TextMeshProUGUI>(s.soundBar, "durationText").text);
        // Once the clip ends by itself, the play button returns and the music stays unmuted.
        Assert.True(EngineHost.RunUntil(() => !s.audio.isPlaying, 3f));
        Assert.True(Get<Button>(s.soundBar, "playButton").gameObject.activeSelf);
        Assert.Equal(0f, Volume(s.music));

        // The right arrow moves to the video: prepared, then opened in the framed web view.
        s.right.onClick.Invoke();
        Assert.True(EngineHost.RunUntil(() => log.Contains("WebView load " + Url("media/clip.mp4")), 5f));
        // The video file is prepared by the VideoPlayer as well as loaded into the web view, and
        // the image is hidden meanwhile.
        Assert.True(s.video.GetComponent<VideoPlayer>().isPrepared);
        Assert.False(s.image.gameObject.activeSelf);

        // A swipe to the left moves on to the YouTube link: its embed page and its thumbnail.
        EngineHost.MoveMouse(new Vector3(900, 500, 0));
        EngineHost.PressKey(KeyCode.Mouse0);
        EngineHost.Step();
        EngineHost.MoveMouse(new Vector3(800, 500, 0));
        // The watch link's v parameter, abc123, becomes the embed path with autoplay added.
        Assert.True(EngineHost.RunUntil(() => log.Contains("WebView load https://www.youtube.com/embed/abc123?&autoplay=1"), 30f));
        // A 1280-wide thumbnail and the maxresdefault request show the full-size thumbnail is
        // tried first.
        Assert.Equal(1280, Get<Image>(s.video, "thumbnailImg").sprite.texture.width);
        Assert.Contains(thumbnails.Requests, r => r.Path == "vi/abc123/maxresdefault.jpg");
        Assert.True(Get<GameObject>(s.video, "fullscreen").activeSelf);

        // The document opens in the full-screen web view or in the browser.
        s.pdf.OpenWebView();
        s.pdf.OpenWebPage();
        // OpenWebView is seen through the "WebView show" log line, OpenWebPage through the
        // Application.OpenURL line.
        Assert.True(EngineHost.RunUntil(() => log.Contains("WebView show " + Url("media/doc.pdf")), 1f));
        Assert.Contains("Application.OpenURL: " + Url("media/doc.pdf"), log);
        GameHostMap.Remove(YoutubeImageServer.Host);
    }

    [Fact]
    public void SoundTypeAfterDollarPicksTheDecoderAndTheWholeStringIsTheCacheKey()
    {
        // A sound as the quiz loaders give it: the Storage download URL, "$", the subtype of its content type.
        var reference = FirebaseSetup.storage.GetReferenceFromUrl("gs://app-storage.example/Audio/snd1/audio");
        reference.PutBytesAsync(Wav(8000, 1.5f));
        // Split('/')[1] of "audio/wav" gives "wav", so the string ends in "$wav"; that whole
        // string, suffix included, is the cache key.
        string sound = reference.GetDownloadUrlAsync().Result.OriginalString + "$" + "audio/wav".Split('/')[1];
        GameObject root = Scene.Root();
        root.AddComponent<AudioSource>();
        var downloader = root.AddComponent<SoundDownloader>();
        // Caching must be on for the second SetAudio to reuse the clip.
        Scene.Set(downloader, "allowCache", true);
        Scene.Set(downloader, "loadingBar", Scene.Fill(Scene.Child<LoadingBar>(root, "Loading")));
        root.SetActive(true);

        downloader.SetAudio(sound);
        Assert.True(EngineHost.RunUntil(() => downloader.CurrentClip, 5f));
        // 8000 Hz for 1.5 s is 12000 samples, so the decoded clip must be 1.5 s long; its name
        // matches the last segment of the storage path.
        Assert.Equal(1.5f, downloader.CurrentClip.length, 3);
        Assert.Equal("audio", downloader.CurrentClip.name);
        Assert.Same(downloader.CurrentClip, root.GetComponent<AudioSource>().clip);

        // The same string again shows the cached clip at once, before its download ends.
        AudioClip first = downloader.CurrentClip;
        // No frame is stepped before the check, so the cached clip must be set on the AudioSource
        // within this call.
        downloader.SetAudio(sound);
        Assert.Same(first, root.GetComponent<AudioSource>().clip);
    }

    [Fact]
    public void FailedSoundDownloadsAreReportedAndNeverCached()
    {
        // The backend answers 404 for late.wav until its status is switched to 200 further down.
        backend.SetStatus("media/late.wav", 404);
        GameObject root = Scene.Root();
        AudioSource source = root.AddComponent<AudioSource>();
        var downloader = root.AddComponent<SoundDownloader>();
        Scene.Set(downloader, "allowCache", true);
        LoadingBar loading = Scene.Fill(Scene.Child<LoadingBar>(root, "Loading"));
        Scene.Set(downloader, "loadingBar", loading);
        var streaming = root.AddComponent<AudioStreaming>();
        Scene.Set(streaming, "audioSource", source);
        root.SetActive(true);

        // The streaming player reports the HTTP error instead of reading the error page as a clip.
        streaming.SetAudio(Url("media/late.wav"));
        Assert.True(EngineHost.RunUntil(() => log.Contains("HTTP/1.1 404 Not Found"), 5f));

        // A sound missing on the server caches nothing: once it is there, it is downloaded (anew after
        // a hide and show) and cached.
        downloader.SetAudio(Url("media/late.wav") + "$wav");
        Assert.True(EngineHost.RunUntil(() => !loading.gameObject.activeSelf, 5f));
        backend.SetStatus("media/late.wav", 200);
        backend.ServeFile("media/late.wav", Wav(8000, 1f), "audio/wav");
        // The root is hidden and shown just after the request starts, so the download must start
        // again on enable and still fill CurrentClip.
        downloader.SetAudio(Url("media/late.wav") + "$wav");
        root.SetActive(false);
        root.SetActive(true);
        Assert.True(EngineHost.RunUntil(() => downloader.CurrentClip, 5f));
        AudioClip clip = downloader.CurrentClip;
        // The third call with the same string finds the cached clip and assigns that same object
        // to the source.
        downloader.SetAudio(Url("media/late.wav") + "$wav");
        Assert.Same(clip, source.clip);
    }

    [Fact]
    public void FailedDownloadsLeaveNoImageAndFallBackToTheSmallerThumbnailThenToRed()
    {
        using var thumbnails = YoutubeImageServer.Start();
        GameHostMap.Add(YoutubeImageServer.Host, thumbnails.Address);
        // first lacks only its maxres thumbnail, so its 480-wide hqdefault is used; second lacks
        // both, so it ends with no thumbnail.
        backend.SetStatus("media/missing.png", 404);
        thumbnails.SetStatus("vi/first/maxresdefault.jpg", 404);
        thumbnails.SetStatus("vi/second/maxresdefault.jpg", 404);
        thumbnails.SetStatus("vi/second/hqdefault.jpg", 404);
        // "youtu.be/first" has no scheme and the second link carries a t parameter after v, yet
        // both must map to plain embed URLs below.
        Intro s = EnterIntro(new RoundData
        {
            name = "Round", questions = new QuestionData[0], images = new[] { Url("media/missing.png") },
            videos = new[] { "youtu.be/first", "https://www.youtube.com/watch?v=second&t=5" }
        });

        // A failed image download leaves both the Image sprite and the downloader's CurrentSprite
        // null.
        Assert.True(EngineHost.RunUntil(() => log.Contains("HTTP/1.1 404 Not Found"), 5f));
        Assert.Null(s.image.GetComponent<Image>().sprite);
        Assert.Null(s.image.CurrentSprite);

        var thumbnail = Get<Image>(s.video, "thumbnailImg");
        s.right.onClick.Invoke();
        Assert.True(EngineHost.RunUntil(() => log.Contains("WebView load https://www.youtube.com/embed/first?&autoplay=1"), 30f));
        Assert.Equal(480, thumbnail.sprite.texture.width);

        s.right.onClick.Invoke();
        Assert.True(EngineHost.RunUntil(() => log.Contains("WebView load https://www.youtube.com/embed/second?&autoplay=1"), 30f));
        // With no thumbnail at all, the sprite is cleared, the image turns red and a message is
        // logged.
        Assert.Null(thumbnail.sprite);
        Assert.Equal(Color.red, thumbnail.color);
        Assert.Contains("No valid tumbnail found", log);
        GameHostMap.Remove(YoutubeImageServer.Host);
    }

    [Fact]
    public void VideoLinkSetWhileThePlayerIsHiddenPlaysOnceShown()
    {
        backend.ServeFile("media/clip.mp4", new byte[64], "video/mp4");
        // With no media the intro leaves the video player and its parent hidden.
        Intro s = EnterIntro(new RoundData { name = "Round", questions = new QuestionData[0], images = new string[0], videos = new string[0] });
        // No media: the player is hidden when its link is set, as a question's is before its panel shows.
        s.video.SetURL(Url("media/clip.mp4"));
        // The link was set before, so activating the parent and then the player must load it on
        // enable.
        s.video.transform.parent.gameObject.SetActive(true);
        s.video.gameObject.SetActive(true);
        Assert.True(EngineHost.RunUntil(() => log.Contains("WebView load " + Url("media/clip.mp4")), 5f));
    }

    [Fact]
    public void FullscreenSwitchesMoveThePlayerOverTheCanvasAndBack()
    {
        backend.ServeFile("media/clip.mp4", new byte[64], "video/mp4");
        News n = NewsVideo();
        // Setting URL requests the file from the backend; the play button appearing marks the
        // video as ready.
        n.player.URL = Url("media/clip.mp4");
        Assert.True(EngineHost.RunUntil(() => Get<Button>(n.player, "playButton").gameObject.activeSelf, 5f));
        Assert.Contains(backend.Requests, r => r.Path == "media/clip.mp4");
        var video = (RectTransform)n.video.transform;
        var player = (RectTransform)n.player.transform;

        // Full screen reparents the player to the canvas, stretches its anchors over it and moves
        // the video's left anchor to 0.
        n.fullscreen.SwitchToFullscreen();
        Assert.Same(n.canvas, player.parent);
        Assert.Equal(Vector2.zero, player.anchorMin);
        Assert.Equal(Vector2.one, player.anchorMax);
        Assert.Equal(0f, video.anchorMin.x, 3);
        // Back to normal, the player returns under the panel at its 800 by 600 size and the
        // video's left anchor to -0.167.
        n.fullscreen.SwitchToNormal();
        Assert.Same(n.panel, player.parent);
        Assert.Equal(new Vector2(800, 600), player.sizeDelta);
        Assert.Equal(-0.167f, video.anchorMin.x, 3);

        // The raw-image player of a scroll view: over its full-screen parent, then back at its size.
        var scroll = Scene.Child(n.canvas.gameObject, "Scroll");
        var overlay = Scene.Child<Image>(n.canvas.gameObject, "Fullscreen");
        var raw = Scene.Child<RawImage>(scroll, "Raw");
        raw.texture = new Texture2D(1280, 720);
        ((RectTransform)overlay.transform).sizeDelta = new Vector2(1920, 1080);
        raw.rectTransform.sizeDelta = new Vector2(320, 180);
        var controller = scroll.AddComponent<FullscreenController>();
        // The controller's fields are set by name: the raw image, the overlay image, and the two
        // parents it moves the raw image between.
        foreach (var (field, value) in new (string, object)[] { ("rawImage", raw), ("parentImage", overlay), ("initialParent", scroll.transform), ("fullscreenParent", overlay.transform) })
            Scene.Set(controller, field, value);
        // The overlay starts disabled, so enabling it is seen as part of switching to full screen.
        overlay.enabled = false;
        EngineHost.Step();
        // Full screen puts the raw image under the overlay at the overlay's 1920 by 1080 size;
        // leaving it restores the scroll parent, the 320 by 180 size and the disabled overlay.
        controller.SetFullscreen(true);
        Assert.Same(overlay.transform, raw.transform.parent);
        Assert.Equal(new Vector2(1920, 1080), raw.rectTransform.sizeDelta);
        Assert.True(overlay.enabled);
        controller.SetFullscreen(false);
        Assert.Same(scroll.transform, raw.transform.parent);
        Assert.Equal(new Vector2(320, 180), raw.rectTransform.sizeDelta);
        Assert.False(overlay.enabled);
    }

    [Fact]
    public void ImageFromUrlFillsItsHeightAndLeavesTheRestOfTheWidthEvenlyOnBothSides()
    {
        backend.ServeFile("media/square.png", new Texture2D(100, 100).EncodeToPNG(), "image/png");
        GameObject root = Scene.Root("Image");
        ((RectTransform)root.transform).sizeDelta = new Vector2(200, 100);
        RawImage picture = Scene.Child<RawImage>(root, "Picture");
        root.AddComponent<ImageFromURL>().URL = Url("media/square.png");
        root.SetActive(true);
        Assert.True(EngineHost.RunUntil(() => picture.texture, 5f));
        // A 100 by 100 image in a 200 by 100 box: fitting the height keeps it 100 wide, leaving 50
        // on each side, so the anchors are 50/200 = 0.25 and 150/200 = 0.75.
        Assert.Equal(0.25f, picture.rectTransform.anchorMin.x, 3);
        Assert.Equal(0.75f, picture.rectTransform.anchorMax.x, 3);
    }

    [Fact]
    public void YoutubeLinkPlaysThroughTheRelayWithItsProgressBar()
    {
        using var relay = VideoRelayServer.Start();
        GameHostMap.Add(VideoRelayServer.Host, relay.Address);
        News n = NewsVideo();
        n.player.URL = "youtu.be/xyz789";
        Assert.True(EngineHost.RunUntil(() => Get<Button>(n.player, "playButton").gameObject.activeSelf, 5f));
        // The relay is asked for the watch page with v=xyz789 and cli=yt-dlp, then for
        // videos/xyz789.mp4, whose 3 s length the player takes.
        Assert.Contains(relay.Requests, r => r.Path == "watch" && r.Query == "v=xyz789&cli=yt-dlp");
        Assert.Contains(relay.Requests, r => r.Path == "videos/xyz789.mp4");
        Assert.Equal(3.0, n.video.length, 3);

        // The mute listener added in NewsVideo makes play mute the music; a fill above 0.3 within
        // two seconds shows the bar follows the 3 s video.
        Get<Button>(n.player, "playButton").onClick.Invoke();
        Assert.Equal(-80f, Volume(n.music));
        Assert.True(EngineHost.RunUntil(() => n.progress.fillAmount > 0.3f, 2f));
        // The thumbnail hides while playing; after the end it returns with the play button and the
        // video is back at frame 0.
        Assert.False(Get<RawImage>(n.player, "thumbnailImage").gameObject.activeSelf);
        Assert.True(EngineHost.RunUntil(() => Get<RawImage>(n.player, "thumbnailImage").gameObject.activeSelf, 3f));
        Assert.Equal(0, n.video.frame);
        Assert.True(Get<Button>(n.player, "playButton").gameObject.activeSelf);
        GameHostMap.Remove(VideoRelayServer.Host);
    }

    // ---- the Quiz scene's parts the round intro uses ----

    private sealed class Intro
    {
        /// <summary>
        /// Each intro has its own mixer, shared by MusicManager and the video handler, so Volume
        /// reads whether the music is muted.
        /// </summary>
        public readonly AudioMixer music = new AudioMixer();
        public ImageDownloader image;
        public VideoHandler video;
        public SoundBar soundBar;
        public AudioSource audio;
        public PdfViewer pdf;
        public GameObject buttons;
        public Button left, right;
    }

    /// <summary>Builds the intro as the Quiz scene holds it, loads a quiz of one round and enters the intro state.</summary>
    private static Intro EnterIntro(RoundData round)
    {
        // The scene root holds the camera, canvas, music manager, web view videos, quiz controller
        // and state machine the intro works with.
        var s = new Intro();
        GameObject root = Scene.Root("Quiz");
        Scene.Child<Camera>(root, "Main Camera");
        GameObject canvas = Scene.Child<Canvas>(root, "Canvas").gameObject;
        Scene.Child<MusicManager>(root, "Music").musicMixer = s.music;
        Scene.Child<WebViewVideos>(root, "WebViewVideos");
        var quiz = Scene.Child<QuizController>(root, "QuizController");
        var machine = Scene.Child<StateMachine>(root, "StateMachine");

        GameObject panel = Scene.Child(canvas, "Panel", false);
        GameObject media = Scene.Child(panel, "Media");
        s.image = Scene.Child<Image>(media, "Image").gameObject.AddComponent<ImageDownloader>();
        GameObject video = Scene.Child<VideoPlayer>(media, "Video").gameObject;
        s.video = Scene.Fill(video.AddComponent<VideoHandler>());
        Scene.Set(s.video, "musicMixer", s.music);
        s.buttons = Scene.Child(panel, "MediaButtons");
        var swipe = media.AddComponent<SwipeMedia>();
        Scene.Set(swipe, "mediaButtonParent", s.buttons);
        Scene.Set(swipe, "selectedColor", Selected);

        GameObject description = Scene.Child(panel, "Description");
        GameObject bar = Scene.Child(description, "SoundBar", false);
        s.audio = bar.AddComponent<AudioSource>();
        var downloader = bar.AddComponent<SoundDownloader>();
        Scene.Set(downloader, "loadingBar", Scene.Fill(Scene.Child<LoadingBar>(bar, "Loading")));
        s.soundBar = Scene.Fill(bar.AddComponent<SoundBar>());
        Scene.Set(s.soundBar, "audioSource", s.audio);
        Scene.Set(s.soundBar, "videoHandler", s.video);
        s.pdf = Scene.Child<PdfViewer>(description, "Pdf");

        // Each arrow steps as a swipe the same way would: the right one as a swipe to the left.
        s.left = Arrow(panel, "LeftArrow", s.buttons, a => a.OnArrowRight);
        s.right = Arrow(panel, "RightArrow", s.buttons, a => a.OnArrowLeft);

        // The media buttons are built from this prefab through the pool, one per medium, into the
        // button group.
        GameObject prefabs = Scene.Root("Prefabs");
        GameObject prefab = Scene.Child<Image>(prefabs, "MediaButton").gameObject;
        prefab.AddComponent<Button>();
        var pool = Scene.Child<SimpleObjectPool>(root, "MediaButtonPool");
        pool.prefab = prefab;

        var intro = Scene.Child<Initialize_Quiz_State>(canvas, "Intro");
        // The intro's serialized fields are set by name, with the same selected colour as the
        // arrows and the swipe.
        foreach (var (field, value) in new (string, object)[]
        {
            ("mediaContainer", media), ("imageDownloader", s.image), ("videoHandler", s.video), ("soundBar", s.soundBar),
            ("soundDownloader", downloader), ("left_arrow", s.left.GetComponent<Image>()), ("right_arrow", s.right.GetComponent<Image>()),
            ("pdfviewer", s.pdf), ("panel", panel), ("descriptionContainer", description), ("mediaButtonPool", pool),
            ("mediaButtonGroup", s.buttons), ("baseMediaButtonColor", Color.white), ("selectedMediaButtonColor", Selected)
        }) Scene.Set(intro, field, value);
        Scene.Fill(intro);
        // One frame after activation lets the components start before the quiz is loaded.
        root.SetActive(true);
        EngineHost.Step();

        // The quiz holds only the given round; entering the intro state starts loading its media.
        quiz.LoadQuiz(new Quiz { id_quiz = "quiz1", description = "About the round", loadedData = new GameData { allRoundData = new[] { round } } });
        machine.ChangeState(intro);
        return s;
    }

    /// <summary>
    /// step picks which MediaArrow handler the button calls; each arrow gets the same button parent
    /// and selected colour as the swipe.
    /// </summary>
    private static Button Arrow(GameObject parent, string name, GameObject buttons, Func<MediaArrow, UnityEngine.Events.UnityAction> step)
    {
        GameObject go = Scene.Child<Image>(parent, name).gameObject;
        var arrow = go.AddComponent<MediaArrow>();
        Scene.Set(arrow, "mediaButtonParent", buttons);
        Scene.Set(arrow, "selectedColor", Selected);
        var button = go.AddComponent<Button>();
        button.onClick.AddListener(step(arrow));
        return button;
    }

    // ---- a news video player (VideoFromURL with its progress bar and full-screen switch) ----

    private sealed class News
    {
        public readonly AudioMixer music = new AudioMixer();
        public Transform canvas, panel;
        public VideoFromURL player;
        public FullscreenSwitch fullscreen;
        public VideoPlayer video;
        public Image progress;
    }

    private static News NewsVideo()
    {
        var n = new News();
        GameObject root = Scene.Root("Canvas");
        root.AddComponent<Canvas>();
        var canvas = (RectTransform)root.transform;
        (canvas.anchorMin, canvas.anchorMax, canvas.sizeDelta) = (Vector2.zero, Vector2.one, Vector2.zero);
        n.canvas = canvas;
        n.panel = Scene.Child(root, "Panel").transform;
        GameObject player = Scene.Child(n.panel.gameObject, "Player");
        ((RectTransform)player.transform).sizeDelta = new Vector2(800, 600);
        n.video = Scene.Child<VideoPlayer>(player, "Video");
        // The music is muted while the video plays.
        var mute = n.video.gameObject.AddComponent<MuteMixerOnVideoPlay>();
        Scene.Set(mute, "mixerToMute", n.music);
        n.progress = Scene.Child<Image>(player, "progressBar");
        n.progress.gameObject.AddComponent<VideoProgressBar>().videoPlayer = n.video;
        n.player = player.AddComponent<VideoFromURL>();
        Scene.Set(n.player, "progressBar", n.progress.gameObject);
        Scene.Fill(n.player);
        // Play also mutes the music, which the relay test reads as -80.
        Get<Button>(n.player, "playButton").onClick.AddListener(mute.Mute);
        n.fullscreen = player.AddComponent<FullscreenSwitch>();
        root.SetActive(true);
        EngineHost.Step();
        return n;
    }

    // ---- helpers ----

    private static string Url(string path) => "https://" + BackendServer.Host + "/" + path;

    private static T Get<T>(object target, string field) => Scene.Get<T>(target, field);

    /// <summary>
    /// Reads the mixer's exposed "volume" parameter: -80 muted, 0 normal in these tests.
    /// </summary>
    private static float Volume(AudioMixer mixer)
    {
        mixer.GetFloat("volume", out float volume);
        return volume;
    }

    /// <summary>An MP3 of silent frames (MPEG-1 layer III, 128 kbit/s, 44.1 kHz: 417 bytes and 1152 samples each).</summary>
    internal static byte[] Mp3(int frames)
    {
        // Each 417-byte frame starts with the four header bytes and is otherwise zero; 98 frames
        // give 98 × 1152 = 112896 samples, about 2.56 s at 44.1 kHz.
        var data = new byte[417 * frames];
        for (int i = 0; i < frames; i++) new byte[] { 0xFF, 0xFB, 0x90, 0x00 }.CopyTo(data, i * 417);
        return data;
    }

    /// <summary>A silent 16-bit mono WAV.</summary>
    private static byte[] Wav(int rate, float seconds)
    {
        // Two bytes per 16-bit mono sample: 8000 Hz for 1.5 s is 12000 samples, 24000 data bytes.
        int bytes = (int)(rate * seconds) * 2;
        using var stream = new MemoryStream();
        using var w = new BinaryWriter(stream);
        // The RIFF size is 36 plus the data bytes; then a 16-byte fmt chunk with PCM format 1, one
        // channel, the rate, byte rate rate × 2, block align 2 and 16 bits.
        w.Write(Encoding.ASCII.GetBytes("RIFF")); w.Write(36 + bytes); w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
        w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(rate); w.Write(rate * 2); w.Write((short)2); w.Write((short)16);
        w.Write(Encoding.ASCII.GetBytes("data")); w.Write(bytes); w.Write(new byte[bytes]);
        return stream.ToArray();
    }
}
