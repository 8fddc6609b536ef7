/*
 * Mutes and restores the exposed "volume" parameter of an AudioMixer: Start keeps the current
 * value, Mute writes -80 and Unmute puts the kept value back.
 */
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Video;



namespace CalleRo.MediaPlayer
{
    [RequireComponent(typeof(VideoPlayer))]
    public class MuteMixerOnVideoPlay : MonoBehaviour
    {
        [SerializeField]
        private AudioMixer mixerToMute;

        private VideoPlayer videoSource;

        private float previousVolume;


        private void Start()
        {
            videoSource = GetComponent<VideoPlayer>();
            // Read only once, so Unmute always restores the Start value, not any level set later.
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
