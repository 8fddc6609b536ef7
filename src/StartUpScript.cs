/*
 * Logs whether the FirstTime preference, which defaults to 0, marks a first launch, then loads the
 * Menu scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class StartUpScript : MonoBehaviour
{
    void Start()
    {
        if (PlayerPrefs.GetInt("FirstTime", 0) == 0)
            Debug.Log("First time launching");
        else if (PlayerPrefs.GetInt("FirstTime") == 1)
            Debug.Log("Not First time launching");

        SceneManager.LoadScene("Menu");
    }
}
