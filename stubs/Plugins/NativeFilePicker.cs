// Stand-in for NativeFilePicker (picking a file on the device): a plain stand-in. The user picks the file named by
// the setting GAME_PICKED_FILE whatever the file types asked for; when it is unset or the file is missing no file
// is picked and the call back gets null. The call back comes on the game loop in the next frame.
using System;
using System.IO;
using UnityEngine;

public static class NativeFilePicker
{
    public delegate void FilePickedCallback(string path);

    public static void PickFile(FilePickedCallback callback, string[] fileTypes)
    {
        string path = Environment.GetEnvironmentVariable("GAME_PICKED_FILE");
        EngineHost.Post(() => callback?.Invoke(File.Exists(path) ? path : null));
    }
}
