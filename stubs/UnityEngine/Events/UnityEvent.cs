// Stand-in for the Unity engine: UnityEvent and UnityAction (runtime listeners, invoked in order).
using System;
using System.Collections.Generic;
namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized] List<Delegate> m_Calls;
        protected List<Delegate> calls => m_Calls ??= new List<Delegate>();
        protected void Add(Delegate d) { if (d != null) calls.Add(d); }
        protected Delegate[] Snapshot() => calls.ToArray();
        public void RemoveAllListeners() { calls.Clear(); }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);
        /// <summary>
        /// Calls only listeners added with AddListener; Unity also calls persistent listeners set
        /// up in the Inspector.
        /// </summary>
        public void Invoke() { foreach (UnityAction a in Snapshot()) a(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> a in Snapshot()) a(arg0); }
    }
}
