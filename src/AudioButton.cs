/*
 * One second after this object is enabled, plays its AudioSource through MusicManager with the
 * music muted, unless the tutorial is running or the video handler is active.
 */
using UnityEngine;

public class AudioButton : MonoBehaviour
{
    [SerializeField] VideoHandler videoHandler;
    private void OnEnable()
    {
        Invoke("Playautomatically", 1.0f);
    }

    void Playautomatically()
    {
        if (!TutorialQuiz.isTutorialOn && !videoHandler.isActiveAndEnabled)
        {
            Debug.Log("video handler is "+ videoHandler.isActiveAndEnabled.ToString());
            MusicManager.Instance.PlaySoundMuteMusic(GetComponent<AudioSource>());
        }
    }
}
