/*
 * Ties an AudioSource to the voice volume: Listen copies audioManager.VoiceVolume onto the source,
 * and the other two methods add or remove a callback on voiceVolumeChanged.
 */
using System;
using UnityEngine;



namespace Assets.Scripts.Audio
{
    internal class VoiceAudioStrategy : AudioStrategy
    {
        public override void EventConnecting(Action a)
        {
            audioManager.voiceVolumeChanged += a.Invoke;
        }
        public override void EventDisconnecting(Action a)
        {
            audioManager.voiceVolumeChanged -= a.Invoke;
        }
        public override void Listen(AudioSource audioSource)
        {
            audioSource.volume = audioManager.VoiceVolume;
        }
    }
}
