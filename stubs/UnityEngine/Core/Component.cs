// Stand-in for UnityEngine's Component, Behaviour and MonoBehaviour (engine stand-in): lookups forward to the GameObject; coroutines and Invoke run on EngineLoop.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_GameObject;

        public GameObject gameObject => m_GameObject;

        public Transform transform => m_GameObject?.m_Transform;

        public override string name
        {
            get { return m_GameObject is null ? base.name : m_GameObject.name; }
            set
            {
                if (m_GameObject is null)
                {
                    base.name = value;
                }
                else
                {
                    m_GameObject.name = value;
                }
            }
        }

        public string tag
        {
            get { return m_GameObject.tag; }
            set { m_GameObject.tag = value; }
        }

        public bool CompareTag(string tag)
        {
            return m_GameObject.tag == tag;
        }

        public Component GetComponent(Type type) => m_GameObject.GetComponent(type);

        public T GetComponent<T>() => m_GameObject.GetComponent<T>();

        public bool TryGetComponent<T>(out T component) => m_GameObject.TryGetComponent(out component);

        public bool TryGetComponent(Type type, out Component component) => m_GameObject.TryGetComponent(type, out component);

        public Component[] GetComponents(Type type) => m_GameObject.GetComponents(type);

        public T[] GetComponents<T>() => m_GameObject.GetComponents<T>();

        public Component GetComponentInChildren(Type t, bool includeInactive = false) => m_GameObject.GetComponentInChildren(t, includeInactive);

        public T GetComponentInChildren<T>(bool includeInactive = false) => m_GameObject.GetComponentInChildren<T>(includeInactive);

        public Component[] GetComponentsInChildren(Type t, bool includeInactive = false) => m_GameObject.GetComponentsInChildren(t, includeInactive);

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => m_GameObject.GetComponentsInChildren<T>(includeInactive);

        public Component GetComponentInParent(Type t, bool includeInactive = false) => m_GameObject.GetComponentInParent(t, includeInactive);

        public T GetComponentInParent<T>(bool includeInactive = false) => m_GameObject.GetComponentInParent<T>(includeInactive);

        public Component[] GetComponentsInParent(Type t, bool includeInactive = false) => m_GameObject.GetComponentsInParent(t, includeInactive);

        public T[] GetComponentsInParent<T>(bool includeInactive = false) => m_GameObject.GetComponentsInParent<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        internal bool m_Enabled = true;

        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (value == m_Enabled)
                {
                    return;
                }
                m_Enabled = value;
                if (!m_Destroyed && m_GameObject is not null && m_GameObject.activeInHierarchy)
                {
                    if (value)
                    {
                        Lifecycle.Activate(this);
                    }
                    else
                    {
                        Lifecycle.Deactivate(this);
                    }
                }
            }
        }

        public bool isActiveAndEnabled => m_Enabled && !m_Destroyed && m_GameObject is not null && m_GameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_Awoken;
        internal bool m_OnEnabled;
        internal bool m_Started;

        public static void print(object message)
        {
            Debug.Log(message);
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return Coroutines.Start(this, routine, null);
        }

        public Coroutine StartCoroutine(string methodName)
        {
            return StartCoroutine(methodName, null);
        }

        public Coroutine StartCoroutine(string methodName, object value)
        {
            IEnumerator routine = Lifecycle.InvokeByName(this, methodName, value) as IEnumerator;
            return routine == null ? null : Coroutines.Start(this, routine, methodName);
        }

        public void StopCoroutine(IEnumerator routine)
        {
            Coroutines.Stop(this, c => c.m_Routine == routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            Coroutines.Stop(this, c => c == routine);
        }

        public void StopCoroutine(string methodName)
        {
            Coroutines.Stop(this, c => c.m_Method == methodName && !c.m_Invoke);
        }

        public void StopAllCoroutines()
        {
            Coroutines.Stop(this, c => !c.m_Invoke);
        }

        public void Invoke(string methodName, float time)
        {
            Coroutines.Start(this, InvokeRoutine(methodName, time, -1f), methodName, true);
        }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            Coroutines.Start(this, InvokeRoutine(methodName, time, repeatRate), methodName, true);
        }

        IEnumerator InvokeRoutine(string methodName, float time, float repeatRate)
        {
            if (time > 0f)
            {
                yield return new WaitForSeconds(time);
            }
            else
            {
                yield return null;
            }
            while (true)
            {
                Lifecycle.InvokeByName(this, methodName, null);
                if (repeatRate < 0f)
                {
                    yield break;
                }
                yield return new WaitForSeconds(repeatRate);
            }
        }

        public void CancelInvoke()
        {
            Coroutines.Stop(this, c => c.m_Invoke);
        }

        public void CancelInvoke(string methodName)
        {
            Coroutines.Stop(this, c => c.m_Invoke && c.m_Method == methodName);
        }

        public bool IsInvoking()
        {
            return Coroutines.Any(this, c => c.m_Invoke);
        }

        public bool IsInvoking(string methodName)
        {
            return Coroutines.Any(this, c => c.m_Invoke && c.m_Method == methodName);
        }
    }
}
