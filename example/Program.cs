// The start: plays Unity's part for the Boot scene and no more. It creates the Boot scene's objects
// (StartUpScript, GameInitialization), steps the engine stand-in's frames until the Menu scene is active and
// Firebase is set up, and ends.
using System;
using CalleRo.Firebase;
using CalleRo.Initialisation;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
    public static int Main()
    {
        new GameObject("StartUp").AddComponent<StartUpScript>();
        new GameObject("GameInitialization").AddComponent<GameInitialization>();

        bool started = EngineHost.RunUntil(() => SceneManager.GetActiveScene().name == "Menu"
            && FirebaseSetup.auth != null && FirebaseSetup.db != null && FirebaseSetup.storage != null, 10f);

        Console.WriteLine(started
            ? "Menu scene active, Firebase set up."
            : "The game did not reach the Menu scene.");
        return started ? 0 : 1;
    }
}
