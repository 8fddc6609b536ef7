using UnityEngine;

/// <summary>
/// Passes from one panel to the next, fading the first out and the second in.
/// </summary>
public class TransitionEffect : MonoBehaviour
{
    [SerializeField] private FadeEffect from;
    [SerializeField] private FadeEffect to;

    public void Switch()
    {
        from.Show(false);
        to.Show(true);
    }
}
