// Stand-in for the Unity engine (UnityEngine.JsonUtility): Unity's rules (public and [SerializeField] fields of
// [Serializable] types, no properties, no dictionaries or engine objects, absent fields keep their defaults, lists
// replaced), handed on to Newtonsoft.Json.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        private sealed class UnityRules : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                return Object.SerializedFields(objectType, typeof(object))
                    .Where(f => Serializable(f.FieldType))
                    .Reverse()
                    .Cast<MemberInfo>()
                    .ToList();
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty property = base.CreateProperty(member, memberSerialization);
                property.Readable = true;
                property.Writable = true;
                return property;
            }

            private static bool Serializable(Type t)
            {
                if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
                if (typeof(Object).IsAssignableFrom(t) || typeof(Delegate).IsAssignableFrom(t)) return false;
                if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
                if (t.IsGenericType || t.IsInterface || t.IsAbstract) return false;
                return t.IsDefined(typeof(SerializableAttribute), false);
            }
        }

        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ContractResolver = new UnityRules(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            NullValueHandling = NullValueHandling.Include,
        };

        public static string ToJson(object obj)
        {
            if (obj == null) return "";
            return JsonConvert.SerializeObject(obj, Settings);
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        private static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            // As Unity's serializer, a class without a parameterless constructor is made without running one.
            object target = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(type, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
            FromJsonOverwrite(json, target);
            return target;
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            try
            {
                JsonConvert.PopulateObject(json, objectToOverwrite, Settings);
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
        }
    }
}
