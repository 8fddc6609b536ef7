/*
 * Runs the Menu scene's account flow from end to end. AccountScene builds the panels, the
 * AccountController, the player creator and the initialisation hook, and wires them together. Each
 * test then fills fields, presses buttons or calls controller methods, and uses
 * EngineHost.RunUntil to run frames until the panels, the session, the Firebase data, the saved
 * auth file or the outgoing mail reach the expected state. ExistingParent seeds an Auth user with
 * a parent document and one child. A saved Auth makes the scene log in by itself as soon as
 * initialisation ends.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using CalleRo.Initialisation;
using CalleRo.UI;
using Firebase.Auth;
using Firebase.Firestore;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;

/// <summary>The Menu scene's objects the account jobs reach, joined as the scene joins them.</summary>
public sealed class AccountScene
{
    public readonly GameObject Root = Scene.Root("Menu");
    public readonly AccountController Account;
    public readonly LanguageManager Language;
    /// <summary>
    /// Keyed by panel name. Shows compares the active state of every entry, so a panel added here
    /// becomes part of every Shows check.
    /// </summary>
    public readonly Dictionary<string, FadeEffect> Panels = new Dictionary<string, FadeEffect>();

    public AccountScene()
    {
        // Panel 0 is the one open at start (the title).
        foreach (string name in new[] { "Title", "Language", "Account", "selectPlayer", "Menu" })
        {
            Panels[name] = Scene.Child<FadeEffect>(Root, name);
            Panels[name].gameObject.SetActive(name == "Title");
        }
        // The PanelDictionnary is handed all five panels.
        Scene.Set(Scene.Child<PanelDictionnary>(Root, "PanelDictionnary"), "panels", Panels.Values.ToList());
        Language = Scene.Child<LanguageManager>(Root, "LanguageManager");
        // A language list with a single "fr" entry gives LanguageManager something to load. The
        // deletion test later reads its feedback string back through GetText.
        Scene.Set(Language, "langList", new LanguageList { languageElements = new List<LanguageElement> { new LanguageElement { key = "fr", name = "Français" } } });
        Scene.Fill(Scene.Child<ParentalGate>(Root, "ParentalGate"));

        Account = Scene.Child<AccountController>(Root, "AccountController");
        // Each panel is set on the controller under a field named like the panel, so these names
        // must match the controller's field names exactly.
        foreach (string name in new[] { "Title", "Language", "Account", "selectPlayer", "Menu" })
            Scene.Set(Account, name, Panels[name]);
        // The popup is created inactive. The deletion test takes this popup turning active as the
        // sign that the feedback was shown.
        GameObject deletionPopup = Scene.Child(Root, "DeletionPopup", false);
        Scene.Set(Account, "account_deletion_feedback", Scene.Child<TextMeshProUGUI>(deletionPopup, "Feedback"));
        Scene.Set(Account, "playerButtonPool", PlayerButtonPool());
        var creator = Scene.Fill(Scene.Child<PlayerCreator>(Root, "PlayerCreator"));
        // Creating a child refreshes the controller's list of players.
        Scene.Get<UnityEvent>(creator, "onSuccess").AddListener(Account.DisplayPlayers);
        Scene.Set(Account, "playerCreator", creator);
        Scene.Fill(Account);
        // All four error texts start hidden, so a test can treat any of them turning active as
        // that error being raised.
        foreach (string error in new[] { "login_error", "signin_confirmPasswordErrorText", "age_errorText", "signin_error" })
            Get<TextMeshProUGUI>(error).gameObject.SetActive(false);
        // The login password field gets the preview component that the auto-login test uses to
        // check masking.
        Field("login_passwordInputfield").gameObject.AddComponent<TMP_Inputfield_PreviewPassword>();
        // The sign-up test presses this button instead of calling TrySignin directly.
        Get<Button>("signin_button").onClick.AddListener(Account.TrySignin);

        // TryAutoLogin runs when initialisation ends. Building the scene while a saved Auth exists
        // is therefore enough to log in, with no call from the test.
        var init = Scene.Child<GameInitialization>(Root, "GameInitialization");
        Scene.Get<UnityEvent>(init, "onInitialisationEnd").AddListener(Account.TryAutoLogin);
        // The root is switched on last, after every field and listener is in place.
        Root.SetActive(true);
    }

    /// <summary>The pool of player buttons; its prefab (a button with a name and a picture) is an asset, never active in the scene.</summary>
    private SimpleObjectPool PlayerButtonPool()
    {
        // The prefab sits under an inactive root, so it never appears or runs in the scene. The
        // pool makes the visible buttons from it.
        GameObject assets = new GameObject("Assets");
        assets.SetActive(false);
        GameObject prefab = Scene.Child(assets, "PlayerButton");
        prefab.AddComponent<Image>();
        prefab.AddComponent<Button>().targetGraphic = prefab.GetComponent<Image>();
        Scene.Child<TextMeshProUGUI>(prefab, "Name");
        Scene.Set(Scene.Child<Image>(prefab, "Picture").gameObject.AddComponent<ProfilePictureDisplay>(), "auto", false);
        var pool = Scene.Child<SimpleObjectPool>(Root, "PlayerButtonPool");
        pool.prefab = prefab;
        return pool;
    }

    /// <summary>
    /// Reads a controller field by name. The form fields, toggles, buttons and error texts are all
    /// reached this way.
    /// </summary>
    public T Get<T>(string field) => Scene.Get<T>(Account, field);

    public TMP_InputField Field(string field) => Get<TMP_InputField>(field);

    /// <summary>
    /// True only when the named panel is active and every other panel is inactive, so a stray open
    /// panel fails the check. An unknown name matches only when all panels are off.
    /// </summary>
    public bool Shows(string panel) => Panels.All(p => p.Value.gameObject.activeSelf == (p.Key == panel));

    /// <summary>
    /// Reads the text of the first TextMeshProUGUI in each button under playerButtonsParent; for
    /// the seeded child this is its firstName. Inactive pooled buttons are skipped.
    /// </summary>
    public string[] ListedPlayers() => Get<Transform>("playerButtonsParent").GetComponentsInChildren<Button>()
        .Select(b => b.GetComponentInChildren<TextMeshProUGUI>().text).ToArray();
}

public class AccountTests
{
    private const string Email = "parent@mail.example";
    private const string Password = "secret123";
    /// <summary>
    /// The path where the tests look for the login that SaveSystem saved under the name "auth". The
    /// tests assert that this file exists after logins, and that it is gone after logouts, failed
    /// logins and deletion.
    /// </summary>
    private static readonly string AuthFile = Path.Combine(Scene.DataPath, "auth");

    /// <summary>
    /// xUnit creates a new instance for every test, so this reset runs before each one.
    /// </summary>
    public AccountTests()
    {
        Scene.Reset();
    }

    /// <summary>An account made earlier: the Auth user, its Users document and one child.</summary>
    private static string ExistingParent()
    {
        // Creates the Auth user; its id becomes the key of the parent's Users document.
        string uid = FirebaseAuth.DefaultInstance.CreateUserWithEmailAndPasswordAsync(Email, Password).Result.UserId;
        CollectionReference users = FirebaseFirestore.DefaultInstance.Collection("Users");
        users.Document(uid).SetAsync(new Dictionary<string, object> { { "email", Email }, { "type", "parent" } });
        // The child document shares the parent's email, starts with 5000 money and holds an empty
        // PlayerInfo as JSON.
        users.Document("child1").SetAsync(new Dictionary<string, object>
        {
            { "name", "Martin" }, { "firstName", "Léa" }, { "birthday", new DateTime(2017, 3, 2, 0, 0, 0, DateTimeKind.Utc) },
            { "default_PI", true }, { "email", Email }, { "type", "student" }, { "money", 5000 },
            { "playerInfo", JsonUtility.ToJson(new PlayerInfo(null, "")) }
        });
        return uid;
    }

    /// <summary>
    /// Reads the task's status at once, without waiting. It is true only if the sign-in has already
    /// completed successfully at that moment.
    /// </summary>
    private static bool SignedIn(string email, string password) =>
        FirebaseAuth.DefaultInstance.SignInWithEmailAndPasswordAsync(email, password).Status == System.Threading.Tasks.TaskStatus.RanToCompletion;

    [Fact]
    public void SignUpCreatesTheTeacherAccountLogsInAndMailsTheConfirmation()
    {
        var scene = new AccountScene();
        // The game's mail is sent to a local SMTP server whose host and port come from these
        // variables. The finally block clears them again.
        using var smtp = Servers.SmtpStandIn.Start();
        Environment.SetEnvironmentVariable("GAME_SMTP_HOST", "127.0.0.1");
        Environment.SetEnvironmentVariable("GAME_SMTP_PORT", smtp.Port.ToString());
#pragma warning disable SYSLIB0014
        var trusted = ServicePointManager.ServerCertificateValidationCallback;
        ServicePointManager.ServerCertificateValidationCallback = (sender, cert, chain, errors) =>
            cert != null && cert.GetCertHashString() == smtp.Certificate.GetCertHashString();
        try
        {
            scene.Field("signin_emailInputfield").text = Email;
            scene.Field("signin_passwordInputfield").text = Password;
            scene.Field("signin_confirmPasswordInputfield").text = Password;
            scene.Get<Toggle>("gdpr").isOn = true;
            scene.Get<Toggle>("age").isOn = true;
            scene.Get<Toggle>("teacher").isOn = true;
            scene.Get<Button>("signin_button").onClick.Invoke();

            // Waits up to 5 seconds for all three conditions: one message sent, a teacher session,
            // and the player selection panel shown.
            Assert.True(EngineHost.RunUntil(() => smtp.Messages.Count == 1 && Session.parent?.type == "teacher" && scene.Shows("selectPlayer"), 5f));
            string uid = FirebaseAuth.DefaultInstance.CurrentUser.UserId;
            Assert.Equal(Email, FirebaseAuth.DefaultInstance.CurrentUser.Email);
            var user = FirebaseFirestore.DefaultInstance.Collection("Users").Document(uid).GetSnapshotAsync().Result.ToDictionary();
            Assert.Equal(Email, user["email"]);
            Assert.Equal("teacher", user["type"]);
            // Besides email and type, the new Users document gets a Firestore Timestamp under
            // createdAt.
            Assert.IsType<Timestamp>(user["createdAt"]);
            Assert.Equal(uid, Session.parent.id_parent);
            Assert.True(File.Exists(AuthFile));
            // The confirmation goes to the new account's address only.
            Assert.Equal(new[] { Email }, smtp.Messages[0].To);
        }
        finally
        {
            ServicePointManager.ServerCertificateValidationCallback = trusted;
#pragma warning restore SYSLIB0014
            Environment.SetEnvironmentVariable("GAME_SMTP_HOST", null);
            Environment.SetEnvironmentVariable("GAME_SMTP_PORT", null);
        }
    }

    [Fact]
    public void AutoLoginListsTheChildrenLogoutReturnsToTitleAndLoginByHandSavesTheAuthFile()
    {
        // The seeded account plus a saved Auth with the same credentials lets the scene log in
        // once initialisation ends.
        string uid = ExistingParent();
        SaveSystem.Save(new Auth(Email, Password), "auth");
        var scene = new AccountScene();

        Assert.True(EngineHost.RunUntil(() => scene.ListedPlayers().Length == 1 && scene.Shows("selectPlayer"), 5f));
        Assert.Equal("Léa", scene.ListedPlayers()[0]);
        Assert.Equal(uid, Session.parent.id_parent);
        Assert.Equal("parent", Session.parent.type);
        // A login sets FirstTime to 1. The failed-login test shows that TryAutoLogin then opens
        // Account instead of Language.
        Assert.Equal(1, PlayerPrefs.GetInt("FirstTime"));

        // Logout returns to Title and deletes the saved auth file.
        scene.Account.Logout();
        Assert.True(EngineHost.RunUntil(() => scene.Shows("Title"), 2f));
        Assert.False(File.Exists(AuthFile));

        // The field displays one bullet per character, 9 for this password, until PreviewPassword
        // reveals the text.
        TMP_InputField password = scene.Field("login_passwordInputfield");
        password.text = Password;
        Assert.Equal(new string('•', Password.Length), password.textComponent.text);
        password.GetComponent<TMP_Inputfield_PreviewPassword>().PreviewPassword();
        Assert.Equal(Password, password.textComponent.text);
        scene.Field("login_emailInputfield").text = Email;
        // A login by hand saves the credentials again and leaves login_error hidden.
        scene.Account.TryLogin();

        Assert.True(EngineHost.RunUntil(() => scene.Shows("selectPlayer") && File.Exists(AuthFile), 5f));
        Auth saved = SaveSystem.Load<Auth>("auth");
        Assert.Equal((Email, Password), (saved.login, saved.pwd));
        Assert.False(scene.Get<TextMeshProUGUI>("login_error").gameObject.activeSelf);
    }

    [Fact]
    public void ForgotPasswordSendsTheResetMailAndShowsTheMessage()
    {
        ExistingParent();
        // Builds only what PasswordForget needs: a send button wired to OnClick under an active
        // root. One frame lets the components start before any input.
        GameObject root = Scene.Root("Menu");
        GameObject go = Scene.Child(root, "SendButton");
        Button send = go.AddComponent<Button>();
        PasswordForget forget = Scene.Fill(go.AddComponent<PasswordForget>());
        send.onClick.AddListener(forget.OnClick);
        root.SetActive(true);
        EngineHost.Step();

        Scene.Get<TMP_InputField>(forget, "emailInput").text = Email;
        send.onClick.Invoke();

        TextMeshProUGUI message = Scene.Get<TextMeshProUGUI>(forget, "messageOutput");
        Assert.True(EngineHost.RunUntil(() => message.gameObject.activeSelf, 2f));
        // The resetMails list read from the Auth instance holds this address exactly once.
        Assert.Equal(new[] { Email }, Scene.Get<List<string>>(FirebaseAuth.DefaultInstance, "resetMails"));
        // After a request is sent, the send button is no longer interactable.
        Assert.False(send.interactable);
    }

    [Fact]
    public void DeleteAccountRemovesTheAuthUserShowsTheFeedbackAndLogsOut()
    {
        ExistingParent();
        SaveSystem.Save(new Auth(Email, Password), "auth");
        var scene = new AccountScene();
        Assert.True(EngineHost.RunUntil(() => scene.Shows("selectPlayer"), 5f));
        // Lock is switched on first so that its hiding can be checked after the deletion.
        scene.Get<GameObject>("Lock").SetActive(true);

        // Deletion goes through re-authentication. The test then expects the popup with its
        // feedback, the Title panel, a sign-in that no longer works, no auth file and Lock hidden.
        scene.Account.ReAuthenticateBeforeDelete();

        TextMeshProUGUI feedback = scene.Get<TextMeshProUGUI>("account_deletion_feedback");
        Assert.True(EngineHost.RunUntil(() => feedback.transform.parent.gameObject.activeSelf && scene.Shows("Title"), 2f));
        // The feedback is the localised text for the "account_deletion_feedback_good" key.
        Assert.Equal(scene.Language.GetText("account_deletion_feedback_good"), feedback.text);
        Assert.False(SignedIn(Email, Password));
        Assert.False(File.Exists(AuthFile));
        Assert.False(scene.Get<GameObject>("Lock").activeSelf);
    }

    [Fact]
    public void SignUpNeedsGdprConsentMatchingPasswordsTheAgeToggleAndAnUnusedEmail()
    {
        var scene = new AccountScene();
        EngineHost.Step();
        Button signin = scene.Get<Button>("signin_button");
        Toggle gdpr = scene.Get<Toggle>("gdpr");
        // The sign-up button is interactable exactly while the GDPR toggle is on.
        Assert.False(signin.interactable);
        gdpr.isOn = true;
        Assert.True(signin.interactable);
        gdpr.isOn = false;
        Assert.False(signin.interactable);

        scene.Field("signin_emailInputfield").text = Email;
        scene.Field("signin_passwordInputfield").text = Password;
        // The confirmation has one extra character, so only the confirm error should appear and no
        // user should be created.
        scene.Field("signin_confirmPasswordInputfield").text = Password + "x";
        scene.Get<Toggle>("age").isOn = true;
        scene.Account.TrySignin();
        // Runs half a second of frames with a condition that never holds, giving TrySignin time to
        // act before the checks.
        EngineHost.RunUntil(() => false, 0.5f);
        Assert.True(scene.Get<TextMeshProUGUI>("signin_confirmPasswordErrorText").gameObject.activeSelf);
        Assert.Null(FirebaseAuth.DefaultInstance.CurrentUser);

        scene.Field("signin_confirmPasswordInputfield").text = Password;
        // With matching passwords the confirm error clears, but with age off the age error shows
        // and still no account exists.
        scene.Get<Toggle>("age").isOn = false;
        scene.Account.TrySignin();
        EngineHost.RunUntil(() => false, 0.5f);
        Assert.False(scene.Get<TextMeshProUGUI>("signin_confirmPasswordErrorText").gameObject.activeSelf);
        Assert.True(scene.Get<TextMeshProUGUI>("age_errorText").gameObject.activeSelf);
        Assert.Null(FirebaseAuth.DefaultInstance.CurrentUser);
        Assert.False(SignedIn(Email, Password));

        // Seeding the account makes this email taken, so the now valid form fails with
        // signin_error.
        ExistingParent();
        scene.Get<Toggle>("age").isOn = true;
        scene.Account.TrySignin();
        Assert.True(EngineHost.RunUntil(() => scene.Get<TextMeshProUGUI>("signin_error").gameObject.activeSelf, 2f));
    }

    [Fact]
    public void FailedLoginsDropTheAuthFileAndOnlyALoginByHandShowsTheError()
    {
        ExistingParent();
        // The saved password differs from the account's, so the automatic login fails.
        SaveSystem.Save(new Auth(Email, "changed-since"), "auth");
        var scene = new AccountScene();
        TextMeshProUGUI error = scene.Get<TextMeshProUGUI>("login_error");

        // A saved password that no longer works: back to the account screen, silently.
        Assert.True(EngineHost.RunUntil(() => scene.Shows("Account") && !File.Exists(AuthFile), 2f));
        Assert.False(error.gameObject.activeSelf);
        Assert.Null(Session.parent);

        // No auth file: the language screen on the first launch, the account screen after.
        PlayerPrefs.SetInt("FirstTime", 0);
        scene.Account.TryAutoLogin();
        Assert.True(EngineHost.RunUntil(() => scene.Shows("Language"), 2f));
        PlayerPrefs.SetInt("FirstTime", 1);
        scene.Account.TryAutoLogin();
        Assert.True(EngineHost.RunUntil(() => scene.Shows("Account"), 2f));

        scene.Field("login_emailInputfield").text = Email;
        scene.Field("login_passwordInputfield").text = "wrong-password";
        // A wrong password typed by hand shows login_error, stays on Account, starts no session
        // and saves no auth file.
        scene.Account.TryLogin();
        Assert.True(EngineHost.RunUntil(() => error.gameObject.activeSelf, 2f));
        Assert.True(scene.Shows("Account"));
        Assert.Null(Session.parent);
        Assert.False(File.Exists(AuthFile));
    }
}
