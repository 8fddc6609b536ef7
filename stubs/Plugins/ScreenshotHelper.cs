// Stand-in for ScreenshotHelper (a screen capture plug-in): a plain stand-in. Nothing is rendered: a capture of the
// whole screen is a blank (transparent) texture of Screen.width x Screen.height; a capture of a rectangle copies the
// pixels of the image shown there (the last-made active UI Image with a sprite that overlaps it, its screen place
// taken from its RectTransform and canvas), nearest pixel, blank where that image does not reach. The call back
// comes on the game loop in the next frame, as a capture at the end of a frame does.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static class ScreenshotHelper
{
    public static void iCaptureScreen(Action<Texture2D> onCapturedCallback) => Capture(Screen.width, Screen.height, null, onCapturedCallback);

    /// <summary>The picture in the rectangle at screenPosition (bottom left, pixels) of imageSize pixels.</summary>
    public static void iCapture(Vector2 screenPosition, Vector2 imageSize, Action<Texture2D> onCapturedCallback) =>
        Capture(Math.Max(1, Mathf.RoundToInt(Math.Abs(imageSize.x))), Math.Max(1, Mathf.RoundToInt(Math.Abs(imageSize.y))), screenPosition, onCapturedCallback);

    private static void Capture(int width, int height, Vector2? at, Action<Texture2D> callback)
    {
        EngineHost.Post(() =>
        {
            var texture = new Texture2D(width, height) { name = "Screenshot" };
            if (at.HasValue) CopyShownImage(at.Value, texture);
            callback?.Invoke(texture);
        });
    }

    private static void CopyShownImage(Vector2 at, Texture2D into)
    {
        var area = new Rect(at.x, at.y, into.width, into.height);
        Image shown = ((Image[])UnityEngine.Object.FindObjectsOfType(typeof(Image)))
            .LastOrDefault(i => i.sprite != null && i.sprite.texture != null && Overlap(ScreenRect(i.rectTransform), area));
        if (shown == null) return;
        Rect place = ScreenRect(shown.rectTransform), source = shown.sprite.textureRect;
        Texture2D tex = shown.sprite.texture;
        for (int y = 0; y < into.height; y++)
        {
            for (int x = 0; x < into.width; x++)
            {
                float u = (at.x + x + 0.5f - place.x) / place.width, v = (at.y + y + 0.5f - place.y) / place.height;
                if (u < 0 || u >= 1 || v < 0 || v >= 1) continue;
                int tx = (int)(source.x + u * source.width), ty = tex.height - 1 - (int)(source.y + v * source.height);
                if (tx < 0 || ty < 0 || tx >= tex.width || ty >= tex.height) continue;
                Array.Copy(tex.pixels, (ty * tex.width + tx) * 4, into.pixels, ((into.height - 1 - y) * into.width + x) * 4, 4);
            }
        }
    }

    private static bool Overlap(Rect a, Rect b) =>
        a.x < b.x + b.width && b.x < a.x + a.width && a.y < b.y + b.height && b.y < a.y + a.height;

    /// <summary>Where a UI rectangle is on the screen (pixels from the bottom left).</summary>
    private static Rect ScreenRect(RectTransform rt)
    {
        var corners = new Vector3[4];
        rt.GetWorldCorners(corners);
        Canvas canvas = rt.GetComponentInParent<Canvas>()?.rootCanvas;
        if (canvas != null && canvas.renderMode != RenderMode.ScreenSpaceOverlay && canvas.worldCamera != null)
        {
            for (int i = 0; i < 4; i++) corners[i] = canvas.worldCamera.WorldToScreenPoint(corners[i]);
        }
        return new Rect(corners[0].x, corners[0].y, corners[2].x - corners[0].x, corners[2].y - corners[0].y);
    }
}
