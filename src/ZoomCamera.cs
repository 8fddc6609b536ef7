using UnityEngine;

/// <summary>
/// Zooms an orthographic camera to zoomFactor of its starting size and back.
/// </summary>
public class ZoomCamera : MonoBehaviour
{
    [SerializeField] private float zoomFactor = 0.5f;
    float initialZoom;
    bool activeZoom;

    [SerializeField] Camera controlledCamera;

    void Start()
    {
        if (!controlledCamera)
            controlledCamera = Camera.main;

        if (!controlledCamera)
            Debug.LogError("Camera not find in scene", gameObject);
    }

    private void OnEnable()
    {
        // Zero means the starting size has not been captured yet; it is read on the first zoom
        // call after enabling, unless the camera was left zoomed in.
        if (!activeZoom) initialZoom = 0;
    }

    public void ZoomIn()
    {
        if (initialZoom == 0) initialZoom = controlledCamera.orthographicSize;
        // With the default 0.5, a size of 10 becomes 5, which halves the visible area's height.
        controlledCamera.orthographicSize = initialZoom * zoomFactor;
        activeZoom = true;
    }

    public void ZoomOut()
    {
        if (initialZoom == 0) initialZoom = controlledCamera.orthographicSize;
        controlledCamera.orthographicSize = initialZoom;
        activeZoom = false;
    }
}
