// Stand-in for the Firebase Unity SDK's core (Firebase.FirebaseApp, DependencyStatus) and its main-thread task
// helper (Firebase.Extensions.TaskExtension): dependencies are always available here (the check ends on a later
// frame), and continuations run on the engine stand-in's game loop.
using System;
using System.Threading.Tasks;
using UnityEngine;

namespace Firebase
{
    public enum DependencyStatus { Available, UnavailableOther }

    public static class FirebaseApp
    {
        /// <summary>Ends later, as the SDK's check does: the awaiting code resumes on the game loop after the
        /// scene's Start calls (completed on the next frame's loop, continuations posted to the frame after).</summary>
        public static Task<DependencyStatus> CheckAndFixDependenciesAsync()
        {
            var check = new TaskCompletionSource<DependencyStatus>(TaskCreationOptions.RunContinuationsAsynchronously);
            EngineHost.Post(() => check.SetResult(DependencyStatus.Available));
            return check.Task;
        }

        /// <summary>Clears the in-memory Firebase state (Firestore documents, Auth users, current user, reset mails,
        /// failing collections and uploads); called from EngineHost.Reset. Storage files stay in their folder.</summary>
        internal static void ResetForTests()
        {
            Firestore.FirebaseFirestore.ResetForTests();
            Auth.FirebaseAuth.ResetForTests();
            Storage.FirebaseStorage.ResetForTests();
        }
    }
}

namespace Firebase.Extensions
{
    public static class TaskExtension
    {
        /// <summary>Runs the continuation on the game loop (next frame) once the task ends; the returned task ends
        /// when the continuation has run, faulted if it threw.</summary>
        public static Task ContinueWithOnMainThread(this Task task, Action<Task> continuation)
        {
            var done = new TaskCompletionSource<bool>();
            task.ContinueWith(t => EngineHost.Post(() =>
            {
                try
                {
                    continuation(t);
                    done.SetResult(true);
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            }), TaskContinuationOptions.ExecuteSynchronously);
            return done.Task;
        }
    }
}
