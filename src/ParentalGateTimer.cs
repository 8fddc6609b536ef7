/*
 * Shows the parental gate countdown in a text field, refreshing it whenever the gate raises
 * CountdownChanged. It subscribes in Awake and unsubscribes in OnDestroy, so the ParentalGate
 * service must be registered before Awake runs.
 */
using TMPro;
using UnityEngine;

public class ParentalGateTimer : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI timerText;

    private ParentalGate parentalGate;

    #region Generic methods

    void Awake()
    {
        parentalGate = ServiceLocator.GetService<ParentalGate>();
        parentalGate.CountdownChanged += OnCountDownChanged;
    }

    void OnDestroy()
    {
        parentalGate.CountdownChanged -= OnCountDownChanged;
    }


    #endregion

    #region Parental methods

    /// <summary>
    /// Update the display when the countdown changes
    /// </summary>
    private void OnCountDownChanged()
    {
        timerText.text = parentalGate.DisplayCountdown();
    }

    #endregion
}
