/*
 * Tests customising a child's avatar and house in the Menu scene. AvatarScene builds a Spine
 * character whose skin mix, animation state and material override follow the chosen items. It also
 * builds a character screen with priced choices, an optional hall screen, and the PlayerCreator
 * and AccountController that load and select children from the Users collection. A test seeds a
 * child with NewChild, selects it through the player buttons, then toggles choices, buys with
 * YesButton and saves with Validate. Results are read from the material name, the playing
 * animation, the lock overlays and the child's Firestore document, with prices checked against the
 * 5000 money each seeded child starts with.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CalleRo.Firebase;
using Spine;
using Spine.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;
using Choice = PersonalizationBase.Type.Choice;
using Kind = PersonalizationBase.Type;

/// <summary>
/// The parts of the Menu scene the avatar, room and profile picture jobs use, built as the scene joins
/// them, and a child made and selected as PlayerCreator and AccountController do.
/// </summary>
internal sealed class AvatarScene
{
    public readonly GameObject Root = Scene.Root("Menu");
    public readonly GameObject Prefabs = Scene.Root("Prefabs");
    /// <summary>
    /// Every panel made by Panel is appended to this list, which is the same list handed to
    /// PanelDictionnary. Panels[0] is MainPanel.
    /// </summary>
    public readonly List<FadeEffect> Panels = new List<FadeEffect>();
    public readonly PanelDictionnary PanelDictionnary;
    public readonly CharacterPersonalization Avatar;
    public readonly CharacterController Character;
    public readonly SkeletonAnimation Skeleton;
    public readonly ProfilePictureDisplay Head;
    /// <summary>
    /// The atlas's primary material. The skeleton's material override for it is named after the
    /// current look, such as "blond_dress".
    /// </summary>
    private readonly Material primary = new Material();
    public RoomPersonalization Hall;
    public MainMenu MainMenu;
    public readonly AccountController Accounts;

    /// <summary>
    /// A minimal atlas asset whose only role is to return primary as its primary material.
    /// </summary>
    private sealed class Atlas : AtlasAssetBase
    {
        public Material primary;
        public override Material PrimaryMaterial => primary;
    }

    public AvatarScene()
    {
        // MainPanel is made first and shown, so it becomes Panels[0], later used as the account
        // controller's Menu and MainMenu's mainMenu.
        PanelDictionnary = Scene.Child<PanelDictionnary>(Root, "Panels");
        Scene.Set(PanelDictionnary, "panels", Panels);
        Panel(Root, "MainPanel", true);

        // The character: a Spine skeleton whose skin is mixed from "kid" at start, with a looping entrance state
        // and a one-shot happy state.
        var skins = new[] { new Skin("default"), new Skin("kid") };
        // The default skin holds the body in slot 0 and the kid skin holds "hair-kid" in slot 1,
        // which Shown(1) reads once the kid skin is mixed in.
        skins[0].SetAttachment(0, "body", new Attachment("body"));
        skins[1].SetAttachment(1, "hair", new Attachment("hair-kid"));
        // Four one-second animations, one for each state and sex. Their names match the
        // AnimationReferenceAssets built below.
        var data = new SkeletonData(new[] { new SlotData(0, "body", "body"), new SlotData(1, "hair", "hair") }, skins,
            new[] { "entrance-girl", "entrance-boy", "happy-girl", "happy-boy" }.Select(n => new Spine.Animation(n, 1)).ToArray());
        var asset = new SkeletonDataAsset { atlasAssets = new AtlasAssetBase[] { new Atlas { primary = primary } } };
        Scene.Set(asset, "skeletonData", data);
        GameObject body = Scene.Child(Root, "Character");
        Skeleton = body.AddComponent<SkeletonAnimation>();
        Skeleton.skeletonDataAsset = asset;
        var mix = body.AddComponent<SpineMixAndMatch>();
        mix.skin = "kid";
        mix.generate = true;
        var spine = Scene.Child<SpineAnimationController>(Root, "SpineAnimation");
        Scene.Set(spine, "skeletonAnimation", Skeleton);
        Character = Scene.Child<CharacterController>(Root, "CharacterController");
        Scene.Set(Character, "character", body);
        Scene.Set(Character, "spineAnimationController", spine);
        // CharacterState is a non-public nested type, so the array and its entries are created by
        // reflection.
        System.Type stateType = typeof(CharacterController).GetNestedType("CharacterState", BindingFlags.NonPublic);
        Array states = Array.CreateInstance(stateType, 2);
        foreach (string key in new[] { "entrance", "happy" })
        {
            object state = Activator.CreateInstance(stateType, true);
            Scene.Set(state, "key", key);
            // Only entrance loops. Happy plays once and then gives way to the state before it, as
            // the one-shot test checks.
            Scene.Set(state, "loop", key == "entrance");
            foreach (string sex in new[] { "Girl", "Boy" })
            {
                // Each state gets a Girl and a Boy reference whose name and animation name are
                // key-sex, for example "happy-boy".
                var reference = new AnimationReferenceAsset { name = key + "-" + sex.ToLower() };
                Scene.Set(reference, "skeletonDataAsset", asset);
                Scene.Set(reference, "animationName", reference.name);
                Scene.Set(state, "spine" + sex + "State", reference);
            }
            // Entrance goes at index 0 and happy at index 1.
            states.SetValue(state, key == "entrance" ? 0 : 1);
        }
        Scene.Set(Character, "characterStates", states);

        Avatar = Scene.Child<CharacterPersonalization>(Root, "Avatar");
        // Hair "brown" and "black" are free, while "blond" costs 1500 and "red" 3500. Outfit
        // "dress" is free, and "cape" costs 6000, more than a child's 5000 at the start.
        Personalization(Avatar,
            Type("hair", false, Item("brown"), Item("black"), Item("blond", price: 1500), Item("red", price: 3500)),
            Type("outfit", false, Item("dress"), Item("cape", price: 6000)));
        Scene.Set(Avatar, "characterControllers", new[] { Character });
        var genderGroup = Scene.Child<ToggleGroup>(Root, "Genders");
        // Two gender toggles share one ToggleGroup, each with an Arrow child. In the tests, index
        // 0 goes with the -girl animations and index 1 with the -boy ones.
        Scene.Set(Avatar, "genders", Enumerable.Range(0, 2).Select(i =>
        {
            var toggle = Scene.Child<Toggle>(genderGroup.gameObject, "Gender" + i);
            Scene.Child(toggle.gameObject, "Arrow");
            toggle.group = genderGroup;
            return toggle;
        }).ToList());
        // A 32 by 32 render texture for the head picture shown through Head.
        Scene.Set(Avatar, "character_head", new RenderTexture { width = 32, height = 32 });
        Head = Scene.Child<Image>(Root, "Head").gameObject.AddComponent<ProfilePictureDisplay>();
        Scene.Set(Head, "auto", false);
        Scene.Set(Avatar, "display", Head);

        // The child list: the parental gate, PlayerCreator (which loads the children) and AccountController.
        Scene.Fill(Scene.Child<ParentalGate>(Root, "ParentalGate"));
        var creator = Scene.Fill(Scene.Child<PlayerCreator>(Root, "PlayerCreator"));
        Scene.Set(creator, "characterPersonalization", Avatar);
        Accounts = Scene.Fill(Scene.Child<AccountController>(Root, "AccountController"));
        Scene.Set(Accounts, "selectPlayer", Panel(Root, "SelectPlayer"));
        Scene.Set(Accounts, "Menu", Panels[0]);
        // Player buttons come from the pool built by ChildrenMenu.PlayerButtonPool.
        Scene.Set(Accounts, "playerButtonPool", ChildrenMenu.PlayerButtonPool(Root, Prefabs));
        Scene.Set(Accounts, "characterCustomization", Avatar);
        Scene.Set(Accounts, "playerCreator", creator);
        // The screens in this list take the selected child's saved choices. WithHall adds the hall
        // to it.
        Scene.Set(Accounts, "personalizations", new List<PersonalizationBase> { Avatar });
        // Selecting a child starts the entrance state, which Playing reports as "entrance-girl" or
        // "entrance-boy".
        Scene.Get<UnityEvent>(Accounts, "onPlayerSelected").AddListener(() => Character.SetState("entrance"));
        // Creating a child refreshes the list of players.
        Scene.Get<UnityEvent>(creator, "onSuccess").AddListener(Accounts.DisplayPlayers);
    }

    /// <summary>The hall of the house, its personalization and the main menu's camera switch.</summary>
    public AvatarScene WithHall()
    {
        // The bedroom exists only so the room test can check that CameraSwitch hides it.
        GameObject rooms = Scene.Child(Root, "Rooms");
        FadeEffect hall = Scene.Child(rooms, "hall").AddComponent<FadeEffect>();
        Scene.Child(rooms, "bedroom");
        // The hall gets one group per type, with one child object per key. The tests read the
        // chosen keys as the objects left active.
        foreach (var (type, keys) in new[] { ("bed", new[] { "bed_blue", "bed_red" }), ("decoration", new[] { "plant", "lamp", "poster" }) })
        {
            GameObject group = Scene.Child(hall.gameObject, type);
            foreach (string key in keys) Scene.Child(group, key);
        }
        Hall = Scene.Child<RoomPersonalization>(Root, "HallPersonalization");
        // Bed is single-choice, with "bed_blue" chosen and "bed_red" at 3500. Decoration is
        // multiple-choice, with "plant" chosen, "lamp" free and "poster" at 6000.
        Personalization(Hall,
            Type("bed", false, Item("bed_blue", selected: true), Item("bed_red", price: 3500)),
            Type("decoration", true, Item("plant", selected: true), Item("lamp"), Item("poster", price: 6000)));
        Scene.Set(Hall, "room", hall);
        // The room's lock list is saved under the name "hall_lock", which the tests pass to
        // Locked.
        Scene.Set(Hall, "saveFile", "hall");
        Scene.Set(Hall, "lockFile", "hall_lock");

        // After CameraSwitch the room test expects this camera, as Camera.main, to be the house
        // canvas's world camera.
        Scene.Child<Camera>(Root, "MainCamera");
        MainMenu = Scene.Fill(Scene.Child<MainMenu>(Root, "MainMenu"));
        Canvas house = Scene.Get<Canvas>(MainMenu, "houseCanvas");
        // The house canvas gets a CanvasScaler and a GraphicRaycaster; the room test checks that
        // the scaler is enabled after CameraSwitch.
        house.gameObject.AddComponent<CanvasScaler>();
        house.gameObject.AddComponent<GraphicRaycaster>();
        var music = Scene.Fill(Scene.Child<MusicManager>(Root, "Music"));
        music.musicMixer = new AudioMixer();
        foreach (string name in new[] { "MenuPrincipal", "Maison" })
            Scene.Get<List<AudioMixerGroup>>(music.musicMixer, "groups").Add(new AudioMixerGroup { name = name });
        // One 60-second track (44100 × 60 samples at 44100 Hz) on a mixer with "MenuPrincipal" and
        // "Maison" groups.
        Scene.Set(music, "randomMusics", new[] { AudioClip.Create("Maison", 44100 * 60, 1, 44100, false) });
        Scene.Set(MainMenu, "menuMusic", music);
        Scene.Set(MainMenu, "mainMenu", Panels[0]);
        Scene.Set(MainMenu, "characterController", Character);
        Scene.Set(MainMenu, "hall", Hall);
        // Adds the hall to the screens that take the selected child's choices.
        Scene.Get<List<PersonalizationBase>>(Accounts, "personalizations").Add(Hall);
        return this;
    }

    /// <summary>
    /// Creates a FadeEffect panel, inactive unless shown is true, and appends it to Panels.
    /// </summary>
    public FadeEffect Panel(GameObject parent, string name, bool shown = false)
    {
        var panel = Scene.Child(parent, name, shown).AddComponent<FadeEffect>();
        Panels.Add(panel);
        return panel;
    }

    public static Kind Type(string name, bool multiple, params Choice[] choices) =>
        new Kind { name = name, multipleChoice = multiple, Icon = Icon(name), ToggledIcon = Icon(name), Choices = choices };

    /// <summary>
    /// Any price above zero makes the choice locked until it is bought. Item("red", price: 3500) is
    /// locked; Item("brown") is free.
    /// </summary>
    public static Choice Item(string key, bool selected = false, int price = 0) =>
        new Choice { key = key, selected = selected, Locked = price > 0, price = price, Icon = Icon(key) };

    /// <summary>
    /// Each icon comes from a 1×1 texture named after the type or key. OpenType and ChoiceToggle
    /// pick toggles by the name of their sprite.
    /// </summary>
    private static Sprite Icon(string name) => Sprite.Create(new Texture2D(1, 1) { name = name }, new Rect(0, 0, 1, 1), Vector2.zero);

    /// <summary>A customisation screen: type toggles, a pool of choice toggles (lock overlay first, arrow last),
    /// the validate button (also wired to Valid) and the buy popups.</summary>
    private void Personalization(PersonalizationBase screen, params Kind[] types)
    {
        // Fill runs first; then objDefault and objCurrent are set to null and the given types are
        // installed.
        Scene.Fill(screen);
        Scene.Set(screen, "objDefault", null);
        Scene.Set(screen, "objCurrent", null);
        Scene.Set(screen, "types", types.ToList());
        GameObject typePrefab = Scene.Child(Prefabs, "Type");
        typePrefab.AddComponent<Toggle>();
        // The Icon image is the type toggle's first child, which OpenType matches by sprite name.
        // ToggledIcon sits under it.
        Scene.Child<Image>(Scene.Child<Image>(typePrefab, "Icon").gameObject, "ToggledIcon");
        Scene.Child(typePrefab, "Arrow");
        Scene.Set(screen, "TypePrefab", typePrefab);
        GameObject choicePrefab = Scene.Child(Prefabs, "Choice");
        choicePrefab.AddComponent<Toggle>();
        choicePrefab.AddComponent<Image>();
        // The tests read a choice as locked when this overlay, child 0, is active.
        Scene.Child(choicePrefab, "Lock");
        Scene.Child(choicePrefab, "Arrow");
        var pool = Scene.Child<SimpleObjectPool>(screen.gameObject, "ChoicePool");
        pool.prefab = choicePrefab;
        Scene.Set(screen, "choicePool", pool);
        Scene.Get<GameObject>(screen, "ChoiceContainer").AddComponent<ToggleGroup>();
        var validate = Scene.Child<Button>(screen.gameObject, "Validate");
        validate.onClick.AddListener(screen.Valid);
        Scene.Set(screen, "validates", new List<Button> { validate });
        // Both popups are panels in the shared list. The refused-purchase test closes them through
        // PanelDictionnary.Close before pressing NoButton.
        Scene.Set(screen, "BuyPopup", Panel(screen.gameObject, "BuyPopup"));
        Scene.Set(screen, "NotEnoughMoneyPopup", Panel(screen.gameObject, "NotEnoughMoneyPopup"));
    }

    /// <summary>
    /// Activates the scene and runs one frame so its components start before the test acts.
    /// </summary>
    public void Start()
    {
        Root.SetActive(true);
        EngineHost.Step();
    }

    /// <summary>PlayerCreator.doCreatePlayer's Users document, read back as PlayerCreator.doGetPlayers and
    /// AccountController.DisplayPlayers read it.</summary>
    public Child NewChild(int sexe)
    {
        // Sets a fresh parent session each time, so NewChild needs no login.
        Session.parent = new Parent("parent@example.com");
        // Writes the same fields PlayerCreator writes, with money 5000 and a random look from
        // GenerateRandom for the given sex.
        var add = FirebaseSetup.db.Collection("Users").AddAsync(new Dictionary<string, object>
        {
            { "name", "Doe" }, { "firstName", "Kim" }, { "birthday", new DateTime(2016, 5, 3) }, { "default_PI", true },
            { "createdAt", DateTime.Now }, { "playerInfo", JsonUtility.ToJson(new PlayerInfo(Avatar.GenerateRandom(sexe), "")) },
            { "email", Session.parent.email }, { "type", "student" }, { "money", 5000 }
        });
        // Waits up to one second for the write, then reads the child back through Load.
        Assert.True(EngineHost.RunUntil(() => add.IsCompleted, 1));
        return Load(add.Result.Id);
    }

    public static Child Load(string id)
    {
        // Rebuilds the Child from its stored fields and parses playerInfo from JSON into
        // infoPlayer.
        Dictionary<string, object> doc = Doc(id);
        var child = new Child
        {
            Id_joueur = id, Name = doc["name"].ToString(), Firstname = doc["firstName"].ToString(),
            Birthday = doc["birthday"].ToString(), Default_PI = Convert.ToBoolean(doc["default_PI"]),
            Email = doc["email"].ToString(), Money = Convert.ToInt32(doc["money"]), Infos_joueur = doc["playerInfo"].ToString()
        };
        child.infoPlayer = JsonUtility.FromJson<PlayerInfo>(child.Infos_joueur);
        return child;
    }

    /// <summary>The scene's "other player" button, then the child's button in the reloaded list and the confirm button.</summary>
    public void Select(Child child)
    {
        // SelectOtherPlayer reloads the buttons. The wait lasts until there is one button per
        // child of the parent. The button at the child's index in childs is pressed, then the
        // confirm button, then one frame passes.
        Accounts.SelectOtherPlayer();
        var buttons = Scene.Get<List<Button>>(Accounts, "playerButtons");
        Assert.True(EngineHost.RunUntil(() => buttons.Count > 0 && buttons.Count == Session.parent.childs.Length, 1));
        buttons[Array.FindIndex(Session.parent.childs, c => c.Id_joueur == child.Id_joueur)].onClick.Invoke();
        Scene.Get<Button>(Accounts, "selectPlayer_button").onClick.Invoke();
        EngineHost.Step();
    }

    /// <summary>
    /// Reads the Users document, waiting up to one second. Info and Money build on it, so they
    /// report saved data, not the session.
    /// </summary>
    public static Dictionary<string, object> Doc(string id)
    {
        var get = FirebaseSetup.db.Collection("Users").Document(id).GetSnapshotAsync();
        Assert.True(EngineHost.RunUntil(() => get.IsCompleted, 1));
        return get.Result.ToDictionary();
    }

    public static PlayerInfo Info(string id) => JsonUtility.FromJson<PlayerInfo>(Doc(id)["playerInfo"].ToString());

    public static int Money(string id) => Convert.ToInt32(Doc(id)["money"]);

    /// <summary>
    /// The name of the override material on the primary material, made from hair and outfit, such
    /// as "brown_dress". Null when there is none.
    /// </summary>
    public string Material => Skeleton.CustomMaterialOverride[primary]?.name;

    /// <summary>
    /// The text of the entry on track 0, which the tests compare with animation names such as
    /// "entrance-girl".
    /// </summary>
    public string Playing => Scene.Get<List<TrackEntry>>(Skeleton.state, "tracks")[0].ToString();

    /// <summary>
    /// The text of the attachment in the given slot, or null when the slot is empty. Slot 1 holds
    /// the hair.
    /// </summary>
    public string Shown(int slot) => Scene.Get<Attachment>(Scene.Get<List<Spine.Slot>>(Skeleton.skeleton, "slots")[slot], "attachment")?.ToString();

    /// <summary>The user taps a type's toggle: its choices are shown.</summary>
    public static void OpenType(PersonalizationBase screen, string type)
    {
        // One frame first lets the type toggles exist.
        EngineHost.Step();
        Toggle toggle = Scene.Get<GameObject>(screen, "TypeContainer").GetComponentsInChildren<Toggle>()
            .Single(t => t.transform.GetChild(0).GetComponent<Image>().sprite.name == type);
        // The toggle is turned off and then on because setting isOn to its current value raises no
        // change event. This shows the choices even when the type was already open.
        toggle.isOn = false;
        toggle.isOn = true;
    }

    /// <summary>
    /// Matches on the choice toggle's own Image sprite. Single throws unless exactly one toggle
    /// matches.
    /// </summary>
    public static Toggle ChoiceToggle(PersonalizationBase screen, string key) =>
        Scene.Get<GameObject>(screen, "ChoiceContainer").GetComponentsInChildren<Toggle>().Single(t => t.GetComponent<Image>().sprite.name == key);

    /// <summary>
    /// "Validate" goes to the first entry of validates. Any other name, such as YesButton or
    /// NoButton, is read as a Button field of the screen.
    /// </summary>
    public static void Press(PersonalizationBase screen, string button) =>
        (button == "Validate" ? Scene.Get<List<Button>>(screen, "validates")[0] : Scene.Get<Button>(screen, button)).onClick.Invoke();

    public static bool Popup(PersonalizationBase screen, string popup) => Scene.Get<FadeEffect>(screen, popup).gameObject.activeSelf;

    /// <summary>
    /// Joins with commas the keys of the selected elements of one type. With only the lamp chosen,
    /// hall decoration gives "lamp".
    /// </summary>
    public static string Key(IEnumerable<PersonalizationBase.SelectedElement> elements, string type) =>
        string.Join(",", elements.Where(e => e.name == type).Select(e => e.key));

    /// <summary>
    /// "character" reads characterLock, and any other name reads the roomsLock entry with that
    /// lockName. The result is the locked flag of the single choice with the given key.
    /// </summary>
    public static bool Locked(PlayerInfo info, string lockName, string key) =>
        (lockName == "character" ? info.characterLock : info.roomsLock.Single(l => l.lockName == lockName))
            .locked.SelectMany(t => t.lockedChoice).Single(c => c.key == key).locked;
}

public class AvatarTests
{
    public AvatarTests()
    {
        // xUnit creates a new instance for every test, so the reset runs before each one.
        Scene.Reset();
    }

    [Fact]
    public void ChoosingAndBuyingAvatarItemsChangesTheLookAndSavesIt()
    {
        var menu = new AvatarScene();
        menu.Start();
        // The random look is expected to use free items only: hair "brown" or "black", outfit
        // "dress".
        Child child = menu.NewChild(0);
        string hair = AvatarScene.Key(child.infoPlayer.character.selectedElements, "hair");
        Assert.Contains(hair, new[] { "brown", "black" });
        Assert.Equal("dress", AvatarScene.Key(child.infoPlayer.character.selectedElements, "outfit"));

        menu.Select(child);
        // Selection applies the saved look: the hair_dress material, "entrance-girl" for sex 0,
        // and the kid hair in slot 1.
        Assert.Equal(hair + "_dress", menu.Material);
        Assert.Equal("entrance-girl", menu.Playing);
        Assert.Equal("hair-kid", menu.Shown(1));

        string other = hair == "brown" ? "black" : "brown";
        AvatarScene.OpenType(menu.Avatar, "hair");
        // A free choice applies at once, without a popup.
        AvatarScene.ChoiceToggle(menu.Avatar, other).isOn = true;
        Assert.Equal(other + "_dress", menu.Material);

        // Blond is locked at 1500. Tapping it opens the buy popup showing that price, and
        // YesButton applies it, leaving 5000 - 1500 = 3500.
        AvatarScene.ChoiceToggle(menu.Avatar, "blond").isOn = true;
        Assert.True(AvatarScene.Popup(menu.Avatar, "BuyPopup"));
        Assert.Equal("1500", Scene.Get<TextMeshProUGUI>(menu.Avatar, "BuyPrice").text);
        AvatarScene.Press(menu.Avatar, "YesButton");
        Assert.Equal("blond_dress", menu.Material);
        Assert.Equal(3500, Session.player.Money);
        // The purchase is saved: 3500 money in the document, blond unlocked, red still locked.
        Assert.True(EngineHost.RunUntil(() => AvatarScene.Money(child.Id_joueur) == 3500, 1));
        Assert.False(AvatarScene.Locked(AvatarScene.Info(child.Id_joueur), "character", "blond"));
        Assert.True(AvatarScene.Locked(AvatarScene.Info(child.Id_joueur), "character", "red"));

        // Validate saves blond as the selected hair.
        AvatarScene.Press(menu.Avatar, "Validate");
        Assert.True(EngineHost.RunUntil(() => AvatarScene.Key(AvatarScene.Info(child.Id_joueur).character.selectedElements, "hair") == "blond", 1));
    }

    [Fact]
    public void AOneShotStateEndsOnlyItselfAndGoesBackToTheStateBeforeItAfterAGenderChange()
    {
        var menu = new AvatarScene();
        menu.Start();
        menu.Select(menu.NewChild(0));
        // Happy and then entrance at once: the end of happy must not replace entrance, so
        // "entrance-girl" keeps playing for 1.5 seconds.
        menu.Character.SetState("happy");
        menu.Character.SetState("entrance");
        Assert.False(EngineHost.RunUntil(() => menu.Playing != "entrance-girl", 1.5f));

        menu.Character.SetState("happy");
        // Switching gender keeps happy in its boy form. When its one-second animation ends, the
        // character returns to "entrance-boy".
        Scene.Get<List<Toggle>>(menu.Avatar, "genders")[1].isOn = true;
        Assert.Equal("happy-boy", menu.Playing);
        Assert.True(EngineHost.RunUntil(() => menu.Playing == "entrance-boy", 1.5f));
    }

    [Fact]
    public void AnItemCostingTheWholeBalanceIsBoughtAndOneCostingMoreIsRefused()
    {
        var menu = new AvatarScene();
        menu.Start();
        Child child = menu.NewChild(1);
        menu.Select(child);
        AvatarScene.OpenType(menu.Avatar, "hair");
        // Red for 3500 and then blond for 1500: 5000 - 3500 - 1500 = 0, the whole balance, and
        // both purchases are accepted.
        AvatarScene.ChoiceToggle(menu.Avatar, "red").isOn = true;
        AvatarScene.Press(menu.Avatar, "YesButton");
        AvatarScene.ChoiceToggle(menu.Avatar, "blond").isOn = true;
        AvatarScene.Press(menu.Avatar, "YesButton");
        Assert.Equal(0, Session.player.Money);
        Assert.Equal("blond_dress", menu.Material);
        Assert.True(EngineHost.RunUntil(() => AvatarScene.Money(child.Id_joueur) == 0, 1));

        AvatarScene.OpenType(menu.Avatar, "outfit");
        // Cape costs 6000 with 0 left, so YesButton shows the not-enough-money popup.
        AvatarScene.ChoiceToggle(menu.Avatar, "cape").isOn = true;
        AvatarScene.Press(menu.Avatar, "YesButton");
        Assert.True(AvatarScene.Popup(menu.Avatar, "NotEnoughMoneyPopup"));
        // After the panels are closed and the offer declined, nothing is spent, the outfit falls
        // back to dress and cape's lock overlay is still on.
        menu.PanelDictionnary.Close();
        AvatarScene.Press(menu.Avatar, "NoButton");
        Assert.Equal(0, Session.player.Money);
        Assert.Equal("blond_dress", menu.Material);
        Assert.True(AvatarScene.ChoiceToggle(menu.Avatar, "dress").isOn);
        Assert.True(AvatarScene.ChoiceToggle(menu.Avatar, "cape").transform.GetChild(0).gameObject.activeSelf);
        // After a frame the document still holds 0 money and cape is still locked.
        EngineHost.Step();
        Assert.Equal(0, AvatarScene.Money(child.Id_joueur));
        Assert.True(AvatarScene.Locked(AvatarScene.Info(child.Id_joueur), "character", "cape"));
    }

    [Fact]
    public void QuittingRestoresTheValidatedLookButKeepsBoughtItemsUnlockedForTheNextSession()
    {
        var menu = new AvatarScene();
        menu.Start();
        Child child = menu.NewChild(0);
        menu.Select(child);
        string hair = AvatarScene.Key(child.infoPlayer.character.selectedElements, "hair");
        AvatarScene.OpenType(menu.Avatar, "hair");
        AvatarScene.ChoiceToggle(menu.Avatar, "blond").isOn = true;
        AvatarScene.Press(menu.Avatar, "YesButton");
        Assert.Equal("blond_dress", menu.Material);

        // Quit drops the unvalidated blond and restores the validated hair. Blond's lock overlay
        // still stays off and red's stays on.
        menu.Avatar.Quit();
        Assert.Equal(hair + "_dress", menu.Material);
        AvatarScene.OpenType(menu.Avatar, "hair");
        Assert.False(AvatarScene.ChoiceToggle(menu.Avatar, "blond").transform.GetChild(0).gameObject.activeSelf);
        Assert.True(AvatarScene.ChoiceToggle(menu.Avatar, "red").transform.GetChild(0).gameObject.activeSelf);

        // A fresh scene that loads the child from Firestore shows the same: the validated look,
        // blond bought, red locked.
        UnityEngine.Object.Destroy(menu.Root);
        var next = new AvatarScene();
        next.Start();
        next.Select(AvatarScene.Load(child.Id_joueur));
        Assert.Equal(hair + "_dress", next.Material);
        AvatarScene.OpenType(next.Avatar, "hair");
        Assert.False(AvatarScene.ChoiceToggle(next.Avatar, "blond").transform.GetChild(0).gameObject.activeSelf);
        Assert.True(AvatarScene.ChoiceToggle(next.Avatar, "red").transform.GetChild(0).gameObject.activeSelf);
    }

    [Fact]
    public void RoomObjectsAreToggledBoughtAndSavedFromTheHouse()
    {
        var menu = new AvatarScene().WithHall();
        menu.Start();
        Child child = menu.NewChild(1);
        menu.Select(child);
        // Finds a hall object by its group and key.
        GameObject Thing(string path) => menu.Root.transform.Find("Rooms/hall/" + path).gameObject;
        // The room starts with its defaults: bed_blue shown, lamp hidden.
        Assert.True(Thing("bed/bed_blue").activeSelf);
        Assert.False(Thing("decoration/lamp").activeSelf);

        // CameraSwitch puts the house canvas on the main camera, enables its scaler and hides the
        // bedroom.
        menu.MainMenu.CameraSwitch();
        Canvas house = Scene.Get<Canvas>(menu.MainMenu, "houseCanvas");
        Assert.Same(Camera.main, house.worldCamera);
        Assert.True(house.GetComponent<CanvasScaler>().enabled);
        Assert.False(menu.Root.transform.Find("Rooms/bedroom").gameObject.activeSelf);
        AvatarScene.OpenType(menu.Hall, "decoration");
        // Decoration is multiple-choice, so lamp and plant turn on and off independently.
        AvatarScene.ChoiceToggle(menu.Hall, "lamp").isOn = true;
        AvatarScene.ChoiceToggle(menu.Hall, "plant").isOn = false;
        Assert.True(Thing("decoration/lamp").activeSelf);
        Assert.False(Thing("decoration/plant").activeSelf);
        AvatarScene.OpenType(menu.Hall, "bed");
        // bed_red costs 3500, and buying it swaps the bed that is shown.
        AvatarScene.ChoiceToggle(menu.Hall, "bed_red").isOn = true;
        AvatarScene.Press(menu.Hall, "YesButton");
        Assert.True(Thing("bed/bed_red").activeSelf);
        Assert.False(Thing("bed/bed_blue").activeSelf);
        AvatarScene.Press(menu.Hall, "Validate");

        // Once Validate has saved, 5000 - 3500 leaves 1500.
        Assert.True(EngineHost.RunUntil(() => AvatarScene.Money(child.Id_joueur) == 1500, 1));
        PlayerInfo saved = AvatarScene.Info(child.Id_joueur);
        // The saved hall selection holds bed_red and lamp, and its lock list has bed_red unlocked
        // and poster still locked.
        PersonalizationBase.SelectedElement[] hall = saved.rooms.Single(r => r.roomName == "hall").selectedElements;
        Assert.Equal("bed_red", AvatarScene.Key(hall, "bed"));
        Assert.Equal("lamp", AvatarScene.Key(hall, "decoration"));
        Assert.False(AvatarScene.Locked(saved, "hall_lock", "bed_red"));
        Assert.True(AvatarScene.Locked(saved, "hall_lock", "poster"));

        // CameraBack gives the canvas back to personalizationCamera and shows the main panel
        // again.
        menu.MainMenu.CameraBack();
        Assert.Same(Scene.Get<Camera>(menu.MainMenu, "personalizationCamera"), house.worldCamera);
        Assert.True(menu.Panels[0].gameObject.activeSelf);
    }

    [Fact]
    public void AChildSelectedForTheFirstTimeHasTheDefaultLocksNotWhatAnotherChildBought()
    {
        var menu = new AvatarScene().WithHall();
        menu.Start();
        // Two children, each with its own document and its own 5000 money.
        Child noa = menu.NewChild(0), eli = menu.NewChild(1);
        // Opens the type and reports whether the choice's lock overlay, child 0, is active.
        bool Locked(PersonalizationBase screen, string type, string key)
        {
            AvatarScene.OpenType(screen, type);
            return AvatarScene.ChoiceToggle(screen, key).transform.GetChild(0).gameObject.activeSelf;
        }
        // The first child buys blond for 1500 and bed_red for 3500, spending all 5000.
        menu.Select(noa);
        Assert.True(Locked(menu.Avatar, "hair", "blond"));
        AvatarScene.ChoiceToggle(menu.Avatar, "blond").isOn = true;
        AvatarScene.Press(menu.Avatar, "YesButton");
        menu.MainMenu.CameraSwitch();
        Assert.True(Locked(menu.Hall, "bed", "bed_red"));
        AvatarScene.ChoiceToggle(menu.Hall, "bed_red").isOn = true;
        AvatarScene.Press(menu.Hall, "YesButton");
        AvatarScene.Press(menu.Hall, "Validate");
        menu.MainMenu.CameraBack();
        Assert.True(EngineHost.RunUntil(() => AvatarScene.Money(noa.Id_joueur) == 0, 1));

        // For the second child both items are locked, both on screen and in the document written
        // for it after a frame.
        menu.Select(eli);
        Assert.True(Locked(menu.Avatar, "hair", "blond"));
        menu.MainMenu.CameraSwitch();
        Assert.True(Locked(menu.Hall, "bed", "bed_red"));
        EngineHost.Step();
        PlayerInfo saved = AvatarScene.Info(eli.Id_joueur);
        Assert.True(AvatarScene.Locked(saved, "character", "blond"));
        Assert.True(AvatarScene.Locked(saved, "hall_lock", "bed_red"));
        menu.MainMenu.CameraBack();

        // Back on the first child, both purchases are unlocked again.
        menu.Select(noa);
        Assert.False(Locked(menu.Avatar, "hair", "blond"));
        menu.MainMenu.CameraSwitch();
        Assert.False(Locked(menu.Hall, "bed", "bed_red"));
    }
}
