/*
 * Letterboxes or pillarboxes the attached camera to a fixed aspect ratio, recomputing the viewport
 * every LateUpdate so that rotation and resizing are followed. The properties turn the resulting
 * normalised camera rect into pixel sizes, offsets and viewport-relative mouse positions.
 */
using UnityEngine;

public class AspectUtility : MonoBehaviour
{
    public float _wantedAspectRatio = 1.5f;
    public bool _landscapeModeOnly = true;

    /// <summary>
    /// Copy of _wantedAspectRatio taken in Awake, so Inspector changes made after start do not
    /// apply.
    /// </summary>
    private float wantedAspectRatio;
    private Camera cam;

    void Awake()
    {
        cam = GetComponent<Camera>();
        if (!cam)
        {
            Debug.LogError("No camera available");
            return;
        }
        
        wantedAspectRatio = _wantedAspectRatio;
        SetCamera();
    }

    void LateUpdate()
    {
        SetCamera();
    }

    public void SetCamera()
    {
        float windowAspect = 0f;

        // With _landscapeModeOnly, a portrait-shaped screen that does not report a landscape
        // orientation is measured as if rotated, so 1080x1920 counts as 1.78.
        if (Screen.orientation == ScreenOrientation.LandscapeRight || Screen.orientation == ScreenOrientation.LandscapeLeft)
        {
            windowAspect = (float)Screen.width / (float)Screen.height;
        }
        else if (Screen.height > Screen.width && _landscapeModeOnly)
        {
            windowAspect = (float)Screen.height / (float)Screen.width;
        } else
        {
            windowAspect = (float)Screen.width / (float)Screen.height;
        }

        // Both ratios are truncated to two decimals before comparing, so 1.5 and 1.504 both count
        // as 1.50 and keep the full viewport.
        if ((int)(windowAspect*100)/100.0f == (int)(wantedAspectRatio*100)/100.0f)
        {
            // No need to change anything
            cam.rect = new Rect(0.0f, 0.0f, 1.0f, 1.0f);
        }
        else if (windowAspect > wantedAspectRatio)
        {
            // We must cut the left and the right of the viewport
            float newWidth = 1.0f - (wantedAspectRatio / windowAspect);
            // For a wanted ratio of 1.5 on a 16:9 screen (1.78), newWidth is 1 - 0.84375 =
            // 0.15625, which gives x 0.078 and width 0.844.
            cam.rect = new Rect(newWidth / 2.0f, 0.0f, 1.0f - newWidth, 1.0f);
        }
        else
        {
            // We must cut the top and bottom
            float newHeight = 1.0f - (windowAspect / wantedAspectRatio);
            cam.rect = new Rect(0.0f, newHeight / 2.0f, 1.0f, 1.0f - newHeight);
        }
    }

    public int screenHeight
    {
        get { return (int)(Screen.height * cam.rect.height); }
    }

    public int screenWidth
    {
        get { return (int)(Screen.width * cam.rect.width); }
    }

    public int xOffset
    {
        get { return (int)(Screen.width * cam.rect.x); }
    }

    public int yOffset
    {
        get { return (int)(Screen.height * cam.rect.y); }
    }

    public Rect screenRect
    {
        get { return new Rect(cam.rect.x * Screen.width, cam.rect.y * Screen.height, cam.rect.width * Screen.width, cam.rect.height * Screen.height); }
    }

    public Vector3 mousePosition
    {
        get
        {
            Vector3 p = Input.mousePosition;
            // Shifts the mouse into viewport-relative pixels by subtracting the bar offsets.
            p.y -= (int)(cam.rect.y * Screen.height);
            p.x -= (int)(cam.rect.x * Screen.width);
            return p;
        }
    }

    public Vector2 guiMousePosition
    {
        get
        {
            Vector2 p = Event.current.mousePosition;
            // Unlike mousePosition, this clamps the GUI event position into the viewport instead
            // of offsetting it.
            p.y = Mathf.Clamp(p.y, cam.rect.y * Screen.height, (cam.rect.y * Screen.height) + (cam.rect.height * Screen.height));
            p.x = Mathf.Clamp(p.x, cam.rect.x * Screen.width, (cam.rect.x * Screen.width) + (cam.rect.width*Screen.width));
            return p;
        }
    }
}
