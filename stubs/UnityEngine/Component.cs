// Stands in for UnityEngine.Component, Behaviour and MonoBehaviour: components on a GameObject, the
// enabled flag with OnEnable/OnDisable, coroutines and Invoke run by the stand-in's frame loop (Engine.cs).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go?.transform;
        public string tag { get => go.tag; set => go.tag = value; }
        internal override string GetName() => go != null ? go.objName : objName;
        internal override void SetName(string v) { if (go != null) go.objName = v; else objName = v; }

        public T GetComponent<T>() => go.GetComponent<T>();
        public Component GetComponent(Type type) => go.GetComponent(type);
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public Component[] GetComponents(Type type) => go.GetComponents(type);
        public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => go.GetComponentInChildren<T>(includeInactive);
        public Component GetComponentInChildren(Type t) => go.GetComponentInChildren(t);
        public Component GetComponentInChildren(Type t, bool includeInactive) => go.GetComponentInChildren(t, includeInactive);
        public T[] GetComponentsInChildren<T>() => go.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => go.GetComponentsInChildren<T>(includeInactive);
        public Component[] GetComponentsInChildren(Type t, bool includeInactive = false) => go.GetComponentsInChildren(t, includeInactive);
        public T GetComponentInParent<T>() => go.GetComponentInParent<T>();
        public Component GetComponentInParent(Type t) => go.GetComponentInParent(t);
        public T[] GetComponentsInParent<T>(bool includeInactive = false) => go.GetComponentsInParent<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        internal bool enabledFlag = true;
        internal bool awoken, started, onEnableCalled;
        public bool enabled
        {
            get => enabledFlag;
            set
            {
                if (value == enabledFlag) return;
                enabledFlag = value;
                if (destroyed || go == null || !go.activeInHierarchy || !awoken) return;
                if (value && !onEnableCalled) { onEnableCalled = true; Engine.Call(this, "OnEnable"); }
                else if (!value && onEnableCalled) { onEnableCalled = false; Engine.Call(this, "OnDisable"); }
            }
        }
        public bool isActiveAndEnabled => !destroyed && enabledFlag && go != null && go.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        public static void print(object message) => Debug.Log(message);

        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
        public void StopCoroutine(IEnumerator routine) => Engine.StopCoroutines(this, c => c.root == routine);
        public void StopCoroutine(Coroutine routine) { if (routine != null) Engine.StopCoroutines(this, c => c == routine); }
        // Unity stops by name only the coroutines started by name; the code starts none by name.
        public void StopCoroutine(string methodName) { }
        public void StopAllCoroutines() => Engine.StopCoroutines(this, c => true);

        public void Invoke(string methodName, float time) => Engine.AddInvoke(this, methodName, time, -1f);
        public void InvokeRepeating(string methodName, float time, float repeatRate) => Engine.AddInvoke(this, methodName, time, repeatRate);
        public void CancelInvoke() => Engine.CancelInvoke(this, null);
        public void CancelInvoke(string methodName) => Engine.CancelInvoke(this, methodName);
    }
}
