/*
 * Builds the kept core objects and the Menu scene by hand, then drives the main menu through its
 * music, date line, player name, quiz buttons, panels, cameras and quit calls. MenuScene.Core
 * creates the SceneSelector and LanguageManager that outlive scene loads, and MenuScene.Build
 * wires every serialized field of the menu parts, many of them private ones set by name through
 * Scene.Set. Each test resets the scene first, builds the core before the menu, and then runs
 * engine frames until the expected state shows. The quiz button path ends in a real load of the
 * Quiz scene, which the first test checks against BrowseScene.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>The kept managers (core) and the Menu scene, joined as the scenes join them.</summary>
public static class MenuScene
{
    /// <summary>
    /// The quiz locations in button order: button i gets Locations[i], animation Anims[i] and focus
    /// position 3 × (i + 1), so school is at x = 3 and synagogue at x = 12.
    /// </summary>
    public static readonly string[] Locations = { "school", "home", "youthMovement", "synagogue" };

    /// <summary>The DontDestroyOnLoad core: SceneSelector with its transition parts, and LanguageManager.</summary>
    public static SceneSelector Core()
    {
        GameObject core = Scene.Root("Core");
        core.AddComponent<DontDestroy>();
        var language = core.AddComponent<LanguageManager>();
        // The language list holds one element, French, which matches the French date checked in
        // the first test.
        Scene.Set(language, "langList", new LanguageList { languageElements = new List<LanguageElement> { new LanguageElement { key = "fr", name = "Français" } } });
        var blur = Scene.Fill(Scene.Child<Blur>(core, "Blur"));
        Scene.Set(blur, "blur", new Material());
        var selector = core.AddComponent<SceneSelector>();
        Scene.Set(selector, "core", core);
        Scene.Set(selector, "blur", blur);
        Scene.Set(selector, "exitDuration", 1f);
        Scene.Set(selector, "loadingPanel", Scene.Child(core, "LoadingPanel", false).AddComponent<FadeEffect>());
        Scene.Fill(selector);
        // The exit transition starts hidden, and the first test waits for it to be hidden again
        // after the Quiz scene has loaded.
        Scene.Get<GameObject>(selector, "exitTransition").SetActive(false);
        // The core is activated only after all its fields are set, so its components find them
        // filled when they start.
        core.SetActive(true);
        return selector;
    }

    /// <summary>A MusicManager with its mixer groups named after the tracks and one random track.</summary>
    public static MusicManager Music(GameObject parent)
    {
        // The mixer gets one group per track name, and the random list holds one clip of 40000
        // samples at 4000 Hz, which is ten seconds of mono audio.
        var music = Scene.Child<MusicManager>(parent, "Music");
        music.musicMixer = new AudioMixer();
        foreach (string track in new[] { "MenuPrincipal", "Maison", "Ecole", "GanIsrael", "Synagogue", "Quiz", "Random" })
            Scene.Get<List<AudioMixerGroup>>(music.musicMixer, "groups").Add(new AudioMixerGroup { name = track });
        Scene.Set(music, "backgroundMusic", music.gameObject.AddComponent<AudioSource>());
        Scene.Set(music, "randomMusics", new[] { AudioClip.Create("Random", 40000, 1, 4000, false) });
        return music;
    }

    /// <summary>
    /// Reads the private background source, whose clip name tells which track is playing.
    /// </summary>
    public static AudioSource Source(MusicManager music) => Scene.Get<AudioSource>(music, "backgroundMusic");

    /// <summary>
    /// Handles to the menu parts that the tests drive or check. Anims has one slot per entry of
    /// Locations.
    /// </summary>
    public sealed class Menu
    {
        public MainMenu Main;
        public MusicManager Music;
        public Camera Camera;
        public MenuCameraController CameraController;
        public ParallaxBackground Background;
        public ScrollCamera Scroll;
        public ZoomCamera Zoom;
        public FadeEffect Announcement;
        public GameObject LockPanel;
        public Animation[] Anims = new Animation[4];
    }

    public static Menu Build()
    {
        var m = new Menu();
        GameObject root = Scene.Root("Menu");
        m.Camera = Scene.Child<Camera>(root, "Camera");
        m.Camera.transform.position = new Vector3(0, 0, -10);
        m.CameraController = m.Camera.gameObject.AddComponent<MenuCameraController>();
        m.CameraController.outerLeft = Scene.Child<SpriteRenderer>(root, "OuterLeft");
        m.CameraController.outerRight = Scene.Child<SpriteRenderer>(root, "OuterRight");
        m.Background = Scene.Child<ParallaxBackground>(root, "Background");
        Scene.Set(m.Background, "cameraTransform", m.Camera.transform);
        // With an x multiplier of 0.5, a camera move to x = 3 puts the background at x = 1.5, as
        // the first test checks.
        Scene.Set(m.Background, "parallaxEffectMultiplier", new Vector2(0.5f, 0));
        m.Scroll = Scene.Child<ScrollCamera>(root, "Scroll");
        m.Scroll.controlledCamera = m.Camera;
        m.Zoom = Scene.Child<ZoomCamera>(root, "Zoom");
        Scene.Set(m.Zoom, "controlledCamera", m.Camera);
        m.Music = Music(root);

        FadeEffect mainPanel = Scene.Child<FadeEffect>(root, "MainMenuPanel");
        m.Announcement = Scene.Child(root, "Announcement", false).AddComponent<FadeEffect>();
        var panels = Scene.Child<PanelDictionnary>(root, "Panels");
        Scene.Set(panels, "panels", new List<FadeEffect> { mainPanel, m.Announcement });
        // The locker receives the camera controller, and its lock panel gets an Image and starts
        // hidden, so the tests can see it turn on.
        var locker = Scene.Fill(Scene.Child<PanelLocker>(root, "Locker"));
        Scene.Set(locker, "menuCameraController", m.CameraController);
        m.LockPanel = Scene.Get<GameObject>(locker, "lockPanel");
        m.LockPanel.AddComponent<Image>();
        m.LockPanel.SetActive(false);

        m.Main = Scene.Child<MainMenu>(root, "MainMenu");
        // MenuQuizButton is a non-public nested type, so the buttons are made by reflection, in an
        // array of that element type that the private field can take.
        Type buttonType = typeof(MainMenu).GetNestedType("MenuQuizButton", BindingFlags.NonPublic);
        Array buttons = Array.CreateInstance(buttonType, Locations.Length);
        for (int i = 0; i < Locations.Length; i++)
        {
            object button = Activator.CreateInstance(buttonType);
            m.Anims[i] = Scene.Child<Animation>(root, Locations[i]);
            Scene.Set(button, "name", Locations[i]);
            Scene.Set(button, "characterMovement", "walk");
            Scene.Set(button, "anim", m.Anims[i]);
            Scene.Set(button, "focusPos", 3f * (i + 1));
            // The lambda captures a per-iteration copy. Capturing i itself would make every button
            // call QuizButtonClick(4) once the loop has ended.
            int index = i;
            var clicked = new UnityEvent();
            clicked.AddListener(() => m.Main.QuizButtonClick(index));
            Scene.Set(button, "clickedEvent", clicked);
            buttons.SetValue(button, i);
        }
        Scene.Set(m.Main, "menuQuizButtons", buttons);
        Scene.Set(m.Main, "menuMusic", m.Music);
        Scene.Set(m.Main, "announcementPanel", m.Announcement);
        Scene.Set(m.Main, "mainMenu", mainPanel);
        Scene.Set(m.Main, "menuCameraController", m.CameraController);
        Scene.Set(m.Main, "characterController", Scene.Fill(Scene.Child<CharacterController>(root, "Character")));
        Scene.Set(m.Main, "locker", locker);
        Scene.Fill(m.Main);
        // The root is activated last, after the buttons and panels are wired.
        root.SetActive(true);
        return m;
    }

    public static TextMeshProUGUI Text(Component c, string field) => Scene.Get<TextMeshProUGUI>(c, field);
}

public class MenuTests
{
    /// <summary>
    /// xUnit makes a new instance for each test, so every test starts from a reset scene.
    /// </summary>
    public MenuTests()
    {
        Scene.Reset();
    }

    [Fact]
    public void MenuPlaysMusicShowsDatesAndNameAndALocationButtonLoadsQuiz()
    {
        // The Hebcal host is mapped to the local server for this test and unmapped in the finally
        // block.
        using var hebcal = Servers.HebcalServer.Start();
        Servers.GameHostMap.Add(Servers.HebcalServer.Host, hebcal.Address);
        // The current culture is saved and restored in finally, so a change made during the test
        // doesn't leak into other tests.
        CultureInfo culture = CultureInfo.CurrentCulture;
        try
        {
            Browse.SelectChild();
            SceneSelector selector = MenuScene.Core();
            MenuScene.Menu m = MenuScene.Build();
            // One engine step runs the components' start-up, which picks the menu track.
            EngineHost.Step();
            Assert.Equal("MenuPrincipal", MenuScene.Source(m.Music).clip.name);
            Assert.True(MenuScene.Source(m.Music).isPlaying);

            TextMeshProUGUI date = MenuScene.Text(m.Main, "allDateText");
            Assert.True(EngineHost.RunUntil(() => date.text != "", 10));
            DateTime now = DateTime.Now;
            var hebrew = new HebrewCalendar();
            // Expects the French Gregorian date, then " / " and the Hebrew day of the month, and
            // the Hebrew year at the end.
            Assert.StartsWith(now.ToString("dd' 'MMMM' 'yyyy", new CultureInfo("fr-FR")) + " / " + hebrew.GetDayOfMonth(now) + " ", date.text);
            Assert.EndsWith(" " + hebrew.GetYear(now), date.text);
            // The date request carries the Gregorian day as gy, gm and gd without zero padding.
            Assert.Contains(hebcal.Requests, r => r.Query.Contains("gy=" + now.Year + "&gm=" + now.Month + "&gd=" + now.Day));

            m.Main.Init();
            Assert.Equal("Léa", MenuScene.Text(m.Main, "playerNameText").text);
            Assert.True(m.CameraController.enabled);

            // Clicking location 0 stores "school", locks the panels and moves the camera to that
            // button's focus position, 3 × (0 + 1) = 3. The background then sits at 0.5 × 3 = 1.5.
            m.Main.MenuQuizButtonClick(0);
            Assert.Equal("school", PlayerPrefs.GetString("quiz_location"));
            Assert.True(m.LockPanel.activeSelf);
            Assert.True(EngineHost.RunUntil(() => Math.Abs(m.Camera.transform.position.x - 3f) < 1e-3f, 5));
            Assert.Equal(1.5f, m.Background.transform.position.x, 2);

            GameObject loading = Scene.Get<FadeEffect>(selector, "loadingPanel").gameObject;
            Assert.True(EngineHost.RunUntil(() => loading.activeSelf, 10));
            Assert.True(EngineHost.RunUntil(() => SceneManager.GetActiveScene().name == "Quiz", 5));
            // A destroyed Unity object compares as false, so this checks that the menu went away
            // with its scene.
            Assert.False(m.Main);
            Assert.True(EngineHost.RunUntil(() => !loading.activeSelf && !Scene.Get<GameObject>(selector, "exitTransition").activeSelf, 5));

            BrowseScene q = BrowseScene.Build();
            var language = ServiceLocator.GetService<LanguageManager>();
            // In the Quiz scene, the class name and the music come from the stored location:
            // school gives the q_Menu_school text and the Ecole track.
            Assert.True(EngineHost.RunUntil(() => MenuScene.Text(q.Manager, "baseClassNameDisplay").text == language.GetText("q_Menu_school"), 2));
            Assert.Equal("Ecole", MenuScene.Source(q.Music).clip.name);
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
            Servers.GameHostMap.Remove(Servers.HebcalServer.Host);
        }
    }

    [Fact]
    public void AnnouncementQuitButtonsCamerasAndFavouritesDoWhatTheySay()
    {
        var log = new List<string>();
        // Log lines are collected, because QuitGame is checked by the "Application.Quit" line that
        // appears in the log.
        Application.logMessageReceived += (text, trace, type) => log.Add(text);
        Browse.SelectChild();
        MenuScene.Core();
        MenuScene.Menu m = MenuScene.Build();
        EngineHost.Step();
        m.Main.Init();

        // Opening the announcement shows its panel, turns on the lock panel and disables camera
        // control.
        m.Main.AnnouncementClick();
        Assert.True(EngineHost.RunUntil(() => m.Announcement.gameObject.activeSelf, 1));
        Assert.True(m.LockPanel.activeSelf);
        Assert.False(m.CameraController.enabled);

        m.Main.QuitMainMenu();
        Assert.False(m.CameraController.enabled);
        Assert.DoesNotContain(m.Anims, a => a.isPlaying);
        m.Main.QuitGame();
        Assert.Contains("Application.Quit", log);

        // ZoomIn halves the orthographic size from 5 to 2.5, and ZoomOut brings it back to 5.
        m.Zoom.ZoomIn();
        Assert.Equal(2.5f, m.Camera.orthographicSize);
        m.Zoom.ZoomOut();
        Assert.Equal(5f, m.Camera.orthographicSize);
        // The scroll moves the camera after one step, ending at x = 1.5.
        m.Scroll.OnScroll(0.5f);
        EngineHost.Step();
        Assert.Equal(1.5f, m.Camera.transform.position.x, 3);

        // Favourites go to the home location and load the Quiz scene.
        m.Main.goToFavoris();
        Assert.Equal("home", PlayerPrefs.GetString("quiz_location"));
        Assert.True(EngineHost.RunUntil(() => SceneManager.GetActiveScene().name == "Quiz", 10));
    }
}
