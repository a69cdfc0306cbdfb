// Stand-in for UnityEngine.Component, Behaviour and MonoBehaviour (Unity is not on this machine): lifecycle messages, coroutines and Invoke.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Component : Object
    {
        internal GameObject owner;

        public GameObject gameObject
        {
            get { return owner; }
        }

        public Transform transform
        {
            get { return owner == null ? null : owner.transform; }
        }

        public override string name
        {
            get { return owner == null ? base.name : owner.name; }
            set
            {
                if (owner != null)
                {
                    owner.name = value;
                }
            }
        }

        public string tag
        {
            get { return owner.tag; }
            set { owner.tag = value; }
        }

        public bool CompareTag(string tag)
        {
            return owner.CompareTag(tag);
        }

        public T GetComponent<T>() { return owner.GetComponent<T>(); }
        public Component GetComponent(Type type) { return owner.GetComponent(type); }
        public bool TryGetComponent<T>(out T component) { return owner.TryGetComponent(out component); }
        public T[] GetComponents<T>() { return owner.GetComponents<T>(); }
        public T GetComponentInChildren<T>() { return owner.GetComponentInChildren<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive) { return owner.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>() { return owner.GetComponentsInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return owner.GetComponentsInChildren<T>(includeInactive); }
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> result) { owner.GetComponentsInChildren(includeInactive, result); }
        public T GetComponentInParent<T>() { return owner.GetComponentInParent<T>(); }
        public T[] GetComponentsInParent<T>() { return owner.GetComponentsInParent<T>(); }
        public T[] GetComponentsInParent<T>(bool includeInactive) { return owner.GetComponentsInParent<T>(includeInactive); }
        public void SendMessage(string methodName) { owner.SendMessage(methodName); }
        public void SendMessage(string methodName, object value) { owner.SendMessage(methodName, value); }
        public void SendMessage(string methodName, object value, SendMessageOptions options) { owner.SendMessage(methodName, value, options); }
        public void SendMessage(string methodName, SendMessageOptions options) { owner.SendMessage(methodName, options); }
        public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { owner.SendMessageUpwards(methodName, value, options); }
        public void SendMessageUpwards(string methodName, SendMessageOptions options) { owner.SendMessageUpwards(methodName, null, options); }
        public void BroadcastMessage(string methodName) { owner.BroadcastMessage(methodName); }
        public void BroadcastMessage(string methodName, object parameter) { owner.BroadcastMessage(methodName, parameter); }
        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) { owner.BroadcastMessage(methodName, parameter, options); }
        public void BroadcastMessage(string methodName, SendMessageOptions options) { owner.BroadcastMessage(methodName, options); }

        internal override void destroyNow()
        {
            if (destroyed)
            {
                return;
            }
            // Destroying a Transform here destroys its whole object. Unity refuses instead and
            // logs an error.
            if (this is Transform)
            {
                owner.destroyNow();
                return;
            }
            if (this is Behaviour b)
            {
                b.teardown(owner.activeInHierarchy);
            }
            destroyed = true;
            owner.removeComponent(this);
        }
    }

    public partial class Behaviour : Component
    {
        bool isEnabled = true;
        internal bool awoken;
        internal bool enabledCalled;
        internal bool started;

        public bool enabled
        {
            get { return isEnabled; }
            set
            {
                if (isEnabled == value)
                {
                    return;
                }
                isEnabled = value;
                if (owner == null || !owner.activeInHierarchy || !awoken)
                {
                    return;
                }
                if (value)
                {
                    callEnable();
                }
                else
                {
                    callDisable();
                }
            }
        }

        public bool isActiveAndEnabled
        {
            get { return isEnabled && owner != null && owner.activeInHierarchy; }
        }

        internal void activate()
        {
            if (!awoken)
            {
                awoken = true;
                FrameLoop.register(this);
                callMessage("Awake");
                if (destroyed || !owner.activeInHierarchy)
                {
                    return;
                }
            }
            if (isEnabled)
            {
                callEnable();
            }
        }

        internal void deactivate()
        {
            if (enabledCalled)
            {
                callDisable();
            }
            onDeactivated();
        }

        internal virtual void onDeactivated()
        {
        }

        void callEnable()
        {
            if (enabledCalled)
            {
                return;
            }
            enabledCalled = true;
            callMessage("OnEnable");
        }

        void callDisable()
        {
            if (!enabledCalled)
            {
                return;
            }
            enabledCalled = false;
            callMessage("OnDisable");
        }

        internal void teardown(bool wasActive)
        {
            if (wasActive && enabledCalled)
            {
                callDisable();
            }
            onDeactivated();
            if (awoken)
            {
                callMessage("OnDestroy");
            }
            FrameLoop.unregister(this);
        }

        internal void callMessage(string message)
        {
            if (this is MonoBehaviour mb)
            {
                Messages.send(mb, message, null);
            }
        }

        internal bool hasMessage(string message)
        {
            return this is MonoBehaviour mb && Messages.has(mb, message);
        }
    }

    public partial class MonoBehaviour : Behaviour
    {
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal readonly List<FrameLoop.Invocation> invocations = new List<FrameLoop.Invocation>();

        public bool useGUILayout { get; set; }

        public static void print(object message)
        {
            Debug.Log(message);
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
            {
                return null;
            }
            if (owner == null || !owner.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var c = new Coroutine(this, routine);
            coroutines.Add(c);
            FrameLoop.startCoroutine(c);
            return c;
        }

        public Coroutine StartCoroutine(string methodName)
        {
            return StartCoroutine(methodName, null);
        }

        public Coroutine StartCoroutine(string methodName, object value)
        {
            var m = GetType().GetMethod(methodName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
            var routine = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value });
            var c = StartCoroutine(routine);
            if (c != null)
            {
                c.methodName = methodName;
            }
            return c;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null)
            {
                routine.stop();
            }
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.root == routine)
                {
                    c.stop();
                }
            }
        }

        public void StopCoroutine(string methodName)
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.methodName == methodName)
                {
                    c.stop();
                }
            }
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                c.stop();
            }
        }

        internal override void onDeactivated()
        {
            StopAllCoroutines();
        }

        public void Invoke(string methodName, float time)
        {
            invocations.Add(new FrameLoop.Invocation { methodName = methodName, dueTime = Time.time + time, repeatRate = -1f });
        }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            invocations.Add(new FrameLoop.Invocation { methodName = methodName, dueTime = Time.time + time, repeatRate = repeatRate });
        }

        public void CancelInvoke()
        {
            invocations.Clear();
        }

        public void CancelInvoke(string methodName)
        {
            invocations.RemoveAll(i => i.methodName == methodName);
        }

        public bool IsInvoking()
        {
            return invocations.Count > 0;
        }

        public bool IsInvoking(string methodName)
        {
            return invocations.Exists(i => i.methodName == methodName);
        }
    }
}
