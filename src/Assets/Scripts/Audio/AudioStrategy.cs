using System;
using UnityEngine;

namespace Assets.Scripts.Audio
{
    /// <summary>
    /// How a CustomAudioSource follows one of the AudioManager's volumes: which change event it
    /// listens to and which volume it takes.
    /// </summary>
    public abstract class AudioStrategy : ScriptableObject
    {
        protected AudioManager audioManager => ServiceLocator.GetService<AudioManager>();

        public abstract void EventConnecting(Action a);
        public abstract void EventDisconnecting(Action a);
        public abstract void Listen(AudioSource audioSource);
    }
}
