/*
 * Drives the Quiz scene against Firestore and Storage data seeded for each test. Browse writes and
 * reads documents by slash path, uploads files and builds the session child. BrowseScene builds
 * the scene's object tree while it is inactive, wires QuizGameManager, its pools, panels,
 * backgrounds and unlock popup through Scene.Set, then activates the root. Each test seeds
 * organisations, classrooms, courses, games and answers, and opens the scene for a quiz_location.
 * It then walks class, course and quiz rows by polling EngineHost.RunUntil and checks rows,
 * percentages, coins and the stored documents. SelectChild must run before Build, which marks a
 * tutorial step on Session.player.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Firebase.Firestore;
using Firebase.Storage;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>Seeds the data the Quiz scene reads, through the Firestore and Storage calls the game makes.</summary>
public static class Browse
{
    /// <summary>
    /// Id of the child's Users document, the studentId of every answer, and this child's key in a
    /// classroom's students map.
    /// </summary>
    public const string Kid = "kid1";

    private static FirebaseFirestore Db => FirebaseFirestore.DefaultInstance;

    /// <summary>
    /// Splits at the last slash: Games/g1/Questions/q0 gives collection Games/g1/Questions and
    /// document q0. A path with no slash makes Substring(0, -1) throw.
    /// </summary>
    private static DocumentReference Ref(string path)
    {
        int cut = path.LastIndexOf('/');
        return Db.Collection(path.Substring(0, cut)).Document(path.Substring(cut + 1));
    }

    /// <summary>
    /// Blocks until written; SetAsync without merge replaces the whole document, and a repeated key
    /// throws in ToDictionary.
    /// </summary>
    public static void Doc(string path, params (string key, object value)[] fields) =>
        Ref(path).SetAsync(fields.ToDictionary(f => f.key, f => f.value)).Wait();

    /// <summary>
    /// Blocks on the snapshot and returns its stored fields as a dictionary.
    /// </summary>
    public static Dictionary<string, object> Read(string path) => Ref(path).GetSnapshotAsync().Result.ToDictionary();

    /// <summary>
    /// Throws KeyNotFoundException when the classroom has no students field, so tests that expect
    /// none check ContainsKey on Read instead.
    /// </summary>
    public static Dictionary<string, object> Students(string classroom) => (Dictionary<string, object>)Read("Classrooms/" + classroom)["students"];

    /// <summary>
    /// Builds a nested map value, such as a students map or a coverImage reference by id.
    /// </summary>
    public static Dictionary<string, object> Map(params (string key, object value)[] fields) => fields.ToDictionary(f => f.key, f => f.value);

    /// <summary>
    /// Reads a file from the Resources folder next to the test assembly.
    /// </summary>
    public static byte[] Resource(string path) => File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "Resources", path));

    /// <summary>
    /// Blocks until the bytes are stored at that Storage path.
    /// </summary>
    public static void Upload(string path, byte[] bytes) => FirebaseStorage.DefaultInstance.GetReference(path).PutBytesAsync(bytes).Wait();

    /// <summary>A game of a course with one question per points value; extra: one more field or null.</summary>
    public static void Game(string id, string course, string name, (string, object)? extra, params int[] points)
    {
        // The fifth field is extra, or an empty description when extra is null. Questions are
        // numbered from q0, so points 10, 10 gives q0 and q1 and a total of 20.
        Doc("Games/" + id, new[] { ("name", name), ("courseId", course), ("createdByUserId", "t"), ("introDescription", ""), extra ?? ("description", "") });
        for (int i = 0; i < points.Length; i++) Doc("Games/" + id + "/Questions/q" + i, ("points", points[i]));
    }

    /// <summary>
    /// Each call writes one answer document for Kid; several may point at the same game.
    /// </summary>
    public static void Answer(string id, string game, int point) => Doc("StudentAnswers/" + id, ("gameId", game), ("studentId", Kid), ("point", point));

    /// <summary>The child's Users document, read back and selected as AccountController does.</summary>
    public static Child SelectChild(int money = 300)
    {
        // The money argument sets the stored coins; playerInfo is stored as the JSON text of a new
        // PlayerInfo.
        Doc("Users/" + Kid, ("name", "Dupont"), ("firstName", "Léa"), ("birthday", new DateTime(2016, 5, 1, 0, 0, 0, DateTimeKind.Utc)),
            ("default_PI", true), ("email", "parent@example.com"), ("type", "student"), ("money", money),
            ("playerInfo", JsonUtility.ToJson(new PlayerInfo(null, ""))));
        // Fields are taken from the stored document rather than the literals, so they come back
        // through Firestore's types as the game reads them.
        Dictionary<string, object> d = Read("Users/" + Kid);
        Session.player = new Child
        {
            Id_joueur = Kid, Name = d["name"].ToString(), Firstname = d["firstName"].ToString(), Birthday = d["birthday"].ToString(),
            Default_PI = true, Email = d["email"].ToString(), Money = Convert.ToInt32(d["money"]), Infos_joueur = d["playerInfo"].ToString()
        };
        // infoPlayer is parsed from the stored JSON; later tutorial and unlock steps change this
        // object.
        Session.player.infoPlayer = JsonUtility.FromJson<PlayerInfo>(Session.player.Infos_joueur);
        return Session.player;
    }

    /// <summary>The active rows of a list.</summary>
    public static List<T> Rows<T>(Transform content) where T : Component =>
        Enumerable.Range(0, content.childCount).Select(i => content.GetChild(i)).Where(t => t.gameObject.activeSelf).Select(t => t.GetComponent<T>()).ToList();

    /// <summary>
    /// A row's label is the TextMeshPro text in its txt field.
    /// </summary>
    public static string Name(AMenuElement row) => Scene.Get<TextMeshProUGUI>(row, "txt").text;

    /// <summary>
    /// Clicks by invoking the row button's onClick listeners directly.
    /// </summary>
    public static void Click(AMenuElement row) => Scene.Get<Button>(row, "button").onClick.Invoke();
}

/// <summary>The Quiz scene: QuizGameManager with its panels, lists, pooled rows, backgrounds and unlock popup.</summary>
public sealed class BrowseScene
{
    public QuizGameManager Manager;
    public MusicManager Music;
    public FadeEffect ClassesPanel, CoursesPanel, QuizPanel;
    public GameObject ReportPanel, NoClass;
    public Transform Classes, Courses, Quizs, Reports;
    public UnlockQuiz Unlock;
    public ClassDisplaySwitcher Switcher;
    /// <summary>
    /// Index 0 holds the classes background, 1 the courses and 2 the quizzes; Build fills them.
    /// </summary>
    public Image[] Backgrounds = new Image[3];
    public Tutorial Tutorial;

    /// <summary>A panel whose rows sit four levels down (scroll view, viewport, content, grid).</summary>
    private static GameObject Panel(GameObject root, string name, out Transform content)
    {
        // Each level is named after the panel plus its depth, Classes0 to Classes3 for Classes,
        // and content ends on the deepest.
        GameObject panel = Scene.Child(root, name);
        content = panel.transform;
        for (int i = 0; i < 4; i++) content = Scene.Child(content.gameObject, name + i).transform;
        return panel;
    }

    private static T Element<T>(GameObject holder, LoadingBar bar) where T : AMenuElement
    {
        // The row is created under holder. Its img child gets an ImageDownloader, and its sound
        // child a SoundDownloader sharing the scene's loading bar. defaultSprite is a blank 2 by 2
        // sprite, set before Scene.Fill.
        T row = Scene.Child<T>(holder, typeof(T).Name);
        Scene.Set(row, "img", Scene.Child<Image>(row.gameObject, "img").gameObject.AddComponent<ImageDownloader>());
        var sound = Scene.Child<AudioSource>(row.gameObject, "sound").gameObject.AddComponent<SoundDownloader>();
        Scene.Set(sound, "loadingBar", bar);
        Scene.Set(row, "sound", sound);
        Scene.Set(row, "defaultSprite", Sprite.Create(new Texture2D(2, 2), new Rect(0, 0, 2, 2), Vector2.zero));
        return Scene.Fill(row);
    }

    private static SimpleObjectPool Pool(GameObject root, Component prefab)
    {
        // The pool object is named after the prefab plus Pool and is given the prefab's game
        // object.
        var pool = Scene.Child<SimpleObjectPool>(root, prefab.name + "Pool");
        pool.prefab = prefab.gameObject;
        return pool;
    }

    /// <summary>Builds the scene for the quiz_location set in PlayerPrefs; the child has seen the home tutorial.
    /// beforeStart: wires more of the scene before it starts.</summary>
    public static BrowseScene Build(Action<BrowseScene> beforeStart = null)
    {
        var s = new BrowseScene();
        GameObject root = Scene.Root("Quiz");
        GameObject prefabs = Scene.Root("Prefabs");
        s.Manager = Scene.Child<QuizGameManager>(root, "QuizGameManager");
        s.Music = MenuScene.Music(root);
        // Only the classes panel starts active; the courses, quizzes and report panels start
        // hidden.
        s.ClassesPanel = Panel(root, "Classes", out s.Classes).AddComponent<FadeEffect>();
        s.CoursesPanel = Panel(root, "Courses", out s.Courses).AddComponent<FadeEffect>();
        s.CoursesPanel.gameObject.SetActive(false);
        s.QuizPanel = Panel(root, "Quizs", out s.Quizs).AddComponent<FadeEffect>();
        s.QuizPanel.gameObject.SetActive(false);
        s.ReportPanel = Panel(root, "Report", out s.Reports);
        s.ReportPanel.SetActive(false);
        var bar = Scene.Fill(Scene.Child<LoadingBar>(root, "LoadingBar"));

        // The popup and both of its panels start inactive; unlocking tests expect TryUnlockQuiz to
        // show one of them.
        s.Unlock = Scene.Fill(Scene.Child<UnlockQuiz>(root, "Unlock"));
        Scene.Get<GameObject>(s.Unlock, "unlockPanel").SetActive(false);
        Scene.Get<GameObject>(s.Unlock, "notEnoughMoneyPanel").SetActive(false);
        s.Unlock.gameObject.SetActive(false);

        QuizElement quiz = Element<QuizElement>(prefabs, bar);
        // Gives the percentage object a Text child, which tests find through
        // GetComponentInChildren.
        Scene.Child<TextMeshProUGUI>(Scene.Get<GameObject>(quiz, "percentage"), "Text");
        Scene.Set(quiz, "starPool", Pool(root, Scene.Child(prefabs, "Star").transform));
        Scene.Set(quiz, "unlockQuiz", s.Unlock);

        // Transition from the classes panel to the courses panel, handed to the manager as
        // class_to_course.
        var transition = Scene.Child<TransitionEffect>(root, "ClassToCourse");
        Scene.Set(transition, "from", s.ClassesPanel);
        Scene.Set(transition, "to", s.CoursesPanel);
        var tutorial = s.Tutorial = Scene.Fill(Scene.Child<Tutorial>(root, "Tutorial"));
        Scene.Set(tutorial, "tutoID", "quiz_home");
        // Needs Session.player with infoPlayer set, as Browse.SelectChild leaves it.
        Session.player.infoPlayer.AddTutoStep("quiz_home");

        var m = s.Manager;
        Scene.Set(m, "backgroundMusic", s.Music);
        Scene.Set(m, "classesPanel", s.ClassesPanel);
        Scene.Set(m, "joinClassPanel", Scene.Child<FadeEffect>(root, "JoinClass"));
        Scene.Set(m, "classObjectPool", Pool(root, Element<ClassElement>(prefabs, bar)));
        Scene.Set(m, "classObjectsParent", s.Classes);
        Scene.Set(m, "courseObjectPool", Pool(root, Element<CourseElement>(prefabs, bar)));
        Scene.Set(m, "courseObjectsParent", s.Courses);
        Scene.Set(m, "quizObjectPool", Pool(root, quiz));
        Scene.Set(m, "quizObjectsParent", s.Quizs);
        Scene.Set(m, "quizPanel", s.QuizPanel);
        Scene.Set(m, "reportObjectPool", Pool(root, Scene.Fill(Scene.Child<ReportElement>(prefabs, "Report"))));
        Scene.Set(m, "reportObjectsParent", s.Reports);
        Scene.Set(m, "class_to_course", transition);
        Scene.Set(m, "loadingBar", bar);
        Scene.Set(m, "tutorial", tutorial);
        // Filled after every explicit Set; noClassText is read only afterwards.
        Scene.Fill(m);
        s.NoClass = Scene.Get<GameObject>(m, "noClassText");
        s.NoClass.AddComponent<TextMeshProUGUI>();

        var backgrounds = Scene.Child<BackgroundManager>(root, "Backgrounds");
        string[] fields = { "classeBackgrounds", "courseBackgrounds", "quizBackgrounds" };
        // Each background field gets a one-element array whose image is also kept in Backgrounds
        // for the tests.
        for (int i = 0; i < 3; i++) Scene.Set(backgrounds, fields[i], new[] { s.Backgrounds[i] = Scene.Child<Image>(root, fields[i]) });
        s.Switcher = Scene.Fill(Scene.Child<ClassDisplaySwitcher>(root, "Switcher"));

        // Runs while the root is still inactive, so extra wiring is in place before the scene's
        // components start.
        beforeStart?.Invoke(s);
        root.SetActive(true);
        return s;
    }

    public static BrowseScene Open(string location)
    {
        // Stored before Build so the scene it builds uses this location; tests pass school or
        // home.
        PlayerPrefs.SetString("quiz_location", location);
        MenuScene.Core();
        return Build();
    }
}

public class BrowseTests
{
    public BrowseTests()
    {
        // Every test starts with a fresh scene, the session child with 300 coins, and org1 as a
        // school organisation.
        Scene.Reset();
        Browse.SelectChild();
        Browse.Doc("Organisations/org1", ("type", "school"));
    }

    /// <summary>
    /// The join code is code- plus the id, and each listed student maps to the string student.
    /// </summary>
    private static void SchoolClass(string id, string name, params string[] students) =>
        Browse.Doc("Classrooms/" + id, ("name", name), ("organisationId", "org1"), ("password", "code-" + id),
            ("students", students.ToDictionary(k => k, k => (object)"student")));

    /// <summary>
    /// Class and course rows map to their lists; any other row type reads the quiz list.
    /// </summary>
    private static List<T> Rows<T>(BrowseScene s) where T : AMenuElement =>
        Browse.Rows<T>(typeof(T) == typeof(ClassElement) ? s.Classes : typeof(T) == typeof(CourseElement) ? s.Courses : s.Quizs);

    /// <summary>Clicks the class, then the course, named, and gives the quiz rows.</summary>
    private static List<QuizElement> OpenCourse(BrowseScene s, string className, string courseName)
    {
        // Each step waits up to 3 seconds for its row before clicking it.
        Assert.True(EngineHost.RunUntil(() => Rows<ClassElement>(s).Any(r => Browse.Name(r) == className), 3));
        Browse.Click(Rows<ClassElement>(s).First(r => Browse.Name(r) == className));
        Assert.True(EngineHost.RunUntil(() => Rows<CourseElement>(s).Any(r => Browse.Name(r) == courseName), 3));
        Browse.Click(Rows<CourseElement>(s).First(r => Browse.Name(r) == courseName));
        Assert.True(EngineHost.RunUntil(() => s.QuizPanel.gameObject.activeSelf && Rows<QuizElement>(s).Count > 0, 3));
        return Rows<QuizElement>(s);
    }

    [Fact]
    public void BrowsingListsTheChildsClassesCoursesAndQuizzesWithCoverSoundAndStars()
    {
        // Files are stored under paths built from the ids cover1 and sound1, which the documents
        // reference.
        Browse.Upload("Images/cover1/image", Browse.Resource("img/quiz/background/school_quiz.png"));
        Browse.Upload("Audio/sound1/audio", Browse.Resource("Music/Ecole.wav"));
        var cover = ("coverImage", (object)Browse.Map(("id", "cover1")));
        // Only c1 lists Kid among its students; c2 has another child and c3 has no students field,
        // so a single class row is expected.
        Browse.Doc("Classrooms/c1", ("name", "CE1"), ("organisationId", "org1"), ("students", Browse.Map((Browse.Kid, "student"))), cover,
            ("audioFile", Browse.Map(("id", "sound1"), ("type", "audio/wav"))));
        SchoolClass("c2", "Others", "other");
        Browse.Doc("Classrooms/c3", ("name", "NoStudents"), ("organisationId", "org1"));
        Browse.Doc("Courses/k1", ("name", "Maths"), ("classroomId", "c1"));
        // Two questions of 10 give 20 points; with answers of 15 and 5, 75 % is the higher answer
        // over the total.
        Browse.Game("g1", "k1", "Additions", cover, 10, 10);
        Browse.Answer("a1", "g1", 15);
        Browse.Answer("a2", "g1", 5);

        BrowseScene s = BrowseScene.Open("school");
        Assert.True(EngineHost.RunUntil(() => Rows<ClassElement>(s).Count > 0, 3));
        ClassElement row = Assert.Single(Rows<ClassElement>(s));
        Assert.True(EngineHost.RunUntil(() => Scene.Get<SoundDownloader>(row, "sound").CurrentClip != null && Scene.Get<ImageDownloader>(row, "img").CurrentSprite != null, 3));
        Assert.True(Scene.Get<Button>(row, "soundButton").gameObject.activeSelf);
        Assert.Equal(1, Scene.Get<ImageDownloader>(row, "img").CurrentSprite.texture.width);
        Assert.Equal("school_classe", s.Backgrounds[0].sprite.name);

        QuizElement quiz = Assert.Single(OpenCourse(s, "CE1", "Maths"));
        Assert.Equal("CE1 - Maths", MenuScene.Text(s.Manager, "selectedCourseNameDisplay").text);
        Assert.Equal("Additions", Browse.Name(quiz));
        TextMeshProUGUI percent = Scene.Get<GameObject>(quiz, "percentage").GetComponentInChildren<TextMeshProUGUI>();
        Assert.True(EngineHost.RunUntil(() => percent.text == "75 %", 2));
        Assert.Equal(3, Browse.Rows<Transform>(Scene.Get<GameObject>(quiz, "starContainer").transform).Count);
        Assert.False(Scene.Get<Button>(quiz, "lockQuiz").gameObject.activeSelf);

        // Switching the display sets the grid to one column and stores 1 under panelschool.
        Scene.Get<Button>(s.Switcher, "button").onClick.Invoke();
        Assert.Equal(1, Scene.Get<GridLayoutGroup>(s.Switcher, "layout").constraintCount);
        Assert.Equal(1, PlayerPrefs.GetInt("panelschool"));

        // Quitting the quiz is expected to play the Ecole track; going back must load Menu within
        // 10 seconds.
        s.Manager.QuitQuiz();
        Assert.Equal("Ecole", MenuScene.Source(s.Music).clip.name);
        s.Manager.BackToMenu();
        Assert.True(EngineHost.RunUntil(() => SceneManager.GetActiveScene().name == "Menu", 10));
    }

    [Fact]
    public void ACodeOfExactlyOneClassJoinsItAndLeavingRemovesTheChild()
    {
        // c1 is joined with code-c1; c2 and c3 share one password.
        SchoolClass("c1", "CE1", "other");
        Browse.Doc("Classrooms/c2", ("name", "A"), ("organisationId", "org1"), ("password", "shared"));
        Browse.Doc("Classrooms/c3", ("name", "B"), ("organisationId", "org1"), ("password", "shared"));
        BrowseScene s = BrowseScene.Open("school");
        Assert.True(EngineHost.RunUntil(() => s.NoClass.activeSelf, 3));
        TMP_InputField code = Scene.Get<TMP_InputField>(s.Manager, "codeInputfield");
        // wrong matches no classroom and shared matches two, so neither joins; the no-class text
        // stays and no students field is created.
        foreach (string wrong in new[] { "wrong", "shared" })
        {
            code.text = wrong;
            s.Manager.JoinClass();
            Assert.True(EngineHost.RunUntil(() => s.NoClass.activeSelf, 3));
        }
        Assert.DoesNotContain(Browse.Kid, Browse.Students("c1").Keys);
        Assert.False(Browse.Read("Classrooms/c2").ContainsKey("students") || Browse.Read("Classrooms/c3").ContainsKey("students"));

        code.text = "code-c1";
        s.Manager.JoinClass();
        Assert.True(EngineHost.RunUntil(() => Rows<ClassElement>(s).Count == 1, 3));
        Assert.Equal(new[] { Browse.Kid, "other" }, Browse.Students("c1").Keys.OrderBy(k => k));

        // The class is clicked first so LeaveCurrentClass has a current class; only Kid is removed
        // from its students.
        Browse.Click(Rows<ClassElement>(s)[0]);
        s.Manager.LeaveCurrentClass();
        Assert.True(EngineHost.RunUntil(() => Rows<ClassElement>(s).Count == 0 && s.NoClass.activeSelf, 3));
        Assert.Equal(new[] { "other" }, Browse.Students("c1").Keys);
    }

    [Fact]
    public void AtHomeTheChildJoinsTheClassesOfItsOrganisationByItself()
    {
        // org2 is a home organisation; c3 belongs to the school org1 even though Kid is enrolled
        // there.
        Browse.Doc("Organisations/org2", ("type", "home"));
        Browse.Doc("Classrooms/c1", ("name", "Family"), ("organisationId", "org2"));
        Browse.Doc("Classrooms/c2", ("name", "Cousins"), ("organisationId", "org2"), ("students", Browse.Map(("other", "student"))));
        SchoolClass("c3", "School", Browse.Kid);
        BrowseScene s = BrowseScene.Open("home");
        Assert.True(EngineHost.RunUntil(() => Rows<ClassElement>(s).Count > 0, 3));
        // Only org2's classes are listed, Family then Cousins, and Kid is added to both while c2
        // keeps its other student.
        Assert.Equal(new[] { "Family", "Cousins" }, Rows<ClassElement>(s).Select(Browse.Name));
        Assert.Contains(Browse.Kid, Browse.Students("c1").Keys);
        Assert.Equal(new[] { Browse.Kid, "other" }, Browse.Students("c2").Keys.OrderBy(k => k));
        Assert.Equal("Maison", MenuScene.Source(s.Music).clip.name);
    }

    [Fact]
    public void CoursesAndGamesMarkedHiddenForChildrenAreLeftOut()
    {
        SchoolClass("c1", "CE1", Browse.Kid);
        Browse.Doc("Courses/k1", ("name", "Maths"), ("classroomId", "c1"));
        // A course or game without the visibility flag is shown; only an explicit false hides it.
        Browse.Doc("Courses/k2", ("name", "Hebrew"), ("classroomId", "c1"), ("kidsCanSeeCourseInClassroom", true));
        Browse.Doc("Courses/k3", ("name", "Secret"), ("classroomId", "c1"), ("kidsCanSeeCourseInClassroom", false));
        Browse.Game("g1", "k1", "NoFlag", null, 10);
        Browse.Game("g2", "k1", "Shown", ("gameIsAvailableForKids", true), 10);
        Browse.Game("g3", "k1", "Hidden", ("gameIsAvailableForKids", false), 10);
        BrowseScene s = BrowseScene.Open("school");

        List<QuizElement> quizs = OpenCourse(s, "CE1", "Maths");
        Assert.Equal(new[] { "Maths", "Hebrew" }, Rows<CourseElement>(s).Select(Browse.Name));
        Assert.Equal(new[] { "NoFlag", "Shown" }, quizs.Select(Browse.Name));
    }

    [Fact]
    public void UnlockingAPricedQuizTakesItsPriceSavesItAndHidesTheLock()
    {
        SchoolClass("c1", "CE1", Browse.Kid);
        Browse.Doc("Courses/k1", ("name", "Maths"), ("classroomId", "c1"));
        // level2 costs 50 and level4 costs 500, as EachPriceTierCostsItsCoins checks, against the
        // 300 coins the constructor gives.
        Browse.Game("g1", "k1", "Cheap", ("pricingCategory", "level2"), 10);
        Browse.Game("g2", "k1", "Dear", ("pricingCategory", "level4"), 10);
        BrowseScene s = BrowseScene.Open("school");
        List<QuizElement> quizs = OpenCourse(s, "CE1", "Maths");
        Assert.All(quizs, q => Assert.True(Scene.Get<Button>(q, "lockQuiz").gameObject.activeSelf));
        GameObject unlockPanel = Scene.Get<GameObject>(s.Unlock, "unlockPanel");

        // 300 - 50 leaves 250 on the session child and, within a second, in the stored Users
        // document, whose playerInfo lists g1.
        quizs[0].TryUnlockQuiz();
        Assert.True(unlockPanel.activeInHierarchy);
        Assert.Equal("50", MenuScene.Text(s.Unlock, "textCostMoney").text);
        Assert.Equal("300", MenuScene.Text(s.Unlock, "textRemainingMoney").text);
        s.Unlock.Unlock();
        Assert.Equal(250, Session.player.Money);
        Assert.False(Scene.Get<Button>(quizs[0], "lockQuiz").gameObject.activeSelf);
        Assert.True(EngineHost.RunUntil(() => Convert.ToInt32(Browse.Read("Users/" + Browse.Kid)["money"]) == 250, 1));
        Assert.Equal(new[] { "g1" }, JsonUtility.FromJson<PlayerInfo>(Browse.Read("Users/" + Browse.Kid)["playerInfo"].ToString()).unlockedQuizs);

        unlockPanel.SetActive(false);
        // 250 coins are short of 500, so the not-enough panel opens instead, and Unlock then
        // changes neither money nor the unlocked list.
        quizs[1].TryUnlockQuiz();
        Assert.True(Scene.Get<GameObject>(s.Unlock, "notEnoughMoneyPanel").activeInHierarchy);
        Assert.False(unlockPanel.activeSelf);
        s.Unlock.Unlock();
        Assert.Equal(250, Session.player.Money);
        Assert.Equal(new[] { "g1" }, Session.player.infoPlayer.unlockedQuizs);
        Assert.True(Scene.Get<Button>(quizs[1], "lockQuiz").gameObject.activeSelf);

        // The popup is closed and coins raised to 500, exactly the price, which is enough to open
        // the unlock panel.
        s.Unlock.gameObject.SetActive(false);
        Session.player.Money = 500;
        quizs[1].TryUnlockQuiz();
        Assert.True(unlockPanel.activeInHierarchy);
        Assert.False(Scene.Get<GameObject>(s.Unlock, "notEnoughMoneyPanel").activeSelf);
    }

    [Fact]
    public void EachPriceTierCostsItsCoins()
    {
        GameObject root = Scene.Root();
        var unlock = Scene.Fill(Scene.Child<UnlockQuiz>(root, "Unlock"));
        var cover = Scene.Child<Image>(root, "Cover");
        root.SetActive(true);
        GameObject notEnough = Scene.Get<GameObject>(unlock, "notEnoughMoneyPanel");
        // Tier prices in coins, from level1 to level5.
        var tiers = new[] { ("level1", 10), ("level2", 50), ("level3", 200), ("level4", 500), ("level5", 2500) };
        foreach (var (tier, price) in tiers)
        {
            // Cleared each round so the check below sees this round's activation and not the
            // previous one.
            notEnough.SetActive(false);
            Session.player.Money = price - 1;
            // One coin short must show the not-enough panel; exactly the price unlocks and leaves
            // zero. The three strings are all the tier name, so unlockedQuizs ends up as the five
            // tier names in order.
            unlock.TryUnlock(tier, tier, tier, cover, () => { });
            Assert.True(notEnough.activeSelf, tier);
            Session.player.Money = price;
            unlock.TryUnlock(tier, tier, tier, cover, () => { });
            unlock.Unlock();
            Assert.Equal(0, Session.player.Money);
        }
        Assert.Equal(tiers.Select(t => t.Item1), Session.player.infoPlayer.unlockedQuizs);
    }

    [Fact]
    public void ReportsShowPerQuizAndPerCoursePercentagesFromStudentAnswers()
    {
        SchoolClass("c1", "CE1", Browse.Kid);
        Browse.Doc("Courses/k1", ("name", "Maths"), ("classroomId", "c1"));
        Browse.Doc("Courses/k2", ("name", "Hebrew"), ("classroomId", "c1"));
        // Maths has g1 worth 20 points and g3 worth 10; Hebrew has g4 and no answers.
        Browse.Game("g1", "k1", "Additions", null, 10, 10);
        Browse.Game("g3", "k1", "Subtractions", null, 10);
        Browse.Game("g4", "k2", "Letters", null, 10);
        Browse.Answer("a1", "g1", 15);
        Browse.Answer("a2", "g1", 5);
        Browse.Answer("a3", "g3", 5);
        BrowseScene s = BrowseScene.Open("school");
        OpenCourse(s, "CE1", "Maths");
        Func<string> report = () => string.Join(", ", Browse.Rows<ReportElement>(s.Reports)
            .Select(r => MenuScene.Text(r, "quizName").text + ":" + MenuScene.Text(r, "percentage").text));

        s.Manager.ShowCourseReport();
        // Additions: 15 of 20 is 75 %; Subtractions: 5 of 10 is 50 %.
        Assert.True(EngineHost.RunUntil(() => report() == "Additions:75 %, Subtractions:50 %", 3), report());
        Assert.True(s.ReportPanel.activeSelf);
        // The child's name then first name, as SelectChild stored them.
        Assert.Equal("Dupont Léa", MenuScene.Text(s.Manager, "childName").text);
        Assert.Equal("Cours : Maths", MenuScene.Text(s.Manager, "courseName").text);

        s.Manager.ShowClassReport();
        // Maths gets the mean of its quizzes, (75 + 50) / 2 = 62.5 shown as 62 %, and Hebrew, with
        // no answers, an empty percentage.
        Assert.True(EngineHost.RunUntil(() => report() == "Maths:62 %, Hebrew:", 3), report());
        Assert.Equal("Classe : CE1", MenuScene.Text(s.Manager, "courseName").text);
    }
}
