/*
 * Pans a camera along x from a position captured at the first scroll after enabling. The offset is
 * interpolated between panLimits.x and panLimits.y by the scroll value.
 */
using UnityEngine;

public class ScrollCamera : MonoBehaviour
{
    public Vector2 panLimits = new(3f, 0);
    Vector3 initialPosition;
    float scrollValue;
    bool asScrolled;
    public Camera controlledCamera;

    void Start()
    {
        if (!controlledCamera)
            controlledCamera = Camera.main;

        if (!controlledCamera)
            Debug.LogError("Camera not find in scene", gameObject);
    }

    private void OnEnable()
    {
        // A zero position marks the base as not yet captured, so the next OnScroll reads the
        // camera's position again.
        initialPosition = Vector3.zero;
    }

    private void LateUpdate()
    {
        if (!asScrolled) return;

        // Mathf.Lerp clamps the value to the range 0 to 1. With limits (3, 0), a value of 0
        // offsets 3 units, 0.5 offsets 1.5 and 1 offsets 0.
        float x = Mathf.Lerp(panLimits.x, panLimits.y, scrollValue);
        if (initialPosition == Vector3.zero) return;
        controlledCamera.transform.position = new Vector3(initialPosition.x + x, initialPosition.y, initialPosition.z);
    }

    public void OnScroll(float value)
    {
        if (initialPosition == Vector3.zero) initialPosition = controlledCamera.transform.position;
        scrollValue = value;
        asScrolled = true;
    }
}
