// Stand-in for the Unity engine: UnityEvent and its listeners.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    // Listeners added at run time.
    public abstract class UnityEventBase
    {
        internal readonly List<Delegate> _listeners = new List<Delegate>();

        public void RemoveAllListeners() => _listeners.Clear();

        protected void Call(Action<Delegate> call)
        {
            foreach (var d in _listeners.ToArray())
                call(d);
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        /// <summary>
        /// Unlike Unity's UnityEvent, this one has no RemoveListener; only RemoveAllListeners drops
        /// its listeners.
        /// </summary>
        public void AddListener(UnityAction call) => _listeners.Add(call);
        public void Invoke() => Call(d => ((UnityAction)d)());
    }

    [Serializable]
    public abstract class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => _listeners.Add(call);
        public void RemoveListener(UnityAction<T0> call) => _listeners.Remove(call);
        public void Invoke(T0 arg0) => Call(d => ((UnityAction<T0>)d)(arg0));
    }
}
