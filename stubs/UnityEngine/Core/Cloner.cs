// Instantiate for the engine stand-in: clones a GameObject hierarchy, copies serialized fields and points references inside the hierarchy at the clones.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.Events;

namespace UnityEngine
{
    internal static class SerializedFields
    {
        static readonly Dictionary<(Type, bool), FieldInfo[]> s_Cache = new Dictionary<(Type, bool), FieldInfo[]>();

        // Unity's rules (public or [SerializeField], serializable type, not readonly); allFields: every instance field but delegates (the stand-ins' own components).
        internal static FieldInfo[] Of(Type type, bool allFields = false)
        {
            if (s_Cache.TryGetValue((type, allFields), out FieldInfo[] found))
            {
                return found;
            }
            List<FieldInfo> list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object) && !IsCoreBase(t); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (allFields && t.Assembly == typeof(Object).Assembly)
                    {
                        if (!typeof(Delegate).IsAssignableFrom(f.FieldType) && !f.IsInitOnly)
                        {
                            list.Add(f);
                        }
                        continue;
                    }
                    bool reference = f.IsDefined(typeof(SerializeReference));
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute)) || !(f.IsPublic || reference || f.IsDefined(typeof(SerializeField))))
                    {
                        continue;
                    }
                    if (reference || IsSerializable(f.FieldType))
                    {
                        list.Add(f);
                    }
                }
            }
            return s_Cache[(type, allFields)] = list.ToArray();
        }

        static bool IsCoreBase(Type t)
        {
            return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject) || t == typeof(Transform);
        }

        internal static bool IsSerializable(Type t)
        {
            if (t.IsArray)
            {
                return t.GetArrayRank() == 1 && IsSerializableElement(t.GetElementType());
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                return IsSerializableElement(t.GetGenericArguments()[0]);
            }
            return IsSerializableElement(t);
        }

        static bool IsSerializableElement(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
            {
                return true;
            }
            if (t.IsArray || t.IsAbstract || t.IsInterface || typeof(Delegate).IsAssignableFrom(t) || (t.Namespace ?? "").StartsWith("System"))
            {
                return false;
            }
            return t.IsDefined(typeof(SerializableAttribute), false) || (t.Namespace ?? "").StartsWith("UnityEngine");
        }
    }

    internal static class Cloner
    {
        internal static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (Object.IsNull(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source is null)
            {
                Object copy = original.CloneMemberwise();
                copy.name = original.name + "(Clone)";
                if (copy is ScriptableObject)
                {
                    Lifecycle.Message(copy, "Awake");
                    Lifecycle.Message(copy, "OnEnable");
                }
                return copy;
            }
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject root = CloneTree(source, map);
            foreach (KeyValuePair<object, object> pair in map)
            {
                if (pair.Key is Component src && src is not Transform)
                {
                    Component dst = (Component)pair.Value;
                    if (src is Behaviour b)
                    {
                        ((Behaviour)dst).m_Enabled = b.m_Enabled;
                    }
                    CopyFields(src, dst, map, src.GetType().Assembly == typeof(Object).Assembly, 0);
                }
                else if (pair.Key is Transform st)
                {
                    CopyFields(st, (Transform)pair.Value, map, true, 0);
                }
            }
            root.name = source.name + "(Clone)";
            Transform t = root.m_Transform;
            if (parent is null || worldPositionStays)
            {
                t.m_LocalPosition = source.m_Transform.position;
                t.m_LocalRotation = source.m_Transform.rotation;
            }
            if (parent is not null)
            {
                t.m_Parent = parent;
                parent.m_Children.Add(t);
                if (worldPositionStays)
                {
                    t.position = source.m_Transform.position;
                    t.rotation = source.m_Transform.rotation;
                }
            }
            if (position.HasValue)
            {
                t.position = position.Value;
                t.rotation = rotation.Value;
            }
            if (root.activeInHierarchy)
            {
                Lifecycle.ActivateTree(root);
            }
            return (Object)map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<object, object> map)
        {
            GameObject go = new GameObject(source.name);
            go.m_ActiveSelf = source.m_ActiveSelf;
            go.tag = source.tag;
            go.layer = source.layer;
            map[source] = go;
            foreach (Component c in source.m_Components)
            {
                Component copy;
                if (c is Transform st)
                {
                    Transform t = go.m_Transform;
                    if (t.GetType() != st.GetType())
                    {
                        go.AddComponent(st.GetType());
                        t = go.m_Transform;
                    }
                    t.m_LocalPosition = st.m_LocalPosition;
                    t.m_LocalRotation = st.m_LocalRotation;
                    t.m_LocalScale = st.m_LocalScale;
                    copy = t;
                }
                else
                {
                    copy = (Component)Activator.CreateInstance(c.GetType(), true);
                    copy.m_GameObject = go;
                    go.m_Components.Add(copy);
                }
                map[c] = copy;
            }
            foreach (Transform child in source.m_Transform.m_Children)
            {
                Transform ct = CloneTree(child.m_GameObject, map).m_Transform;
                ct.m_Parent = go.m_Transform;
                go.m_Transform.m_Children.Add(ct);
            }
            return go;
        }

        static void CopyFields(object src, object dst, Dictionary<object, object> map, bool allFields, int depth)
        {
            foreach (FieldInfo f in SerializedFields.Of(src.GetType(), allFields))
            {
                f.SetValue(dst, CopyValue(f.GetValue(src), map, depth));
            }
        }

        static object CopyValue(object value, Dictionary<object, object> map, int depth)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object o:
                    return map.TryGetValue(o, out object clone) ? clone : o;
                case string _:
                    return value;
                case UnityEventBase e:
                    UnityEventBase events = (UnityEventBase)Activator.CreateInstance(value.GetType(), true);
                    foreach (UnityEventBase.PersistentCall call in e.m_PersistentCalls)
                    {
                        events.m_PersistentCalls.Add(new UnityEventBase.PersistentCall { target = (Object)CopyValue(call.target, map, depth), method = call.method, arguments = call.arguments });
                    }
                    return events;
                case Array a:
                    Array arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++)
                    {
                        arr.SetValue(CopyValue(a.GetValue(i), map, depth), i);
                    }
                    return arr;
            }
            Type t = value.GetType();
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList list = (IList)Activator.CreateInstance(t);
                foreach (object item in (IList)value)
                {
                    list.Add(CopyValue(item, map, depth));
                }
                return list;
            }
            if (t.IsPrimitive || t.IsEnum || (t.Namespace ?? "").StartsWith("UnityEngine") || (t.Namespace ?? "").StartsWith("System") || !t.IsDefined(typeof(SerializableAttribute), false) || depth > 10)
            {
                return value;
            }
            object copy = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true)
                : RuntimeHelpers.GetUninitializedObject(t);
            CopyFields(value, copy, map, false, depth + 1);
            return copy;
        }
    }
}
