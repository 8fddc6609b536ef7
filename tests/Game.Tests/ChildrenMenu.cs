using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Firebase.Auth;
using Firebase.Firestore;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The Menu scene's parts for children, the parental gate, the play-time limit, account settings and
/// the birthday screen, joined as the scene joins them; prefabs live under a holder never activated.
/// </summary>
public sealed class ChildrenMenu
{
    public const string Email = "parent@mail.example", Password = "secret-1";
    public readonly GameObject Root = Scene.Root("Menu"), Prefabs = Scene.Root("Prefabs");
    public LanguageManager Lm;
    public PanelDictionnary Panels;
    public FadeEffect Title, Account, SelectPlayer, Menu, EditorPanel, DeletePanel, BirthdayPanel, LockPanel;
    public ParentalGate Gate;
    public ParentalGateChecker Checker;
    public ParentalGateTimer Timer;
    public CharacterPersonalization Avatar;
    public AccountController Accounts;
    public PlayerCreator Creator;
    public DatePicker CreateDate, EditDate;
    public PlayerEditor Editor;
    public RegexChecker NameRegex, FirstnameRegex;
    public TimerSettings TimerSettings;
    public AccountSettings Settings;
    public HttpResponseCodeHandler Http;
    public Request EmailRequest, PasswordRequest, InfosRequest;
    public AccountUpdater Updater;
    public PlayerInfosController Infos;
    public RequestTester Tester;
    public BirthdayChecker Birthday;

