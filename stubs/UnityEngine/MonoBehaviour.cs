// Stand-in for the Unity engine (UnityEngine.MonoBehaviour and the yield instructions): coroutines, Invoke by name,
// resumed by the frame loop in EngineHost as Unity resumes them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(this, routine);
            EngineHost.AddCoroutine(co);
            co.Advance();
            return co;
        }

        public Coroutine StartCoroutine(string methodName)
        {
            MethodInfo m = EngineHost.FindMethod(GetType(), methodName);
            return StartCoroutine((IEnumerator)m.Invoke(this, null));
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null) routine.finished = true;
        }

        public void StopAllCoroutines() => EngineHost.StopCoroutinesOf(this);

        public void Invoke(string methodName, float time) => EngineHost.AddInvoke(this, methodName, time, -1);

        public void InvokeRepeating(string methodName, float time, float repeatRate) => EngineHost.AddInvoke(this, methodName, time, repeatRate);

        public void CancelInvoke(string methodName) => EngineHost.CancelInvoke(this, methodName);

        public static void print(object message) => Debug.Log(message);
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        private readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => predicate();
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool finished;
        private object waitingOn;
        private int yieldFrame;
        private float resumeAt;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        /// <summary>Whether the coroutine may go on in this phase of the frame.</summary>
        internal bool Ready(bool endOfFrame)
        {
            if (finished) return false;
            object w = waitingOn;
            if (w is WaitForEndOfFrame) return endOfFrame;
            if (endOfFrame) return false;
            if (w is CustomYieldInstruction c) return !c.keepWaiting;
            if (w is AsyncOperation op) return op.isDone;
            if (w is Coroutine other) return other.finished;
            if (yieldFrame >= Time.frameCount) return false;
            if (w is WaitForSeconds) return Time.time >= resumeAt;
            return true;
        }

        internal void Advance()
        {
            while (!finished)
            {
                if (!owner || stack.Count == 0) { finished = true; return; }
                IEnumerator top = stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    finished = true;
                    Debug.LogException(e);
                    return;
                }
                if (!moved)
                {
                    stack.Pop();
                    if (stack.Count == 0) finished = true;
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested && !(current is CustomYieldInstruction))
                {
                    stack.Push(nested);
                    continue;
                }
                waitingOn = current;
                yieldFrame = Time.frameCount;
                if (current is WaitForSeconds wfs) resumeAt = Time.time + wfs.seconds;
                return;
            }
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal bool done;
        internal float progressField;
        private bool allowActivation = true;

        public bool isDone => done;

        public float progress => progressField;

        public bool allowSceneActivation
        {
            get { return allowActivation; }
            set { allowActivation = value; }
        }
    }
}
