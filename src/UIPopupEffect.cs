using System.Collections;
using UnityEngine;

/// <summary>
/// Pops a UI element in by growing it to its full size over game time, and hides it at once.
/// </summary>
public class UIPopupEffect : MonoBehaviour
{
    [SerializeField] private float duration = 0.2f;

    public void Show()
    {
        StopAllCoroutines();
        gameObject.SetActive(true);
        StartCoroutine(Grow());
    }

    public void Hide()
    {
        StopAllCoroutines();
        transform.localScale = Vector3.one;
        gameObject.SetActive(false);
    }

    private IEnumerator Grow()
    {
        for (float t = 0f; t < duration; t += Time.deltaTime)
        {
            transform.localScale = Vector3.one * (t / duration);
            yield return null;
        }
        transform.localScale = Vector3.one;
    }
}
