/*
 * Ties an AudioSource to the effect volume: Listen copies audioManager.EffectVolume onto the
 * source, and the other two methods add or remove a callback on effectVolumeChanged.
 */
using System;
using UnityEngine;

namespace Assets.Scripts.Audio
{
    internal class EffectAudioStrategy : AudioStrategy
    {
        public override void EventConnecting(Action a)
        {
            audioManager.effectVolumeChanged += a.Invoke;
        }
        public override void EventDisconnecting(Action a)
        {
            audioManager.effectVolumeChanged -= a.Invoke;
        }
        public override void Listen(AudioSource audioSource)
        {
            audioSource.volume = audioManager.EffectVolume;
        }
    }
}
