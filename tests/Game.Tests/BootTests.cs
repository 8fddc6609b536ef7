/*
 * Runs the boot scene from a reset with booted: false. A Boot root with StartUpScript and
 * GameInitialization is activated, and the test waits up to 5 seconds for the Menu scene and the
 * onInitialisationEnd event. It then checks the first-launch log line and the three FirebaseSetup
 * handles.
 */
using CalleRo.Firebase;
using CalleRo.Initialisation;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Xunit;

public class BootTests
{
    public BootTests()
    {
        Scene.Reset(booted: false);
    }

    [Fact]
    public void BootLogsFirstLaunchSetsUpFirebaseAndLoadsMenu()
    {
        var log = new System.Collections.Generic.List<string>();
        Application.logMessageReceived += (text, trace, type) => log.Add(text);
        bool initialised = false;

        GameObject root = Scene.Root("Boot");
        Scene.Child<StartUpScript>(root, "StartUp");
        var init = Scene.Child<GameInitialization>(root, "GameInitialization");
        Scene.Get<UnityEvent>(init, "onInitialisationEnd").AddListener(() => initialised = true);
        // Activated only after both components and the listener are in place.
        root.SetActive(true);

        Assert.True(EngineHost.RunUntil(() => SceneManager.GetActiveScene().name == "Menu" && initialised, 5f));
        Assert.Contains("First time launching", log);
        Assert.NotNull(FirebaseSetup.auth);
        Assert.NotNull(FirebaseSetup.db);
        Assert.NotNull(FirebaseSetup.storage);
    }
}
