// Stand-in for Unity: JsonUtility on Newtonsoft.Json with Unity's field rules (also used by Instantiate).
using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new UnityContractResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
        };

        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            return JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, settings);
        }

        /// <summary>
        /// Nothing here stops UnityEngine.Object types such as MonoBehaviour or ScriptableObject,
        /// whereas Unity's FromJson throws ArgumentException for them and leaves them to
        /// FromJsonOverwrite.
        /// </summary>
        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrEmpty(json)) return default;
            try { return JsonConvert.DeserializeObject<T>(json, settings); }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrEmpty(json) || objectToOverwrite == null) return;
            try { JsonConvert.PopulateObject(json, objectToOverwrite, settings); }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
        }

        // Fields only, Unity's way; null strings and lists are written empty, as Unity does.
        sealed class UnityContractResolver : DefaultContractResolver
        {
            static readonly string[] StructMembers = { "x", "y", "z", "w", "r", "g", "b", "a" };

            protected override List<MemberInfo> GetSerializableMembers(Type type)
            {
                var result = new List<MemberInfo>();
                if (type.IsValueType && type.Assembly == typeof(Object).Assembly)
                {
                    result.AddRange(type.GetFields(BindingFlags.Instance | BindingFlags.Public));
                    if (result.Count == 0)
                        foreach (var n in StructMembers)
                        {
                            var p = type.GetProperty(n, BindingFlags.Instance | BindingFlags.Public);
                            if (p != null && p.CanWrite) result.Add(p);
                        }
                    return result;
                }
                var chain = new List<Type>();
                for (var t = type; !Serialization.IsCoreBase(t); t = t.BaseType) chain.Insert(0, t);
                foreach (var t in chain)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (Serialization.IsSerialized(f, false)) result.Add(f);
                return result;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var p = base.CreateProperty(member, memberSerialization);
                p.Readable = p.Writable = true;
                p.Ignored = false;
                var type = p.PropertyType;
                // A null field of a custom Serializable class is still written as null here. Unity
                // writes such a field as an instance with default values, because its serializer
                // has no null for those types.
                if (type == typeof(string) || type.IsArray || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)))
                    p.ValueProvider = new EmptyForNull(p.ValueProvider, type);
                return p;
            }
        }

        sealed class EmptyForNull : IValueProvider
        {
            readonly IValueProvider inner;
            readonly Type type;
            public EmptyForNull(IValueProvider inner, Type type) { this.inner = inner; this.type = type; }
            public void SetValue(object target, object value) => inner.SetValue(target, value);
            public object GetValue(object target)
            {
                var v = inner.GetValue(target);
                if (v != null) return v;
                if (type == typeof(string)) return "";
                if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
                return Activator.CreateInstance(type);
            }
        }
    }

    // Unity's serialization rules, shared by JsonUtility and Instantiate.
    internal static class Serialization
    {
        internal static bool IsCoreBase(Type t) => t == null || t == typeof(object) || t == typeof(Object) || t == typeof(Component)
            || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject);

        internal static bool IsSerialized(FieldInfo f, bool objects) => !f.IsStatic && !f.IsInitOnly && !f.IsLiteral && !f.IsDefined(typeof(NonSerializedAttribute), false)
            && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && IsSerializableType(f.FieldType, false, objects);

        internal static bool IsSerializableType(Type t, bool inCollection, bool objects)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return objects;
            if (t.IsArray) return !inCollection && t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType(), true, objects);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                return !inCollection && IsSerializableType(t.GetGenericArguments()[0], true, objects);
            if (t.IsValueType && t.Assembly == typeof(Object).Assembly) return true;
            if (t.IsAbstract || t.IsInterface || t.ContainsGenericParameters || typeof(Delegate).IsAssignableFrom(t)
                || t.Assembly == typeof(object).Assembly || (t.Namespace ?? "").StartsWith("System")) return false;
            return t.IsDefined(typeof(SerializableAttribute), false);
        }
    }
}
