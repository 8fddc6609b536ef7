/*
 * Seeds news games in Firestore and Storage, or banner lists on a local backend, builds the news
 * scene parts by hand, and checks what they show and open. The J27 tests build ActualityHandler
 * pages, the ActualityLoader list and OldActualityHandler from a seeded news course. The J28 tests
 * build NewsHandler and PubHandler banners whose items come from a GET on the backend. Each test
 * maps the server hosts it starts, Dispose unmaps them, and log lines are gathered so that opened
 * URLs, web view loads and exceptions can be asserted. The helpers at the end build the prefabs
 * and pools that the handlers clone.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using CalleRo.Actuality;
using CalleRo.MediaPlayer;
using CalleRo.UI.MediaPlayer;
using Firebase.Firestore;
using Firebase.Storage;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.Video;
using Xunit;

/// <summary>News from Firestore (J27) and the news and ad banners from the backend (J28).</summary>
public class NewsTests : IDisposable
{
    /// <summary>
    /// Ids of the seeded course and classroom documents. The course document's gamesOrder refers to
    /// the game documents.
    /// </summary>
    private const string NewsCourse = "WYVmCzZreh0R5QjgakHL";
    private const string NewsClass = "HBqpOXKBkW56JFZ69jgz";
    /// <summary>
    /// Every engine log line of the test, used to check Application.OpenURL calls, web view loads
    /// and the absence of exceptions.
    /// </summary>
    private readonly List<string> log = new List<string>();
    /// <summary>
    /// Prefabs are kept under their own root, apart from the Menu root that holds the scene parts.
    /// </summary>
    private readonly GameObject assets = Scene.Root("Assets");

    public NewsTests()
    {
        Scene.Reset();
        Application.logMessageReceived += (text, trace, type) => log.Add(text);
    }

    public void Dispose()
    {
        // The hosts are removed after each test, including those mapped by the helpers and the
        // tests.
        Servers.GameHostMap.Remove(Servers.BackendServer.Host);
        Servers.GameHostMap.Remove(Servers.YoutubeImageServer.Host);
    }

    [Fact]
    public void NewsCourseShowsPageByPageLoaderListsItsNewsAndOldHandlerOpensItsLink()
    {
        using var backend = Backend();
        string pdf = SeedNewsCourse(backend);
        using var youtube = Servers.YoutubeImageServer.Start();
        Servers.GameHostMap.Add(Servers.YoutubeImageServer.Host, youtube.Address);
        GameObject root = Scene.Root("Menu");
        root.AddComponent<Canvas>();
        Scene.Child<Camera>(root, "Camera");
        Scene.Child<WebViewVideos>(root, "WebViews");
        // The panels, list and old news are all built before the root is activated, so they find
        // their fields set when they start.
        ActualityHandler handler = NewsPanels(root);
        ActualityLoader loader = Loader(root);
        OldActualityHandler old = Scene.Fill(Scene.Child<OldActualityHandler>(root, "OldNews"));
        Scene.Set(old, "videoHandler", Video(old.gameObject, true));
        Scene.Set(old, "imageDownloader", Scene.Child(old.gameObject, "Image", false).AddComponent<ImageDownloader>());
        root.SetActive(true);

        // ActualityHandler: one page per news game, the first shown; Next and Last turn the pages round.
        handler.CheckNews();
        var pages = Scene.Get<List<GameObject>>(handler, "panelsFromPool");
        Assert.True(EngineHost.RunUntil(() => pages.Count == 2 && !Scene.Get<GameObject>(handler, "loadingActuality").activeSelf, 5f));
        // Only the first page has its canvas enabled.
        Assert.Equal("Hanoucca", Page(pages));
        Assert.True(Scene.Get<GameObject>(handler, "actualityRightArrow").activeSelf);
        // The pages turn round. From Hanoucca, Next gives Tou Bichvat, Next again wraps back to
        // Hanoucca, and Last goes back to Tou Bichvat.
        handler.NextPanel();
        Assert.Equal("Tou Bichvat", Page(pages));
        handler.NextPanel();
        handler.LastPanel();
        Assert.Equal("Tou Bichvat", Page(pages));
        ActualityPanel hanoucca = pages[0].GetComponent<ActualityPanel>();
        Assert.True(EngineHost.RunUntil(() => Scene.Get<ImageDownloader>(hanoucca, "imageDownloader").CurrentSprite != null, 5f));
        // Hanoucca lists two intro media files, an image and a video, so its panel gets two media
        // buttons.
        Assert.Equal(2, Scene.Get<GameObject>(hanoucca, "mediaButtonGroup").transform.childCount);
        // Tou Bichvat has no introPDF but an introPDFURL, and that link is what its PDF viewer
        // gets.
        Assert.Equal("https://www.example.org/arbres.pdf", Scene.Get<string>(Scene.Get<PdfViewer>(pages[1].GetComponent<ActualityPanel>(), "pdfviewer"), "urlPdf"));

        // The same updatedAt again loads nothing more; a closed panel opens again without a new load.
        handler.CheckNews();
        Scene.Get<GameObject>(handler, "Actualitypanel").SetActive(false);
        handler.OpenActualityPanel();
        // The condition is never true, so this simply runs the engine for one second to let any
        // unwanted reload happen.
        EngineHost.RunUntil(() => false, 1f);
        Assert.Equal(2, pages.Count);
        Assert.True(Scene.Get<GameObject>(handler, "Actualitypanel").activeSelf);

        // ActualityLoader: the list in the course's gamesOrder; each news shows its own media and its buttons.
        Transform list = Scene.Get<GameObject>(loader, "actualityListContainer").transform;
        // The list follows the course's gamesOrder, news2 then news1, so Tou Bichvat comes first
        // and is shown first.
        Assert.Equal(2, list.childCount);
        Assert.Equal("Tou Bichvat", list.GetChild(0).GetComponentInChildren<TextMeshProUGUI>().text);
        Assert.Equal("Tou Bichvat", Scene.Get<TextMeshProUGUI>(loader, "title").text);
        // Tou Bichvat has only an image and an audio file, so the video view stays hidden.
        Assert.False(Scene.Get<VideoFromURL>(loader, "videoPlayer").gameObject.activeSelf);
        Scene.Get<Button>(loader, "urlButton").onClick.Invoke();
        Assert.Contains("Application.OpenURL: https://www.example.org/arbres.pdf", log);
        RawImage picture = Scene.Get<ImageFromURL>(loader, "imageDisplay").GetComponentInChildren<RawImage>();
        AudioFromURL audio = Scene.Get<AudioFromURL>(loader, "audioPlayer");
        AudioSource sound = audio.GetComponentInChildren<AudioSource>();
        // The 8-pixel-wide picture is Tou Bichvat's own image, and the MP3 comes from the backend.
        Assert.True(EngineHost.RunUntil(() => picture.texture?.width == 8 && sound.clip?.length > 0.4f, 5f));

        // The sound plays to its end, then gives its play button back.
        Scene.Get<Button>(audio, "playButton").onClick.Invoke();
        Assert.True(Scene.Get<Button>(audio, "pauseButton").gameObject.activeSelf);
        Assert.True(EngineHost.RunUntil(() => !sound.isPlaying, 2f));
        // One more step lets the audio player notice the end and swap its buttons back.
        EngineHost.Step();
        Assert.True(Scene.Get<Button>(audio, "playButton").gameObject.activeSelf);
        Assert.False(Scene.Get<Button>(audio, "pauseButton").gameObject.activeSelf);
        list.GetChild(1).GetComponent<Button>().onClick.Invoke();
        // Hanoucca's picture is 4 pixels wide, and its sound is the Storage WAV: 8000 Hz × 0.002 s
        // = 16 samples, mono.
        Assert.True(EngineHost.RunUntil(() => picture.texture.width == 4 && sound.clip.samples == 16 && sound.clip.channels == 1, 5f));
        Assert.DoesNotContain(log, l => l.Contains("Exception"));
        Assert.Equal("Hanoucca", Scene.Get<TextMeshProUGUI>(loader, "title").text);
        Assert.True(Scene.Get<ImageFromURL>(loader, "imageDisplay").gameObject.activeSelf);
        Assert.True(Scene.Get<VideoFromURL>(loader, "videoPlayer").gameObject.activeSelf);
        Assert.True(Scene.Get<AudioFromURL>(loader, "audioPlayer").gameObject.activeSelf);
        // Hanoucca's introPDFURL is empty, so the link button hides, and its PDF button opens the
        // Storage download URL instead.
        Assert.False(Scene.Get<Button>(loader, "urlButton").gameObject.activeSelf);
        Scene.Get<Button>(loader, "pdfButton").onClick.Invoke();
        Assert.Contains("Application.OpenURL: " + pdf, log);
        // The list item's cover is loaded from the game's coverImage in Storage.
        Assert.True(EngineHost.RunUntil(() => list.GetChild(1).GetComponentInChildren<RawImage>().texture != null, 5f));
        list.GetChild(0).GetComponent<Button>().onClick.Invoke();
        Assert.True(EngineHost.RunUntil(() => picture.texture.width == 8 && sound.clip.length > 0.4f, 5f));

        // OldActualityHandler: its one item plays in the video frame, and its button opens the link.
        Assert.Equal("Découvre Safety Action", Scene.Get<TextMeshProUGUI>(old, "Title").text);
        // The old item's video id goes to the web view and makes up the YouTube watch URL that its
        // button opens.
        Assert.Contains(log, l => l.StartsWith("WebView load") && l.Contains("srzBcUt79sA"));
        Scene.Get<Button>(old, "goToUrl").onClick.Invoke();
        Assert.Contains("Application.OpenURL: https://www.youtube.com/watch?v=srzBcUt79sA", log);
    }

    [Fact]
    public void ANewsWithAFieldOrItsSoundMissingLeavesTheOtherNewsShown()
    {
        using var backend = Backend();
        SeedNewsCourse(backend);
        // Pourim has an empty description, no cover, media or PDF fields, and an audio id whose
        // file was never stored.
        FirebaseFirestore.DefaultInstance.Collection("Games").Document("news0").SetAsync(new Dictionary<string, object>
            { ["courseId"] = NewsCourse, ["name"] = "Pourim", ["introDescription"] = "", ["introAudio"] = Id("absent", "audio/mpeg") });
        GameObject root = Scene.Root("Menu");
        root.AddComponent<Canvas>();
        ActualityHandler handler = NewsPanels(root);
        ActualityLoader loader = Loader(root);
        root.SetActive(true);

        // The panels show Pourim without its sound; the list, which needs every field, leaves Pourim out.
        handler.CheckNews();
        var pages = Scene.Get<List<GameObject>>(handler, "panelsFromPool");
        Assert.True(EngineHost.RunUntil(() => pages.Count == 3 && !Scene.Get<GameObject>(handler, "loadingActuality").activeSelf, 5f));
        // The expected page order follows the document ids news0, news1 and news2, not gamesOrder.
        Assert.Equal(new[] { "Pourim", "Hanoucca", "Tou Bichvat" }, pages.Select(Title));
        Transform list = Scene.Get<GameObject>(loader, "actualityListContainer").transform;
        // Pourim is also not in the course's gamesOrder.
        Assert.Equal(new[] { "Tou Bichvat", "Hanoucca" }, Enumerable.Range(0, list.childCount).Select(i => list.GetChild(i).GetComponentInChildren<TextMeshProUGUI>().text));
    }

    [Fact]
    public void BannersRotateTheirItemsInDateOpenDetailsAndAddTheBirthdayNews()
    {
        using var backend = Backend();
        // The news banner image is served by the backend at the URL given in the item.
        backend.ServeFile("images/atelier.png", Png(), "image/png");
        backend.SetItems("news", News("Atelier bougies", "https://api.backend.example/images/atelier.png", -1, 1, "https://www.example.org/atelier"));
        // Both ads cover yesterday to tomorrow, so both take turns in their banner.
        backend.SetItems("pubs", Pub("Livres", -1, 1), Pub("Jeux", -1, 1));
        // Born eight years ago today, picked as a local date and read back from Firestore as its UTC time.
        DateTime born = DateTime.SpecifyKind(DateTime.UtcNow.Date.AddYears(-8), DateTimeKind.Local).ToUniversalTime();
        // The birthday is stored in Firestore's Timestamp text form, in UTC, for the child of the
        // session.
        Session.player = new Child { Firstname = "Noa", Birthday = "Timestamp: " + born.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'") };
        GameObject root = Scene.Root("Menu");
        LanguageManager language = MenuParts.Language(root);
        MenuParts.ErrorDialog(root);
        NewsHandler news = Banner<NewsHandler>(root, "news");
        PubHandler pubs = Banner<PubHandler>(root, "pubs");
        root.SetActive(true);

        var shown = new HashSet<string>();
        // Each frame records the ad text shown. The wait ends once the news banner shows its one
        // item and both ads have appeared at least once.
        Assert.True(EngineHost.RunUntil(() =>
        {
            shown.Add(Text(pubs));
            return Text(news) == "Atelier bougies" && shown.IsSupersetOf(new[] { "Livres", "Jeux" });
        }, 10f));
        ImageDownloader banner = Scene.Get<ImageDownloader>(news, "banner");
        Assert.True(EngineHost.RunUntil(() => banner.CurrentSprite != null, 5f));
        Scene.Get<Button>(news, "button").onClick.Invoke();
        Assert.True(Scene.Get<GameObject>(news, "detailsPanel").activeSelf);
        Assert.Equal("Atelier bougies", Scene.Get<TextMeshProUGUI>(news, "detailsTitleText").text);
        // The details date uses the date_from_to text filled with the item's start and end dates
        // as short dates.
        Assert.Equal(language.GetText("date_from_to", DateTime.Parse(Day(-1)).ToShortDateString(), DateTime.Parse(Day(1)).ToShortDateString()),
            Scene.Get<TextMeshProUGUI>(news, "detailsDateText").text);
        // The details image reuses the sprite already downloaded for the banner.
        Assert.Same(banner.CurrentSprite, Scene.Get<Image>(news, "detailsImage").sprite);
        Scene.Get<Button>(news, "openUrlButton").onClick.Invoke();
        Assert.Contains("Application.OpenURL: https://www.example.org/atelier", log);

        // Today is the birthday, so CheckBirthday shows the birthday object and adds a birthday
        // item that the banner shows next.
        news.CheckBirthday();
        Assert.True(Scene.Get<GameObject>(news, "birthdayObject").activeSelf);
        Assert.True(EngineHost.RunUntil(() => Text(news) == "Happy Birthday !", 5f));
        Scene.Get<Button>(news, "button").onClick.Invoke();
        Assert.Equal("Happy Birthday !", Scene.Get<TextMeshProUGUI>(news, "detailsTitleText").text);
        // The birthday item is dated today in UTC.
        Assert.Equal(DateTime.UtcNow.Date.ToShortDateString(), Scene.Get<TextMeshProUGUI>(news, "detailsDateText").text);
        Scene.Get<Button>(news, "openUrlButton").onClick.Invoke();
        Assert.Contains(log, l => l.StartsWith("Application.OpenURL: http://kefisrael.com/"));
    }

    [Fact]
    public void BannerKeepsOnlyTheItemsWhoseDatesIncludeNow()
    {
        using var backend = Backend();
        // Relative to today: -1..1 and 0..7 include today, while -5..-1 ended yesterday and 1..3
        // starts tomorrow. An item starting today is kept.
        backend.SetItems("pubs", Pub("En cours", -1, 1), Pub("Finie hier", -5, -1), Pub("Demain", 1, 3), Pub("Depuis ce matin", 0, 7));
        GameObject root = Scene.Root("Menu");
        MenuParts.Language(root);
        MenuParts.ErrorDialog(root);
        PubHandler pubs = Banner<PubHandler>(root, "pubs");
        root.SetActive(true);

        var shown = new HashSet<string>();
        // Runs a full eight seconds, recording every text the ad banner shows.
        EngineHost.RunUntil(() =>
        {
            shown.Add(Text(pubs));
            return false;
        }, 8f);
        // The empty text shown before the first item is dropped, and the rest is sorted so that
        // the check doesn't depend on the order of rotation.
        Assert.Equal(new[] { "Depuis ce matin", "En cours" }, shown.Where(t => t != "").OrderBy(t => t));
    }

    [Fact]
    public void BannerCallRetriedFromTheNetworkDialogThenSentAgainUntilAnswered()
    {
        using var backend = Backend();
        backend.SetItems("news", News("Atelier bougies", "", -1, 1, ""));
        backend.SetStatus("news", 500);
        // Port 1 on the local machine gets no answer, so the first call fails at the network
        // level.
        Servers.GameHostMap.Add(Servers.BackendServer.Host, "127.0.0.1:1");
        GameObject root = Scene.Root("Menu");
        LanguageManager language = MenuParts.Language(root);
        HttpResponseCodeHandler dialog = MenuParts.ErrorDialog(root);
        NewsHandler news = Banner<NewsHandler>(root, "news");
        root.SetActive(true);

        // No server answers: the network error dialog; its Retry sends the call again, now to the backend.
        GameObject errorPanel = Scene.Get<GameObject>(dialog, "errorPanel");
        Assert.True(EngineHost.RunUntil(() => errorPanel.activeSelf, 5f));
        Assert.Equal(language.GetText("network_error"), Scene.Get<TextMeshProUGUI>(dialog, "errorText").text);
        // The host now points to the backend, which still answers 500 until its status is changed.
        Servers.GameHostMap.Add(Servers.BackendServer.Host, backend.Address);
        Scene.Get<Button>(dialog, "retryButton").onClick.Invoke();

        // A code outside the list: the banner sends the call again by itself until it is answered.
        Assert.True(EngineHost.RunUntil(() => backend.Requests.Count > 0, 5f));
        backend.SetStatus("news", 200);
        Assert.True(EngineHost.RunUntil(() => Text(news) == "Atelier bougies", 5f));
        // At least the 500 answer and the 200 answer reached the backend.
        Assert.True(backend.Requests.Count >= 2);
        Assert.False(errorPanel.activeSelf);
    }

    // ---- J28 scene: the backend's news and ads, a banner per list ----

    private static Servers.BackendServer Backend()
    {
        // The caller disposes the server, and Dispose removes the host mapping.
        var backend = Servers.BackendServer.Start();
        Servers.GameHostMap.Add(Servers.BackendServer.Host, backend.Address);
        return backend;
    }

    /// <summary>Today plus days, as the backend writes its dates.</summary>
    private static string Day(int days) => DateTime.UtcNow.Date.AddDays(days).ToString("yyyy-MM-dd");

    /// <summary>
    /// An item in the backend's field names, dated from Day(from) to Day(to). The id is always 1.
    /// </summary>
    private static object News(string name, string image, int from, int to, string url) => new
    {
        id_actu = 1, name_actu = name, banniere_actu = image, date_debut_actu = Day(from), date_fin_actu = Day(to), url_actu = url
    };

    /// <summary>
    /// An ad with no banner image and no link, so only its name and dates matter.
    /// </summary>
    private static object Pub(string name, int from, int to) => new
    {
        id_pub = 1, name_pub = name, banniere_pub = "", date_debut_pub = Day(from), date_fin_pub = Day(to), url_pub = ""
    };

    /// <summary>
    /// The text the banner currently shows.
    /// </summary>
    private static string Text(AInfoElementHandler handler) => Scene.Get<TextMeshProUGUI>(handler, "txt").text;

    /// <summary>A banner that crosses its canvas in a second, its handler picking the next item at each
    /// journey's end; its list comes from a GET of path on the backend.</summary>
    private static T Banner<T>(GameObject root, string path) where T : AInfoElementHandler
    {
        GameObject canvas = Scene.Child(root, typeof(T).Name);
        GameObject banner = Scene.Child(canvas, "Banner");
        var moving = banner.AddComponent<MovingBanner>();
        Scene.Set(moving, "canvas", canvas.transform);
        // The banner doesn't start moving by itself, and each crossing takes one second.
        Scene.Set(moving, "auto", false);
        Scene.Set(moving, "timeOfTravel", 1f);
        GameObject image = Scene.Child(banner, "Image");
        image.AddComponent<Image>();
        T handler = Scene.Child<T>(canvas, "Handler");
        // The request counts only code 200 as success.
        Scene.Set(handler, "getRequest", MenuParts.Request(root, path, "GET", new HttpResponseCode { code = 200, isSuccess = true }));
        Scene.Set(handler, "banner", image.AddComponent<ImageDownloader>());
        Scene.Set(handler, "movingBanner", moving);
        // Each journey's end makes the handler show its next item, which gives the rotation that
        // the tests observe.
        Scene.Get<UnityEvent>(moving, "OnJourneyEnd").AddListener(handler.SelectElement);
        Scene.Fill(handler);
        // The details panel starts hidden, so the tests see the banner button open it.
        Scene.Get<GameObject>(handler, "detailsPanel").SetActive(false);
        return handler;
    }

    // ---- J27 scene: the news course in Firestore, its files in Storage, the news panels and the news list ----

    /// <summary>Two news games of the news course; Hanoucca has an image, a video, a PDF file and its WAV sound as
    /// introAudio in Storage, Tou Bichvat a wider image and an MP3 sound on the backend. Returns Hanoucca's PDF download URL.</summary>
    private static string SeedNewsCourse(Servers.BackendServer backend)
    {
        FirebaseFirestore db = FirebaseFirestore.DefaultInstance;
        // Hanoucca's image and an empty video file are local files that the game refers to by file
        // URI.
        string image = LocalFile("bougies.png", Png()), video = LocalFile("bougies.mp4", new byte[0]);
        Store("Images/cover1/image", Png());
        Store("Images/cover2/image", Png());
        Store("Audio/son1/audio", Wav());
        backend.ServeFile("news/arbre.mp3", MediaTests.Mp3(20), "audio/mpeg");
        // The PDF bytes are only the file header, which is enough for the download URL that
        // Hanoucca's PDF button opens.
        string pdf = Store("PDF/pdf1/pdf", Encoding.ASCII.GetBytes("%PDF-1.4\n"));
        db.Collection("Games").Document("news1").SetAsync(new Dictionary<string, object>
        {
            ["courseId"] = NewsCourse, ["name"] = "Hanoucca", ["introDescription"] = "Allume une bougie chaque soir",
            ["gameIsAvailableForKids"] = true, ["introPDFURL"] = "", ["coverImage"] = Id("cover1"),
            ["gameIntroMediaFiles"] = new List<object> { Media("image", image), Media("video", video) },
            ["introPDF"] = Id("pdf1", "application/pdf"), ["introAudio"] = Id("son1", "audio/wav")
        });
        db.Collection("Games").Document("news2").SetAsync(new Dictionary<string, object>
        {
            ["courseId"] = NewsCourse, ["name"] = "Tou Bichvat", ["introDescription"] = "Plante un arbre",
            ["gameIsAvailableForKids"] = true, ["introPDFURL"] = "https://www.example.org/arbres.pdf", ["coverImage"] = Id("cover2"),
            ["gameIntroMediaFiles"] = new List<object> { Media("image", LocalFile("arbre.png", Png(8))), Media("audio", "https://api.backend.example/news/arbre.mp3") },
            ["introPDF"] = null, ["introAudio"] = null
        });
        // CheckNews reads updatedAt, and an unchanged value loads nothing new. gamesOrder sets the
        // order of the news list.
        db.Collection("Courses").Document(NewsCourse).SetAsync(new Dictionary<string, object>
        {
            ["classroomId"] = NewsClass, ["updatedAt"] = new DateTime(2026, 12, 1, 9, 0, 0, DateTimeKind.Utc),
            ["gamesOrder"] = new List<object> { "news2", "news1" }
        });
        return pdf;
    }

    /// <summary>
    /// A file reference by id, with a MIME type when one is given.
    /// </summary>
    private static Dictionary<string, object> Id(string id, string type = null) =>
        type == null ? new Dictionary<string, object> { ["id"] = id } : new Dictionary<string, object> { ["id"] = id, ["type"] = type };

    private static Dictionary<string, object> Media(string type, string url) => new Dictionary<string, object> { ["type"] = type, ["url"] = url };

    /// <summary>
    /// Uploads the bytes and waits for it, then returns the file's download URL.
    /// </summary>
    private static string Store(string path, byte[] bytes)
    {
        StorageReference file = FirebaseStorage.DefaultInstance.GetReferenceFromUrl("gs://kids-app-prod.example/" + path);
        file.PutBytesAsync(bytes).Wait();
        return file.GetDownloadUrlAsync().Result.OriginalString;
    }

    private static string LocalFile(string name, byte[] bytes)
    {
        // The file goes under the scene's data path and is returned as an absolute file URI.
        string path = Path.Combine(Scene.DataPath, name);
        File.WriteAllBytes(path, bytes);
        return new Uri(path).AbsoluteUri;
    }

    /// <summary>
    /// A blank PNG 4 pixels high. Its width tells the news images apart: 8 for Tou Bichvat's image,
    /// 4 for the others.
    /// </summary>
    private static byte[] Png(int width = 4) => new Texture2D(width, 4).EncodeToPNG();

    /// <summary>Two milliseconds of silent 8 kHz 16-bit mono WAV.</summary>
    private static byte[] Wav() => Convert.FromBase64String("UklGRkQAAABXQVZFZm10IBAAAAABAAEAQB8AAIA+AAACABAAZGF0YSAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA==");

    private static string Title(GameObject page) => Scene.Get<TextMeshProUGUI>(page.GetComponent<ActualityPanel>(), "titleText").text;

    /// <summary>
    /// Single throws unless exactly one page has its canvas enabled, so this also checks that only
    /// one page is shown.
    /// </summary>
    private static string Page(List<GameObject> pages) => Title(pages.Single(p => p.GetComponent<Canvas>().enabled));

    private ActualityHandler NewsPanels(GameObject root)
    {
        ActualityHandler handler = Scene.Fill(Scene.Child<ActualityHandler>(root, "News"));
        // The tutorial panel is hidden so that it doesn't cover the news panel.
        Scene.Get<GameObject>(handler, "tutorialPanel").SetActive(false);
        Scene.Get<GameObject>(handler, "Actualitypanel").AddComponent<FadeEffect>();
        var pool = Scene.Child<SimpleObjectPool>(root, "NewsPanelPool");
        // The pool clones the prefab, which lives under the assets root, one clone per news page.
        pool.prefab = NewsPanelPrefab();
        Scene.Set(handler, "panelPool", pool);
        return handler;
    }

    /// <summary>The news panel prefab: its canvas off until the handler shows it, its sound bar and PDF
    /// button hidden until a news has them.</summary>
    private GameObject NewsPanelPrefab()
    {
        GameObject panel = Scene.Child(assets, "NewsPanel");
        panel.AddComponent<Canvas>().enabled = false;
        ActualityPanel view = Scene.Fill(panel.AddComponent<ActualityPanel>());
        GameObject image = Scene.Child(panel, "Image");
        image.AddComponent<Image>();
        Scene.Set(view, "imageDownloader", image.AddComponent<ImageDownloader>());
        Scene.Set(view, "videoHandler", Video(panel, false));
        GameObject sound = Scene.Child(panel, "Sound");
        AudioSource source = sound.AddComponent<AudioSource>();
        Scene.Set(view, "soundDownloader", sound.AddComponent<SoundDownloader>());
        Scene.Set(Scene.Get<SoundDownloader>(view, "soundDownloader"), "loadingBar", Scene.Fill(Scene.Child<LoadingBar>(panel, "Loading")));
        var bar = Scene.Child(panel, "SoundBar", false).AddComponent<SoundBar>();
        Scene.Set(bar, "audioSource", source);
        // The sound bar starts hidden and has clickOnStart set.
        Scene.Set(bar, "clickOnStart", true);
        Scene.Set(view, "soundBar", Scene.Fill(bar));
        Scene.Set(view, "pdfviewer", Scene.Child(panel, "Pdf", false).AddComponent<PdfViewer>());
        GameObject button = Scene.Child(assets, "MediaButton");
        button.AddComponent<Image>();
        button.AddComponent<Button>();
        var buttons = Scene.Child<SimpleObjectPool>(panel, "MediaButtonPool");
        // The media button prefab also sits under the assets root, and each page clones one button
        // per intro media file from it.
        buttons.prefab = button;
        Scene.Set(view, "mediaButtonPool", buttons);
        return panel;
    }

    private static VideoHandler Video(GameObject parent, bool active)
    {
        // The news panels pass false and keep their video view hidden. The old news handler passes
        // true.
        GameObject video = Scene.Child(parent, "Video", active);
        video.AddComponent<VideoPlayer>();
        return Scene.Fill(video.AddComponent<VideoHandler>());
    }

    /// <summary>The news list: its media views hidden until a news shows them.</summary>
    private ActualityLoader Loader(GameObject root)
    {
        GameObject news = Scene.Child(root, "NewsList");
        // Each list item has a title and a cover image, which the tests read by child component.
        GameObject item = Scene.Child(assets, "NewsListItem");
        item.AddComponent<Image>();
        item.AddComponent<Button>();
        Scene.Child<TextMeshProUGUI>(item, "Title");
        Scene.Child<RawImage>(item, "Cover");
        GameObject image = Scene.Child(news, "Image", false);
        Scene.Child<RawImage>(image, "Picture");
        GameObject video = Scene.Child(news, "Video", false);
        Scene.Child<VideoPlayer>(video, "Player");
        GameObject audio = Scene.Child(news, "Audio", false);
        Scene.Child<AudioSource>(audio, "Source");
        ActualityLoader loader = news.AddComponent<ActualityLoader>();
        Scene.Set(loader, "actualityListItemPrefab", item);
        // The image view is set without Scene.Fill, while the video and audio players are filled.
        Scene.Set(loader, "imageDisplay", image.AddComponent<ImageFromURL>());
        Scene.Set(loader, "videoPlayer", Scene.Fill(video.AddComponent<VideoFromURL>()));
        Scene.Set(loader, "audioPlayer", Scene.Fill(audio.AddComponent<AudioFromURL>()));
        return Scene.Fill(loader);
    }
}
