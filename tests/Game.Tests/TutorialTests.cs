/*
 * Tests the Tutorial component and its helpers in built scenes. Tuto makes a Tutorial with a list
 * of private TutorialStep objects created by reflection. Tuto.Shows checks that one step, and only
 * that step, is on screen. The quiz test joins a tutorial classroom, walks seven steps through
 * class, course, quiz and answer, and checks that quiz_mode is saved in the child's Users
 * document. The other tests drive steps through input, regex refusals, JumpStep and a timed step,
 * watch the mixer volumes, check which tutorials launch on their own, and check what each kind of
 * tutorial records when it ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;

/// <summary>A Tutorial as a scene holds it: its panel, text area, buttons and arrows, and its steps, each with a
/// popup and the button it enables.</summary>
public static class Tuto
{
    /// <summary>
    /// The Tutorial is made as a child of root, so Wire finds that same root as the parent under
    /// which it places the step buttons.
    /// </summary>
    public static Tutorial Build(GameObject root, string id, int count) => Wire(Scene.Fill(Scene.Child<Tutorial>(root, "Tutorial " + id)), id, count);

    /// <summary>Wires a filled Tutorial (its root not yet started); the step buttons sit under its parent.</summary>
    public static Tutorial Wire(Tutorial t, string id, int count)
    {
        // Step buttons are made under this parent and named from the id and index, e.g. "map
        // button1" for step 1 of id "map".
        GameObject root = t.transform.parent.gameObject;
        Scene.Set(t, "tutoID", id);
        Scene.Set(t, "panel", Scene.Child(t.gameObject, "Panel", false).AddComponent<FadeEffect>());
        // The text area starts hidden, and Shows requires it to be active, so a shown step proves
        // the tutorial turned it on.
        t.textArea.AddComponent<Animation>();
        t.textArea.SetActive(false);
        Scene.Get<Button>(t, "endButton").gameObject.SetActive(false);
        // TutorialStep is a private nested type, so its instances come from reflection, and the
        // list is built as a List of that exact type rather than of object.
        Type type = typeof(Tutorial).GetNestedType("TutorialStep", BindingFlags.NonPublic);
        var steps = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(type));
        for (int i = 0; i < count; i++)
        {
            // The true argument lets Activator use the type's non-public parameterless
            // constructor.
            object step = Activator.CreateInstance(type, true);
            Scene.Set(step, "popup", Scene.Child(t.gameObject, "Popup" + i, false).AddComponent<UIPopupEffect>());
            var button = Scene.Child<Button>(root, id + " button" + i);
            // Every button starts non-interactable, because Shows accepts only the current step's
            // button being on; any button left on fails it.
            button.interactable = false;
            Scene.Set(step, "button", button);
            // Each step gets its own event, so a listener added to one step's additionalAction
            // runs for that step alone.
            Scene.Set(step, "additionalAction", new UnityEvent());
            steps.Add(step);
        }
        Scene.Set(t, "steps", steps);
        return t;
    }

    /// <summary>
    /// Reads the private steps list on every call, so it sees whatever list the Tutorial holds at
    /// that moment.
    /// </summary>
    public static object Step(Tutorial t, int i) => Scene.Get<IList>(t, "steps")[i];

    /// <summary>
    /// Reads a private field of step i by name; e.g. Of&lt;Button&gt;(t, 2, "button") is the button
    /// wired for step 2.
    /// </summary>
    public static T Of<T>(Tutorial t, int i, string field) => Scene.Get<T>(Step(t, i), field);

    public static int Index(Tutorial t) => Scene.Get<int>(t, "currentIndex");

    /// <summary>The step shown: its popup and button alone on, its text in the text area.</summary>
    public static bool Shows(Tutorial t, int i, LanguageManager texts)
    {
        var steps = Scene.Get<IList>(t, "steps");
        // Every step is checked, not only step i. With three steps and i = 1, steps 0 and 2 need
        // their popup off and their button off, while step 1 needs both on.
        for (int j = 0; j < steps.Count; j++)
            if (Of<UIPopupEffect>(t, j, "popup").gameObject.activeSelf != (i == j) || Of<Button>(t, j, "button").interactable != (i == j)) return false;
        // The text must equal the localized entry "tuto_" + id + "_" + i, e.g. "tuto_map_1" for
        // step 1 of the map tutorial, and the private index must also equal i.
        return Index(t) == i && t.textArea.activeSelf && Scene.Get<TextMeshProUGUI>(t, "txt").text == texts.GetText("tuto_" + Scene.Get<string>(t, "tutoID") + "_" + i);
    }

    /// <summary>
    /// Gives the menu's music manager a fresh tutorialMixer, whose "volume" the tests read through
    /// Volume.
    /// </summary>
    public static MusicManager Music(GameObject root)
    {
        MusicManager music = MenuScene.Music(root);
        music.tutorialMixer = new AudioMixer();
        return music;
    }
}

public class TutorialTests
{
    /// <summary>
    /// xUnit makes a new instance for each test, so this runs before every test. isTutorialOn is
    /// static and would otherwise carry over what an earlier test left.
    /// </summary>
    public TutorialTests()
    {
        Scene.Reset();
        TutorialQuiz.isTutorialOn = false;
    }

    /// <summary>
    /// Tests assert on the result of Run; Run(() =&gt; false, t) is used as a plain wait of t
    /// seconds, with its result ignored.
    /// </summary>
    private static bool Run(Func<bool> done, float seconds = 5f) => EngineHost.RunUntil(done, seconds);

    /// <summary>The tutorials saved as done in the child's Users document.</summary>
    private static List<string> Saved(Child child) => JsonUtility.FromJson<PlayerInfo>(Browse.Read("Users/" + child.Id_joueur)["playerInfo"].ToString()).tutos;

    [Fact]
    public void J34_TheQuizTutorialJoinsItsClassPlaysItsQuizAndIsSavedAsDone()
    {
        // The play parts (states, handlers) of QuizScene, joined to the browsing QuizGameManager and music of BrowseScene.
        var play = new QuizScene();
        // This signed-in child is the one whose classroom membership and saved tutorials are
        // checked at the end.
        Child child = play.SignInChild();
        Scene.Set(typeof(MusicManager), "Instance", null);
        Browse.Doc("Organisations/home1", ("type", "home"));
        // The classroom password MTK001 is the code typed into the join field below, and
        // organisation home1 has type home, the same as the quiz_location set below.
        Browse.Doc("Classrooms/tuto", ("name", "Tutoriel"), ("organisationId", "home1"), ("password", "MTK001"));
        Browse.Doc("Courses/course1", ("name", "Premiers pas"), ("classroomId", "tuto"));
        QuizScene.SeedQuiz("tuto_quiz", new[] { QuizScene.Question("multiple", "Quel animal fait miaou ?", 1, 60,
            QuizScene.Answer("Le chat", true), QuizScene.Answer("Le chien", false)) });
        PlayerPrefs.SetString("quiz_location", "home");
        TutorialQuiz tq = null;
        Tutorial t = null;
        BrowseScene s = BrowseScene.Build(b =>
        {
            b.Music.tutorialMixer = new AudioMixer();
            // Seven steps: 0 waits for the code, 1 joins, 2 picks the class, 3 the course, 4 the
            // quiz, 5 waits on the quiz intro, and 6 answers.
            t = Tuto.Wire(b.Tutorial, "quiz_mode", 7);
            tq = Scene.Fill(Scene.Child<TutorialQuiz>(b.Manager.gameObject, "TutorialQuiz"));
            Scene.Set(tq, "tutorial", t);
            Scene.Set(tq, "quizGameManager", b.Manager);
            // The tutorial's join field is the manager's own code field, so one typed code reaches
            // both.
            Scene.Set(tq, "jointTutoClassInput", Scene.Get<TMP_InputField>(b.Manager, "codeInputfield"));
            Scene.Set(tq, "classicQuestionAnswersContainer", Scene.Get<Transform>(play.classic, "answerParent"));
            // The browse manager gets QuizScene's controller, state machine and intro state, so
            // choosing the quiz while browsing opens it in play's states.
            Scene.Set(b.Manager, "quizController", play.controller);
            Scene.Set(b.Manager, "StateMachine", play.machine);
            Scene.Set(b.Manager, "Initialize_Quiz_State", play.intro);
        });
        var texts = ServiceLocator.GetService<LanguageManager>();
        TMP_InputField code = Scene.Get<TMP_InputField>(tq, "jointTutoClassInput");
        // Each change of the code field lets the tutorial check the input; the test expects the
        // right code to move the tutorial from step 0 to step 1.
        code.onValueChanged.AddListener(_ => tq.OnValueChangedCheckInput());
        // Step 1's button joins the class first through the manager, then through the tutorial.
        // The test expects this to set isTutorialOn and to show step 2 once one class is listed.
        Tuto.Of<Button>(t, 1, "button").onClick.AddListener(() => { s.Manager.JoinClass(); tq.JoinTutoClass(); });
        Tuto.Of<Button>(t, 2, "button").onClick.AddListener(() => { tq.SelectClassTuto(); t.NextStep(); });
        Tuto.Of<Button>(t, 3, "button").onClick.AddListener(() => { tq.SelectCourseTuto(); t.NextStep(); });
        Tuto.Of<Button>(t, 4, "button").onClick.AddListener(() => { tq.SelectTutoQuiz(); t.NextStep(); });
        // Starting the quiz from its intro moves the tutorial from step 5 to step 6.
        Scene.Get<Button>(play.intro, "startButton").onClick.AddListener(t.NextStep);
        // Step 6's extra action answers for the child. It builds the answer buttons, selects
        // answer 0 ("Le chat", the right one) and clicks submit, so the verdict read after start
        // is True.
        Tuto.Of<UnityEvent>(t, 6, "additionalAction").AddListener(() =>
        {
            tq.InitListButtons();
            tq.SelectTutoAnswer(0);
            tq.SimulateButtonClick(Scene.Get<Button>(play.classic, "submitButton"));
        });
        // Step 6 is the last of seven, so the explanation's next button calling NextStep ends the
        // tutorial.
        Scene.Get<Button>(play.explanation, "nextButton").onClick.AddListener(t.NextStep);

        Assert.True(Run(() => Tuto.Shows(t, 0, texts)));
        Assert.True(Scene.Get<FadeEffect>(t, "panel").gameObject.activeSelf);
        code.text = "MTK001";
        Assert.True(Run(() => Tuto.Shows(t, 1, texts)));
        Tuto.Of<Button>(t, 1, "button").onClick.Invoke();
        Assert.True(Run(() => Tuto.Shows(t, 2, texts) && s.Manager.Classes?.Count == 1));
        Assert.True(TutorialQuiz.isTutorialOn);
        Assert.Equal(texts.GetText("tuto_quiz_mode_class_title"), Scene.Get<TextMeshProUGUI>(tq, "classTitleText").text);
        // The child must be among the tuto classroom's students, which shows the join reached the
        // stored data and not just the screen.
        Assert.Contains(child.Id_joueur, Browse.Students("tuto").Keys);
        Tuto.Of<Button>(t, 2, "button").onClick.Invoke();
        Assert.True(Run(() => Tuto.Shows(t, 3, texts) && Browse.Rows<CourseElement>(s.Courses).Count == 1));
        Tuto.Of<Button>(t, 3, "button").onClick.Invoke();
        Assert.True(Run(() => Tuto.Shows(t, 4, texts) && Browse.Rows<QuizElement>(s.Quizs).Count == 1));
        Tuto.Of<Button>(t, 4, "button").onClick.Invoke();
        Assert.True(Run(() => play.Current == play.intro));
        Assert.Equal("Tutoriel", play.Text(play.intro, "titleText"));
        Scene.Get<Button>(play.intro, "startButton").onClick.Invoke();
        // Pressing start runs step 6's action, and "True" means answer 0 was judged right.
        Assert.Equal("True", play.Verdict());
        Assert.Equal("Quel animal fait miaou ?", play.Statement(play.classic));
        Assert.True(Tuto.Shows(t, 6, texts));
        play.Next();
        Assert.False(t.textArea.activeSelf);
        // The text area is off at once, but the panel is awaited, because it fades out over
        // several frames.
        Assert.True(Run(() => !Scene.Get<FadeEffect>(t, "panel").gameObject.activeSelf));
        // Saved reads the Users document rather than child.infoPlayer, so this checks what was
        // written back, here the id quiz_mode.
        Assert.True(Run(() => Saved(child).Contains("quiz_mode")));
    }

    /// <summary>
    /// Reads the mixer's exposed "volume". A mixer without it gives NaN, which equals no expected
    /// number, so the assertion fails instead of reading zero.
    /// </summary>
    private static float Volume(AudioMixer mixer) => mixer.GetFloat("volume", out float v) ? v : float.NaN;

    /// <summary>A field its regex checks, its error panel shown by a refusal, and a RegexTutorial for the tutorial.</summary>
    private static RegexTutorial Regex(GameObject root, Tutorial t, out TMP_InputField field)
    {
        field = Scene.Fill(Scene.Child<TMP_InputField>(root, "Name")).GetComponent<TMP_InputField>();
        GameObject error = Scene.Child(root, "NameError", false);
        var checker = Scene.Child<RegexChecker>(root, "NameRegex");
        Scene.Set(checker, "inputfield", field);
        // Two or more ASCII letters and nothing else, so "L" is refused and "Lea" passes.
        Scene.Set(checker, "regex", "^[A-Za-z]{2,}$");
        // The error panel follows the last check: it is on after a refusal and off after a match.
        Scene.Get<UnityEvent>(checker, "onRegexMatch").AddListener(() => error.SetActive(false));
        Scene.Get<UnityEvent>(checker, "onRegexUnmatch").AddListener(() => error.SetActive(true));
        var all = Scene.Child<MultipleRegexChecker>(root, "Checks");
        // MultipleRegexChecker holds only this checker, so the RegexTutorial's outcome depends on
        // this one field.
        Scene.Set(all, "regexCheckers", new[] { checker });
        var tutorial = Scene.Child<RegexTutorial>(root, "RegexTutorial");
        Scene.Set(tutorial, "currentTutorial", t);
        Scene.Set(tutorial, "regex", all);
        Scene.Set(tutorial, "errorPanels", new List<GameObject> { error });
        return tutorial;
    }

    [Fact]
    public void StepsComeInOrderAndNextJumpRepeatAndTimersMoveThroughThem()
    {
        Browse.SelectChild();
        GameObject root = Scene.Root();
        LanguageManager texts = MenuParts.Language(root);
        MusicManager music = Tuto.Music(root);
        Tutorial t = Tuto.Build(root, "map", 6);
        RegexTutorial regex = Regex(root, t, out TMP_InputField name);
        var tap = Scene.Child<TutorialUtility>(root, "OnSelectName");
        Scene.Set(tap, "eventChosen", 1);
        Scene.Set(tap, "objectTriggered", name.gameObject);
        Scene.Set(tap, "currentTutorial", t);
        // The tap component calls NextTutorialStep when its chosen event fires on the name field;
        // the test expects selecting the field to do so.
        tap.eventToActivate.AddListener(tap.NextTutorialStep);
        var voice = Scene.Child<AudioSource>(root, "Voice");
        // 40000 samples at 4000 Hz make a 10-second clip, so it is still playing when step 1 is
        // checked.
        voice.clip = AudioClip.Create("voice", 40000, 1, 4000, false);
        Scene.Set(Tuto.Step(t, 1), "audio", voice);
        int shown = 0;
        // Counts runs of step 1's extra action: 1 when the step first shows, 2 once the regex
        // refusal has shown it again.
        Tuto.Of<UnityEvent>(t, 1, "additionalAction").AddListener(() => shown++);
        // Step 4 lasts 2 seconds, after which the test expects the tutorial to move on by itself.
        Scene.Set(Tuto.Step(t, 4), "duration", 2f);
        root.SetActive(true);

        t.StartTutorial();
        Assert.True(Run(() => Tuto.Shows(t, 0, texts)));
        name.Select();
        Assert.True(Run(() => Tuto.Shows(t, 1, texts)));
        Assert.True(voice.isPlaying);
        // While step 1's voice plays, the music mixer is at -80 and the tutorial mixer at 0. After
        // step 2 replaces it, the tutorial mixer is back at -80, and after the end the music mixer
        // is back at 0.
        Assert.Equal((-80f, 0f), (Volume(music.musicMixer), Volume(music.tutorialMixer)));

        GameObject error = Scene.Get<List<GameObject>>(regex, "errorPanels")[0];
        name.text = "L";
        // A one-letter name is refused: the error panel shows and step 1 is shown again rather
        // than passed.
        regex.checkErrorPanelsRepeat();
        Assert.True(error.activeSelf);
        Assert.True(Run(() => shown == 2));
        Assert.True(Tuto.Shows(t, 1, texts));
        // A valid name lets the check go on to step 2, which also stops step 1's voice.
        name.text = "Lea";
        regex.checkErrorPanelsRepeat();
        Assert.False(error.activeSelf);
        Assert.True(Run(() => Tuto.Shows(t, 2, texts)));
        Assert.False(voice.isPlaying);
        Assert.Equal(-80f, Volume(music.tutorialMixer));

        // From step 2 a jump of 2 lands on step 4. The 3.5-second wait that follows leaves room
        // for that step's 2-second timer to reach step 5.
        t.JumpStep(2);
        Assert.True(Run(() => Tuto.Shows(t, 4, texts)));
        Assert.True(Run(() => Tuto.Shows(t, 5, texts), 3.5f));
        // Step 5 is the last of six, so NextStep ends the tutorial.
        t.NextStep();
        Assert.True(Run(() => !Scene.Get<FadeEffect>(t, "panel").gameObject.activeSelf));
        Assert.False(Tuto.Of<UIPopupEffect>(t, 5, "popup").gameObject.activeSelf || t.textArea.activeSelf);
        Assert.Equal(0f, Volume(music.musicMixer));
    }

    private static bool Hidden(Tutorial t) => !Scene.Get<FadeEffect>(t, "panel").gameObject.activeSelf && !Tuto.Of<UIPopupEffect>(t, 0, "popup").gameObject.activeSelf;

    [Fact]
    public void AutoLaunchStartsATutorialNotDoneAndTheAccountOnesOnlyOnTheFirstRun()
    {
        // Marks map as done for the child, so its launcher must leave it hidden while quiz_mode
        // and create_account start on step 0.
        Browse.SelectChild().infoPlayer.AddTutoStep("map");
        GameObject root = Scene.Root();
        LanguageManager texts = MenuParts.Language(root);
        Tuto.Music(root);
        var tutorials = new[] { "map", "quiz_mode", "create_account" }.Select(id => Tuto.Build(root, id, 2)).ToArray();
        var launchers = tutorials.Select(t => Scene.Child(t.gameObject, "AutoLaunch")).ToArray();
        // Each launcher sits under the tutorial it is given, one per tutorial.
        for (int i = 0; i < 3; i++) Scene.Set(launchers[i].AddComponent<CheckTutorialAutoLaunch>(), "tutorial", tutorials[i]);
        root.SetActive(true);
        Assert.True(Run(() => Tuto.Shows(tutorials[1], 0, texts) && Tuto.Shows(tutorials[2], 0, texts)));
        Assert.True(Hidden(tutorials[0]));

        // For create_account, FirstTime 0 lets the launcher start it again, while FirstTime 1
        // leaves it hidden.
        foreach (int firstTime in new[] { 0, 1 })
        {
            PlayerPrefs.SetInt("FirstTime", firstTime);
            tutorials[2].EndTutorial();
            Assert.True(Run(() => Hidden(tutorials[2])));
            // Turning the launcher's object off and back on makes it check again.
            launchers[2].SetActive(false);
            launchers[2].SetActive(true);
            // A plain 1.5-second wait that gives a launch time to happen; its result is ignored.
            Run(() => false, 1.5f);
            Assert.Equal(firstTime == 1, Hidden(tutorials[2]));
        }
    }

    [Fact]
    public void EndingSavesFirstTimeForCreatePlayerNothingForCreateAccountAndTheStepForOthers()
    {
        Child child = Browse.SelectChild();
        GameObject root = Scene.Root();
        Tuto.Music(root);
        MenuParts.Language(root);
        Tutorial account = Tuto.Build(root, "create_account", 2), player = Tuto.Build(root, "create_player", 3), map = Tuto.Build(root, "map", 2);
        RegexTutorial regex = Regex(root, player, out TMP_InputField name);
        root.SetActive(true);

        // create_account has two steps, so JumpStep(2) from step 0 runs past the end, and ending
        // it must leave FirstTime at 0.
        account.StartTutorial();
        account.JumpStep(2);
        Assert.True(Run(() => Hidden(account)));
        Assert.Equal(0, PlayerPrefs.GetInt("FirstTime", 0));

        player.StartTutorial();
        // With the name still empty the check fails and the test expects step 1. A valid name then
        // ends the tutorial and sets FirstTime to 1.
        regex.checkErrorPanels();
        Assert.True(Run(() => Tuto.Index(player) == 1));
        name.text = "Lea";
        regex.checkErrorPanels();
        Assert.True(Run(() => Hidden(player)));
        Assert.Equal(1, PlayerPrefs.GetInt("FirstTime", 0));

        map.StartTutorial();
        // Two NextStep calls pass both steps of map and end it. This saves map both in
        // child.infoPlayer and in the Users document.
        map.NextStep();
        map.NextStep();
        Assert.True(Run(() => Saved(child).Contains("map")));
        Assert.Equal(new[] { "map" }, child.infoPlayer.tutos);
        // ClearTutorial is private and called by reflection; the test expects it to empty the
        // saved list.
        Scene.Call(map, "ClearTutorial");
        Assert.True(Run(() => Saved(child).Count == 0));
    }
}
