// Stand-in for NativeCamera (recording a video with the device's camera): a plain stand-in. The recorded video is
// the file named by the setting GAME_PICKED_FILE; when it is unset or the file is missing nothing is recorded and
// the call back gets null. The call back comes on the game loop in the next frame.
using System;
using System.IO;
using UnityEngine;

public static class NativeCamera
{
    public delegate void VideoRecordCallback(string path);

    public static void RecordVideo(VideoRecordCallback callback)
    {
        string path = Environment.GetEnvironmentVariable("GAME_PICKED_FILE");
        EngineHost.Post(() => callback?.Invoke(File.Exists(path) ? path : null));
    }
}
