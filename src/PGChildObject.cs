using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PGChildObject : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI nameText;

    [SerializeField]
    private Slider timeSlider;

    [SerializeField]
    private Image background;

    [SerializeField]
    private Color normalColor;

    [SerializeField]
    private Color modifiedColor;

    private Child child;
    private PGChildData pgChildData;
    private int pgChildDataIndex;
    private bool modified;

    private ParentalGate pg;

    public void Init(Child pChild, PGChildData pPGChildData, int pPGChildDataIndex, ParentalGate pParentalGate)
    {
        child = pChild;
        pgChildData = pPGChildData;
        pgChildDataIndex = pPGChildDataIndex;
        pg = pParentalGate;

        // when you mute an event listener, you should also remove the event listener and call it manually (using the real value of the data, not the delta coming from that event)

        timeSlider.onValueChanged.RemoveListener(SliderValueChanged);
        // The slider works in minutes and the data in seconds, so 1800 s shows as 30.
        timeSlider.value = pgChildData.timerMaxValue / 60;
        timeSlider.onValueChanged.AddListener(SliderValueChanged);

        // Called by hand so the colour reflects the stored value, because setting the value above
        // fired no listener.
        SliderValueChanged(timeSlider.value);

        // display details
        nameText.text = child.Firstname;
    }

    private void SliderValueChanged(float value)
    {
        // This is an exact float comparison: any slider position whose minutes × 60 differs from
        // the stored seconds counts as modified.
        if ((value * 60) == pgChildData.timerMaxValue)
        {
            modified = false;
        }
        else
        {
            modified = true;
        }

        if (modified)
        {
            background.color = modifiedColor;
        }
        else
        {
            background.color = normalColor;
        }
    }

    /// <summary>
    /// Saves the modified timer value
    /// </summary>
    public void Save()
    {
        // Untouched rows are skipped, so saving does not refill the remaining time of children
        // whose limit did not change.
        if (modified)
        {
            // inform PG to change values
            pg.ReplaceTimerMaxValueAtIndex(pgChildDataIndex, timeSlider.value * 60);
        }
    }
}
