/*
 * Tests the menu UI helpers in built scenes, driving frames, keys and the mouse through EngineHost
 * and checking what each component changes. The back-button tests check that Escape clicks the
 * back button of the most recently shown panel first, and that Escape with no panel left logs
 * nothing beyond plain messages. Other tests cover panels that open, close, switch, lock and blur;
 * a hold-to-confirm control; button, text and tint widgets; and camera aspect, canvas scaling,
 * scrolling credits, slide panels and an object kept across a scene load. Each test starts from
 * Scene.Reset.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using CalleRo.UI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class UiHelperTests
{
    /// <summary>
    /// xUnit makes a new instance for each test, so the scene is reset before every one.
    /// </summary>
    public UiHelperTests()
    {
        Scene.Reset();
    }

    /// <summary>A panel whose back button hides it.</summary>
    private static GameObject BackPanel(GameObject root, string name)
    {
        // The helper on the back button registers it for Escape, and its click hides the panel,
        // which is how the tests see which button Escape clicked.
        GameObject panel = Scene.Child(root, name);
        var back = Scene.Child<Button>(panel, "Back");
        back.gameObject.AddComponent<BackButtonHelper>();
        back.onClick.AddListener(() => panel.SetActive(false));
        return panel;
    }

    private static FadeEffect Panel(GameObject root, string name, bool active = false)
    {
        var panel = Scene.Child<FadeEffect>(root, name);
        panel.gameObject.AddComponent<Image>();
        panel.gameObject.SetActive(active);
        return panel;
    }

    [Fact]
    public void EscapeClicksTheLastRegisteredBackButtonThenThePreviousOne()
    {
        GameObject root = Scene.Root("Menu");
        Scene.Child<InputManager>(root, "InputManager");
        // Shop is made after Settings, so its back button is the last registered, and the first
        // Escape hides Shop while Settings stays open.
        GameObject settings = BackPanel(root, "Settings");
        GameObject shop = BackPanel(root, "Shop");
        root.SetActive(true);

        EngineHost.PressKey(KeyCode.Escape);
        EngineHost.Step();
        Assert.False(shop.activeSelf);
        Assert.True(settings.activeSelf);

        // A frame passes with no press before the second Escape, which then reaches Settings, now
        // the only panel left open.
        EngineHost.Step();
        EngineHost.PressKey(KeyCode.Escape);
        EngineHost.Step();
        Assert.False(settings.activeSelf);
    }

    [Fact]
    public void AReopenedPanelsBackButtonGoesOnTopAndEscapeWithNoneDoesNothing()
    {
        var errors = new List<string>();
        // Collects every log whose type is not Log, i.e. warnings, errors, asserts and exceptions;
        // the test expects none by its end.
        Application.logMessageReceived += (text, trace, type) => { if (type != LogType.Log) errors.Add(text); };
        GameObject root = Scene.Root("Menu");
        Scene.Child<InputManager>(root, "InputManager");
        GameObject settings = BackPanel(root, "Settings");
        GameObject shop = BackPanel(root, "Shop");
        root.SetActive(true);

        // Hiding and showing Settings again puts its back button above Shop's, so Escape now hides
        // Settings while Shop stays open.
        settings.SetActive(false);
        settings.SetActive(true);
        EngineHost.PressKey(KeyCode.Escape);
        EngineHost.Step();
        Assert.False(settings.activeSelf);
        Assert.True(shop.activeSelf);

        // With both panels hidden, Escape has no button to click and must not log a warning or
        // error.
        shop.SetActive(false);
        EngineHost.Step();
        EngineHost.PressKey(KeyCode.Escape);
        EngineHost.Step();
        Assert.Empty(errors);
    }

    [Fact]
    public void PanelHelpersOpenCloseSwitchLockAndBlur()
    {
        GameObject root = Scene.Root("Menu");
        var panels = Scene.Child<PanelDictionnary>(root, "Panels");
        FadeEffect main = Panel(root, "Main", true), settings = Panel(root, "Settings"), shop = Panel(root, "Shop"), help = Panel(root, "ShopHelp");
        // The dictionary holds all four panels, and only Main starts shown.
        Scene.Set(panels, "panels", new List<FadeEffect> { main, settings, shop, help });
        Type autoStartType = typeof(PanelDictionnary).GetNestedType("AutoStart", BindingFlags.NonPublic);
        object autoStart = Activator.CreateInstance(autoStartType, true);
        // An auto-start pair: whenever Shop opens, ShopHelp opens with it.
        Scene.Set(autoStart, "Started", shop);
        Scene.Set(autoStart, "ToAutoStart", help);
        Scene.Get<IList>(panels, "autoStarts").Add(autoStart);

        var switcher = Scene.Fill(Scene.Child<ToggleSceneSwitcher>(root, "Switcher"));
        Type entryType = typeof(ToggleSceneSwitcher).GetNestedType("ToggleSceneEntry", BindingFlags.NonPublic);
        IList entries = Scene.Get<IList>(switcher, "toggleSceneEntries");
        // One toggle per target: entry 0 opens Settings and entry 1 opens Shop.
        foreach (FadeEffect target in new[] { settings, shop })
        {
            object entry = Activator.CreateInstance(entryType, true);
            Scene.Set(entry, "toggle", Scene.Child<Toggle>(root, target.name + "Toggle"));
            Scene.Set(entry, "scene", target);
            entries.Add(entry);
        }

        var locker = Scene.Child<PanelLocker>(root, "Locker");
        GameObject cameraObject = Scene.Child(root, "Camera");
        cameraObject.AddComponent<Camera>();
        var cameraController = cameraObject.AddComponent<MenuCameraController>();
        GameObject lockPanel = Scene.Child(root, "Lock", false);
        lockPanel.AddComponent<Image>();
        Scene.Set(locker, "menuCameraController", cameraController);
        Scene.Set(locker, "lockPanel", lockPanel);

        var blur = Scene.Child<Blur>(root, "Blur");
        var material = new Material();
        GameObject blurPanel = Scene.Child(root, "BlurPanel", false);
        Scene.Set(blur, "blur", material);
        Scene.Set(blur, "panel", blurPanel);
        root.SetActive(true);

        // The switcher opens the panel of the toggle that is on, with its auto-started help above it.
        Scene.Get<Toggle>(entries[1], "toggle").isOn = true;
        Scene.Get<Button>(switcher, "Button").onClick.Invoke();
        Assert.True(EngineHost.RunUntil(() => !main.gameObject.activeSelf && shop.gameObject.activeSelf && help.gameObject.activeSelf, 1f));
        // Close shuts only the top panel, so ShopHelp goes and Shop stays.
        panels.Close();
        Assert.True(EngineHost.RunUntil(() => !help.gameObject.activeSelf, 1f));
        Assert.True(shop.gameObject.activeSelf);
        // SwitchAll shows Main and hides the others, here Shop.
        panels.SwitchAll(main);
        Assert.True(EngineHost.RunUntil(() => main.gameObject.activeSelf && !shop.gameObject.activeSelf, 1f));

        // Locking turns off the camera controller and shows the lock panel at half alpha (0.5);
        // unlocking undoes both.
        locker.Lock();
        Assert.False(cameraController.enabled);
        Assert.True(lockPanel.activeSelf);
        Assert.Equal(0.5f, lockPanel.GetComponent<Image>().color.a);
        locker.UnLock();
        Assert.True(cameraController.enabled);
        Assert.False(lockPanel.activeSelf);

        // Show raises the material's _Size to 2 over time and shows the panel. Hide brings _Size
        // back to 0 and then hides the panel.
        blur.Show();
        Assert.True(EngineHost.RunUntil(() => material.GetFloat("_Size") == 2f, 2f));
        Assert.True(blurPanel.activeSelf);
        blur.Hide();
        Assert.True(EngineHost.RunUntil(() => !blurPanel.activeSelf, 2f));
        Assert.Equal(0f, material.GetFloat("_Size"));
        // Hide on a blur that is already hidden keeps the panel off.
        blur.Hide();
        Assert.False(blurPanel.activeSelf);
    }

    [Fact]
    public void HoldToConfirmFiresOnlyAfterTheWholeHold()
    {
        GameObject root = Scene.Root("Menu");
        Scene.Child<EventSystem>(root, "EventSystem");
        Scene.Child(root, "UI").GetComponent<RectTransform>().sizeDelta = new Vector2(1920, 1080);
        var hold = Scene.Fill(Scene.Child<InputConfirmation>(root, "Hold"));
        Scene.Set(hold, "key", KeyCode.U);
        // With a pressTime of 1 second, half a second of holding fills the bar to about 0.5, hence
        // the 0.4 to 0.6 range below.
        Scene.Set(hold, "pressTime", 1f);
        Image loading = Scene.Get<Image>(hold, "loadingImg");
        int confirmed = 0;
        Scene.Get<UnityEngine.Events.UnityEvent>(hold, "OnAction").AddListener(() => confirmed++);
        root.SetActive(true);
        EngineHost.Step();
        Assert.False(loading.gameObject.activeSelf);

        // Pressed then released half-way: nothing, and the loading bar is cleared.
        hold.OnPointerDown(null);
        // OnPointerDown and OnPointerUp take a null event here, as the hold does not need pointer
        // data.
        EngineHost.RunUntil(() => false, 0.5f);
        Assert.True(loading.gameObject.activeSelf);
        Assert.InRange(loading.fillAmount, 0.4f, 0.6f);
        // Releasing early fires nothing, and the bar is emptied and hidden.
        hold.OnPointerUp(null);
        EngineHost.Step();
        Assert.Equal(0, confirmed);
        Assert.False(loading.gameObject.activeSelf);
        Assert.Equal(0f, loading.fillAmount);

        // Held through, the key works as the pointer does, and the bar follows the cursor.
        EngineHost.MoveMouse(new Vector3(480, 270, 0));
        // U is pressed every frame for up to 70 frames, and the loop stops at the first
        // confirmation, so exactly one OnAction is expected.
        for (int frame = 0; frame < 70 && confirmed == 0; frame++)
        {
            EngineHost.PressKey(KeyCode.U);
            EngineHost.Step();
        }
        Assert.Equal(1, confirmed);
        // The bar sits at the cursor position set before the hold, (480, 270).
        Assert.Equal(new Vector2(480, 270), loading.rectTransform.anchoredPosition);
        Assert.False(loading.gameObject.activeSelf);
    }

    [Fact]
    public void ButtonAndTextWidgetsSwapSwitchCopyAndTint()
    {
        GameObject root = Scene.Root("Menu");
        var source = Scene.Child<TextMeshProUGUI>(root, "Source");
        var copy = Scene.Child<TextMeshProUGUI>(root, "Copy");
        // CopyText takes the source's text, so after one frame the copy reads "Bonjour".
        Scene.Set(copy.gameObject.AddComponent<CopyText>(), "textToCopy", source);

        var swap = Scene.Fill(Scene.Child<SwapButton>(root, "Sound"));
        int muted = 0, unmuted = 0;
        // Two elements, white then red: one click turns the button red, a second turns it white
        // again, and the two clicks run each element's OnClick once.
        var on = new SwapButton.SwapElement { color = Color.white, OnClick = new UnityEngine.Events.UnityEvent() };
        var off = new SwapButton.SwapElement { color = Color.red, OnClick = new UnityEngine.Events.UnityEvent() };
        on.OnClick.AddListener(() => muted++);
        off.OnClick.AddListener(() => unmuted++);
        Scene.Set(swap, "elements", new[] { on, off });
        Button swapButton = Scene.Get<Button>(swap, "button");

        var switchButton = Scene.Child<SwitchButton>(root, "Switch");
        Scene.Set(switchButton, "defaultSwitchState", true);
        var switches = new List<string>();
        Scene.Get<UnityEngine.Events.UnityEvent>(switchButton, "onSwitchOn").AddListener(() => switches.Add("on"));
        Scene.Get<UnityEngine.Events.UnityEvent>(switchButton, "onSwitchOff").AddListener(() => switches.Add("off"));

        var slider = Scene.Child<Slider>(root, "Slider");
        slider.maxValue = 10;
        slider.value = 5;
        GameObject tinted = Scene.Child(root, "Tint");
        Image tint = tinted.AddComponent<Image>();
        // The tint follows the slider. At 5 of 10, red and blue are 0.5; at 10, red is 1 and blue
        // 0; green stays 0.62 in both cases.
        tinted.AddComponent<changeColor>().objSlider = slider.gameObject;

        GameObject events = Scene.Child(root, "EventSystem");
        events.AddComponent<EventSystem>();
        events.AddComponent<ExtendedStandaloneInputModule>();
        events.AddComponent<ClickDetector>();
        root.SetActive(true);

        source.text = "Bonjour";
        EngineHost.Step();
        Assert.Equal("Bonjour", copy.text);
        Assert.Equal(Color.white, swapButton.targetGraphic.color);
        Assert.Equal(new Color(0.5f, 0.62f, 0.5f), tint.color);
        tinted.GetComponent<changeColor>().ChangeColor(10);
        Assert.Equal(new Color(1f, 0.62f, 0f), tint.color);

        swapButton.onClick.Invoke();
        Assert.Equal(Color.red, swapButton.targetGraphic.color);
        swapButton.onClick.Invoke();
        Assert.Equal(Color.white, swapButton.targetGraphic.color);
        Assert.Equal((1, 1), (muted, unmuted));
        // A third click leaves the button red, and disabling its object returns it to white, the
        // first element's color.
        swapButton.onClick.Invoke();
        swap.gameObject.SetActive(false);
        Assert.Equal(Color.white, swapButton.targetGraphic.color);

        // With defaultSwitchState true, three switches raise on, off, on in that order.
        switchButton.SwitchButtons();
        switchButton.SwitchButtons();
        switchButton.SwitchButtons();
        Assert.Equal(new[] { "on", "off", "on" }, switches);

        // A click on the selected button gives it a short scale punch.
        swap.gameObject.SetActive(true);
        // The iTween added after one frame is how the test sees that the punch started.
        swapButton.Select();
        EngineHost.PressKey(KeyCode.Mouse0);
        EngineHost.Step();
        Assert.NotNull(swapButton.GetComponent<iTween>());
    }

    [Fact]
    public void ScreenHelpersScrollFitKeepAndSlide()
    {
        GameObject root = Scene.Root("Menu");
        GameObject cameraObject = Scene.Child(root, "Camera");
        Camera camera = cameraObject.AddComponent<Camera>();
        // AspectUtility fits the camera's rect to the game's aspect.
        cameraObject.AddComponent<AspectUtility>();

        var credits = Scene.Child<credit>(root, "Credits");
        credits.cameraCredit = camera;
        credits.rectTransform = credits.GetComponent<RectTransform>();
        credits.rectTransform.sizeDelta = new Vector2(0.1f, 0.1f);
        credits._direction = Direction.Up;
        credits._speed = 3f;

        GameObject canvas = Scene.Child(root, "Canvas");
        CanvasScaler scaler = canvas.AddComponent<CanvasScaler>();
        canvas.AddComponent<DCanvasScalerHandler>();

        var slide = Scene.Fill(Scene.Child<SlidePanels>(root, "Slide"));
        GameObject keep = Scene.Root("Music");
        keep.AddComponent<DontDestroy>();
        keep.SetActive(true);
        root.SetActive(true);

        // A 16:9 screen for a 3:2 game: the camera keeps the middle, cut left and right.
        Assert.Equal(0.078125f, camera.rect.x, 4);
        // The width is (3/2)/(16/9) = 0.84375 of the screen, and x is half of what is left, (1 −
        // 0.84375)/2 = 0.078125.
        Assert.Equal(0.84375f, camera.rect.width, 4);

        EngineHost.Step();
        // The handler sets the reference resolution to 1920 by 1080 once a frame has run.
        Assert.Equal(new Vector2(1920, 1080), scaler.referenceResolution);

        // The credits rise at 3 units a second, and jump back to the start once out of view.
        Assert.True(EngineHost.RunUntil(() => credits.transform.position.y > 4f, 2f));
        // At 3 units a second, 2 seconds allow up to 6 units of rise, so passing 4 is reachable.
        // Dropping below 1 within the next second comes from the jump back, not from moving down.
        Assert.True(EngineHost.RunUntil(() => credits.transform.position.y < 1f, 1f));

        // While the ToShop animation plays, both slide buttons are off, and both are on again
        // within 2 seconds.
        slide.PlayAnimation("ToShop");
        EngineHost.Step();
        Assert.False(Scene.Get<Button>(slide, "firstBtn").interactable);
        Assert.False(Scene.Get<Button>(slide, "secondBtn").interactable);
        Assert.True(EngineHost.RunUntil(() => Scene.Get<Button>(slide, "firstBtn").interactable, 2f));
        Assert.True(Scene.Get<Button>(slide, "secondBtn").interactable);

        // Loading another scene destroys root but keeps the object with DontDestroy. A Unity
        // object tests false once destroyed, which is what the two asserts rely on.
        SceneManager.LoadScene("Quiz");
        EngineHost.Step();
        Assert.True(keep);
        Assert.False(root);
    }
}
