// Stand-in for Unity's UnityEngine.Events: UnityEvent and UnityAction, listeners kept and invoked in order.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    // Listeners added at run time are not serialized, so Instantiate does not copy them (as in Unity).
    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized] private List<Delegate> _calls;

        protected List<Delegate> Calls => _calls ??= new List<Delegate>();

        protected void Add(Delegate call) { if (call != null) Calls.Add(call); }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);

        public void Invoke()
        {
            foreach (var call in Calls.ToArray())
                ((UnityAction)call)();
        }
    }

    [Serializable]
    public abstract class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);

        public void Invoke(T0 arg0)
        {
            foreach (var call in Calls.ToArray())
                ((UnityAction<T0>)call)(arg0);
        }
    }
}
