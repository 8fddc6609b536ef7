/*
 * Loads a named scene in the background but holds its activation. Once loading reaches 0.9
 * progress it fires onSceneLoadComplete, then waits until ActiveScene is set true before letting
 * the scene switch in. Loading starts from Start when loadAtStart is set, or from LoadScene.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;


namespace CalleRo.SceneManagement
{
    public class LoadSceneAsync : MonoBehaviour
    {
        [SerializeField]
        private bool loadAtStart = true;
        [SerializeField]
        private string sceneToLoad;
        [SerializeField]
        private UnityEvent onSceneLoadComplete;

        private bool activeScene;

        public bool ActiveScene { set { activeScene = value; } }


        // Start is called before the first frame update
        void Start()
        {
            if (sceneToLoad.Length <= 0)
            {
                Debug.LogWarning("Scene name not set!", this.gameObject);
                return;
            }
            if (loadAtStart)
            {
                LoadScene();
            }
        }

        private IEnumerator LoadAsync()
        {
            AsyncOperation asyncOperation = SceneManager.LoadSceneAsync(sceneToLoad);
            // With activation held, Unity stops progress at 0.9, so the first loop ends there
            // rather than at 1.
            asyncOperation.allowSceneActivation = false;

            while (asyncOperation.progress < 0.9f)
            {
                yield return null;
            }

            onSceneLoadComplete.Invoke();

            while (!activeScene)
            {
                yield return null;
            }
            asyncOperation.allowSceneActivation = true;
        }

        public void LoadScene()
        {
            StartCoroutine(LoadAsync());
        }
    }
}
