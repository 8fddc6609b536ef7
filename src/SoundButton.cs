/*
 * Plays the assigned AudioSource on each click of the Button on this same GameObject.
 */
using UnityEngine;
using UnityEngine.UI;

public class SoundButton : MonoBehaviour
{
    [SerializeField] private AudioSource audioSource;
    private Button button;

    void Awake()
    {
        button = GetComponent<Button>();
        button.onClick.AddListener(audioSource.Play);
    }
}
