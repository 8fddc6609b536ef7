/*
 * Starts the linked tutorial each time this object is enabled.
 */
using UnityEngine;

public class CheckTutorialAutoLaunch : MonoBehaviour
{
    [SerializeField] Tutorial tutorial;

    private void OnEnable()
    {
        tutorial.StartTutorial();
    }
}
