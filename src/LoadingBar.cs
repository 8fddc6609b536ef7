using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A progress bar from 0 to 100 with its label: a percentage, a custom text, or seconds out of
/// maxSeconds.
/// </summary>
public class LoadingBar : MonoBehaviour
{
    [SerializeField] private Image fill;
    [SerializeField] private TextMeshProUGUI label;
    [SerializeField] private float maxSeconds = 30f;

    private float value;

    public void Open()
    {
        SetValue(0);
        gameObject.SetActive(true);
    }

    public void Close()
    {
        gameObject.SetActive(false);
    }

    public float GetValue()
    {
        return value;
    }

    public void SetValue(float v)
    {
        SetValueWithCustomText(v, Mathf.RoundToInt(Mathf.Clamp(v, 0, 100)) + "%");
    }

    public void SetValueWithCustomText(float v, string text)
    {
        value = Mathf.Clamp(v, 0, 100);
        fill.fillAmount = value / 100f;
        label.text = text;
    }

    public void SetValueInSeconds(float v)
    {
        SetValueWithCustomText(v / maxSeconds * 100f, Mathf.RoundToInt(v) + "s");
    }
}
