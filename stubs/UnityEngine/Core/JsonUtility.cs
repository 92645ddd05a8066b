// Stand-in for UnityEngine's JsonUtility (engine stand-in), over Newtonsoft.Json with Unity's rules: public and [SerializeField] fields, no properties.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        sealed class FieldsResolver : DefaultContractResolver
        {
            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                JsonObjectContract contract = base.CreateObjectContract(objectType);
                if (contract.DefaultCreator == null && !objectType.IsAbstract && !objectType.IsInterface)
                {
                    contract.DefaultCreator = () => RuntimeHelpers.GetUninitializedObject(objectType);
                }
                if (typeof(ISerializationCallbackReceiver).IsAssignableFrom(objectType))
                {
                    contract.OnSerializingCallbacks.Add((o, c) => ((ISerializationCallbackReceiver)o).OnBeforeSerialize());
                    contract.OnDeserializedCallbacks.Add((o, c) => ((ISerializationCallbackReceiver)o).OnAfterDeserialize());
                }
                return contract;
            }

            protected override System.Collections.Generic.IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
            {
                // Fields that hold Object references, alone or as the element type of an array or
                // generic list, are left out of the JSON here, whereas Unity writes each such
                // reference as an object with its instance ID.
                return SerializedFields.Of(type)
                    .Where(f => !typeof(Object).IsAssignableFrom(f.FieldType.IsArray ? f.FieldType.GetElementType() : f.FieldType.IsGenericType ? f.FieldType.GetGenericArguments()[0] : f.FieldType))
                    .Select(f =>
                    {
                        JsonProperty p = CreateProperty(f, memberSerialization);
                        p.PropertyName = f.Name;
                        p.Readable = true;
                        p.Writable = true;
                        p.Ignored = false;
                        p.ValueProvider = new NoNulls(p.ValueProvider, f.FieldType, type);
                        return p;
                    })
                    .GroupBy(p => p.PropertyName)
                    .Select(g => g.First())
                    .ToList();
            }
        }

        // Unity writes no nulls: a null string is written as "", a null list or array as [], and a null
        // [Serializable] class field as a new instance of it.
        sealed class NoNulls : IValueProvider
        {
            readonly IValueProvider inner;
            readonly Type fieldType;
            readonly Type owner;

            public NoNulls(IValueProvider inner, Type fieldType, Type owner)
            {
                this.inner = inner;
                this.fieldType = fieldType;
                this.owner = owner;
            }

            public void SetValue(object target, object value)
            {
                inner.SetValue(target, value);
            }

            public object GetValue(object target)
            {
                object value = inner.GetValue(target);
                if (value != null)
                {
                    return value;
                }
                if (fieldType == typeof(string))
                {
                    return "";
                }
                if (fieldType.IsArray)
                {
                    return Array.CreateInstance(fieldType.GetElementType(), 0);
                }
                if (fieldType.IsGenericType && fieldType.GetGenericTypeDefinition() == typeof(System.Collections.Generic.List<>))
                {
                    return Activator.CreateInstance(fieldType);
                }
                if (fieldType.IsClass && fieldType != owner && fieldType.IsSerializable && !fieldType.IsAbstract && fieldType.GetConstructor(Type.EmptyTypes) != null)
                {
                    return Activator.CreateInstance(fieldType);
                }
                return null;
            }
        }

        static readonly JsonSerializerSettings s_Settings = new JsonSerializerSettings
        {
            ContractResolver = new FieldsResolver(),
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            MissingMemberHandling = MissingMemberHandling.Ignore
        };

        public static string ToJson(object obj)
        {
            return ToJson(obj, false);
        }

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null)
            {
                return "";
            }
            StringWriter sw = new StringWriter();
            using (JsonTextWriter w = new JsonTextWriter(sw) { Formatting = prettyPrint ? Formatting.Indented : Formatting.None, Indentation = 4 })
            {
                // Newtonsoft writes a top-level array or primitive as that JSON value, whereas
                // Unity's ToJson serializes only class and struct instances at the top level and
                // gives "{}" for other values.
                JsonSerializer.Create(s_Settings).Serialize(w, obj);
            }
            return sw.ToString();
        }

        public static T FromJson<T>(string json)
        {
            return (T)FromJson(json, typeof(T));
        }

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json))
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            try
            {
                // Unity throws an ArgumentException when the type is a MonoBehaviour or
                // ScriptableObject, which it can only fill through FromJsonOverwrite, whereas here
                // Newtonsoft builds an instance of such a type like any other class.
                return JsonConvert.DeserializeObject(json, type, s_Settings);
            }
            catch (JsonException e)
            {
                // Unity reports text it cannot parse as an ArgumentException.
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (!string.IsNullOrEmpty(json))
            {
                JsonConvert.PopulateObject(json, objectToOverwrite, s_Settings);
            }
        }
    }
}
