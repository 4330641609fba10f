// Stands in for UnityEngine.Events: UnityAction delegates and UnityEvent / UnityEvent<T...> with listeners
// added at run time (AddListener, RemoveListener, RemoveAllListeners, Invoke), and a UnityEvent's persistent
// calls as a prefab's data gives them (an animation sequence's events: m_PersistentCalls).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
    public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

    [Serializable]
    public abstract class UnityEventBase
    {
        internal readonly List<Delegate> calls = new List<Delegate>();
        protected void Add(Delegate d) { if (d != null) calls.Add(d); }
        protected void Remove(Delegate d) { int i = calls.LastIndexOf(d); if (i >= 0) calls.RemoveAt(i); }
        protected Delegate[] Snapshot() => calls.ToArray();
        public void RemoveAllListeners() => calls.Clear();

        // A call the prefab holds: its object ("/name": that object of the prefab; empty: the one the data is on), the
        // class of the component there that takes it (GameObject: the object), the method and its bool argument, if any.
        // The engine links the target when it applies the prefab's data and remaps it when the prefab is copied.
        [Serializable]
        public class PersistentCall
        {
            public string m_Target = "", m_TargetAssemblyTypeName = "", m_MethodName = "";
            public bool m_BoolArgument;
            [NonSerialized] internal Object target;
        }
        [SerializeField] internal List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();
        protected void InvokePersistent()
        {
            foreach (var p in m_PersistentCalls.ToArray())
                if (!Object.IsNull(p.target)) Engine.CallNamed(p.target, p.m_MethodName, p.m_BoolArgument);
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);
        public void RemoveListener(UnityAction call) => Remove(call);
        public void Invoke() { foreach (UnityAction c in Snapshot()) c(); InvokePersistent(); }
    }
    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);
        public void RemoveListener(UnityAction<T0> call) => Remove(call);
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> c in Snapshot()) c(arg0); }
    }
    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => Add(call);
        public void RemoveListener(UnityAction<T0, T1> call) => Remove(call);
        public void Invoke(T0 arg0, T1 arg1) { foreach (UnityAction<T0, T1> c in Snapshot()) c(arg0, arg1); }
    }
    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> call) => Add(call);
        public void RemoveListener(UnityAction<T0, T1, T2> call) => Remove(call);
        public void Invoke(T0 arg0, T1 arg1, T2 arg2) { foreach (UnityAction<T0, T1, T2> c in Snapshot()) c(arg0, arg1, arg2); }
    }
    [Serializable]
    public class UnityEvent<T0, T1, T2, T3> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2, T3> call) => Add(call);
        public void RemoveListener(UnityAction<T0, T1, T2, T3> call) => Remove(call);
        public void Invoke(T0 arg0, T1 arg1, T2 arg2, T3 arg3) { foreach (UnityAction<T0, T1, T2, T3> c in Snapshot()) c(arg0, arg1, arg2, arg3); }
    }
}
