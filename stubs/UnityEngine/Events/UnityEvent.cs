// Stand-in for UnityEngine.Events (Unity is not on this machine): events call their listeners, also the persistent ones a view names.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    [Serializable]
    public abstract class UnityEventBase
    {
        internal readonly List<(Object target, string methodName, object argument)> persistentCalls = new List<(Object, string, object)>();

        /// <summary>
        /// Unity's UnityEventBase has no public method like this; there, persistent calls come from
        /// serialized data or the editor's UnityEventTools.
        /// </summary>
        public void AddPersistentListener(Object target, string methodName, object argument)
        {
            persistentCalls.Add((target, methodName, argument));
        }

        public int GetPersistentEventCount()
        {
            return persistentCalls.Count;
        }

        protected void invokePersistent(object[] args)
        {
            foreach (var call in persistentCalls.ToArray())
            {
                if (call.target == null)
                {
                    continue;
                }
                object target = call.target;
                MethodInfo m = null;
                // The first public method with this name and at most one parameter wins, searching
                // from the most derived type; Unity also matches the saved parameter type.
                for (Type t = target.GetType(); t != null && m == null; t = t.BaseType)
                {
                    foreach (MethodInfo candidate in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
                    {
                        if (candidate.Name == call.methodName && candidate.GetParameters().Length <= 1)
                        {
                            m = candidate;
                            break;
                        }
                    }
                }
                if (m == null)
                {
                    Debug.LogError("[UnityEvent] " + target.GetType().Name + " has no method " + call.methodName);
                    continue;
                }
                object argument = call.argument is IConvertible && m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType.IsPrimitive ? Convert.ChangeType(call.argument, m.GetParameters()[0].ParameterType) : call.argument;
                // A null stored argument makes the call take the event's first argument; Unity
                // chooses between the stored and the event's argument by each call's saved mode,
                // not by null.
                object[] callArgs = m.GetParameters().Length == 0 ? null : new[] { argument ?? (args.Length > 0 ? args[0] : null) };
                try
                {
                    m.Invoke(target, callArgs);
                }
                catch (TargetInvocationException e)
                {
                    ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
            }
        }

        public abstract void RemoveAllListeners();
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) { listeners.Add(call); }
        public void RemoveListener(UnityAction call) { listeners.Remove(call); }
        public override void RemoveAllListeners() { listeners.Clear(); }

        public void Invoke()
        {
            invokePersistent(new object[0]);
            foreach (UnityAction a in listeners.ToArray())
            {
                a();
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) { listeners.Add(call); }
        public void RemoveListener(UnityAction<T0> call) { listeners.Remove(call); }
        public override void RemoveAllListeners() { listeners.Clear(); }

        public void Invoke(T0 arg0)
        {
            invokePersistent(new object[] { arg0 });
            foreach (UnityAction<T0> a in listeners.ToArray())
            {
                a(arg0);
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        readonly List<UnityAction<T0, T1>> listeners = new List<UnityAction<T0, T1>>();

        public void AddListener(UnityAction<T0, T1> call) { listeners.Add(call); }
        public void RemoveListener(UnityAction<T0, T1> call) { listeners.Remove(call); }
        public override void RemoveAllListeners() { listeners.Clear(); }

        public void Invoke(T0 arg0, T1 arg1)
        {
            invokePersistent(new object[] { arg0, arg1 });
            foreach (UnityAction<T0, T1> a in listeners.ToArray())
            {
                a(arg0, arg1);
            }
        }
    }
}
