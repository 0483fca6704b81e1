// Stand-in for UnityEngine.Events (UnityAction, UnityEvent) (Unity can't be had here).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        /// <summary>
        /// Only listeners added in code exist here, whereas Unity's UnityEvent also calls the ones
        /// set up in the Inspector.
        /// </summary>
        protected readonly List<Delegate> calls = new List<Delegate>();

        protected void Add(Delegate call)
        {
            calls.Add(call);
        }

        // Removes every registration of that delegate (same method and target), as Unity does.
        protected void Remove(Delegate call)
        {
            calls.RemoveAll(c => c.Equals(call));
        }
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { Add(call); }
        public void RemoveListener(UnityAction call) { Remove(call); }

        public void Invoke()
        {
            foreach (var call in calls.ToArray())
                ((UnityAction)call)();
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { Add(call); }
        public void RemoveListener(UnityAction<T0> call) { Remove(call); }

        public void Invoke(T0 arg0)
        {
            foreach (var call in calls.ToArray())
                ((UnityAction<T0>)call)(arg0);
        }
    }
}
