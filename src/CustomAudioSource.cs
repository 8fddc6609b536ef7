/*
 * Hands this object's AudioSource to an AudioStrategy at start and again each time the strategy
 * raises its event. The stored delegate lets OnDestroy disconnect that same callback.
 */
using Assets.Scripts.Audio;
using UnityEngine;

public class CustomAudioSource : MonoBehaviour
{

    [SerializeField]
    private AudioStrategy audioStrategy;

    private AudioSource audioSource;
    private System.Action listen;

    void Start()
    {

        audioSource = this.GetComponent<AudioSource>();

        audioStrategy.EventConnecting(listen = () =>
        {
            audioStrategy.Listen(audioSource);
        });
        audioStrategy.Listen(audioSource);
    }


    private void OnDestroy()
    {
        audioStrategy.EventDisconnecting(listen);
    }

}
