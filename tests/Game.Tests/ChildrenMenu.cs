/*
 * Builds the Menu scene's child-facing components in code and hands tests a live handle on them.
 * The constructor creates each component under the Menu root or the Prefabs holder. It sets chosen
 * private fields through Scene.Set and lets Scene.Fill supply the rest, creating each object
 * before any field that refers to it. Start then activates the root and creates the parent's Auth
 * account and Users document, so it must run before Login, Select or SelectOther. The static
 * helpers write and read Users documents directly rather than through the UI, so tests can seed
 * children and check what the scene saved.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Firebase.Auth;
using Firebase.Firestore;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Choice = PersonalizationBase.Type.Choice;

/// <summary>
/// The Menu scene's parts for children, the parental gate, the play-time limit, account settings and
/// the birthday screen, joined as the scene joins them; prefabs live under a holder never activated.
/// </summary>
public sealed class ChildrenMenu
{
    /// <summary>
    /// Credentials that Start registers and Login submits; AddChild also copies Email into every
    /// child document it writes.
    /// </summary>
    public const string Email = "parent@mail.example", Password = "secret-1";
    /// <summary>
    /// Root is what Start activates; Prefabs is never activated, so the templates built under it
    /// stay inactive.
    /// </summary>
    private readonly GameObject Root = Scene.Root("Menu"), Prefabs = Scene.Root("Prefabs");
    /// <summary>
    /// Every panel made by Panel is appended to this dictionary's private panels list.
    /// </summary>
    private readonly PanelDictionnary panels;
    public readonly LanguageManager Lm;
    /// <summary>
    /// Panels the tests watch: SelectPlayer and Menu for the switch after confirming a child,
    /// DeletePanel for the delete confirmation.
    /// </summary>
    public readonly FadeEffect SelectPlayer, Menu, DeletePanel, BirthdayPanel, LockPanel;
    public readonly ParentalGate Gate;
    public readonly ParentalGateChecker Checker;
    public readonly ParentalGateTimer Timer;
    public readonly AccountController Accounts;
    public readonly PlayerCreator Creator;
    public readonly DatePicker CreateDate, EditDate;
    public readonly PlayerEditor Editor;
    public readonly RegexChecker NameRegex, FirstnameRegex;
    public readonly TimerSettings TimerSettings;
    public readonly AccountSettings Settings;
    public readonly HttpResponseCodeHandler Http;
    public readonly AccountUpdater Updater;
    public readonly BirthdayChecker Birthday;

    public ChildrenMenu()
    {
        Lm = Scene.Child<LanguageManager>(Root, "LanguageManager");
        // A single French entry; AccountUpdater's languages list below holds one matching Français
        // toggle.
        Scene.Set(Lm, "langList", new LanguageList { languageElements = new List<LanguageElement> { new LanguageElement { key = "fr", name = "Français" } } });
        Scene.Child<AudioManager>(Root, "AudioManager");
        // Built before any Request object below, as the error dialog must exist when calls start.
        Http = Scene.Fill(Scene.Child<HttpResponseCodeHandler>(Root, "HttpResponseCodeHandler"));
        panels = Scene.Child<PanelDictionnary>(Root, "Panels");
        // Title is the only panel Panel creates active; every other panel made through Panel
        // starts hidden.
        Panel("Title", true);
        SelectPlayer = Panel("SelectPlayer"); Menu = Panel("Menu"); DeletePanel = Panel("PlayerDelete"); BirthdayPanel = Panel("Birthday");
        // The lock panel is a plain Root child, not registered in the panel dictionary; the
        // checker below receives it.
        LockPanel = Scene.Child<FadeEffect>(Root, "Lock");

        // Checker is built first because both Gate and AccountSettings take it as their
        // parentalGateChecker.
        Checker = Wire(Scene.Child<ParentalGateChecker>(Root, "ParentalGateChecker"), ("lockPanel", LockPanel));
        Gate = Wire(Scene.Child<ParentalGate>(Root, "ParentalGate"), ("parentalGateChecker", Checker));
        Gate.autoInterrupt = true;
        Scene.Get<GameObject>(Gate, "timeOutPanel").SetActive(false);
        Scene.Get<Slider>(Gate, "timeExtendSlider").maxValue = 60;
        Timer = Scene.Fill(Scene.Child<ParentalGateTimer>(Root, "ParentalGateTimer"));

        // One personalisation type, hair, with two choices of which brown starts selected; J5
        // reads this type back from the saved playerInfo.
        var avatar = Scene.Child<CharacterPersonalization>(Root, "Avatar");
        // Type toggle template, an Icon image holding a Toggled image, kept under the inactive
        // Prefabs holder.
        GameObject typeToggle = Scene.Child<Toggle>(Prefabs, "TypeToggle").gameObject;
        Scene.Child<Image>(Scene.Child<Image>(typeToggle, "Icon").gameObject, "Toggled");
        Wire(avatar, ("types", new List<PersonalizationBase.Type> { new PersonalizationBase.Type { name = "hair", Choices = new[] { new Choice { key = "brown", selected = true }, new Choice { key = "blond" } } } }),
            ("TypePrefab", typeToggle), ("TypeContainer", Scene.Child(avatar.gameObject, "Types")), ("display", Picture(avatar.gameObject)),
            ("genders", new List<Toggle> { Gender(avatar, "Girl"), Gender(avatar, "Boy") }), ("character_head", new RenderTexture { width = 8, height = 8 }));

        // Filled before its date picker exists; the Wire call after it then sets the avatar and
        // that picker explicitly.
        Creator = Scene.Fill(Scene.Child<PlayerCreator>(Root, "PlayerCreator"));
        CreateDate = Scene.Fill(Scene.Child<DatePicker>(Creator.gameObject, "Birthday"));
        Wire(Creator, ("characterPersonalization", avatar), ("createPlayer_birthdayDatePicker", CreateDate));
        Accounts = Wire(Scene.Child<AccountController>(Root, "AccountController"), ("selectPlayer", SelectPlayer), ("Account", Panel("Account")),
            ("Menu", Menu), ("Language", Panel("Language")), ("playerButtonPool", PlayerButtonPool(Root, Prefabs)), ("characterCustomization", avatar), ("playerCreator", Creator));
        // A successful CreatePlayer makes AccountController redraw its buttons; J5 waits for the
        // count to go from 1 to 2 through this listener.
        Scene.Get<UnityEngine.Events.UnityEvent>(Creator, "onSuccess").AddListener(Accounts.DisplayPlayers);

        Editor = Scene.Fill(Scene.Child<PlayerEditor>(Root, "PlayerEditor"));
        EditDate = Scene.Fill(Scene.Child<DatePicker>(Editor.gameObject, "Birthday"));
        // Sharing one ToggleGroup makes the sun and moon toggles mutually exclusive.
        var dayNight = Scene.Child<ToggleGroup>(Editor.gameObject, "DayNight");
        Scene.Get<Toggle>(Editor, "updatePlayer_sunToggle").group = Scene.Get<Toggle>(Editor, "updatePlayer_moonToggle").group = dayNight;
        // Accepts one or more letters, spaces, apostrophes or hyphens: R2-D2 fails on its digits,
        // Ben-Haim passes.
        NameRegex = Regex(Editor, "updatePlayer_nameInputfield", @"^[\p{L} '-]+$");
        FirstnameRegex = Regex(Editor, "updatePlayer_firstnameInputfield", "");
        // Row template for the editor's pool: Name/Text, Buttons/Edit, Buttons/Remove and a
        // Picture; Row and the tests find children by these paths.
        GameObject row = Scene.Child(Prefabs, "EditRow"), buttons = Scene.Child(row, "Buttons");
        Scene.Child<TextMeshProUGUI>(Scene.Child(row, "Name"), "Text");
        Scene.Child<Button>(buttons, "Edit");
        Scene.Child<Button>(buttons, "Remove");
        Picture(row);
        // Both regex checkers are grouped in one MultipleRegexChecker; the row pool is named
        // EditRowPool after the template.
        Wire(Editor, ("playerEditorPanel", Panel("PlayerEditor")), ("playerDeletePanel", DeletePanel), ("updatePlayer_birthdayDatePicker", EditDate),
            ("regex", Wire(Scene.Child<MultipleRegexChecker>(Editor.gameObject, "Regex"), ("regexCheckers", new[] { NameRegex, FirstnameRegex }))),
            ("playerButtonPool", Pool(row)));

        // Row template for the timer settings list: a Name/Text label, a time slider capped at 120
        // and a picture.
        var pgChild = Scene.Child<PGChildObject>(Prefabs, "PGChild");
        Wire(pgChild, ("nameText", Scene.Child<TextMeshProUGUI>(Scene.Child(pgChild.gameObject, "Name"), "Text")));
        Scene.Get<Slider>(pgChild, "timeSlider").maxValue = 120;
        Picture(pgChild.gameObject);
        TimerSettings = Wire(Scene.Child<TimerSettings>(Root, "TimerSettings"), ("pgChildObjectPool", Pool(pgChild.gameObject)));
        Settings = Wire(Scene.Child<AccountSettings>(Root, "AccountSettings"), ("parentalGateChecker", Checker));

        // email and password are single Request objects shared by AccountUpdater and
        // RequestTester, so both send through the same child objects.
        Request email = NewRequest("user/email"), password = NewRequest("user/password");
        Updater = Wire(Scene.Child<AccountUpdater>(Root, "AccountUpdater"), ("updateEmailRequest", email), ("updatePasswordRequest", password));
        Scene.Set(Updater, "languages", new List<Toggle> { Scene.Child<Toggle>(Updater.gameObject, "Français") });
        Wire(Scene.Child<PlayerInfosController>(Root, "PlayerInfosController"), ("updatePlayerRequest", NewRequest("user/infos")));
        Wire(Scene.Child<RequestTester>(Root, "RequestTester"), ("updateUserEmailRequest", email), ("updateUserPasswordRequest", password));

        // PanelLocker gets the menu camera controller and its own LockPanel image; BirthdayChecker
        // takes the locker below.
        var locker = Scene.Child<PanelLocker>(Root, "PanelLocker");
        Wire(locker, ("menuCameraController", Scene.Child<MenuCameraController>(Root, "MenuCamera")), ("lockPanel", Scene.Child<Image>(locker.gameObject, "LockPanel").gameObject));
        var practice = Scene.Child<TextMeshProUGUI>(Prefabs, "Practice");
        Scene.Child<Image>(practice.gameObject, "Star");
        // Each call makes a new 1x1 sprite, so the two stars are distinct objects.
        Sprite Star() => Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
        Birthday = Wire(Scene.Child<BirthdayChecker>(Root, "BirthdayChecker"), ("BirthdayPanel", BirthdayPanel), ("panelLocker", locker),
            ("practicePrefab", practice.gameObject), ("stars", new[] { Star(), Star() }));
        // The list's element type is non-public, so it is reached as a plain IList and given two
        // reflected entries: ages 0 to 5 with amount 2, and 6 to 12 with amount 3.
        var sections = Scene.Get<IList>(Birthday, "practicesCount");
        sections.Add(AgeSection("tips_small", 2, 0, 5));
        sections.Add(AgeSection("tips_school", 3, 6, 12));
    }

    /// <summary>Starts the scene, and signs the parent up as the game does (Auth user, Users doc).</summary>
    public ChildrenMenu Start()
    {
        Root.SetActive(true);
        // Each Wait blocks until Firebase finishes, so the Auth user and the parent's document
        // both exist before the engine is stepped.
        FirebaseAuth.DefaultInstance.CreateUserWithEmailAndPasswordAsync(Email, Password).Wait();
        // The parent's Users document is keyed by the Auth user id and typed parent.
        Users.Document(FirebaseAuth.DefaultInstance.CurrentUser.UserId).SetAsync(new Dictionary<string, object>
            { { "email", Email }, { "createdAt", DateTime.Now }, { "type", "parent" } }).Wait();
        // One engine step lets the freshly activated components run before Start returns.
        EngineHost.Step();
        // Returning this lets a test write new ChildrenMenu().Start().
        return this;
    }

    /// <summary>
    /// Evaluated on each access rather than cached.
    /// </summary>
    public static CollectionReference Users => FirebaseFirestore.DefaultInstance.Collection("Users");

    /// <summary>
    /// Blocks on the snapshot through Result and returns its fields as a dictionary; tests poll it
    /// inside RunUntil.
    /// </summary>
    public static Dictionary<string, object> Doc(string id) => Users.Document(id).GetSnapshotAsync().Result.ToDictionary();

    /// <summary>A child's Users doc as PlayerCreator writes it, plus any timer fields.</summary>
    public static string AddChild(string firstname, DateTime birthday, Dictionary<string, object> more = null)
    {
        // A PlayerInfo with no selected elements, serialised with JsonUtility into the playerInfo
        // field.
        var info = new PlayerInfo(new CharacterPersonalization.CharacterPersonalizationSave { selectedElements = new PersonalizationBase.SelectedElement[0] }, "");
        // The surname is always Levi and money 5000; email is the parent's Email, as J5 also
        // expects of a child the scene creates.
        var doc = new Dictionary<string, object>
        {
            { "name", "Levi" }, { "firstName", firstname }, { "birthday", birthday }, { "default_PI", true }, { "createdAt", DateTime.Now },
            { "playerInfo", JsonUtility.ToJson(info) }, { "email", Email }, { "type", "student" }, { "money", 5000 }
        };
        // Entries of more overwrite same-named defaults, so a test can replace name or money as
        // well as add timer fields.
        if (more != null) foreach (var pair in more) doc[pair.Key] = pair.Value;
        // Blocks until Firestore assigns the document id, which tests later compare with
        // Session.player or pass to Doc.
        return Users.AddAsync(doc).Result.Id;
    }

    /// <summary>The play-time fields ParentalGate saves in a child's Users doc.</summary>
    public static Dictionary<string, object> TimerFields(DateTime lastLogin, float limit, float remaining) =>
        new Dictionary<string, object> { { "lastLoginDate", lastLogin }, { "timerMaxValue", limit }, { "remainingTime", remaining } };

    /// <summary>
    /// Reads AccountController's private list on each call, so it shows the current buttons; Login
    /// reads it with ?., allowing a null list.
    /// </summary>
    public List<Button> PlayerButtons => Scene.Get<List<Button>>(Accounts, "playerButtons");

    /// <summary>Logs the parent in through the login form's call and waits for the child list.</summary>
    public void Login(int children)
    {
        // Calls the controller's login method directly rather than typing into the form.
        Accounts.TryLogin(Email, Password);
        // Waits up to 2 seconds for exactly children buttons and a parent id; Login(0) fits a
        // parent with no child.
        if (!EngineHost.RunUntil(() => PlayerButtons?.Count == children && Session.parent.id_parent != null, 2f))
            throw new InvalidOperationException("the child list did not show");
    }

    /// <summary>Presses child i's button, then the confirm button.</summary>
    public void Select(int i)
    {
        // The child's button is pressed before the confirm button, in the order a user would.
        PlayerButtons[i].onClick.Invoke();
        Scene.Get<Button>(Accounts, "selectPlayer_button").onClick.Invoke();
    }

    /// <summary>
    /// FindIndex gives -1 for an unknown firstname, and PlayerButtons[-1] then throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    public void Select(string firstname) => Select(PlayerButtons.FindIndex(b => b.GetComponentInChildren<TextMeshProUGUI>().text == firstname));

    /// <summary>Goes back to the child list (the scene's "other player" button) and selects a child.</summary>
    public void SelectOther(string firstname)
    {
        Accounts.SelectOtherPlayer();
        // Waits up to 1 second for one button per session child and at least one button, so an
        // empty list does not pass.
        if (!EngineHost.RunUntil(() => PlayerButtons.Count == Session.parent.childs.Length && PlayerButtons.Count > 0, 1f))
            throw new InvalidOperationException("the child list did not show");
        Select(firstname);
    }

    /// <summary>The child list's button prefab (name text, profile picture) and its pool under root.</summary>
    public static SimpleObjectPool PlayerButtonPool(GameObject root, GameObject prefabs)
    {
        // The template image gains a Button whose target graphic is that same image.
        var button = Scene.Child<Image>(prefabs, "PlayerButton").gameObject.AddComponent<Button>();
        button.targetGraphic = button.GetComponent<Image>();
        Scene.Child<TextMeshProUGUI>(button.gameObject, "Name");
        Picture(button.gameObject);
        // The pool sits under root, outside the inactive Prefabs holder.
        var pool = Scene.Child<SimpleObjectPool>(root, "PlayerButtonPool");
        pool.prefab = button.gameObject;
        return pool;
    }

    /// <summary>The shown rows of a list, and the one whose Name text is firstname.</summary>
    public static IEnumerable<Transform> Rows(Transform container) =>
        Enumerable.Range(0, container.childCount).Select(container.GetChild).Where(t => t.gameObject.activeSelf);

    /// <summary>
    /// Single throws if no shown row, or more than one, has that name; Name's first child is the
    /// Text label of the EditRow template.
    /// </summary>
    public static Transform Row(Transform container, string firstname) =>
        Rows(container).Single(t => t.Find("Name").GetChild(0).GetComponent<TextMeshProUGUI>().text == firstname);

    /// <summary>Sets the given fields, then gives the other engine-typed ones objects (Scene.Fill).</summary>
    private static T Wire<T>(T component, params (string field, object value)[] fields) where T : Component
    {
        // Every pair is Set before Fill runs; the component is returned so Wire calls can nest.
        foreach (var (field, value) in fields) Scene.Set(component, field, value);
        return Scene.Fill(component);
    }

    private FadeEffect Panel(string name, bool active = false)
    {
        // Each panel is a Root child with a FadeEffect, registered in the dictionary's panels
        // list.
        var panel = Scene.Child(Root, name, active).AddComponent<FadeEffect>();
        Scene.Get<List<FadeEffect>>(panels, "panels").Add(panel);
        return panel;
    }

    private static Toggle Gender(Component avatar, string name)
    {
        var toggle = Scene.Child<Toggle>(avatar.gameObject, name);
        // Each gender toggle gets an Arrow child.
        Scene.Child(toggle.gameObject, "Arrow");
        return toggle;
    }

    private static ProfilePictureDisplay Picture(GameObject parent)
    {
        var picture = Scene.Child<Image>(parent, "Picture").gameObject.AddComponent<ProfilePictureDisplay>();
        // auto is turned off on every picture built here.
        Scene.Set(picture, "auto", false);
        return picture;
    }

    private SimpleObjectPool Pool(GameObject prefab)
    {
        // The pool is named after its template plus Pool, for example PGChildPool.
        var pool = Scene.Child<SimpleObjectPool>(Root, prefab.name + "Pool");
        pool.prefab = prefab;
        return pool;
    }

    /// <summary>
    /// Names the checker after the field, for example updatePlayer_nameInputfieldRegex, and binds
    /// it to the owner's input field of that name.
    /// </summary>
    private static RegexChecker Regex(Component owner, string field, string pattern) =>
        Wire(Scene.Child<RegexChecker>(owner.gameObject, field + "Regex"), ("inputfield", Scene.Get<TMP_InputField>(owner, field)), ("regex", pattern));

    /// <summary>
    /// The child is named by the method path, for example user/email; timeOut is 10, 200 counts as
    /// success, and 500 warns with server_error and allows a retry.
    /// </summary>
    private Request NewRequest(string method) => Wire(Scene.Child<Request>(Root, method), ("method", method), ("timeOut", 10), ("responsesCode", new List<HttpResponseCode>
    {
        new HttpResponseCode { code = 200, isSuccess = true },
        new HttpResponseCode { code = 500, isSuccess = false, shouldWarn = true, message = "server_error", canRetry = true }
    }));

    private static object AgeSection(string key, int amount, int minAge, int maxAge)
    {
        // AgeSectionEntry is non-public, so it is created by reflection with its non-public
        // constructor allowed.
        object section = Activator.CreateInstance(typeof(BirthdayChecker).GetNestedType("AgeSectionEntry", BindingFlags.NonPublic), true);
        foreach (var (field, value) in new (string, object)[] { ("key", key), ("amount", amount), ("minAge", minAge), ("maxAge", maxAge) }) Scene.Set(section, field, value);
        return section;
    }
}
