// Stand-in for the Unity engine's player loop: what Unity does between frames, driven by the host's part (the
// start example or a test). Step runs one frame at a fixed 1/60 s; RunUntil steps frames until a condition holds;
// Reset gives a fresh play session; PressKey feeds Input for one frame; MoveMouse and ScrollWheel move the pointer
// and turn the wheel.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineHost
    {
        private static readonly List<GameObject> gameObjects = new List<GameObject>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<(Object target, float due)> destroyQueue = new List<(Object, float)>();
        private static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
        private static readonly ConcurrentQueue<(SendOrPostCallback callback, object state)> posted = new ConcurrentQueue<(SendOrPostCallback, object)>();
        private static readonly Dictionary<(Type, string), MethodInfo> magic = new Dictionary<(Type, string), MethodInfo>();
        private static readonly AutoResetEvent ioSignal = new AutoResetEvent(false);
        private static readonly LoopContext context = new LoopContext();
        private static int pendingIO;

        private sealed class InvokeEntry
        {
            public MonoBehaviour target;
            public string method;
            public float due;
            public float repeat;
        }

        private sealed class LoopContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state)
            {
                posted.Enqueue((d, state));
                ioSignal.Set();
            }

            /// <summary>
            /// Send runs the callback at once on the calling thread, unlike Unity, whose context
            /// queues it for the main thread and waits when called from another thread.
            /// </summary>
            public override void Send(SendOrPostCallback d, object state) => d(state);

            public override SynchronizationContext CreateCopy() => this;
        }

        /// <summary>Runs one frame: posted continuations, Start, Update, coroutines, Invoke, LateUpdate, end of frame.</summary>
        public static void Step()
        {
            EnsureContext();
            Time.BeginFrame();
            Input.BeginFrame();
            RunPosted();

            // A frame here has no FixedUpdate or physics step, unlike Unity's loop, which runs
            // them before Update.
            foreach (Behaviour b in Behaviours())
            {
                if (b.enabledState && !b.started)
                {
                    b.started = true;
                    CallMagic(b, "Start");
                }
            }
            foreach (Behaviour b in Behaviours())
            {
                if (b.enabledState && b.started) CallMagic(b, "Update");
            }
            ResumeCoroutines(false);
            RunInvokes();
            SceneManager.AdvanceLoads();
            foreach (Behaviour b in Behaviours())
            {
                if (b.enabledState && b.started) CallMagic(b, "LateUpdate");
            }
            ResumeCoroutines(true);
            RunDestroys();
            SceneManager.FinishLoads();
            Input.EndFrame();
        }

        /// <summary>Steps frames until done holds or maxGameSeconds of game time have passed; waits briefly in real
        /// time while background I/O is pending.</summary>
        public static bool RunUntil(Func<bool> done, float maxGameSeconds)
        {
            EnsureContext();
            float end = Time.time + maxGameSeconds;
            while (true)
            {
                if (done()) return true;
                if (Time.time >= end) return false;
                if (Volatile.Read(ref pendingIO) > 0 && posted.IsEmpty) ioSignal.WaitOne(5);
                Step();
            }
        }

        /// <summary>Destroys every object and clears the scene, time, input, PlayerPrefs and engine events.</summary>
        public static void Reset()
        {
            EnsureContext();
            foreach (GameObject go in gameObjects.ToArray()) DestroyNow(go);
            gameObjects.Clear();
            coroutines.Clear();
            destroyQueue.Clear();
            invokes.Clear();
            while (posted.TryDequeue(out _)) { }
            Time.Reset();
            Input.Reset();
            SceneManager.Reset();
            PlayerPrefs.Clear();
            Application.Reset();
            Camera.mainCamera = null;
            global::Firebase.FirebaseApp.ResetForTests();
            Purchasing.UnityPurchasing.ResetForTests();
            PluginsReset.ResetForTests();
        }

        /// <summary>Feeds a key (or mouse button) to Input for the next frame: down and held during it, up after.</summary>
        public static void PressKey(KeyCode key) => Input.Press(key);

        /// <summary>Moves the mouse pointer to this screen position (pixels from the bottom left).</summary>
        public static void MoveMouse(Vector3 position) => Input.mousePosition = position;

        /// <summary>Turns the mouse wheel by this amount ("Mouse ScrollWheel" axis) for the next frame.</summary>
        public static void ScrollWheel(float amount) => Input.Scroll(amount);

        internal static void EnsureContext()
        {
            if (SynchronizationContext.Current != context) SynchronizationContext.SetSynchronizationContext(context);
        }

        internal static void Post(Action action) => context.Post(_ => action(), null);

        internal static void BeginIO() => Interlocked.Increment(ref pendingIO);

        internal static void EndIO()
        {
            Interlocked.Decrement(ref pendingIO);
            ioSignal.Set();
        }

        private static void RunPosted()
        {
            int count = posted.Count;
            for (int i = 0; i < count && posted.TryDequeue(out var item); i++)
            {
                try
                {
                    item.callback(item.state);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        internal static void Register(GameObject go) => gameObjects.Add(go);

        internal static List<GameObject> AllGameObjects() => gameObjects.Where(g => !g.destroyed).ToList();

        private static List<Behaviour> Behaviours()
        {
            var list = new List<Behaviour>();
            foreach (GameObject go in gameObjects.ToArray())
            {
                if (go.destroyed) continue;
                foreach (Component c in go.components)
                {
                    if (c is Behaviour b) list.Add(b);
                }
            }
            return list;
        }

        internal static MethodInfo FindMethod(Type type, string name, params Type[] args)
        {
            lock (magic)
            {
                if (magic.TryGetValue((type, name), out MethodInfo cached)) return cached;
                MethodInfo found = null;
                for (Type t = type; t != null && found == null && t != typeof(Component); t = t.BaseType)
                {
                    found = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, args, null);
                }
                magic[(type, name)] = found;
                return found;
            }
        }

        internal static void CallMagic(Behaviour b, string name, params object[] args)
        {
            MethodInfo m = FindMethod(b.GetType(), name, args.Select(a => a.GetType()).ToArray());
            if (m == null) return;
            try
            {
                m.Invoke(b, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        /// <summary>Calls a magic method with arguments on every live behaviour (OnApplicationPause, OnApplicationQuit).</summary>
        internal static void Broadcast(string name, params object[] args)
        {
            foreach (Behaviour b in Behaviours())
            {
                if (b.enabledState) CallMagic(b, name, args);
            }
        }

        internal static void AddCoroutine(Coroutine co) => coroutines.Add(co);

        internal static void StopCoroutinesOf(Object owner)
        {
            foreach (Coroutine co in coroutines)
            {
                if (co.owner == (object)owner || co.owner.gameObject == (object)owner) co.finished = true;
            }
        }

        private static void ResumeCoroutines(bool endOfFrame)
        {
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (co.finished) continue;
                if (!co.owner || !co.owner.gameObject.activeInHierarchy) { co.finished = true; continue; }
                if (co.Ready(endOfFrame)) co.Advance();
            }
            coroutines.RemoveAll(c => c.finished);
        }

        internal static void AddInvoke(MonoBehaviour target, string method, float time, float repeat)
        {
            invokes.Add(new InvokeEntry { target = target, method = method, due = Time.time + time, repeat = repeat });
        }

        internal static void CancelInvoke(MonoBehaviour target, string method)
        {
            invokes.RemoveAll(i => i.target == (object)target && (method == null || i.method == method));
        }

        private static void RunInvokes()
        {
            foreach (InvokeEntry entry in invokes.ToArray())
            {
                if (!entry.target) { invokes.Remove(entry); continue; }
                if (Time.time < entry.due || !invokes.Contains(entry)) continue;
                if (entry.repeat > 0) entry.due += entry.repeat; else invokes.Remove(entry);
                MethodInfo m = FindMethod(entry.target.GetType(), entry.method);
                try
                {
                    m.Invoke(entry.target, null);
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException);
                }
            }
        }

        internal static void QueueDestroy(Object obj) => destroyQueue.Add((obj, Time.time));

        private static void RunDestroys()
        {
            var due = destroyQueue.ToArray();
            destroyQueue.Clear();
            foreach (var entry in due) DestroyNow(entry.target);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj == null) return;
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
                foreach (Component c in go.components.ToArray()) DestroyComponent(c);
                go.transform.SetParentInternal(null);
                go.destroyed = true;
                gameObjects.Remove(go);
            }
            else if (obj is Transform t)
            {
                DestroyNow(t.gameObject);
            }
            else if (obj is Component c)
            {
                DestroyComponent(c);
                c.owner.components.Remove(c);
            }
            else
            {
                obj.destroyed = true;
            }
        }

        private static void DestroyComponent(Component c)
        {
            if (c is Behaviour b)
            {
                if (b.enabledState)
                {
                    b.enabledState = false;
                    CallMagic(b, "OnDisable");
                }
                if (b.awoken) CallMagic(b, "OnDestroy");
                StopCoroutinesOf(b);
                invokes.RemoveAll(i => i.target == (object)b);
            }
            c.destroyed = true;
        }
    }
}
