/*
 * Runs a small audio player UI: a scrollbar that shows and seeks the AudioSource position, an
 * "elapsed / total" label, and paired play and pause buttons. Listeners are wired only by an
 * outside call to InitSoundBar. OnEnable resets the UI and starts a coroutine that auto-plays once
 * a clip is present, unless the tutorial flag, clickOnStart or an active VideoHandler holds it
 * back. Update keeps the label and scrollbar in step and rewinds at the clip end.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SoundBar : MonoBehaviour
{
    #region classVariables
    [SerializeField] private AudioSource audioSource;
    [SerializeField] private Scrollbar scrollbar;
    [SerializeField] private TextMeshProUGUI durationText;
    [SerializeField] private Button playButton;
    [SerializeField] private Button pauseButton;
    [SerializeField] private bool clickOnStart;
    /// <summary>
    /// When set and active in the hierarchy, it blocks the auto-play on enable; when null or
    /// inactive, the sound auto-plays.
    /// </summary>
    [SerializeField][Header("Optionnal (use if there is a video in the same view)")] private VideoHandler videoHandler;
    #endregion

    private void OnEnable()
    {
        scrollbar.SetValueWithoutNotify(0f);
        playButton.gameObject.SetActive(true);
        pauseButton.gameObject.SetActive(false);
        PlayOnEnable();
    }

    public void InitSoundBar()
    {
        // OnEnable does not call this, and AddListener does not skip duplicates, so calling it
        // more than once makes each click or drag fire the handlers several times.
        scrollbar.onValueChanged.AddListener(UpdateTime);
        playButton.onClick.AddListener(Play);
        pauseButton.onClick.AddListener(Pause);
    }

    public string ConvertTime(float time)
    {
        // Splits seconds into whole minutes and seconds, dropping fractions: 125.7 gives 2 and 5,
        // formatted as "2:05".
        int minutes = Mathf.FloorToInt(time / 60F);
        int seconds = Mathf.FloorToInt(time - minutes * 60);
        return string.Format("{0:0}:{1:00}", minutes, seconds);
    }

    void Update()
    {
        if (audioSource.clip)
        {
            durationText.SetText(ConvertTime(audioSource.time) + " / " + ConvertTime(audioSource.clip.length));
            // Ends playback when the position and clip length match after both are floored to
            // tenths. For a 12.34 s clip, playback stops once time reaches anywhere from 12.3 s,
            // and then the scrollbar and position rewind to zero.
            if (Mathf.Floor(audioSource.time * 10f) / 10F == Mathf.Floor(audioSource.clip.length * 10f) / 10F)
            {
                Stop();
                scrollbar.SetValueWithoutNotify(0f);
                audioSource.time = 0;
                return;
            }
        }
        if (audioSource.isPlaying)
        {
            // Set without notify so that moving the bar here does not call UpdateTime and seek the
            // audio back.
            scrollbar.SetValueWithoutNotify(audioSource.time / audioSource.clip.length);
        }
    }

    private void UpdateTime(float value)
    {
        // Maps the 0..1 scrollbar value onto whole seconds of the clip: with a 12.8 s clip, 0.5
        // seeks to 6 s because the length is truncated to 12.
        audioSource.time = (float)((value) * (System.Math.Truncate(audioSource.clip.length)));
    }

    public void Play()
    {
        MusicManager.Instance.PlaySoundMuteMusic(audioSource);
        playButton.gameObject.SetActive(false);
        pauseButton.gameObject.SetActive(true);
    }

    private void PlayOnEnable()
    {
        Debug.Log("Play automatically");
        scrollbar.SetValueWithoutNotify(0f);
        audioSource.time = 0;
        // Started by method name, so renaming DoPlayOnEnable breaks this call without a compile
        // error.
        StartCoroutine("DoPlayOnEnable");
    }

    System.Collections.IEnumerator DoPlayOnEnable()
    {
        // Polls once per frame until a clip is assigned, before deciding whether to auto-play.
        while (audioSource.clip == null)
        {
            Debug.Log("AudioSource not loaded yet");
            yield return null;
        }
        if (TutorialQuiz.isTutorialOn)
        {
            Debug.Log("tutorial quiz currently playing don't start sound");
            yield break;
        }
        if (clickOnStart)
        {
            Debug.Log("Don't start automatically");
            yield break;
        }
        if (videoHandler == null)
        {
            Debug.Log("No videohandler, play sound");
            Play();
            yield break;
        }
        if (!videoHandler.isActiveAndEnabled)
        {
            Debug.Log("videohandler isn't activated, play sound");
            Play();
            yield break;
        }
        Debug.Log("videohandler is activated, don't play sound");
    }

    private void Pause()
    {
        audioSource.Pause();
        playButton.gameObject.SetActive(true);
        pauseButton.gameObject.SetActive(false);
    }

    private void Stop()
    {
        audioSource.Stop();
        playButton.gameObject.SetActive(true);
        pauseButton.gameObject.SetActive(false);
    }

    public void ResetScrollbar()
    {
        scrollbar.SetValueWithoutNotify(0f);
    }

    public void ResetDurationText()
    {
        durationText.SetText(ConvertTime(0) + " / " + ConvertTime(0));
    }


    // Pause temporarly the Soundbar while the pointer is not away (usefull for when we are dragging the scrollbar)
    public void OnPointerDown()
    {
        Pause();
    }

    // Play and sync the scrollbar with the sound time, relative to the mouse drag position
    public void OnPointerUp()
    {
        scrollbar.SetValueWithoutNotify(audioSource.time / audioSource.clip.length);
        Play();
    }
}
