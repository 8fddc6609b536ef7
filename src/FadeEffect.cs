/*
 * Shows or hides its object, either at once or by scaling the alpha of every child Graphic from
 * its saved value over duration seconds of game time. Show cancels any fade still running and
 * restores its saved alphas before starting another. Restore, also run when the object is
 * disabled, puts the saved alphas back after a fade that was cut short.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows or hides a panel by fading its graphics over game time. A hidden panel is deactivated once
/// the fade out ends.
/// </summary>
public class FadeEffect : MonoBehaviour
{
    [SerializeField] private float duration = 0.25f;

    private Graphic[] graphics;
    private float[] alphas;

    public void Show(bool show = false, bool withoutEffect = false)
    {
        StopAllCoroutines();
        // A stopped fade leaves its graphics part-transparent; putting the saved alphas back first
        // lets the next Fade save the full ones.
        Restore();
        if (show)
        {
            gameObject.SetActive(true);
        }
        // StartCoroutine does not run on an inactive object, so an object under a hidden parent
        // only has its active state set.
        if (withoutEffect || !gameObject.activeInHierarchy)
        {
            gameObject.SetActive(show);
            return;
        }
        StartCoroutine(Fade(show));
    }

    private IEnumerator Fade(bool show)
    {
        graphics = GetComponentsInChildren<Graphic>();
        alphas = new float[graphics.Length];
        for (int i = 0; i < graphics.Length; i++)
        {
            alphas[i] = graphics[i].color.a;
        }

        for (float t = 0f; t < duration; t += Time.deltaTime)
        {
            SetAlpha(show ? t / duration : 1f - t / duration);
            yield return null;
        }

        Restore();
        gameObject.SetActive(show);
    }

    private void OnDisable()
    {
        Restore();
    }

    private void Restore()
    {
        if (graphics == null)
        {
            return;
        }
        SetAlpha(1f);
        graphics = null;
    }

    private void SetAlpha(float ratio)
    {
        for (int i = 0; i < graphics.Length; i++)
        {
            Color c = graphics[i].color;
            c.a = alphas[i] * ratio;
            graphics[i].color = c;
        }
    }
}
