/*
 * Lets the user pan and zoom a sprite inside the target area, then captures that screen area as
 * the new profile picture. Update turns pinch and scroll input into Zoom, and Drag moves the image
 * to the cursor after BeginDrag has re-pivoted it. Both end in CheckBounds, which shifts the image
 * so its minImg and maxImg markers stay outside min and max. The crop button hides the target,
 * converts it to a screen rect and captures it. Validate then stores the encoded texture on the
 * session player and returns to the base panel. Start fetches the panel dictionary, so it must run
 * before StartEditing or EndEditing.
 */
using UnityEngine;
using UnityEngine.UI;

public class ImageEditor : MonoBehaviour
{
    [SerializeField]
    private Canvas canvas;

    [SerializeField]
    private CanvasScaler canvasScaler;

    [SerializeField]
    private RectTransform target;

    [SerializeField]
    private Image targetImg;

    [SerializeField]
    private Image overview;

    [SerializeField]
    private FadeEffect errorPanel;

    [SerializeField]
    private Button cropButton;

    [SerializeField]
    private Button resetButton;

    [SerializeField]
    private FadeEffect panelEdit;

    [SerializeField]
    private FadeEffect panelBase;

    [SerializeField]
    private RectTransform min;

    [SerializeField]
    private RectTransform max;

    [SerializeField]
    private RectTransform minImg;

    [SerializeField]
    private RectTransform maxImg;

    [SerializeField]
    private UnityEngine.Events.UnityEvent OnValidation;


    /// <summary>
    /// Scale limits for both axes; 1 is the scale SetImage resets to, so the image can't be zoomed
    /// below its fitted size.
    /// </summary>
    private float zoomOutMin = 1;
    private float zoomOutMax = 8;
    private PanelDictionnary panelDictionnary;

    void Start()
    {
        cropButton.onClick.AddListener(() =>
        {
            TakeScreenshot();
        });

        resetButton.onClick.AddListener(() =>
        {
            EndEditing();
        });

        panelDictionnary = ServiceLocator.GetService<PanelDictionnary>();
    }

    void Update()
    {
        if (targetImg.gameObject.activeSelf)
        { 
            // Pinch compares the finger distance this frame with last frame's; e.g. fingers 200 px
            // apart that move to 250 px give a difference of 50, and Zoom(0.5).
            if (Input.touchCount == 2)
            {
                var touchZero = Input.GetTouch(0);
                var touchOne = Input.GetTouch(1);

                var touchZeroPrevPos = touchZero.position - touchZero.deltaPosition;
                var touchOnePrevPos = touchOne.position - touchOne.deltaPosition;

                var prevMagnitude = (touchZeroPrevPos - touchOnePrevPos).magnitude;
                var currentMagnitude = (touchZero.position - touchOne.position).magnitude;

                var difference = currentMagnitude - prevMagnitude;

                Zoom(difference * 0.01f);
            }

            // Runs every frame, even during a pinch; Zoom skips the zero that an idle wheel
            // returns.
            Zoom(Input.GetAxis("Mouse ScrollWheel"));
        }
    }

    public void BeginDrag(GameObject target)
    {
        // Moving the pivot under the cursor lets Drag place the pivot at the cursor without the
        // image jumping to centre on it.
        SetPivot(target.GetComponent<RectTransform>());
    }

    public void Drag(GameObject target)
    {
        Vector3 t = Input.mousePosition;

        if (canvas.renderMode == RenderMode.WorldSpace)
        {
            // Mouse position has z 0, so the canvas plane distance is used as depth; otherwise
            // ScreenToWorldPoint would return the camera's own position.
            t.z = canvas.planeDistance;

            Camera camera = canvas.worldCamera;
            target.transform.position = camera.ScreenToWorldPoint(t);
        }
        else if (canvas.renderMode == RenderMode.ScreenSpaceOverlay)
        {
            // In overlay mode world positions are screen pixels, so the cursor is used directly.
            target.transform.position = t;
        }
        else
        {
            // Screen Space - Camera canvases are not handled and throw.
            throw new System.NotImplementedException();
        }

        CheckBounds();
    }
    
    private void SetPivot(RectTransform pRectTransform)
    {
        Vector2 localCursor;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(pRectTransform, Input.mousePosition, canvas.worldCamera, out localCursor);

        // Converts the local cursor point to a 0..1 pivot; a cursor at the middle of the right
        // edge gives (1, 0.5).
        Vector2 pivot = Rect.PointToNormalized(pRectTransform.rect, localCursor);
        pRectTransform.pivot = pivot;
    }

    /// <summary>
    /// Pushes the image back so it still covers the area between min and max. Example: if min.x is
    /// 100 and minImg.x is 120, deltaX is -20 and the image moves left by 20. The max checks run
    /// after the min checks and overwrite the same axis, so an image narrower than the area ends up
    /// aligned on the max side.
    /// </summary>
    private void CheckBounds()
    {
        float deltaX = 0.0f;
        float deltaY = 0.0f;

        if (minImg.position.x > min.position.x)
        {
            deltaX = min.position.x - minImg.position.x;
        }

        if (minImg.position.y > min.position.y)
        {
            deltaY = min.position.y - minImg.position.y;
        }

        if (maxImg.position.x < max.position.x)
        {
            deltaX = max.position.x - maxImg.position.x;
        }

        if (maxImg.position.y < max.position.y)
        {
            deltaY = max.position.y - maxImg.position.y;
        }

        Vector2 delta = new Vector2(deltaX, deltaY);
        targetImg.rectTransform.position = (Vector3)((Vector2)targetImg.rectTransform.position + delta);
    }

