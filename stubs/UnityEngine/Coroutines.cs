// Stand-in for the Unity engine (UnityEngine): coroutines, their wait instructions, and Invoke.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float _seconds;
        public WaitForSeconds(float seconds) { _seconds = seconds; }
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour _owner;
        internal IEnumerator _root;
        internal readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        internal object _wait;
        internal int _waitFrame;
        internal double _waitStart;
        internal bool _done;
    }

    static class Coroutines
    {
        class PendingInvoke { public MonoBehaviour owner; public string method; public double due; public int frame; }

        static readonly List<Coroutine> all = new List<Coroutine>();
        static readonly List<PendingInvoke> invokes = new List<PendingInvoke>();

        internal static void Reset() { all.Clear(); invokes.Clear(); }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            // A null routine gives null here; Unity's StartCoroutine throws a
            // NullReferenceException instead.
            if (routine == null) return null;
            if (!owner._gameObject._activeNotified)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { _owner = owner, _root = routine };
            co._stack.Push(routine);
            all.Add(co);
            Advance(co);
            return co;
        }

        static void Advance(Coroutine co)
        {
            while (!co._done)
            {
                if (co._stack.Count == 0) { co._done = true; return; }
                var top = co._stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { EngineHost.Report(e); co._done = true; return; }
                if (co._done) return;
                if (!moved) { co._stack.Pop(); continue; }
                var current = top.Current;
                if (current is IEnumerator nested && !(current is CustomYieldInstruction)) { co._stack.Push(nested); continue; }
                co._wait = current;
                co._waitFrame = Time.frameCount;
                co._waitStart = Time._time;
                return;
            }
        }

        static bool Ready(Coroutine co)
        {
            if (Time.frameCount <= co._waitFrame) return false;
            switch (co._wait)
            {
                case WaitForSeconds w: return Time._time + 1e-6 >= co._waitStart + w._seconds;
                case CustomYieldInstruction c: return !c.keepWaiting;
                case AsyncOperation a: return a.isDone;
                case Coroutine inner: return inner._done;
                default: return true;
            }
        }

        internal static void Tick()
        {
            foreach (var co in all.ToArray())
            {
                if (co._done) continue;
                if (!Object.Alive(co._owner) || !co._owner._gameObject._activeNotified) { co._done = true; continue; }
                if (Ready(co)) Advance(co);
            }
            all.RemoveAll(c => c._done);
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (var c in all) if (ReferenceEquals(c._owner, owner)) c._done = true;
        }

        internal static void Invoke(MonoBehaviour owner, string method, float time)
        {
            invokes.Add(new PendingInvoke { owner = owner, method = method, due = Time._time + time, frame = Time.frameCount });
        }

        internal static void TickInvokes()
        {
            foreach (var invoke in invokes.ToArray())
            {
                if (!Object.Alive(invoke.owner)) { invokes.Remove(invoke); continue; }
                if (invoke.frame >= Time.frameCount || Time._time + 1e-6 < invoke.due) continue;
                invokes.Remove(invoke);
                EngineHost.CallMethod(invoke.owner, invoke.method, null, true);
            }
        }
    }
}
