/*
 * These tests drive the quiz scene end to end, the way a child would play it, and check what it
 * shows and what it writes to Firestore. Each test first builds a QuizScene, which creates the
 * Unity objects under an inactive root, sets their fields by reflection and then activates the
 * root. Then it signs in a child, seeds a game with SeedQuiz and calls Play. From there it steps
 * through the state machine by pressing buttons and by pumping the engine with Run until a state
 * or value appears. SignInChild and SeedQuiz must come before Play, because Play reads the
 * course's quizzes and the selected child.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Firebase.Firestore;
using Firebase.Storage;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using Xunit;
using static QuizScene;

/// <summary>
/// xUnit builds a new instance for each fact, so the constructor's reset runs before every test.
/// </summary>
public class QuizTests
{
    public QuizTests()
    {
        // Clears engine objects, the data folder and Session, then sets FirebaseSetup's auth, db
        // and storage handles as if the Boot scene had run.
        Scene.Reset();
    }

    /// <summary>
    /// Both questions have a 30-second countdown. In the first, the correct answer is at index 0
    /// and the question is worth 3 points. In the second, the correct answer is at index 1 and it
    /// is worth 2 points, so Choose(0) answers the first right and the second wrong.
    /// </summary>
    private static List<Dictionary<string, object>> TwoChoices() => new List<Dictionary<string, object>>
    {
        Question("multiple", "Quel animal miaule ?", 3, 30, Answer("Le chat", true), Answer("Le chien", false)),
        Question("multiple", "Quel animal aboie ?", 2, 30, Answer("Le chat", false), Answer("Le chien", true)),
    };

    [Fact]
    public void J20_PlayingAQuizGoesThroughEachQuestionAndPaysCoinsOnTheFirstPlay()
    {
        var quiz = new QuizScene();
        Child child = quiz.SignInChild(money: 100);
        SeedQuiz("g1", TwoChoices());

        quiz.Play("g1");
        // The title comes from SeedQuiz, which names the game "Quiz " plus its id.
        Assert.Equal("Quiz g1", quiz.Text(quiz.intro, "titleText"));
        Assert.True(Run(() => quiz.Current == quiz.input));
        Assert.Equal("Quel animal miaule ?", quiz.Statement(quiz.classic));
        Assert.Equal("1/2", quiz.Text(quiz.classic, "quizProgressText"));
        // The predicate never holds, so the engine runs for the full 5 seconds and the 30-second
        // timer drops to 25.
        Run(() => false, 5f);
        Assert.Equal("25", quiz.Text(quiz.classic, "timerText"));

        quiz.Choose(0);
        quiz.Submit(quiz.classic);
        Assert.True(Run(() => quiz.Current == quiz.feedback));
        Assert.Equal("True", quiz.Verdict());
        // On a first play the 3 points are shown as 30, and that 30 is what lands in the Users
        // document: 100 + 30 = 130.
        Assert.Equal("30 pts", quiz.Points);
        Assert.Equal("Bravo", quiz.Text(quiz.explanation, "feedbackDisplayText"));
        Assert.True(Run(() => UsersMoney(child) == 130));
        Assert.Equal(130, child.Money);
        // The StudentAnswers document keeps the question's raw 3 points, not the 30 that was paid.
        Assert.True(Run(() => StudentAnswers("g1", child).Single().ToDictionary().TryGetValue("point", out object p) && (long)p == 3));

        quiz.Next();
        Assert.True(Run(() => quiz.Current == quiz.input));
        Assert.Equal("Quel animal aboie ?", quiz.Statement(quiz.classic));
        // Index 0 is "Le chat", which is wrong for the second question, so no money is added.
        quiz.Choose(0);
        quiz.Submit(quiz.classic);
        Assert.Equal("False", quiz.Verdict());
        quiz.Next();

        Assert.True(Run(() => quiz.Current == quiz.end));
        Assert.Equal(quiz.language.GetText("end_score") + " 1/2", quiz.Text(quiz.end, "scoreDisplayText"));
        Assert.Equal(quiz.language.GetText("end_points") + " 30 points", quiz.Text(quiz.end, "pointsDisplayText"));
        Assert.Equal(quiz.language.GetText("end_money") + " 30", quiz.Text(quiz.end, "moneysDisplayText"));
        // The end screen's star pool holds three children after a one-out-of-two run with 30
        // points.
        Assert.Equal(3, Scene.Get<Star>(quiz.end, "star").transform.childCount);
        Assert.Equal(130, UsersMoney(child));
    }

    [Fact]
    public void AReplayPaysThePointsOnceAndATimedOutQuestionCountsAsWrong()
    {
        // The child starts with no money, so the final 33 is the sum of the two plays alone.
        var quiz = new QuizScene();
        Child child = quiz.SignInChild(money: 0);
        SeedQuiz("g1", TwoChoices());
        for (int play = 1; play <= 2; play++)
        {
            // Sets the QuizElement's parent panel active again before each play.
            Scene.Get<FadeEffect>(quiz.qgm, "quizPanel").gameObject.SetActive(true);
            quiz.Play("g1");
            Assert.True(Run(() => quiz.Current == quiz.input));
            quiz.Choose(0);
            quiz.Submit(quiz.classic);
            Assert.Equal("True", quiz.Verdict());
            // The first play pays 30 for the 3-point question; the replay shows and pays only 3.
            Assert.Equal(play == 1 ? "30 pts" : "3 pts", quiz.Points);
            quiz.Next();
            Assert.True(Run(() => quiz.Current == quiz.input));
            quiz.Choose(0);
            // Nothing is submitted. Waiting up to 35 seconds lets the 30-second countdown run out,
            // so the timer reads 0 and the answer counts as wrong.
            Assert.Equal("False", quiz.Verdict(35f));
            Assert.Equal("0", quiz.Text(quiz.classic, "timerText"));
            quiz.Next();
            Assert.True(Run(() => quiz.Current == quiz.end));
            // The end screen shows 30 points on both plays, while the money paid differs.
            Assert.Equal(quiz.language.GetText("end_points") + " 30 points", quiz.Text(quiz.end, "pointsDisplayText"));
        }
        // The total is 0 + 30 + 3 = 33, both on the child object and in Firestore.
        Assert.Equal(33, child.Money);
        Assert.True(Run(() => UsersMoney(child) == 33));
        // Two plays still leave a single StudentAnswers document, with 3 points.
        Assert.Equal(3L, StudentAnswers("g1", child).Single().ToDictionary()["point"]);
    }

    [Fact]
    public void AQuizWhoseIntroSoundAndFeedbackPictureAreMissingFromStorageStillStarts()
    {
        var quiz = new QuizScene();
        quiz.SignInChild();
        // No file is ever stored under the id "gone" in Firebase Storage, so any download of it
        // fails.
        var gone = new Dictionary<string, object> { { "id", "gone" }, { "type", "audio/mpeg" } };
        List<Dictionary<string, object>> questions = TwoChoices();
        ((Dictionary<string, object>)((List<object>)questions[0]["feedbacks"])[0])["media"] = new Dictionary<string, object> { { "id", "gone" }, { "type", "image/png" } };
        SeedQuiz("g1", questions);
        // Adds an intro sound that cannot be downloaded to the already seeded game document.
        FirebaseFirestore.DefaultInstance.Collection("Games").Document("g1").UpdateAsync(new Dictionary<string, object> { { "introAudio", gone } }).Wait();
        quiz.Play("g1");
        quiz.Choose(0);
        quiz.Submit(quiz.classic);
        Assert.Equal("True", quiz.Verdict());
        Assert.Equal("Bravo", quiz.Text(quiz.explanation, "feedbackDisplayText"));
    }

    [Fact]
    public void UnpublishedAndUnknownQuestionsAreLeftOutAndTheOthersFollowTheGameOrder()
    {
        var quiz = new QuizScene();
        quiz.SignInChild();
        // This question becomes q2 and is flagged as unpublished.
        var hidden = Question("multiple", "Deux", 2, 30, Answer("Oui", true));
        hidden["publishQuestionInGame"] = false;
        // The questions are q1 "Un", q2 (hidden), q3 "Trois" of type "video", which has no handler
        // in QuizController's type map, and q4 "Quatre". With order q4, q2, q1, q3 and q2 and q3
        // dropped, only "Quatre" and then "Un" are asked.
        SeedQuiz("g1", new[] { Question("multiple", "Un", 1, 30, Answer("Oui", true)), hidden,
            Question("video", "Trois", 3, 30), Question("multiple", "Quatre", 4, 30, Answer("Oui", true)) }, order: new[] { "q4", "q2", "q1", "q3" });
        quiz.Play("g1");
        // On a first play the points are shown ten times over: 4 becomes 40 and 1 becomes 10.
        foreach (var (statement, points) in new[] { ("Quatre", "40 pts"), ("Un", "10 pts") })
        {
            Assert.True(Run(() => quiz.Current == quiz.input));
            Assert.Equal(statement, quiz.Statement(quiz.classic));
            quiz.Choose(0);
            quiz.Submit(quiz.classic);
            Assert.Equal("True", quiz.Verdict());
            Assert.Equal(points, quiz.Points);
            quiz.Next();
        }
        Assert.True(Run(() => quiz.Current == quiz.end));
        Assert.Equal(quiz.language.GetText("end_score") + " 2/2", quiz.Text(quiz.end, "scoreDisplayText"));
    }

    [Fact]
    public void ARandomQuizAsksEachQuestionOnceInSomeOrder()
    {
        var quiz = new QuizScene();
        quiz.SignInChild();
        string[] statements = { "A", "B", "C", "D" };
        // The game is random and its order lists only q4, yet all four questions must still be
        // asked exactly once.
        SeedQuiz("g1", statements.Select(s => Question("multiple", s, 1, 30, Answer("Oui", true))).ToList(), random: true, order: new[] { "q4" });
        quiz.Play("g1");
        var asked = new List<string>();
        for (int i = 1; i <= statements.Length; i++)
        {
            Assert.True(Run(() => quiz.Current == quiz.input));
            asked.Add(quiz.Statement(quiz.classic));
            Assert.Equal(i + "/4", quiz.Text(quiz.classic, "quizProgressText"));
            // Submits without choosing; the verdict is fetched only to wait for the explanation
            // state.
            quiz.Submit(quiz.classic);
            quiz.Verdict();
            quiz.Next();
        }
        Assert.True(Run(() => quiz.Current == quiz.end));
        Assert.Equal(statements, asked.OrderBy(s => s));
    }

    [Fact]
    public void WhenPlayTimeRunsOutTheQuizStopsUnlessTheChildMayFinishIt()
    {
        var quiz = new QuizScene();
        // Gives the child 20 seconds of play time, shorter than the 25 seconds the test waits
        // below.
        quiz.SignInChild(playSeconds: 20);
        SeedQuiz("g1", TwoChoices());
        quiz.Play("g1");
        // The gate's button that lets the child finish is expected to be visible as soon as the
        // quiz starts.
        var allowEnd = Scene.Get<Button>(quiz.gate, "conditionButton");
        Assert.True(allowEnd.gameObject.activeSelf);
        quiz.Submit(quiz.classic);
        quiz.Verdict();
        // Runs the engine past the 20-second play time while the child stays on the explanation.
        Run(() => false, 25f);

        // Once the time is up, Next does not leave the explanation. Instead the time-out panel
        // opens.
        quiz.Next();
        Run(() => false, 1f);
        Assert.Equal(quiz.explanation, quiz.Current);
        Assert.True(Scene.Get<GameObject>(quiz.gate, "timeOutPanel").activeSelf);

        // Pressing the allow button closes the panel, and the next Next then reaches the second
        // question.
        allowEnd.onClick.Invoke();
        Assert.False(Scene.Get<GameObject>(quiz.gate, "timeOutPanel").activeSelf);
        quiz.Next();
        Assert.True(Run(() => quiz.Current == quiz.input));
        Assert.Equal("Quel animal aboie ?", quiz.Statement(quiz.classic));
    }
}

/// <summary>
/// The Quiz scene as a quiz reaches it: LanguageManager, ParentalGate and MusicManager, QuizGameManager with a
/// QuizElement in its quiz panel, the state machine's states (before QuizController in the scene) and the five
/// handlers in QuizController's questionTypes; a child selected as AccountController does; quizzes in Firestore.
/// </summary>
internal sealed class QuizScene
{
    /// <summary>
    /// The parent's and child's email; SignInChild queries the Users collection by it.
    /// </summary>
    public const string Email = "parent@example.org";
    /// <summary>
    /// Used for both answer types' imageGoodColor.
    /// </summary>
    public static readonly Color Good = new Color(0, 1, 0, 1);
    /// <summary>
    /// Scene objects live under the "Quiz" root, which the constructor activates. Prefab templates
    /// live under "Prefabs", which stays inactive.
    /// </summary>
    private readonly GameObject root = Scene.Root("Quiz"), prefabs = Scene.Root("Prefabs");
    public QuizGameManager qgm;
    public QuizController controller;
    public StateMachine machine;
    public Initialize_Quiz_State intro;
    public Question_State question;
    public Player_Input_State input;
    public Feedback_State feedback;
    public Explanation_State explanation;
    public End_Quiz_State end;
    public QuestionClassicHandler classic;
    public QuestionOpenHandler open;
    public QuestionDrawHandler draw;
    public QuestionPuzzleHandler puzzle;
    public QuestionTWHHandler twh;
    public ParentalGate gate;
    public LanguageManager language;
    public QuizElement element;
    /// <summary>
    /// The text-with-holes grid (three Slot cells) and the bar holding its pooled words.
    /// </summary>
    public Transform slots, bar;

    /// <summary>
    /// The fields array holds name, value pairs, so an odd count would throw on the missing value.
    /// The target is returned so the calls can be chained.
    /// </summary>
    private static T Wire<T>(T target, params object[] fields)
    {
        for (int i = 0; i < fields.Length; i += 2) Scene.Set(target, (string)fields[i], fields[i + 1]);
        return target;
    }

    // A part on a new child (inactive unless asked), with the Image or AudioSource it drives.
    private static Component Part(GameObject parent, string name, Type type, bool active = false)
    {
        // The child is named after the field that will hold it.
        GameObject go = Scene.Child(parent, name, active);
        // The Image or AudioSource is added before the downloader component itself.
        if (type == typeof(ImageDownloader)) go.AddComponent<Image>();
        if (type == typeof(SoundDownloader) || type == typeof(SoundBar)) go.AddComponent<AudioSource>();
        return go.AddComponent(type);
    }

    /// <summary>
    /// Creates an inactive Part for each named private field and stores it in that field.
    /// </summary>
    private void Media(Component owner, params string[] fields)
    {
        foreach (string f in fields)
        {
            FieldInfo info = null;
            // Walks up the base types until one declares the field. If none does, t becomes null
            // and the next GetField call throws.
            for (Type t = owner.GetType(); info == null; t = t.BaseType) info = t.GetField(f, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
            info.SetValue(owner, Part(owner.gameObject, f, info.FieldType));
        }
    }

    /// <summary>
    /// The pool sits under the scene root and is named after its prefab plus "Pool".
    /// </summary>
    private SimpleObjectPool Pool(GameObject prefab)
    {
        var pool = Scene.Child<SimpleObjectPool>(root, prefab.name + "Pool");
        pool.prefab = prefab;
        return pool;
    }

    private GameObject Prefab(string name, params Type[] components)
    {
        GameObject go = Scene.Child(prefabs, name);
        foreach (Type t in components) go.AddComponent(t);
        return go;
    }

    /// <summary>
    /// Both the panel and its Message child start inactive; the text sits under Message.
    /// </summary>
    private static GameObject NotifyPanel(GameObject parent)
    {
        GameObject panel = Scene.Child(parent, "NotifyPanel", false);
        Scene.Child<TextMeshProUGUI>(Scene.Child(panel, "Message", false), "Text");
        return panel;
    }

    /// <summary>
    /// The question and input states must exist before this runs, because they are wired into each
    /// handler. The constructor creates them first.
    /// </summary>
    private T Handler<T>(string name) where T : AQuestionHandler
    {
        var h = Scene.Child<T>(root, name);
        GameObject box = Scene.Child(h.gameObject, "QuestionBox");
        box.AddComponent<Image>();
        box.AddComponent<AspectRatioFitter>();
        Media(h, "questionImage", "questionSound", "questionVideo");
        // The statement text lives inside QuestionBox, next to its Image and AspectRatioFitter.
        return Wire(h, "questionDisplayText", Scene.Child<TextMeshProUGUI>(box, "Statement"), "player_Input_State", input, "question_State", question);
    }

    public QuizScene()
    {
        // The language list has a single "fr" entry.
        language = Wire(Scene.Child<LanguageManager>(root, "LanguageManager"), "langList", new LanguageList { languageElements = new List<LanguageElement> { new LanguageElement { key = "fr" } } });
        gate = Scene.Child<ParentalGate>(root, "ParentalGate");
        var checker = Scene.Child<ParentalGateChecker>(gate.gameObject, "Checker");
        // Fields are wired before Fill, because Fill only creates objects for fields that are
        // still empty.
        Scene.Fill(Wire(checker, "lockPanel", Scene.Child<FadeEffect>(checker.gameObject, "LockPanel")));
        Scene.Fill(Wire(gate, "parentalGateChecker", checker));
        var music = Scene.Child<MusicManager>(root, "Music");
        music.musicMixer = new AudioMixer();
        Scene.Fill(music);

        var quizPanel = Scene.Child<FadeEffect>(root, "QuizPanel");
        qgm = Wire(Scene.Child<QuizGameManager>(root, "QuizGameManager"), "loadingBar", Scene.Fill(Scene.Child<LoadingBar>(root, "LoadingBar")),
            "backgroundMusic", music, "quizPanel", quizPanel);
        element = Scene.Child<QuizElement>(quizPanel.gameObject, "QuizElement");
        Media(element, "img", "sound");
        // The 4x4 sprite is the element's default picture, and the element's star pool uses the
        // "Star" prefab.
        Scene.Fill(Wire(element, "defaultSprite", Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f)), "starPool", Pool(Prefab("Star"))));
        // The percentage GameObject was created by Fill just above; this gives it a text child.
        Scene.Child<TextMeshProUGUI>(Scene.Get<GameObject>(element, "percentage"), "Text");

        machine = Scene.Child<StateMachine>(root, "StateMachine");
        // A single inactive blocker is shared by the question and input states.
        GameObject blocker = Scene.Child(root, "UserAnswerBlocker", false);
        // The states are children of the machine and are created before QuizController.
        intro = Scene.Child<Initialize_Quiz_State>(machine.gameObject, "Intro");
        question = Scene.Child<Question_State>(machine.gameObject, "Question");
        input = Scene.Child<Player_Input_State>(machine.gameObject, "Input");
        feedback = Scene.Child<Feedback_State>(machine.gameObject, "Feedback");
        explanation = Scene.Child<Explanation_State>(machine.gameObject, "Explanation");
        end = Scene.Child<End_Quiz_State>(machine.gameObject, "End");
        Media(intro, "imageDownloader", "videoHandler", "soundBar", "soundDownloader", "pdfviewer");
        Media(explanation, "imageDownloader", "videoHandler", "soundDownloader");
        GameObject mediaButton = Prefab("MediaButton", typeof(Button), typeof(Image));
        Wire(intro, "nextState", question, "mediaButtonPool", Pool(mediaButton));
        Wire(question, "m_leaveState", input, "userAnswerBlocker", blocker);
        Wire(input, "m_leaveState", feedback, "userAnswerBlocker", blocker);
        Wire(feedback, "m_leaveState", explanation);
        // From the explanation, the machine goes either back to the question state or on to the
        // end state.
        Wire(explanation, "possibleLeaveStates", new State[] { question, end }, "mediaButtonPool", Pool(mediaButton),
            "feedbackDisplayText", Scene.Child<TextMeshProUGUI>(Scene.Child(explanation.gameObject, "FeedbackGroup"), "Text"),
            "characterController", Scene.Fill(Scene.Child<CharacterController>(root, "Character")));
        Wire(end, "star", Wire(Scene.Child<Star>(end.gameObject, "Stars"), "starPool", Pool(Prefab("EndStar"))), "qgm", qgm);
        // Fill runs after wiring, so wired fields keep their values and only the empty engine
        // fields get new children.
        foreach (State s in new State[] { intro, question, input, feedback, explanation, end }) Scene.Fill(s);
        // Points reads this text through GetComponentInChildren.
        Scene.Child<TextMeshProUGUI>(Scene.Get<GameObject>(explanation, "winnedPoint"), "Text");

        controller = Scene.Child<QuizController>(root, "QuizController");
        // qgm is filled only after its controller, machine and intro state are wired.
        Scene.Fill(Wire(qgm, "quizController", controller, "StateMachine", machine, "Initialize_Quiz_State", intro));

        // The answer button keeps the prefab's default name, by which TutorialQuiz finds the answers.
        GameObject answer = Prefab("GameObject", typeof(AnswerButton), typeof(Image), typeof(Button));
        // The image and video of an answer sit under Media/Frame.
        GameObject frame = Scene.Child(Scene.Child(answer, "Media"), "Frame");
        Media(answer.GetComponent<AnswerButton>(), "answerAudio");
        Scene.Fill(Wire(answer.GetComponent<AnswerButton>(), "background", answer.GetComponent<Image>(), "answerImg", Part(frame, "Image", typeof(ImageDownloader)),
            "answerVideo", Part(frame, "Video", typeof(VideoHandler)), "answerText", Scene.Child<TextMeshProUGUI>(Scene.Child(answer, "TextBox"), "Text"),
            "imageDeselectedColor", Color.white, "imageSelectedColor", new Color(1, 1, 0, 1), "imageGoodColor", Good, "imageBadColor", Color.red));
        GameObject answerSlot = Prefab("AnswerSlot");
        // The pool hands out AnswerSlot copies, each holding one answer button.
        answer.transform.SetParent(answerSlot.transform, false);
        classic = Wire(Handler<QuestionClassicHandler>("Classic"), "answerObjectPool", Pool(answerSlot));

        open = Handler<QuestionOpenHandler>("Open");
        // This preview is created active, unlike other Parts; its AudioSource is also the open
        // handler's audioSource.
        var soundBar = (SoundBar)Part(open.gameObject, "AudioPreview", typeof(SoundBar), true);
        Scene.Fill(Wire(soundBar, "audioSource", soundBar.GetComponent<AudioSource>()));
        Wire(open, "uploadedText", Scene.Child(Scene.Child(open.gameObject, "UploadedGroup"), "Uploaded"), "notifyPanel", NotifyPanel(open.gameObject),
            "audioProgress", Scene.Fill(Scene.Child<LoadingBar>(open.gameObject, "AudioProgress")), "audioSource", soundBar.GetComponent<AudioSource>(), "audioPreview", soundBar.gameObject);
        // Each recording button carries an Animation component.
        foreach (string f in new[] { "startRecording", "stopRecording" })
        {
            var b = Scene.Child<Button>(open.gameObject, f);
            b.gameObject.AddComponent<Animation>();
            Scene.Set(open, f, b);
        }

        draw = Handler<QuestionDrawHandler>("Draw");
        Wire(draw, "notifyPanel", NotifyPanel(draw.gameObject), "imageToDraw", Part(draw.gameObject, "ImageToDraw", typeof(ImageDownloader), true).gameObject);
        // imageDownloaded is a public field and holds the Image rather than the downloader.
        draw.imageDownloaded = Part(draw.gameObject, "ImageDownloaded", typeof(ImageDownloader), true).GetComponent<Image>();

        GameObject typeButton = Prefab("TypeButton", typeof(Button));
        Scene.Child(typeButton, "Label");
        Scene.Child<Image>(typeButton, "Picture");
        // The puzzle has one piece type and offers 4, 9 or 16 pieces.
        puzzle = Wire(Handler<QuestionPuzzleHandler>("Puzzle"), "feedback", feedback, "piecesTypes", new[] { new PiecesTypeData { name = "Classic" } },
            "piecesChoice", new[] { 4, 9, 16 }, "ButtonPrefab", typeButton);

        twh = Handler<QuestionTWHHandler>("TextWithHoles");
        slots = Scene.Child(twh.gameObject, "Grid").transform;
        // Three Slot cells make up the grid, and the bar is a Slot too.
        foreach (string cell in new[] { "A1", "A2", "A3" }) Scene.Child<Slot>(slots.gameObject, cell);
        bar = Scene.Child<Slot>(twh.gameObject, "Bar").transform;
        GameObject word = Prefab("Word", typeof(Image), typeof(DragHandeler), typeof(AnswerTWH));
        Scene.Fill(Wire(word.GetComponent<AnswerTWH>(), "answerImg", Part(word, "Image", typeof(ImageDownloader)), "imageGoodColor", Good, "imageBadColor", Color.red));
        Wire(twh, "selectedGrid", slots, "answerParent", bar, "answerObjectPool", Pool(word));
        foreach (AQuestionHandler h in new AQuestionHandler[] { classic, open, draw, puzzle, twh }) Scene.Fill(h);

        // Type names appear in both English and French. Classic, open and draw are listed under
        // both, puzzle only in English and twh only as "Texte à trou". "video" has no entry.
        var types = new (string, AQuestionHandler)[] { ("multiple", classic), ("open", open), ("drawing", draw), ("puzzle", puzzle),
            ("Classique", classic), ("Réponse ouverte", open), ("Dessin", draw), ("Texte à trou", twh) };
        // QuestionType is a private nested type, so it is fetched by reflection and placed in an
        // array of that exact type.
        Type entry = typeof(QuizController).GetNestedType("QuestionType", BindingFlags.NonPublic);
        Array map = Array.CreateInstance(entry, types.Length);
        // The second argument lets Activator use a non-public constructor.
        for (int i = 0; i < types.Length; i++) map.SetValue(Wire(Activator.CreateInstance(entry, true), "type", types[i].Item1, "handler", types[i].Item2), i);
        Scene.Set(controller, "questionTypes", map);

        // Activating the root runs Awake, OnEnable and Start on the fully wired objects.
        root.SetActive(true);
        // Construction ends only once QuizGameManager has a quizGame, or the assert fails after 10
        // seconds.
        Assert.True(Run(() => Scene.Get<QuizGame>(qgm, "quizGame") != null));
    }

    /// <summary>Seeds the child's Users doc, reads it back as PlayerCreator.doGetPlayers does and selects the
    /// child as AccountController.ConfirmSelectedPlayer does, with the gate's play time.</summary>
    public Child SignInChild(int money = 100, float playSeconds = 3600)
    {
        var users = FirebaseFirestore.DefaultInstance.Collection("Users");
        users.AddAsync(new Dictionary<string, object> { { "name", "Durand" }, { "firstName", "Léa" },
            { "birthday", new DateTime(2015, 3, 2, 0, 0, 0, DateTimeKind.Utc) }, { "default_PI", true }, { "playerInfo", "{}" },
            { "email", Email }, { "type", "student" }, { "money", money } }).Wait();
        // Takes the first student document with this email and rebuilds the child from it, as the
        // app does.
        DocumentSnapshot doc = users.WhereEqualTo("email", Email).WhereEqualTo("type", "student").GetSnapshotAsync().Result[0];
        Dictionary<string, object> d = doc.ToDictionary();
        // Firestore returns the stored integer as a long, hence Convert.ToInt32. The birthday is
        // kept as its string form.
        var child = new Child { Id_joueur = doc.Id, Name = d["name"].ToString(), Firstname = d["firstName"].ToString(), Birthday = d["birthday"].ToString(),
            Default_PI = true, Email = Email, Money = Convert.ToInt32(d["money"]), Infos_joueur = d["playerInfo"].ToString() };
        // The stored playerInfo is "{}", so this parses to a default PlayerInfo.
        child.infoPlayer = JsonUtility.FromJson<PlayerInfo>(child.Infos_joueur);
        Session.parent = new Parent(Email) { childs = new[] { child } };
        // The gate's play time for this child starts now and lasts playSeconds.
        gate.CheckFileData(new ParentalGateData { pgChildDatas = new[] { new PGChildData(child.Id_joueur, DateTime.Now, playSeconds) } });
        Session.player = child;
        // The player is selected before the gate's timer starts.
        gate.SelectPlayer();
        gate.StartTimer();
        return child;
    }

    /// <summary>
    /// The cast assumes Firestore hands back money as a long.
    /// </summary>
    public static long UsersMoney(Child c) => (long)FirebaseFirestore.DefaultInstance.Collection("Users").Document(c.Id_joueur).GetSnapshotAsync().Result.ToDictionary()["money"];

    public static QuerySnapshot StudentAnswers(string gameId, Child c) => FirebaseFirestore.DefaultInstance.Collection("StudentAnswers")
        .WhereEqualTo("gameId", gameId).WhereEqualTo("studentId", c.Id_joueur).GetSnapshotAsync().Result;

    public static Dictionary<string, object> Answer(string text, bool correct, bool auto = false, string media = null)
    {
        // Each call makes a fresh answerId. Media, when given, is an image/png reference.
        var a = new Dictionary<string, object> { { "answer", text }, { "answerId", Guid.NewGuid().ToString() }, { "isCorrectAnswer", correct }, { "correctAutomatically", auto } };
        if (media != null) a["media"] = new Dictionary<string, object> { { "id", media }, { "type", "image/png" } };
        return a;
    }

    /// <summary>
    /// The feedbackId is the feedback's own text.
    /// </summary>
    private static Dictionary<string, object> Feedback(string text, bool good) => new Dictionary<string, object> { { "answer", text }, { "isCorrectAnswer", good }, { "feedbackId", text } };

    /// <summary>
    /// Every question gets one good and one bad feedback. Drawing questions get an empty good text,
    /// all others "Bravo".
    /// </summary>
    public static Dictionary<string, object> Question(string type, string statement, int points, int countdown, params Dictionary<string, object>[] answers) =>
        new Dictionary<string, object> { { "type", type }, { "statement", statement }, { "points", points }, { "countdown", countdown },
            { "answers", answers.Cast<object>().ToList() }, { "feedbacks", new List<object> { Feedback(type == "drawing" ? "" : "Bravo", true), Feedback("Dommage", false) } } };

    /// <summary>Games/{id} in course "course1" with its Questions q1, q2, ... as the teachers' site writes them.</summary>
    public static void SeedQuiz(string id, IList<Dictionary<string, object>> questions, bool random = false, IList<string> order = null)
    {
        var game = FirebaseFirestore.DefaultInstance.Collection("Games").Document(id);
        var doc = new Dictionary<string, object> { { "name", "Quiz " + id }, { "createdByUserId", "teacher" }, { "introDescription", "Les animaux" },
            { "courseId", "course1" }, { "isQuestionsOrderRandom", random } };
        if (order != null) doc["questionsOrder"] = order.Cast<object>().ToList();
        game.SetAsync(doc).Wait();
        for (int i = 0; i < questions.Count; i++) game.Collection("Questions").Document("q" + (i + 1)).SetAsync(questions[i]).Wait();
    }

    /// <summary>
    /// Uploads a blank 60x40 PNG to Images/{id}/image in Firebase Storage.
    /// </summary>
    public static void SeedImage(string id) =>
        FirebaseStorage.DefaultInstance.GetReference("Images/" + id + "/image").PutBytesAsync(new Texture2D(60, 40).EncodeToPNG()).Wait();

    /// <summary>
    /// Reads the machine's private current-state field.
    /// </summary>
    public State Current => Scene.Get<State>(machine, "m_currentState");

    /// <summary>
    /// Pumps the engine until done holds or the given seconds are spent. With a predicate that
    /// never holds, it simply advances time.
    /// </summary>
    public static bool Run(Func<bool> done, float seconds = 10f) => EngineHost.RunUntil(done, seconds);

    /// <summary>Loads the course's quizzes as the quiz list does, presses the quiz's play button, then starts.</summary>
    public void Play(string gameId)
    {
        // The course has no quiz order of its own; doGetQuiz fills course.quizs.
        var course = new Course { id_cours = "course1", quizOrder = new string[0] };
        // The private coroutine is found by name and argument count and started on qgm.
        qgm.StartCoroutine((IEnumerator)Scene.Call(qgm, "doGetQuiz", course, true));
        Assert.True(Run(() => course.quizs != null));
        // Single throws if the game id is missing from the course or appears more than once.
        element.Set(course.quizs.Single(q => q.id_quiz == gameId), qgm);
        Scene.Get<Button>(element, "button").onClick.Invoke();
        StartRound();
    }

    public void StartRound()
    {
        // The start button is pressed only once the intro state is current.
        Assert.True(Run(() => Current == intro));
        Scene.Get<Button>(intro, "startButton").onClick.Invoke();
        // Either state counts, since the question state may already have handed over to input.
        Assert.True(Run(() => Current == question || Current == input));
    }

    public string Text(Component owner, string field) => Scene.Get<TextMeshProUGUI>(owner, field).text;

    public string Statement(AQuestionHandler h) => Text(h, "questionDisplayText");

    /// <summary>
    /// The shown points, such as "30 pts", are read from the explanation's winnedPoint text.
    /// </summary>
    public string Points => Scene.Get<GameObject>(explanation, "winnedPoint").GetComponentInChildren<TextMeshProUGUI>().text;

    public void Submit(AQuestionHandler h) => Scene.Get<Button>(h, "submitButton").onClick.Invoke();

    /// <summary>Waits for the explanation and returns the handler's verdict.</summary>
    public string Verdict(float seconds = 10f)
    {
        // The wait can be longer than the default 10 seconds, as in the time-out test.
        Assert.True(Run(() => Current == explanation, seconds));
        // The verdict is the handler's text form of a boolean, "True" or "False".
        return controller.CurrentQuestionHandler.CurrentAnswerIsCorrect;
    }

    public void Next() => Scene.Get<Button>(explanation, "nextButton").onClick.Invoke();

    /// <summary>
    /// Lists the classic handler's answer buttons in hierarchy order, which is the order Choose
    /// indexes.
    /// </summary>
    public AnswerButton[] Answers => classic.GetComponentsInChildren<AnswerButton>();

    public void Choose(params int[] indices)
    {
        // Clicks each listed answer; the list is read again on every click.
        foreach (int i in indices) Answers[i].GetComponent<Button>().onClick.Invoke();
    }
}
