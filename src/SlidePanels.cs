using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SlidePanels : MonoBehaviour
{
    [SerializeField]
    private Animation animation;
    [SerializeField]
    private Button firstBtn;
    [SerializeField]
    private Button secondBtn;

    /// <summary>
    /// Start the coroutine to switch panel
    /// </summary>
    /// <param name="animationToPlay"></param>
    public void PlayAnimation(string animationToPlay)
    {
        // Keeping the handle allows the coroutine to be referred to later. Starting again does not
        // stop the previous run.
        doPlayAnimation = DoPlayAnimation(animationToPlay);
        StartCoroutine(doPlayAnimation);
    }

    /// <summary>
    /// Play animation and disable button until animation finished
    /// </summary>
    /// <param name="animationToPlay">the animation name to play</param>
    /// <returns></returns>
    private IEnumerator doPlayAnimation;
    IEnumerator DoPlayAnimation(string animationToPlay)
    {
        animation.Play(animationToPlay);

        // Both buttons stay disabled on every frame while the clip plays, so the panel cannot be
        // switched again part way through.
        while (animation.isPlaying)
        {
            firstBtn.interactable = false;
            secondBtn.interactable = false;
            yield return null;
        }

        // Re-enabled only once the animation has stopped.
        firstBtn.interactable = true;
        secondBtn.interactable = true;

    }


}
