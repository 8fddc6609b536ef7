/*
 * On start, orients the sibling CanvasScaler's reference resolution to the screen: the configured
 * pair is kept or has its width and height swapped, so that its longer side lies along the
 * screen's longer side.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(CanvasScaler))]
public class DCanvasScalerHandler : MonoBehaviour
{
    public Vector2 m_ReferenceResolution = new Vector2(1080, 1920);

    void Start()
    {
        CanvasScaler canvasScale = GetComponent<CanvasScaler>();
        if (canvasScale)
        {
            // A square screen takes the portrait branch. With the default 1080x1920, a 2400x1080
            // screen gets 1920x1080, and a 1080x2400 screen keeps 1080x1920.
            if (Screen.width > Screen.height)
            {
                if (m_ReferenceResolution.x > m_ReferenceResolution.y)
                {
                    canvasScale.referenceResolution = m_ReferenceResolution;
                }
                else
                {
                    canvasScale.referenceResolution = new Vector2(m_ReferenceResolution.y, m_ReferenceResolution.x);
                }
            }
            else
            {
                if (m_ReferenceResolution.x > m_ReferenceResolution.y)
                {
                    canvasScale.referenceResolution = new Vector2(m_ReferenceResolution.y, m_ReferenceResolution.x);
                }
                else
                {
                    canvasScale.referenceResolution = m_ReferenceResolution;
                }
            }
        }
    }
}
