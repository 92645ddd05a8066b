// Stand-in for UnityEngine.Events (engine stand-in): persistent (editor-set) listeners, kept with the object and pointed at the clone's objects by Instantiate, then runtime listeners, each called in the order added.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized]
        readonly List<Delegate> m_Listeners = new List<Delegate>();

        protected void AddDelegate(Delegate call)
        {
            if (call != null)
            {
                m_Listeners.Add(call);
            }
        }

        protected void RemoveDelegate(Delegate call)
        {
            int i = m_Listeners.LastIndexOf(call);
            if (i >= 0)
            {
                m_Listeners.RemoveAt(i);
            }
        }

        // A listener set in the editor: a method of an Object, with a fixed argument or the event's own.
        internal sealed class PersistentCall
        {
            public Object target;
            public MethodInfo method;
            public object[] arguments;
        }

        internal readonly List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

        internal void AddPersistent(Delegate call, object[] arguments)
        {
            m_PersistentCalls.Add(new PersistentCall { target = (Object)call.Target, method = call.Method, arguments = arguments });
        }

        protected void InvokePersistent(params object[] eventArguments)
        {
            foreach (PersistentCall call in m_PersistentCalls.ToArray())
            {
                if (call.target)
                {
                    call.method.Invoke(call.target, call.arguments ?? eventArguments);
                }
            }
        }

        internal Delegate[] Listeners()
        {
            return m_Listeners.ToArray();
        }

        public void RemoveAllListeners()
        {
            m_Listeners.Clear();
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => AddDelegate(call);

        public void RemoveListener(UnityAction call) => RemoveDelegate(call);

        public void Invoke()
        {
            InvokePersistent();
            foreach (Delegate d in Listeners())
            {
                ((UnityAction)d)();
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => AddDelegate(call);

        public void RemoveListener(UnityAction<T0> call) => RemoveDelegate(call);

        public void Invoke(T0 arg0)
        {
            InvokePersistent(arg0);
            foreach (Delegate d in Listeners())
            {
                ((UnityAction<T0>)d)(arg0);
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        /// <summary>
        /// Unity's three-argument UnityEvent also has RemoveListener and Invoke, but this stub
        /// gives it only AddListener, so its listeners can be added and never called or removed.
        /// </summary>
        public void AddListener(UnityAction<T0, T1, T2> call) => AddDelegate(call);
    }
}

namespace UnityEditor.Events
{
    using UnityEngine.Events;

    // Stand-in for the editor's UnityEventTools: how a prefab's builder wires a listener that the prefab file holds.
    public static class UnityEventTools
    {
        public static void AddPersistentListener(UnityEvent unityEvent, UnityAction call)
        {
            unityEvent.AddPersistent(call, null);
        }

        public static void AddPersistentListener<T0>(UnityEvent<T0> unityEvent, UnityAction<T0> call)
        {
            unityEvent.AddPersistent(call, null);
        }

        public static void AddVoidPersistentListener(UnityEventBase unityEvent, UnityAction call)
        {
            unityEvent.AddPersistent(call, new object[0]);
        }

        public static void AddIntPersistentListener(UnityEventBase unityEvent, UnityAction<int> call, int argument)
        {
            unityEvent.AddPersistent(call, new object[] { argument });
        }

        public static void AddStringPersistentListener(UnityEventBase unityEvent, UnityAction<string> call, string argument)
        {
            unityEvent.AddPersistent(call, new object[] { argument });
        }

        public static void AddBoolPersistentListener(UnityEventBase unityEvent, UnityAction<bool> call, bool argument)
        {
            unityEvent.AddPersistent(call, new object[] { argument });
        }

        public static void AddObjectPersistentListener<T>(UnityEventBase unityEvent, UnityAction<T> call, T argument) where T : UnityEngine.Object
        {
            unityEvent.AddPersistent(call, new object[] { argument });
        }
    }
}
