/*
 * Checks and fixes Firebase dependencies when the object wakes. On success it stores the default
 * Auth, Firestore and Storage instances in the static FirebaseSetup fields; otherwise it logs the
 * status and quits. After the check it fires onInitialisationEnd.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Threading.Tasks;
using Firebase;
using CalleRo.Firebase;

namespace CalleRo.Initialisation
{
    public class GameInitialization : MonoBehaviour
    {
        [SerializeField]
        private UnityEvent onInitialisationEnd;


        /// <summary>
        /// Awake returns at the await, so other components may run before FirebaseSetup is filled;
        /// onInitialisationEnd marks the point from which to continue.
        /// </summary>
        private async void Awake()
        {
            await InitialisationFirebase();

            onInitialisationEnd.Invoke();
        }

        private static async Task InitialisationFirebase()
        {
            var status = await FirebaseApp.CheckAndFixDependenciesAsync();

            if (status == DependencyStatus.Available)
            {
                FirebaseSetup.auth = global::Firebase.Auth.FirebaseAuth.DefaultInstance;
                FirebaseSetup.db = global::Firebase.Firestore.FirebaseFirestore.DefaultInstance;
                FirebaseSetup.storage = global::Firebase.Storage.FirebaseStorage.DefaultInstance;
            }
            else
            {
                Debug.LogError(System.String.Format("Could not resolve all Firebase dependencies: {0}", status));
                Application.Quit();
            }
        }
    }
}
