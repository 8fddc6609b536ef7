/*
 * Mutes and restores an AudioMixer's exposed "volume" parameter: the value read at Start is kept,
 * Mute sets -80 and Unmute writes the kept value back.
 */
using UnityEngine;
using UnityEngine.Audio;

namespace CalleRo.MediaPlayer
{
    [RequireComponent(typeof(AudioSource))]
    public class MuteMixerOnAudioPlay : MonoBehaviour
    {
        [SerializeField]
        private AudioMixer mixerToMute;

        private AudioSource audioSource;

        private float previousVolume;


        private void Start()
        {
            audioSource = GetComponent<AudioSource>();
            // Read only once, so any volume change made after Start is replaced by this value on
            // Unmute.
            mixerToMute.GetFloat("volume", out previousVolume);
        }

        public void Mute()
        {
            mixerToMute.SetFloat("volume", -80);
        }

        public void Unmute()
        {
            mixerToMute.SetFloat("volume", previousVolume);
        }
    }
}
