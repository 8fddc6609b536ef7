using UnityEngine;

/// <summary>
/// The seek controls of a video, shown or hidden by VideoHandler.
/// </summary>
public class ScrubControls : MonoBehaviour
{
}
