// Stand-in for ScreenshotHelper (a screen capture plug-in): a plain stand-in. Reading the screen needs a renderer,
// so a capture is a blank (transparent) texture: the whole screen (Screen.width x Screen.height) or the asked
// size. The call back comes on the game loop in the next frame, as a capture at the end of a frame does.
using System;
using UnityEngine;

public static class ScreenshotHelper
{
    public static void iCaptureScreen(Action<Texture2D> onCapturedCallback) => Capture(Screen.width, Screen.height, onCapturedCallback);

    /// <summary>The picture in the rectangle at screenPosition (bottom left, pixels) of imageSize pixels.</summary>
    public static void iCapture(Vector2 screenPosition, Vector2 imageSize, Action<Texture2D> onCapturedCallback) =>
        Capture(Math.Max(1, Mathf.RoundToInt(Math.Abs(imageSize.x))), Math.Max(1, Mathf.RoundToInt(Math.Abs(imageSize.y))), onCapturedCallback);

    private static void Capture(int width, int height, Action<Texture2D> callback)
    {
        var texture = new Texture2D(width, height) { name = "Screenshot" };
        EngineHost.Post(() => callback?.Invoke(texture));
    }
}
