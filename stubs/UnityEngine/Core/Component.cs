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

        public bool CompareTag(string tag)
        {
            return m_GameObject.tag == tag;
        }

        public T GetComponent<T>() => m_GameObject.GetComponent<T>();

        public T[] GetComponents<T>() => m_GameObject.GetComponents<T>();

        public Component GetComponentInChildren(Type t, bool includeInactive = false) => m_GameObject.GetComponentInChildren(t, includeInactive);

        public T GetComponentInChildren<T>(bool includeInactive = false) => m_GameObject.GetComponentInChildren<T>(includeInactive);

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => m_GameObject.GetComponentsInChildren<T>(includeInactive);

        public T GetComponentInParent<T>(bool includeInactive = false) => m_GameObject.GetComponentInParent<T>(includeInactive);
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

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return Coroutines.Start(this, routine, null);
        }

        public void StopCoroutine(Coroutine routine)
        {
            Coroutines.Stop(this, c => c == routine);
        }

        public void StopAllCoroutines()
        {
            Coroutines.Stop(this, c => !c.m_Invoke);
        }

        public void Invoke(string methodName, float time)
        {
            Coroutines.Start(this, InvokeRoutine(methodName, time, -1f), methodName, true);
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
    }
}
