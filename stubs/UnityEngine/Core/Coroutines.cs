// Stand-in for Unity: coroutines and yield instructions (WaitForSeconds, WaitUntil, AsyncOperation...).
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator root;
        internal bool done;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        readonly List<Coroutine> waiters = new List<Coroutine>();
        object wait;
        int frame, pass;
        float until;

        internal static Coroutine Begin(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!owner.go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = owner, root = routine };
            co.stack.Push(routine);
            EngineLoop.coroutines.Add(co);
            co.Advance();
            return co;
        }

        internal void Kill() => Stop(new[] { this });
        internal static void Stop(IList<Coroutine> list)
        {
            foreach (var co in list) { co.done = true; co.stack.Clear(); }
            foreach (var co in list) co.Finish();
        }

        internal bool Ready(int phase)
        {
            if (owner.destroyed) { Kill(); return false; }
            switch (wait)
            {
                case Coroutine _: return false;
                case WaitForSeconds _: return phase == 0 && Time.frameCount > frame && Time.time >= until;
                case WaitForEndOfFrame _: return phase == 2 && EngineLoop.pass > pass;
                case AsyncOperation op: return phase == 0 && op.isDone && EngineLoop.pass > pass;
                default: return phase == 0 && Time.frameCount > frame;
            }
        }

        internal void Advance()
        {
            while (!done)
            {
                var top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Kill(); return; }
                if (done) return;
                if (!more)
                {
                    stack.Pop();
                    if (stack.Count == 0) { Finish(); return; }
                    continue;
                }
                var y = top.Current;
                if (y is IEnumerator nested) { stack.Push(nested); continue; }
                if (y is Coroutine other)
                {
                    if (other.done) continue;
                    other.waiters.Add(this);
                }
                wait = y;
                frame = Time.frameCount;
                pass = EngineLoop.pass;
                if (y is WaitForSeconds ws) until = Time.time + ws.seconds;
                return;
            }
        }

        void Finish()
        {
            done = true;
            stack.Clear();
            foreach (var w in waiters.ToArray()) if (!w.done) w.Advance();
            waiters.Clear();
        }
    }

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
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float end = -1f;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting
        {
            get
            {
                if (end < 0f) end = Time.realtimeSinceStartup + waitTime;
                if (Time.realtimeSinceStartup < end) return true;
                end = -1f;
                return false;
            }
        }
    }
    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }
    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => predicate();
    }

    public class AsyncOperation : YieldInstruction
    {
        bool finished;
        Action<AsyncOperation> onCompleted;
        public virtual bool isDone => finished;
        public float progress { get; internal set; }
        /// <summary>
        /// Only stored here: Complete ignores it, whereas in Unity setting it to false holds a
        /// scene load at progress 0.9, with isDone false, until it is set back to true.
        /// </summary>
        public bool allowSceneActivation { get; set; } = true;
        public event Action<AsyncOperation> completed
        {
            add { if (finished) value(this); else onCompleted += value; }
            remove { onCompleted -= value; }
        }
        internal void Complete()
        {
            if (finished) return;
            finished = true;
            progress = 1f;
            onCompleted?.Invoke(this);
        }
    }

    public class ResourceRequest : AsyncOperation
    {
        internal Object loaded;
        public Object asset => loaded;
    }
}
