using UnityEngine;
using UnityEngine.UI;

public static class RendererExtensions
{
    /// <summary>
    /// Counts the number of corners visible from the given camera
    /// </summary>
    /// <param name="rectTransform"> The rectTransform</param>
    /// <param name="camera"> The camera</param>
    /// <returns> the number of corners visible by the camera</returns>
    private static int CountCornersVisibleFrom(this RectTransform rectTransform, Camera camera)
    {
        // Screen pixels, matching the output of WorldToScreenPoint.
        Rect screenBounds = new Rect(0f, 0f, Screen.width, Screen.height);
        Vector3[] objectCorners = new Vector3[] {
            new Vector3 (0, 0, 0),
            new Vector3 (0, 0, 0),
            new Vector3 (0, 0, 0),
            new Vector3 (0, 0, 0)
        };

        // GetWorldCorners needs an array of exactly four and fills it in the order bottom-left,
        // top-left, top-right, bottom-right.
        rectTransform.GetWorldCorners(objectCorners);

        int visibleCorners = 0;
        Vector3 tempScreenSpaceCorner;
        for (var i = 0; i < objectCorners.Length; i++)
        {
            tempScreenSpaceCorner = camera.WorldToScreenPoint(objectCorners[i]);
            // Rect.Contains with a Vector3 uses only x and y, so the depth from the camera is not
            // considered.
            if (screenBounds.Contains(tempScreenSpaceCorner))
            {
                visibleCorners++;
            }
        }
        return visibleCorners;
    }  

    /// <summary>
    /// Check if the rectTransform is visible by the camera
    /// </summary>
    /// <param name="rectTransform"> The rectTransform </param>
    /// <param name="camera"> The camera</param>
    /// <returns> visible or not</returns>
    public static bool IsVisibleFrom(this RectTransform rectTransform, Camera camera)
    {
        // True if any corner is on screen. A rect larger than the screen, with all four corners
        // off it, returns false.
        return rectTransform.CountCornersVisibleFrom(camera) > 0;
    }
}
