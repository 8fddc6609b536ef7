/*
 * Mutes, unmutes or stops every AudioSource in the scene, and the M key toggles the looping ones.
 * Each of these calls stops every non-looping source instead of muting it.
 */
using UnityEngine;

public class AudioMuter : MonoBehaviour
{
    private bool muted;

    private void OnEnable()
    {
        AudioSource[] sounds = (AudioSource[])FindObjectsOfType(typeof(AudioSource));
        for (int i = 0; i < sounds.Length; i++)
        {
        }

    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.M))
            ToggleAudio();
    }

    public void StopAudio()
    {
        // With backGround false no source counts as background, so every source, looping or not,
        // is stopped and muted ends false.
        SetAudioMute(false, false);
    }

    public void DisableAllAudio()
    {
        SetAudioMute(false, true);
    }

    public void EnableAllAudio()
    {
        SetAudioMute(true, true);
    }

    /// <summary>
    /// When muted, toggling unmutes the looping sources and clears muted; otherwise it mutes them
    /// and sets muted.
    /// </summary>
    public void ToggleAudio()
    {
        if (muted)
            DisableAllAudio();
        else
            EnableAllAudio();
    }

    private void SetAudioMute(bool mute, bool backGround)
    {
        AudioSource[] sounds = (AudioSource[])FindObjectsOfType(typeof(AudioSource));
        for (int i = 0; i < sounds.Length; i++)
            if (sounds[i].loop && backGround)
                sounds[i].mute = mute;
            else sounds[i].Stop();
        muted = mute;
    }
}
