/*
 * Ties an AudioSource to the music volume: Listen copies audioManager.MusicVolume onto the source,
 * and the other two methods add or remove a callback on musicVolumeChanged.
 */
using System;
using UnityEngine;



namespace Assets.Scripts.Audio
{
    internal class MusicAudioStrategy : AudioStrategy
    {
        public override void EventConnecting(Action a)
        {
            audioManager.musicVolumeChanged += a.Invoke;
        }
        public override void EventDisconnecting(Action a)
        {
            audioManager.musicVolumeChanged -= a.Invoke;
        }
        public override void Listen(AudioSource audioSource)
        {
            audioSource.volume = audioManager.MusicVolume;
        }
    }
}