    public ChildrenMenu()
    {
        Lm = Scene.Child<LanguageManager>(Root, "LanguageManager");
        Scene.Set(Lm, "langList", new LanguageList { languageElements = new List<LanguageElement> { new LanguageElement { key = "fr", name = "Français" } } });
        Scene.Child<AudioManager>(Root, "AudioManager");
        Http = Scene.Fill(Scene.Child<HttpResponseCodeHandler>(Root, "HttpResponseCodeHandler"));
        Panels = Scene.Child<PanelDictionnary>(Root, "Panels");
        Title = Panel("Title", true); Account = Panel("Account"); SelectPlayer = Panel("SelectPlayer"); Menu = Panel("Menu");
        EditorPanel = Panel("PlayerEditor"); DeletePanel = Panel("PlayerDelete"); BirthdayPanel = Panel("Birthday");
        LockPanel = Scene.Child(Root, "Lock").AddComponent<FadeEffect>();

        Checker = Scene.Fill(Scene.Child<ParentalGateChecker>(Root, "ParentalGateChecker"));
        Scene.Set(Checker, "lockPanel", LockPanel);
        Gate = Scene.Fill(Scene.Child<ParentalGate>(Root, "ParentalGate"));
        Scene.Set(Gate, "parentalGateChecker", Checker);
        Gate.autoInterrupt = true;
        Scene.Get<GameObject>(Gate, "timeOutPanel").SetActive(false);
        Scene.Get<Slider>(Gate, "timeExtendSlider").maxValue = 60;
        Timer = Scene.Fill(Scene.Child<ParentalGateTimer>(Root, "ParentalGateTimer"));

        Avatar = Scene.Child<CharacterPersonalization>(Root, "Avatar");
        var type = new PersonalizationBase.Type { name = "hair", Choices = new[] { new PersonalizationBase.Type.Choice { key = "brown", selected = true }, new PersonalizationBase.Type.Choice { key = "blond" } } };
        Scene.Set(Avatar, "types", new List<PersonalizationBase.Type> { type });
        GameObject typeToggle = Scene.Child(Prefabs, "TypeToggle");
        typeToggle.AddComponent<Toggle>();
        Scene.Child<Image>(Scene.Child<Image>(typeToggle, "Icon").gameObject, "Toggled");
        Scene.Set(Avatar, "TypePrefab", typeToggle);
        Scene.Set(Avatar, "TypeContainer", Scene.Child(Avatar.gameObject, "Types"));
        Scene.Set(Avatar, "genders", new List<Toggle> { Gender("Girl"), Gender("Boy") });
        Scene.Set(Avatar, "character_head", new RenderTexture { width = 8, height = 8 });
        Scene.Set(Avatar, "display", Picture(Avatar.gameObject));

        Creator = Scene.Fill(Scene.Child<PlayerCreator>(Root, "PlayerCreator"));
        CreateDate = Scene.Fill(Scene.Child<DatePicker>(Creator.gameObject, "Birthday"));
        Scene.Set(Creator, "characterPersonalization", Avatar);
        Scene.Set(Creator, "createPlayer_birthdayDatePicker", CreateDate);

        Accounts = Scene.Fill(Scene.Child<AccountController>(Root, "AccountController"));
        foreach (var (field, panel) in new[] { ("selectPlayer", SelectPlayer), ("Account", Account), ("Menu", Menu), ("Title", Title), ("Language", Panel("Language")) })
            Scene.Set(Accounts, field, panel);
        Scene.Set(Accounts, "playerButtonPool", Pool("PlayerButtons", PlayerButton()));
        Scene.Set(Accounts, "characterCustomization", Avatar);
        Scene.Set(Accounts, "playerCreator", Creator);
        Scene.Get<UnityEngine.Events.UnityEvent>(Creator, "onSuccess").AddListener(Accounts.DisplayPlayers);

        Editor = Scene.Fill(Scene.Child<PlayerEditor>(Root, "PlayerEditor"));
        EditDate = Scene.Fill(Scene.Child<DatePicker>(Editor.gameObject, "Birthday"));
        Scene.Set(Editor, "playerEditorPanel", EditorPanel);
        Scene.Set(Editor, "playerDeletePanel", DeletePanel);
        Scene.Set(Editor, "updatePlayer_birthdayDatePicker", EditDate);
        var dayNight = Scene.Child<ToggleGroup>(Editor.gameObject, "DayNight");
        Scene.Get<Toggle>(Editor, "updatePlayer_sunToggle").group = dayNight;
        Scene.Get<Toggle>(Editor, "updatePlayer_moonToggle").group = dayNight;
        NameRegex = Regex(Editor, "updatePlayer_nameInputfield", @"^[\p{L} '-]+$");
        FirstnameRegex = Regex(Editor, "updatePlayer_firstnameInputfield", "");
        var regex = Scene.Child<MultipleRegexChecker>(Editor.gameObject, "Regex");
        Scene.Set(regex, "regexCheckers", new[] { NameRegex, FirstnameRegex });
        Scene.Set(Editor, "regex", regex);
        GameObject row = Scene.Child(Prefabs, "EditRow");
        Scene.Child<TextMeshProUGUI>(Scene.Child(row, "Name"), "Text");
        GameObject buttons = Scene.Child(row, "Buttons");
        Scene.Child<Button>(buttons, "Edit");
        Scene.Child<Button>(buttons, "Remove");
        Picture(row);
        Scene.Set(Editor, "playerButtonPool", Pool("EditRows", row));

        TimerSettings = Scene.Fill(Scene.Child<TimerSettings>(Root, "TimerSettings"));
        GameObject pgRow = Scene.Child(Prefabs, "PGChild");
        var pgChild = pgRow.AddComponent<PGChildObject>();
        Scene.Set(pgChild, "nameText", Scene.Child<TextMeshProUGUI>(Scene.Child(pgRow, "Name"), "Text"));
        Scene.Fill(pgChild);
        Scene.Get<Slider>(pgChild, "timeSlider").maxValue = 120;
        Picture(pgRow);
        Scene.Set(TimerSettings, "pgChildObjectPool", Pool("PGChildren", pgRow));
        Settings = Scene.Child<AccountSettings>(Root, "AccountSettings");
        Scene.Set(Settings, "parentalGateChecker", Checker);

        EmailRequest = NewRequest("user/email");
        PasswordRequest = NewRequest("user/password");
        InfosRequest = NewRequest("user/infos");
        Updater = Scene.Fill(Scene.Child<AccountUpdater>(Root, "AccountUpdater"));
        Scene.Set(Updater, "updateEmailRequest", EmailRequest);
        Scene.Set(Updater, "updatePasswordRequest", PasswordRequest);
        Scene.Set(Updater, "languages", new List<Toggle> { Scene.Child<Toggle>(Updater.gameObject, "Français") });
        Infos = Scene.Child<PlayerInfosController>(Root, "PlayerInfosController");
        Scene.Set(Infos, "updatePlayerRequest", InfosRequest);
        Tester = Scene.Child<RequestTester>(Root, "RequestTester");
        Scene.Set(Tester, "updateUserEmailRequest", EmailRequest);
        Scene.Set(Tester, "updateUserPasswordRequest", PasswordRequest);

        Birthday = Scene.Fill(Scene.Child<BirthdayChecker>(Root, "BirthdayChecker"));
        Scene.Set(Birthday, "BirthdayPanel", BirthdayPanel);
        var locker = Scene.Child<PanelLocker>(Root, "PanelLocker");
        Scene.Set(locker, "menuCameraController", Scene.Child<MenuCameraController>(Root, "MenuCamera"));
        Scene.Set(locker, "lockPanel", Scene.Child<Image>(locker.gameObject, "LockPanel").gameObject);
        Scene.Set(Birthday, "panelLocker", locker);
        var practice = Scene.Child<TextMeshProUGUI>(Prefabs, "Practice");
        Scene.Child<Image>(practice.gameObject, "Star");
        Scene.Set(Birthday, "practicePrefab", practice.gameObject);
        Sprite Star() => Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
        Scene.Set(Birthday, "stars", new[] { Star(), Star() });
        var sections = Scene.Get<IList>(Birthday, "practicesCount");
        sections.Add(AgeSection("tips_small", 2, 0, 5));
        sections.Add(AgeSection("tips_school", 3, 6, 12));
    }

