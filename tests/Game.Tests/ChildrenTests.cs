/*
 * End-to-end tests of the child journeys in the Menu scene. Each test builds a ChildrenMenu, seeds
 * Users documents through its static helpers and then drives the scene through button clicks and
 * engine steps. Outcomes are checked both on screen, in buttons, rows, panels and timer text, and
 * in Firestore, by polling with EngineHost.RunUntil until the asynchronous writes land. Two tests
 * switch the Users collection to refusal with DenyForTests and check that the scene keeps its
 * state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ChildrenTests
{
    public ChildrenTests()
    {
        // xUnit builds a new instance for each test, so every test starts from a reset scene.
        Scene.Reset();
    }

    [Fact]
    public void J5_CreatedChildGetsAStudentDocAndEveryChildAButton()
    {
        var menu = new ChildrenMenu().Start();
        ChildrenMenu.AddChild("Noa", new DateTime(2016, 4, 2));
        menu.Login(1);

        Scene.Get<TMP_InputField>(menu.Creator, "createPlayer_nameInputfield").text = "Cohen";
        Scene.Get<TMP_InputField>(menu.Creator, "createPlayer_firstnameInputfield").text = "Eli";
        // Seven presses of year down set the birthday seven years before today, which the
        // Timestamp check below expects.
        for (int i = 0; i < 7; i++) Scene.Get<Button>(menu.CreateDate, "year_DownButton").onClick.Invoke();
        menu.Creator.CreatePlayer();

        // Waits for the onSuccess listener to redraw two buttons, the seeded child and the new
        // one.
        Assert.True(EngineHost.RunUntil(() => menu.PlayerButtons.Count == 2, 2f));
        Assert.Equal(new[] { "Eli", "Noa" }, menu.PlayerButtons.Select(b => b.GetComponentInChildren<TextMeshProUGUI>().text).OrderBy(n => n));
        var eli = ChildrenMenu.Users.WhereEqualTo("firstName", "Eli").GetSnapshotAsync().Result[0].ToDictionary();
        // Firestore gives the stored 5000 back as a long, hence 5000L.
        Assert.Equal(("Cohen", "student", 5000L, ChildrenMenu.Email), (eli["name"], eli["type"], eli["money"], eli["email"]));
        // The stored birthday prints as Timestamp: plus its UTC time, so local midnight seven
        // years back is converted before formatting.
        Assert.Equal("Timestamp: " + DateTime.Today.AddYears(-7).ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss'Z'"), eli["birthday"].ToString());
        // Single asserts that the saved look has exactly one selected element, the hair type;
        // either of its two choices is accepted.
        var look = JsonUtility.FromJson<PlayerInfo>((string)eli["playerInfo"]).character.selectedElements.Single();
        Assert.Equal("hair", look.name);
        Assert.Contains(look.key, new[] { "brown", "blond" });
    }

    [Fact]
    public void AChildThatCannotBeAddedOrListedLeavesTheFormOpenWithoutACrash()
    {
        var menu = new ChildrenMenu().Start();
        menu.Login(0);
        var log = new List<(string text, LogType type)>();
        // Every log line is captured so the test can check below that nothing threw and no add was
        // logged.
        Application.logMessageReceived += (text, trace, type) => log.Add((text, type));
        // From here on, every Users access is refused, both the add and the list call.
        Firebase.Firestore.FirebaseFirestore.DenyForTests("Users");
        GameObject form = Scene.Get<GameObject>(menu.Creator, "addPlayerPanel");
        form.SetActive(true);

        menu.Creator.CreatePlayer();
        menu.Creator.GetPlayers();
        // The predicate never holds, so this only runs the engine for one second.
        EngineHost.RunUntil(() => false, 1f);

        Assert.DoesNotContain(log, l => l.type == LogType.Exception || l.text.StartsWith("Added document"));
        Assert.True(form.activeSelf);
    }

    [Fact]
    public void J6_ConfirmedChildIsThePlayerInTheMenuWithItsTimerRunning()
    {
        var menu = new ChildrenMenu().Start();
        ChildrenMenu.AddChild("Noa", new DateTime(2016, 4, 2));
        // Eli's limit is 600 seconds with 300 remaining and a last login of now.
        string eli = ChildrenMenu.AddChild("Eli", new DateTime(2018, 1, 9), ChildrenMenu.TimerFields(DateTime.Now, 600, 300));
        menu.Login(2);

        menu.Select("Eli");

        // The session's player id is the document id AddChild returned.
        Assert.Equal(eli, Session.player.Id_joueur);
        Assert.True(EngineHost.RunUntil(() => menu.Menu.gameObject.activeSelf && !menu.SelectPlayer.gameObject.activeSelf, 1f));
        var timerText = Scene.Get<TextMeshProUGUI>(menu.Timer, "timerText");
        // 300 seconds show as 05:00; after about five seconds of running, the text reads 04:55,
        // within the 6 second wait.
        Assert.True(EngineHost.RunUntil(() => timerText.text == "04:55", 6f));
        // Selecting the child also writes a profile picture into its stored playerInfo.
        Assert.True(EngineHost.RunUntil(() => JsonUtility.FromJson<PlayerInfo>((string)ChildrenMenu.Doc(eli)["playerInfo"]).profile_picture != "", 1f));
    }

    [Fact]
    public void J7_EditorUpdatesAChildsDocAndDeletesAChild()
    {
        var menu = new ChildrenMenu().Start();
        string noa = ChildrenMenu.AddChild("Noa", new DateTime(2016, 4, 2));
        string eli = ChildrenMenu.AddChild("Eli", new DateTime(2018, 1, 9));
        menu.Login(2);
        menu.Editor.OpenPlayerEditor();

        Row(menu, "Noa").Find("Buttons/Edit").GetComponent<Button>().onClick.Invoke();
        var firstname = Scene.Get<TMP_InputField>(menu.Editor, "updatePlayer_firstnameInputfield");
        // Day and month show as two-digit texts taken from the stored birthday.
        Assert.Equal(("Noa", "02", "04", "2016"), (firstname.text, Scene.Get<TMP_InputField>(menu.EditDate, "dayInput").text,
            Scene.Get<TMP_InputField>(menu.EditDate, "monthInput").text, Scene.Get<TMP_InputField>(menu.EditDate, "yearInput").text));
        firstname.text = "Noah";
        // One press of day up moves the birthday to the next day, checked after the save.
        Scene.Get<Button>(menu.EditDate, "day_UpButton").onClick.Invoke();
        Scene.Get<Button>(menu.Editor, "updatePlayerButton").onClick.Invoke();

        Assert.True(EngineHost.RunUntil(() => (string)ChildrenMenu.Doc(noa)["firstName"] == "Noah", 1f));
        // Substring(11) drops the 11-character "Timestamp: " prefix before parsing.
        Assert.Equal(new DateTime(2016, 4, 3), DateTime.Parse(ChildrenMenu.Doc(noa)["birthday"].ToString().Substring(11)));
        Assert.Equal("Noah", Row(menu, "Noah").Find("Name").GetChild(0).GetComponent<TextMeshProUGUI>().text);

        Row(menu, "Eli").Find("Buttons/Remove").GetComponent<Button>().onClick.Invoke();
        // Remove only opens the confirmation panel; DeleteChild performs the delete.
        Assert.True(EngineHost.RunUntil(() => menu.DeletePanel.gameObject.activeSelf, 1f));
        menu.Editor.DeleteChild();

        Assert.True(EngineHost.RunUntil(() => !ChildrenMenu.Users.Document(eli).GetSnapshotAsync().Result.Exists, 1f));
        // Both the editor rows and the session's child array drop to one.
        Assert.True(EngineHost.RunUntil(() => Rows(menu).Count() == 1 && Session.parent.childs.Length == 1, 1f));

        // A delete the database refuses leaves the child listed.
        Firebase.Firestore.FirebaseFirestore.DenyForTests("Users");
        Row(menu, "Noah").Find("Buttons/Remove").GetComponent<Button>().onClick.Invoke();
        menu.Editor.DeleteChild();
        // Half a second of engine time for the refused delete to come back.
        EngineHost.RunUntil(() => false, 0.5f);
        Assert.Equal(1, Session.parent.childs.Length);
    }

    [Fact]
    public void EditorRefusesAFieldItsRegexRefusesAndSavesOnlyWhenAllMatch()
    {
        var menu = new ChildrenMenu().Start();
        string noa = ChildrenMenu.AddChild("Noa", new DateTime(2016, 4, 2));
        menu.Login(1);
        menu.Editor.OpenPlayerEditor();
        Row(menu, "Noa").Find("Buttons/Edit").GetComponent<Button>().onClick.Invoke();
        var name = Scene.Get<TMP_InputField>(menu.Editor, "updatePlayer_nameInputfield");
        var firstname = Scene.Get<TMP_InputField>(menu.Editor, "updatePlayer_firstnameInputfield");
        var save = Scene.Get<Button>(menu.Editor, "updatePlayerButton");
        var refused = new List<string>();
        // The events record each refusal in the order it happens.
        menu.NameRegex.RegexUnmatch += () => refused.Add("name");
        menu.FirstnameRegex.RegexUnmatch += () => refused.Add("firstname");

        // R2-D2 contains digits, which the name pattern refuses.
        name.text = "R2-D2";
        save.onClick.Invoke();
        name.text = "Levi";
        // With the name valid again, the empty first name is the refused field.
        firstname.text = "";
        save.onClick.Invoke();
        EngineHost.Step();

        Assert.Equal(new[] { "name", "firstname" }, refused);
        // Neither refused save reached Firestore, so the document still holds its seeded values.
        Assert.Equal(("Levi", "Noa"), ((string)ChildrenMenu.Doc(noa)["name"], (string)ChildrenMenu.Doc(noa)["firstName"]));
        name.text = "Ben-Haim";
        firstname.text = "Noa";
        save.onClick.Invoke();
        // Once both fields match, the save goes through.
        Assert.True(EngineHost.RunUntil(() => (string)ChildrenMenu.Doc(noa)["name"] == "Ben-Haim", 1f));
    }

    /// <summary>
    /// The editor's rows live in its private playerButtonContainer.
    /// </summary>
    private static IEnumerable<Transform> Rows(ChildrenMenu menu) => ChildrenMenu.Rows(Scene.Get<Transform>(menu.Editor, "playerButtonContainer"));

    private static Transform Row(ChildrenMenu menu, string firstname) => ChildrenMenu.Row(Scene.Get<Transform>(menu.Editor, "playerButtonContainer"), firstname);
}
