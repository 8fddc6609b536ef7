using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Start must run before SetFullscreen, since it fills in missing parents and records the size to
/// restore.
/// </summary>
public class FullscreenController : MonoBehaviour {

    [SerializeField] private RawImage rawImage; // Raw Image refernence for vide playback. 
    [SerializeField] private Image parentImage; //Optional. Image used for background colour
    [SerializeField] [Space(10)] private Transform initialParent; //The raw image will initially be in this parent. (Under scroll view in the current layout)
    [SerializeField] private Transform fullscreenParent; //Use for fullscreen

    private float startWidth;
    private float startheight;
    private Vector3 startPos;
    private Vector3 startSize;
    private int sibblingIndex;

    ///<Description>
    /// The initial setup of fullscreen video. 
    ///We store the size and psoition of raw image just so when the user finishes fullscreen, 
    ///we revert it to the previous size as specified by the scroll grid.
    ///</Description>
    void Start() {

        startWidth = rawImage.rectTransform.rect.width;
        startheight = rawImage.rectTransform.rect.height;
        startPos = rawImage.rectTransform.anchoredPosition;
        startSize = rawImage.rectTransform.localScale;

        if (!fullscreenParent)
        {
            fullscreenParent = rawImage.transform.parent;
        }

        if (!initialParent)
        {
            initialParent = rawImage.transform.parent;
        }

        // The index saved is the fullscreen parent's own place among its siblings, not the raw
        // image's; leaving full screen puts that parent back there after SetAsLastSibling moved
        // it.
        sibblingIndex = fullscreenParent.GetSiblingIndex();
    }

    public void SetFullscreen(bool fullscreen)
    {
        if (fullscreen)
        {
            // Reparenting is skipped when both parents are the same, which happens when either was
            // left unset in Start.
            if (fullscreenParent && fullscreenParent != initialParent)
            {
                rawImage.transform.SetParent(fullscreenParent);
            }

            // Moving the parent to last draws it above its siblings, so the video covers the rest
            // of the UI.
            fullscreenParent.SetAsLastSibling();
            rawImage.rectTransform.anchoredPosition = Vector3.zero;
            rawImage.rectTransform.localScale = Vector3.one;
            rawImage.SizeToParent();
            if (parentImage)
            {
                parentImage.enabled = true;
            }
        }
        else
        {
            if (initialParent && initialParent != fullscreenParent)
            {
                rawImage.transform.SetParent(initialParent);
            }

            // Restores the rect size read in Start; sizeDelta equals that size only when the
            // anchors are not stretched.
            rawImage.rectTransform.sizeDelta = new Vector2(startWidth, startheight);
            rawImage.rectTransform.localScale = startSize;
            rawImage.rectTransform.anchoredPosition = startPos;
            if (parentImage)
            {
                parentImage.enabled = false;
            }
            fullscreenParent.SetSiblingIndex(sibblingIndex);
        }
    }
}