    /// <summary>Starts the scene, and signs the parent up as the game does (Auth user, Users doc).</summary>
    public ChildrenMenu Start()
    {
        Root.SetActive(true);
        FirebaseAuth.DefaultInstance.CreateUserWithEmailAndPasswordAsync(Email, Password).Wait();
        Users.Document(FirebaseAuth.DefaultInstance.CurrentUser.UserId).SetAsync(new Dictionary<string, object>
            { { "email", Email }, { "createdAt", DateTime.Now }, { "type", "parent" } }).Wait();
        EngineHost.Step();
        return this;
    }

    public static CollectionReference Users => FirebaseFirestore.DefaultInstance.Collection("Users");

    /// <summary>A child's Users doc as PlayerCreator writes it, plus any timer fields.</summary>
    public static string AddChild(string firstname, DateTime birthday, Dictionary<string, object> more = null)
    {
        var info = new PlayerInfo(new CharacterPersonalization.CharacterPersonalizationSave { selectedElements = new PersonalizationBase.SelectedElement[0] }, "");
        var doc = new Dictionary<string, object>
        {
            { "name", "Levi" }, { "firstName", firstname }, { "birthday", birthday }, { "default_PI", true }, { "createdAt", DateTime.Now },
            { "playerInfo", JsonUtility.ToJson(info) }, { "email", Email }, { "type", "student" }, { "money", 5000 }
        };
        foreach (var pair in more ?? new Dictionary<string, object>()) doc[pair.Key] = pair.Value;
        return Users.AddAsync(doc).Result.Id;
    }

    public static Dictionary<string, object> Doc(string id) => Users.Document(id).GetSnapshotAsync().Result.ToDictionary();

    public List<Button> PlayerButtons => Scene.Get<List<Button>>(Accounts, "playerButtons");

    /// <summary>Logs the parent in through the login form's call and waits for the child list.</summary>
    public void Login(int children)
    {
        Accounts.TryLogin(Email, Password);
        if (!EngineHost.RunUntil(() => PlayerButtons?.Count == children && Session.parent.id_parent != null, 2f))
            throw new InvalidOperationException("the child list did not show");
    }

    /// <summary>Presses child i's button, then the confirm button.</summary>
    public void Select(int i)
    {
        PlayerButtons[i].onClick.Invoke();
        Scene.Get<Button>(Accounts, "selectPlayer_button").onClick.Invoke();
    }

    private FadeEffect Panel(string name, bool active = false)
    {
        var panel = Scene.Child(Root, name, active).AddComponent<FadeEffect>();
        Scene.Get<List<FadeEffect>>(Panels, "panels").Add(panel);
        return panel;
    }

    private Toggle Gender(string name)
    {
        var toggle = Scene.Child<Toggle>(Avatar.gameObject, name);
        Scene.Child(toggle.gameObject, "Arrow");
        return toggle;
    }

    private static ProfilePictureDisplay Picture(GameObject parent)
    {
        var picture = Scene.Child<Image>(parent, "Picture").gameObject.AddComponent<ProfilePictureDisplay>();
        Scene.Set(picture, "auto", false);
        return picture;
    }

    private GameObject PlayerButton()
    {
        var button = Scene.Child<Image>(Prefabs, "PlayerButton").gameObject.AddComponent<Button>();
        button.targetGraphic = button.GetComponent<Image>();
        Scene.Child<TextMeshProUGUI>(button.gameObject, "Name");
        Picture(button.gameObject);
        return button.gameObject;
    }

    private SimpleObjectPool Pool(string name, GameObject prefab)
    {
        var pool = Scene.Child<SimpleObjectPool>(Root, name);
        pool.prefab = prefab;
        return pool;
    }

    private static RegexChecker Regex(Component owner, string field, string pattern)
    {
        var checker = Scene.Child<RegexChecker>(owner.gameObject, field + "Regex");
        Scene.Set(checker, "inputfield", Scene.Get<TMP_InputField>(owner, field));
        Scene.Set(checker, "regex", pattern);
        return checker;
    }

    private Request NewRequest(string method)
    {
        var request = Scene.Child<Request>(Root, method);
        Scene.Set(request, "method", method);
        Scene.Set(request, "timeOut", 10);
        Scene.Set(request, "responsesCode", new List<HttpResponseCode>
        {
            new HttpResponseCode { code = 200, isSuccess = true },
            new HttpResponseCode { code = 500, isSuccess = false, shouldWarn = true, message = "server_error", canRetry = true }
        });
        return request;
    }

    private static object AgeSection(string key, int amount, int minAge, int maxAge)
    {
        object section = Activator.CreateInstance(typeof(BirthdayChecker).GetNestedType("AgeSectionEntry", BindingFlags.NonPublic), true);
        Scene.Set(section, "key", key);
        Scene.Set(section, "amount", amount);
        Scene.Set(section, "minAge", minAge);
        Scene.Set(section, "maxAge", maxAge);
        return section;
    }
}
