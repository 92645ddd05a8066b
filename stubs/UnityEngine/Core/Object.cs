// Stand-in for UnityEngine's Object (engine stand-in): destroyed objects compare equal to null, a registry of live objects, Instantiate/Destroy/Find.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        static int s_NextId;
        internal static readonly List<Object> s_Live = new List<Object>();

        int m_Id;
        string m_Name = "";
        internal bool m_Destroyed;

        public Object()
        {
            m_Id = ++s_NextId;
            if (this is GameObject || this is Component || this is ScriptableObject)
            {
                s_Live.Add(this);
            }
        }

        public virtual string name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }

        public int GetInstanceID()
        {
            return m_Id;
        }

        public override int GetHashCode()
        {
            return m_Id;
        }

        public override bool Equals(object other)
        {
            if (other is Object o)
            {
                return this == o;
            }
            return other == null && IsNull(this);
        }

        public override string ToString()
        {
            return IsNull(this) ? "null" : name + " (" + GetType().FullName + ")";
        }

        internal static bool IsNull(Object o)
        {
            return (object)o == null || o.m_Destroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn)
            {
                return an && bn;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object o)
        {
            return !IsNull(o);
        }

        // Instantiate

        public static Object Instantiate(Object original)
        {
            return Cloner.Clone(original, null, false, null, null);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Cloner.Clone(original, null, false, null, null);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)Cloner.Clone(original, parent, false, null, null);
        }

        /// <summary>
        /// Unity also offers Instantiate overloads that take a position and rotation, and this stub
        /// has none of them.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            return (T)Cloner.Clone(original, parent, worldPositionStays, null, null);
        }

        // Destroy

        public static void Destroy(Object obj)
        {
            Destroy(obj, 0f);
        }

        public static void Destroy(Object obj, float t)
        {
            if (!IsNull(obj))
            {
                EngineLoop.ScheduleDestroy(obj, t);
            }
        }

        public static void DestroyImmediate(Object obj)
        {
            Lifecycle.DestroyNow(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (!IsNull(go))
            {
                go.transform.root.gameObject.m_DontDestroy = true;
            }
        }

        // Find

        internal static IEnumerable<Object> FindAll(Type type, bool includeInactive)
        {
            foreach (Object o in s_Live.ToArray())
            {
                if (o.m_Destroyed || !type.IsInstanceOfType(o))
                {
                    continue;
                }
                GameObject go = o as GameObject ?? (o as Component)?.gameObject;
                if (go is not null && (includeInactive ? go.m_Transform.root.m_GameObject.m_Asset : !go.activeInHierarchy))
                {
                    continue;
                }
                yield return o;
            }
        }

        public static Object FindObjectOfType(Type type)
        {
            return FindAll(type, false).FirstOrDefault();
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return (T)FindAll(typeof(T), false).FirstOrDefault();
        }

        public static T FindObjectOfType<T>(bool includeInactive) where T : Object
        {
            return (T)FindAll(typeof(T), includeInactive).FirstOrDefault();
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return FindAll(typeof(T), false).Cast<T>().ToArray();
        }

        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
        {
            return FindAll(typeof(T), includeInactive).Cast<T>().ToArray();
        }

        internal Object CloneMemberwise()
        {
            Object copy = (Object)MemberwiseClone();
            copy.m_Id = ++s_NextId;
            copy.m_Destroyed = false;
            if (copy is GameObject || copy is Component || copy is ScriptableObject)
            {
                s_Live.Add(copy);
            }
            return copy;
        }
    }
}
