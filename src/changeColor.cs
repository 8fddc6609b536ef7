/*
 * Tints this Image from blue to red by the slider's position. Red is the value's fraction of
 * maxValue, blue is its complement, and green is fixed at 0.62.
 */
using UnityEngine;
using UnityEngine.UI;

public class changeColor : MonoBehaviour
{
    public GameObject objSlider;

    void Start()
    {
        // With maxValue 10 and value 2.5 the fraction is 0.25, which gives the colour (0.25, 0.62,
        // 0.75).
        float lValue = Mathf.InverseLerp(0, objSlider.GetComponent<Slider>().maxValue, objSlider.GetComponent<Slider>().value);
        gameObject.GetComponent<Image>().color = new Color(lValue, 0.62f, 1 - lValue);
    }

    public void ChangeColor(float _valueSlide)
    {
        float lValue = Mathf.InverseLerp(0, objSlider.GetComponent<Slider>().maxValue, _valueSlide);
        gameObject.GetComponent<Image>().color = new Color(lValue, 0.62f, 1 - lValue);
    }
}
