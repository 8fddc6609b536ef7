using UnityEngine.UI;

internal static class ButtonExtensions
{
    /// <summary>
    /// Simulates a button clic
    /// </summary>
    /// <param name="btn"> The button you want to simulate a clic</param>
    public static void Click(this Button btn)
    {
        // Runs the listeners directly, even when the button is not interactable.
        btn.onClick.Invoke();
    }
}
