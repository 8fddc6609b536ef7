using UnityEngine;

/// <summary>
/// class to manage settigns inside the account settings panel
/// </summary>
public class AccountSettings : MonoBehaviour
{
    [SerializeField]
    private ParentalGateChecker parentalGateChecker;

    /// <summary>
    /// Records that this panel paused the timer, so ResumeTimer toggles it back only once.
    /// </summary>
    private bool pause_timer;

    private ParentalGate pg;

    private void Start()
    {
        pg = ServiceLocator.GetService<ParentalGate>();
    }

    #region child settings

    /// <summary>
    /// resume the current child countdown timer based on a toggle
    /// </summary>
    public void ResumeTimer()
    {
        //if not checked
        if (pause_timer)
        {
            // PauseTimer toggles, so it is called only when TogglePause paused the timer;
            // otherwise it would start a stopped timer.
            pg.PauseTimer();
        }

        pause_timer = false;

    }

    /// <summary>
    /// pause the current child countdown timer
    /// and set up for turning back on the timer when closing the settings
    /// </summary>
    public void TogglePause()
    {
        // Calling this twice without a resume would toggle the timer back on while pause_timer
        // stays true.
        pg.PauseTimer();
        pause_timer = true;
    }

    #endregion child settings

}
