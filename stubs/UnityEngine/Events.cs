// Plain stand-in for the Unity engine's UnityEngine.Events: events that call the listeners added in code, and the
// calls a scene sets (persistent calls), which a copy of the object keeps, aimed at the copy's objects.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        List<Delegate> _calls;
        internal List<Delegate> Calls => _calls ?? (_calls = new List<Delegate>());
        List<Delegate> _persistentCalls;
        internal List<Delegate> PersistentCalls => _persistentCalls ?? (_persistentCalls = new List<Delegate>());

        /// <summary>A fresh event with the persistent calls, each aimed at the copy of its target where the map has one.</summary>
        internal UnityEventBase Copy(IDictionary<object, object> map)
        {
            var copy = (UnityEventBase)Activator.CreateInstance(GetType());
            copy.PersistentCalls.AddRange(PersistentCalls.Select(d => d.Target != null && map.TryGetValue(d.Target, out var t) ? Delegate.CreateDelegate(d.GetType(), t, d.Method) : d));
            return copy;
        }
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Calls.Add(call);
        /// <summary>A call set in the scene (the editor's UnityEventTools.AddPersistentListener): the start's scene builders set them.</summary>
        public void AddPersistentListener(UnityAction call) => PersistentCalls.Add(call);
        public void Invoke()
        {
            foreach (UnityAction call in PersistentCalls.Concat(Calls).ToArray()) call();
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
