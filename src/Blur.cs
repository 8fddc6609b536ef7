/*
 * Fades the "_Size" float of a blur material toward 2 on Show or 0 on Hide, stepping 0.05 per
 * frame in a coroutine while the panel stays active. Show and Hide stop any running fade first, so
 * only one coroutine moves the value at a time.
 */
using System.Collections;
using UnityEngine;

public class Blur : MonoBehaviour
{
    [SerializeField] private Material blur;
    [SerializeField] private GameObject panel;


    public void SetIntensity(float pValue)
    {
        blur.SetFloat("_Size", pValue);
    }

     public void Show()
    {
        StopAllCoroutines();
        panel.SetActive(true);
        StartCoroutine(LerpBlur(2));
    }

    public void Hide()
    {
        StopAllCoroutines();
        panel.SetActive(true);
        StartCoroutine(LerpBlur(0));
    }

    public IEnumerator LerpBlur(float pTargetValue)
    {
        panel.SetActive(true);
        float value = blur.GetFloat("_Size");

        // The loop overshoots the target: rising from 0 it runs until value passes 2, about 41
        // frames, before the value is snapped.
        if (pTargetValue > value)
        {
            do
            {
                value += 0.05f;
                blur.SetFloat("_Size", value);
                yield return 0;
            } while (value <= pTargetValue);

            // Snaps to exactly 2 whatever target was passed, removing the overshoot left by the
            // float steps.
            SetIntensity(2);

        }
        else if (pTargetValue < value)
        {
            do
            {
                value -= 0.05f;
                blur.SetFloat("_Size", value);
                yield return 0;
            } while (value >= pTargetValue);

            // The panel is hidden at the end of a fade down.
            panel.SetActive(false);
            SetIntensity(0);

        }
        else if (pTargetValue == 0)
        {
            // Already at zero (at startup, or hidden twice): nothing fades, so the panel is hidden now.
            panel.SetActive(false);
        }
    }
}
