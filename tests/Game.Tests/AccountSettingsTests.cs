/*
 * Drives the children menu through the account screens against a local backend server and checks
 * both the requests it receives and the game state left behind. xUnit builds a new instance for
 * each test, so every test gets a fresh scene and its own server, with the backend host pointed at
 * it. The tests cover three things: email, password, teacher type and music volume updates; the
 * player-info save and the debug key chords; and how a server error and a network error are shown
 * and retried.
 */
using System;
using System.Linq;
using Servers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class AccountSettingsTests : IDisposable
{
    private const string NewEmail = "new.parent@mail.example";
    private readonly BackendServer backend = BackendServer.Start();

    public AccountSettingsTests()
    {
        Scene.Reset();
        // The mapping is undone in Dispose, before the server stops, so no test inherits another's
        // address.
        GameHostMap.Add(BackendServer.Host, backend.Address);
    }

    public void Dispose()
    {
        GameHostMap.Remove(BackendServer.Host);
        backend.Dispose();
    }

    [Fact]
    public void J10_EmailAndPasswordUpdatesSendTheirFormsAndTheTypeIsMergedIntoUsers()
    {
        var menu = new ChildrenMenu().Start();
        menu.Login(0);
        Scene.Get<Button>(menu.Updater, "accountButton").onClick.Invoke();
        var email = Scene.Get<TMP_InputField>(menu.Updater, "update_emailInputfield");
        Assert.Equal(ChildrenMenu.Email, email.text);

        email.text = NewEmail;
        menu.Updater.TryUpdateEmail();
        // RunUntil steps frames until the condition holds or five seconds pass, so the asserts
        // below see the finished requests.
        Assert.True(EngineHost.RunUntil(() => Session.auth.login == NewEmail, 5f));
        Scene.Get<TMP_InputField>(menu.Updater, "update_passwordInputfield").text = "secret-2";
        menu.Updater.TryUpdatePassword();
        Assert.True(EngineHost.RunUntil(() => Session.auth.pwd == "secret-2", 5f));

        var sent = backend.Requests;
        // The requests are checked in order: the email form comes first and the password form
        // second.
        Assert.Equal(("POST", "user/email", NewEmail), (sent[0].Method, sent[0].Path, sent[0].Form["email_user"]));
        Assert.Equal(("POST", "user/password", "secret-2"), (sent[1].Method, sent[1].Path, sent[1].Form["password_user"]));
        Assert.Equal((NewEmail, "secret-2"), (SaveSystem.Load<Auth>("auth").login, SaveSystem.Load<Auth>("auth").pwd));
        Assert.Equal(NewEmail, Session.parent.email);

        Scene.Get<Toggle>(menu.Updater, "teacherToggle").isOn = true;
        menu.Updater.ValidTeacherType();
        Assert.True(EngineHost.RunUntil(() => (string)ChildrenMenu.Doc(Session.parent.id_parent)["type"] == "teacher", 1f));
        // The merge changes only the type. The stored email is still the login email from before
        // this test's update.
        Assert.Equal(ChildrenMenu.Email, ChildrenMenu.Doc(Session.parent.id_parent)["email"]);
        Scene.Get<Slider>(menu.Updater, "musicSlider").value = 0.25f;
        menu.Updater.ValidSoundVolume();
        Assert.Equal(0.25f, PlayerPrefs.GetFloat(AudioManager.MUSIC_VOLUM_KEY));
    }

    [Fact]
    public void PlayerInfosSaveAndTheRequestTesterKeysSendTheirForms()
    {
        var menu = new ChildrenMenu().Start();
        ChildrenMenu.AddChild("Noa", new DateTime(2016, 4, 2));
        menu.Login(1);
        menu.Select(0);
        bool saved = false;

        ServiceLocator.GetService<PlayerInfosController>().Save(() => saved = true);
        Assert.True(EngineHost.RunUntil(() => saved, 5f));
        EngineHost.PressKey(KeyCode.U);
        EngineHost.PressKey(KeyCode.P);
        // One frame passes between the U+P and U+E chords, so each chord is read on its own.
        EngineHost.Step();
        EngineHost.PressKey(KeyCode.U);
        EngineHost.PressKey(KeyCode.E);
        Assert.True(EngineHost.RunUntil(() => backend.Requests.Count == 3, 5f));

        // Indexing by path ignores the order the three requests arrived in. A repeated path would
        // make ToDictionary throw.
        var sent = backend.Requests.ToDictionary(r => r.Path, r => r.Form);
        Assert.Equal("1.0.0", JsonUtility.FromJson<PlayerInfo>(sent["user/infos"]["infos_joueur"]).version);
        Assert.Equal("PASSWORD_PLACEHOLDER", sent["user/password"]["password_user"]);
        Assert.Equal("test.user@mail.example", sent["user/email"]["email_user"]);
    }

    [Fact]
    public void AFailedUpdateKeepsTheLoginAndShowsTheErrorThenANetworkErrorIsRetried()
    {
        var menu = new ChildrenMenu().Start();
        menu.Login(0);
        var errorPanel = Scene.Get<GameObject>(menu.Http, "errorPanel");
        // The panel is hidden first, so activeSelf only turns true once the failure is shown.
        errorPanel.SetActive(false);
        Scene.Get<Button>(menu.Updater, "accountButton").onClick.Invoke();
        Scene.Get<TMP_InputField>(menu.Updater, "update_emailInputfield").text = NewEmail;

        backend.SetStatus("user/email", 500);
        menu.Updater.TryUpdateEmail();
        Assert.True(EngineHost.RunUntil(() => errorPanel.activeSelf, 5f));
        Assert.Equal(menu.Lm.GetText("server_error"), Scene.Get<TextMeshProUGUI>(menu.Http, "errorText").text);
        Assert.Equal((ChildrenMenu.Email, ChildrenMenu.Email), (Session.auth.login, SaveSystem.Load<Auth>("auth").login));
        Scene.Get<Button>(menu.Http, "backButton").onClick.Invoke();

        backend.SetStatus("user/email", 200);
        // The backend host is pointed at a server that is disposed at once. The next request then
        // fails at the network level instead of getting a status, which is the case where the
        // retry button is shown.
        var closed = BackendServer.Start();
        GameHostMap.Add(BackendServer.Host, closed.Address);
        closed.Dispose();
        menu.Updater.TryUpdateEmail();
        Assert.True(EngineHost.RunUntil(() => errorPanel.activeSelf, 5f));
        Assert.True(Scene.Get<Button>(menu.Http, "retryButton").gameObject.activeSelf);
        Assert.Equal(ChildrenMenu.Email, Session.auth.login);

        // The host goes back to the live backend before retry, so the retried form reaches it and
        // the login changes.
        GameHostMap.Add(BackendServer.Host, backend.Address);
        Scene.Get<Button>(menu.Http, "retryButton").onClick.Invoke();
        Assert.True(EngineHost.RunUntil(() => Session.auth.login == NewEmail, 5f));
        Assert.Equal(NewEmail, backend.Requests.Last().Form["email_user"]);
    }
}