    private void Validate(Texture2D pTexture)
    {
        // The texture becomes a string because that is what profile_picture holds and Init decodes
        // back.
        var str = ImageUtility.Texture2DToBytesString(pTexture);

        // while we're waiting for the messages, we display the texture2D in the parent and in the child
        target.gameObject.SetActive(true);
       
        // Player data is changed before UpdateChild starts, so the coroutine sees the new picture.
        Session.player.Default_PI = false;
        Session.player.infoPlayer.profile_picture = str;
       
        StartCoroutine(Session.player.UpdateChild());
        
        // EndEditing clears the sprite and switches back to the base panel before OnValidation
        // listeners run.
        EndEditing();

        OnValidation.Invoke();
    }

    private void TakeScreenshot()
    {
        // The target stays inactive until Validate reactivates it, once the capture callback
        // delivers a texture.
        target.gameObject.SetActive(false);
        var res = RectTransformToScreenSpace(target);
        ScreenshotHelper.iCapture(res.position, res.size, (tex) =>
        {
            Validate(tex);
        });
    }

    public Rect RectTransformToScreenSpace(RectTransform transform)
    {
        // Size in world units is rect size times lossy scale; e.g. a 200x200 rect at scale 0.5
        // gives 100x100.
        Vector2 size = Vector2.Scale(transform.rect.size, transform.lossyScale);
        if (this.canvas.renderMode == RenderMode.WorldSpace)
        {
            Vector3 centreCamera = transform.position;
            centreCamera.z = this.canvas.planeDistance;
            // The rect starts at target's pivot projected to the screen, not at its corner; its size
            // is the world size projected by the same camera, whatever the reference resolution.
            Vector2 start = this.canvas.worldCamera.WorldToScreenPoint(centreCamera);
            size = (Vector2)this.canvas.worldCamera.WorldToScreenPoint(centreCamera + (Vector3)size) - start;
            return new Rect(start, size);
        }
        else if (this.canvas.renderMode == RenderMode.ScreenSpaceOverlay)
        {
            // Overlay world positions are pixels, so the pivot position and the scaled size form
            // the screen rect directly.
            return new Rect((Vector2)transform.position, size);
        }
        else
        {
            throw new System.NotImplementedException();
        }
    }

    private void Zoom(float increment)
    {
        if (increment != 0) // evite d'exec a chaque frame
        {
            // Each axis is clamped on its own; e.g. a scale of 7.8 plus 0.5 gives 8.
            float x = Mathf.Clamp(targetImg.transform.localScale.x + increment, zoomOutMin, zoomOutMax);
            float y = Mathf.Clamp(targetImg.transform.localScale.y + increment, zoomOutMin, zoomOutMax);

            // Resizing the image
            targetImg.transform.localScale = new Vector2(x,y);

            // Scaling around the pivot can uncover part of the area, so bounds are checked again.
            CheckBounds();
        }
    }

    public void StartEditing()
    {
        panelDictionnary.Switch(panelEdit);
    }

    public void EndEditing()
    {
        targetImg.sprite = null;
        panelDictionnary.Switch(panelBase);
    }

    public void SetImage(Sprite pSprite)
    {
        targetImg.sprite = pSprite;

        // SetNativeSize makes the rect the sprite's pixel size, so the width and height read below
        // are the sprite's.
        targetImg.SetNativeSize();

        //Getting ratio to keep aspect ratio
        float ratio = 1;
        var description = targetImg.rectTransform.rect;
        float width = description.width;
        float height = description.height;

        // Scales so the shorter side matches the target. For a 400x800 sprite and a 300-wide
        // target, the ratio is 0.75 and the image becomes 300x600; a landscape 800x400 sprite uses
        // the target height instead.
        if (width <= height)
        {
            ratio = target.rect.width / width;
        }
        else
        {
            ratio = target.rect.height / height;
        }

        targetImg.rectTransform.sizeDelta = new Vector2(width * ratio, height * ratio);
        targetImg.gameObject.SetActive(true);

        // Pivot, position and scale are reset so pan and zoom from a previous image don't carry
        // over.
        targetImg.rectTransform.pivot = new Vector2(0.5f, 0.5f);
        targetImg.rectTransform.localPosition = Vector3.zero;
        targetImg.rectTransform.localScale = Vector3.one;
    }

    public void Init()
    {
        overview.sprite = ImageUtility.BytesStringToSprite(Session.player.infoPlayer.profile_picture);
    }

    /// <summary>
    /// Reset image when a child is changed
    /// </summary>
    public void ResetImage()
    {
        // Deactivating the image also stops Update from applying zoom input.
        targetImg.gameObject.SetActive(false);
        EndEditing();
    }
}
