/*
 * Loads scenes behind an exit transition, optionally with a blur and a loading panel. The first
 * instance registers itself as the SceneSelector service; later instances destroy their core
 * object. LoadScene starts Exit, which plays the transition, waits, then loads the scene
 * asynchronously and holds activation until exitDuration has passed. OnSceneLoaded hides the
 * loading panel once a scene arrives.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneSelector : MonoBehaviour
{

    [SerializeField]
    private GameObject core;

    [Header("Exit")]
    [SerializeField]
    private GameObject exitTransition;

    [SerializeField]
    private Animator transitionAnimator;

    [SerializeField]
    private float exitDuration;

    [SerializeField]
    private Blur blur;

    [SerializeField]
    private FadeEffect loadingPanel;

    #region Generic methods

    void Awake()
    {
        if(!ServiceLocator.Exists<SceneSelector>())
        {
            ServiceLocator.AddService<SceneSelector>(gameObject);
        }
        else
        {
            // A duplicate destroys its core object, but still subscribes to sceneLoaded below.
            Destroy(core);
        }

        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    #endregion

    #region Custom methods
    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if (exitTransition != null && loadingPanel)
        {
            loadingPanel.Show(false);
        }
    }

    public void LoadScene(string pName)
    {
        StartCoroutine(Exit(pName));
    }

    public string GetCurrentSceneName()
    {
        return SceneManager.GetActiveScene().name;
    }

    public int GetCurrentSceneIndex()
    {
        return SceneManager.GetActiveScene().buildIndex;
    }

    private IEnumerator Exit(string pName)
    {
        if(blur)
        {
            blur.SetIntensity(0.0f);
        }

        exitTransition.SetActive(true);

        if (loadingPanel)
        {
            // With a loading panel the single "all" trigger is used; otherwise "enter" fires now
            // and "exit" fires once activation is allowed.
            transitionAnimator.SetTrigger("all");
        }
        else
        {
            transitionAnimator.SetTrigger("enter");
        }

        if (blur)
        {
            yield return blur.LerpBlur(2.0f);
        }
        
        yield return new WaitForSeconds(1);

        if (loadingPanel)
        {
            loadingPanel.gameObject.SetActive(true);
        }

        var asyncLoad = SceneManager.LoadSceneAsync(pName);
        
        // Holding activation keeps isDone false after loading, so the loop below decides when the
        // scene switches.
        asyncLoad.allowSceneActivation = false;
        var transitionTime = 0f;
        
        while (!asyncLoad.isDone)
        {
            transitionTime += Time.deltaTime;

            // exitDuration counts from the start of the async load, after the fixed one-second
            // wait; with 0 the scene is activated on the first pass.
            if(transitionTime >= exitDuration)
            {
                asyncLoad.allowSceneActivation = true;
                
                if (!loadingPanel)
                {
                    transitionAnimator.SetTrigger("exit");
                }
                
                if (blur)
                {
                    blur.Hide();
                }
                
                yield return new WaitForSeconds(1);
                exitTransition.gameObject.SetActive(false);
            }

            yield return null;
        }
    }
    #endregion
}
