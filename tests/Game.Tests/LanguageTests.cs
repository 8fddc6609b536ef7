/*
 * Exercises language switching in a built menu scene: a LanguageManager with a French, English and
 * Hebrew list, a dropdown selector, localization agents and a text file reader whose path can
 * follow the current language. Each test starts from a reset scene, builds its objects with the
 * Scene helpers, activates the root and advances frames through EngineHost before asserting. The
 * tests check that a choice is saved under the "language" preference and read back on a fresh
 * start, that texts fill their inserts and fall back to their key, and that the RTL checker,
 * reached by reflection, switches direction, font and alignment for Hebrew text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Michsky.UI.ModernUIPack;
using TMPro;
using UnityEngine;
using Xunit;

public class LanguageTests
{
    public LanguageTests()
    {
        // xUnit creates a new instance for each test, so this reset runs before every test and
        // keeps one test's objects out of the next.
        Scene.Reset();
    }

    /// <summary>The scene's LanguageManager holding the language list asset (French, English, Hebrew).</summary>
    private static LanguageManager Manager(GameObject root)
    {
        // The list order fixes the indexes the tests use: 0 is French, 1 English and 2 Hebrew, so
        // choosing index 2 must save 2 and select "he".
        var manager = Scene.Child<LanguageManager>(root, "LanguageManager");
        Scene.Set(manager, "langList", new LanguageList
        {
            languageElements = new List<LanguageElement>
            {
                new LanguageElement { key = "fr", name = "Français" },
                new LanguageElement { key = "en", name = "English" },
                new LanguageElement { key = "he", name = "עברית" },
            }
        });
        return manager;
    }

    /// <summary>
    /// RTLChecker is found by name in the assembly that holds LanguageManager, so its static
    /// members can be called and set by reflection.
    /// </summary>
    private static readonly Type Checker = typeof(LanguageManager).Assembly.GetType("RTLChecker");

    /// <summary>
    /// The null target means CheckIfRTL is called as a static method; it changes the given text
    /// object in place.
    /// </summary>
    private static void CheckIfRTL(TextMeshProUGUI text) => Checker.GetMethod("CheckIfRTL").Invoke(null, new object[] { text });

    [Fact]
    public void ChoosingHebrewSavesItAndEveryAgentShowsItsTextInHebrew()
    {
        GameObject root = Scene.Root("Menu");
        LanguageManager manager = Manager(root);
        // The selector's dropdown takes its items from the manager's language list, which is why
        // three items are expected below.
        CustomDropdown dropdown = Scene.Get<CustomDropdown>(Scene.Fill(Scene.Child<LanguageSelector>(root, "LanguageSelector")), "dropdown");

        var title = Scene.Child<TextMeshProUGUI>(root, "Title");
        Scene.Set(title.gameObject.AddComponent<UILocalizationAgent>(), "key", "q_Menu_home");

        var latin = new TMP_FontAsset { name = "Latin" };
        var hebrew = new TMP_FontAsset { name = "Hebrew" };
        // The level texts and the file text are on the menu panel, hidden while the language is chosen.
        GameObject menu = Scene.Child(root, "MenuPanel");
        var levelText = Scene.Child<TextMeshProUGUI>(menu, "LevelText");
        levelText.font = latin;
        var level = Scene.Child<LevelLocalizationAgent>(menu, "Level");
        // TextElement is a private nested type, so it is created with nonPublic set and filled by
        // field name; one element drives two texts, the level text with a Latin font and a caption
        // with its own font.
        Type elementType = typeof(LevelLocalizationAgent).GetNestedType("TextElement", BindingFlags.NonPublic);
        object element = Activator.CreateInstance(elementType, true);
        Scene.Set(element, "key", "class_add");
        var caption = Scene.Child<TextMeshProUGUI>(menu, "Caption");
        caption.font = new TMP_FontAsset { name = "Rounded" };
        Scene.Set(element, "TMP_texts", new List<TextMeshProUGUI> { levelText, caption });
        Scene.Get<IList>(level, "textElements").Add(element);
        Scene.Set(level, "hebrewFont", hebrew);

        var reader = Scene.Fill(Scene.Child<TextFileReader>(menu, "Reader"));
        // With useCurrentLang set, the {lang} placeholder makes the reader load text/fr, then
        // text/he and back from Resources as the language changes.
        Scene.Set(reader, "path", "text/{lang}");
        Scene.Set(reader, "useCurrentLang", true);
        var readerText = Scene.Get<TextMeshProUGUI>(reader, "textContainer");
        root.SetActive(true);

        // RunUntil steps frames until the condition holds or one second passes and returns whether
        // it held; the next assertion expects French as the starting language.
        Assert.True(EngineHost.RunUntil(() => title.text == manager.GetText("q_Menu_home") && readerText.text != "", 1f));
        Assert.Equal("fr", manager.CurrentLangName);
        Assert.Equal(3, dropdown.dropdownItems.Count);

        // The language changes while the menu panel is inactive, so the agents and the reader on
        // it must catch up once the panel is enabled again.
        menu.SetActive(false);
        dropdown.ChangeDropdownInfo(2);
        menu.SetActive(true);
        EngineHost.Step();

        Assert.Equal(2, PlayerPrefs.GetInt("language"));
        Assert.Equal("he", manager.CurrentLangName);
        Assert.Equal(manager.GetText("q_Menu_home"), title.text);
        // The Hebrew letter range proves the title shows Hebrew text and not the key itself.
        Assert.Matches("[א-ת]", title.text);
        Assert.Equal(manager.GetText("class_add"), levelText.text);
        Assert.Same(hebrew, levelText.font);
        Assert.Equal(Resources.Load<TextAsset>("text/he").text, readerText.text);

        // Switching back with the panel active checks the reverse path: no Hebrew letters left and
        // the original Latin font object restored.
        dropdown.ChangeDropdownInfo(0);
        EngineHost.Step();
        Assert.Equal(manager.GetText("class_add"), levelText.text);
        Assert.DoesNotMatch("[א-ת]", levelText.text);
        Assert.Same(latin, levelText.font);
        Assert.Equal(Resources.Load<TextAsset>("text/fr").text, readerText.text);
    }

    [Fact]
    public void AFileTextForTheCurrentLanguageReadsItsPathAsGivenWhenNoLanguageManagerRuns()
    {
        GameObject root = Scene.Root("Menu");
        var reader = Scene.Fill(Scene.Child<TextFileReader>(root, "Reader"));
        // No {lang} placeholder and no manager in the scene, so the reader must load text/en
        // exactly as written.
        Scene.Set(reader, "path", "text/en");
        Scene.Set(reader, "useCurrentLang", true);
        root.SetActive(true);
        EngineHost.Step();
        Assert.Equal(Resources.Load<TextAsset>("text/en").text, Scene.Get<TextMeshProUGUI>(reader, "textContainer").text);
    }

    [Fact]
    public void AFreshStartKeepsTheSavedLanguageAndTheSelectorShowsIt()
    {
        // Saving 1 and reloading Constants stands for a new process that finds English saved; the
        // manager and the dropdown must both start on index 1.
        PlayerPrefs.SetInt("language", 1);
        Constants.ReloadLanguage(); // as a new process reads it when Constants first loads
        GameObject root = Scene.Root("Menu");
        LanguageManager manager = Manager(root);
        CustomDropdown dropdown = Scene.Get<CustomDropdown>(Scene.Fill(Scene.Child<LanguageSelector>(root, "LanguageSelector")), "dropdown");
        root.SetActive(true);
        EngineHost.Step();

        Assert.Equal("en", manager.CurrentLangName);
        Assert.Equal(1, Scene.Get<int>(dropdown, "selectedItemIndex"));
        Assert.Equal("English", Scene.Get<string>(dropdown, "selectedText"));
    }

    [Fact]
    public void TextsFillTheirInsertsAndFallBackToTheKey()
    {
        GameObject root = Scene.Root("Menu");
        LanguageManager manager = Manager(root);
        root.SetActive(true);

        // The two extra arguments fill the two inserts of date_from_to in order, while an unknown
        // key comes back unchanged.
        Assert.Equal("Du 1/2 au 3/4", manager.GetText("date_from_to", "1/2", "3/4"));
        Assert.Equal("no_such_key", manager.GetText("no_such_key"));

        // Every language offers every text the French file holds, none empty.
        var keys = new List<string[]>();
        foreach (LanguageElement language in manager.LangList.languageElements)
        {
            // Each language's file is parsed into LocalizationData; its sorted menu keys must
            // equal those of the first file, French, so no language lacks a text.
            var data = JsonUtility.FromJson<LocalizationData>(Resources.Load<TextAsset>("text/" + language.key).text);
            Assert.All(data.menu, m => Assert.False(string.IsNullOrWhiteSpace(m.value)));
            keys.Add(data.menu.Select(m => m.key).OrderBy(k => k).ToArray());
        }
        Assert.All(keys, k => Assert.Equal(keys[0], k));

        // A language without its file: every key shows as itself and the missing file is reported.
        var log = new List<string>();
        Application.logMessageReceived += (text, trace, type) => log.Add(text);
        // A fourth language whose key has no file in Resources; choosing index 3 must log the
        // missing file and leave every lookup returning its key.
        manager.LangList.languageElements.Add(new LanguageElement { key = "xx", name = "Missing" });
        manager.SetLanguage(3);
        Assert.Equal("class_add", manager.GetText("class_add"));
        Assert.Contains("Cannot find xx.json file!", log);
    }

    [Fact]
    public void HebrewTextIsLaidRightToLeftWithTheHebrewFontAndLatinTextBack()
    {
        // LTRFont is static and outlives a scene reset, so it is cleared so that a value left by
        // another test cannot decide which font Latin text returns to.
        Scene.Set(Checker, "LTRFont", null);
        var text = Scene.Child<TextMeshProUGUI>(Scene.Root(), "Title");
        var latin = new TMP_FontAsset { name = "Latin" };
        text.font = latin;
        text.alignment = TextAlignmentOptions.TopLeft;

        text.text = "בית ספר";
        // Hebrew text turns right-to-left, takes the Hebrew font asset and mirrors TopLeft to
        // TopRight.
        CheckIfRTL(text);
        Assert.True(text.isRightToLeftText);
        Assert.Equal("SuezOne-Regular SDF", text.font.name);
        Assert.Equal(TextAlignmentOptions.TopRight, text.alignment);

        // Checking again the same language changes nothing; empty text neither.
        CheckIfRTL(text);
        text.text = "";
        CheckIfRTL(text);
        Assert.True(text.isRightToLeftText);
        Assert.Equal(TextAlignmentOptions.TopRight, text.alignment);

        // Latin text restores the very font object it had before, not just a font with the same
        // name.
        text.text = "School";
        CheckIfRTL(text);
        Assert.False(text.isRightToLeftText);
        Assert.Same(latin, text.font);
        Assert.Equal(TextAlignmentOptions.TopLeft, text.alignment);

        // Center has no mirrored form, so it stays Center under Hebrew.
        text.alignment = TextAlignmentOptions.Center;
        text.text = "בית";
        CheckIfRTL(text);
        Assert.True(text.isRightToLeftText);
        Assert.Equal(TextAlignmentOptions.Center, text.alignment);
    }
}
