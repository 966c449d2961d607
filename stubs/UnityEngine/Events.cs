// Plain stand-in for the Unity engine's UnityEngine.Events: events that call the listeners added in code.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        List<Delegate> _calls;
        internal List<Delegate> Calls => _calls ?? (_calls = new List<Delegate>());
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Calls.Add(call);
        public void Invoke()
        {
            foreach (UnityAction call in Calls.ToArray()) call();
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Calls.Add(call);
        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in Calls.ToArray()) call(arg0);
        }
    }
}
