// Stand-in for Unity: Unity's serialization field rules (public or [SerializeField] fields, no properties) over Newtonsoft, and JsonUtility.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using UnityEngine.Serialization;
namespace UnityEngine
{
    internal static class Serial
    {
        static readonly Assembly engine = typeof(Object).Assembly, corlib = typeof(object).Assembly;
        static readonly Dictionary<(Type, bool), FieldInfo[]> fieldCache = new Dictionary<(Type, bool), FieldInfo[]>();
        const BindingFlags Declared = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        internal static bool IsBase(Type t) => t == typeof(object) || t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour)
            || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject) || t == typeof(Transform) || t == typeof(GameObject) || t == typeof(ValueType);

        // Fields Unity serializes; with forClone, every field of the engine's own types (what Unity copies of built-in components).
        internal static FieldInfo[] Fields(Type type, bool forClone)
        {
            if (fieldCache.TryGetValue((type, forClone), out var cached)) return cached;
            var list = new List<FieldInfo>();
            var names = new HashSet<string>();
            for (var t = type; t != null && !IsBase(t); t = t.BaseType)
                foreach (var f in t.GetFields(Declared))
                {
                    if (f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false) || typeof(Delegate).IsAssignableFrom(f.FieldType) || !names.Add(f.Name)) continue;
                    bool engineAll = forClone && t.Assembly == engine;
                    if (!engineAll && (f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField), true)) || !TypeOk(f.FieldType))) continue;
                    list.Add(f);
                }
            return fieldCache[(type, forClone)] = list.ToArray();
        }

        internal static bool TypeOk(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            // Nested containers pass this check, so int[][] or List<List<int>> fields are
            // serialized here, unlike Unity, which serializes no jagged arrays or nested
            // containers.
            if (t.IsArray) return t.GetArrayRank() == 1 && TypeOk(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return TypeOk(t.GetGenericArguments()[0]);
            if (t.Assembly == corlib || typeof(Delegate).IsAssignableFrom(t) || typeof(IDictionary).IsAssignableFrom(t) || t.IsAbstract || t.IsInterface) return false;
            return t.Assembly == engine && t.IsValueType || t.IsDefined(typeof(SerializableAttribute), false);
        }

        // Unity never leaves a serialized array, string, list or serializable class null: it gets an empty value.
        internal static object Empty(Type t) => t.IsArray ? Array.CreateInstance(t.GetElementType(), 0) : t == typeof(string) ? ""
            : t.IsValueType || typeof(Object).IsAssignableFrom(t) ? null : New(t);

        internal static void FillEmpty(object owner)
        {
            foreach (var f in Fields(owner.GetType(), false))
                if (f.GetValue(owner) == null && Empty(f.FieldType) is object empty) f.SetValue(owner, empty);
        }

        internal static object New(Type t)
        {
            if (t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                return Activator.CreateInstance(t, true);
            return RuntimeHelpers.GetUninitializedObject(t);
        }

        /// <summary>
        /// A reference loop is dropped at its first repeat here, unlike Unity's serializer, which
        /// follows nested serializable classes down to a depth limit of 10 and warns.
        /// </summary>
        internal static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ContractResolver = new UnityResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            Converters = { new ObjectRefConverter() }
        };
        internal static readonly JsonSerializer Serializer = JsonSerializer.Create(Settings);

        sealed class UnityResolver : DefaultContractResolver
        {
            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                var c = base.CreateObjectContract(objectType);
                if (c.DefaultCreator == null && !objectType.IsAbstract) c.DefaultCreator = () => New(objectType);
                return c;
            }
            protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
            {
                var props = new List<JsonProperty>();
                foreach (var f in Fields(type, false))
                {
                    var p = CreateProperty(f, memberSerialization);
                    p.PropertyName = f.Name;
                    p.Readable = p.Writable = true;
                    p.Ignored = false;
                    props.Add(p);
                    foreach (FormerlySerializedAsAttribute old in f.GetCustomAttributes(typeof(FormerlySerializedAsAttribute), false))
                    {
                        var alias = CreateProperty(f, memberSerialization);
                        alias.PropertyName = old.oldName;
                        alias.Readable = false;
                        alias.Writable = true;
                        alias.Ignored = false;
                        props.Add(alias);
                    }
                }
                return props;
            }
        }

        // Object fields: a string names an asset (or "./path" inside the prefab being loaded); JsonUtility writes {"instanceID": n}.
        sealed class ObjectRefConverter : JsonConverter
        {
            public override bool CanConvert(Type t) => typeof(Object).IsAssignableFrom(t);
            public override object ReadJson(JsonReader reader, Type t, object existing, JsonSerializer serializer)
            {
                var token = JToken.Load(reader);
                if (token.Type == JTokenType.String) return Assets.Reference((string)token, t);
                return token.Type == JTokenType.Object ? existing : null;
            }
            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                writer.WriteStartObject();
                if (writer.WriteState == WriteState.Object && writer.Path == "")
                    foreach (var f in Fields(value.GetType(), false)) { writer.WritePropertyName(f.Name); serializer.Serialize(writer, f.GetValue(value)); }
                else { writer.WritePropertyName("instanceID"); writer.WriteValue(value is Object o && o ? o.GetInstanceID() : 0); }
                writer.WriteEndObject();
            }
        }
    }

    public static class JsonUtility
    {
        public static string ToJson(object obj) => ToJson(obj, false);
        /// <summary>
        /// An array or primitive is written as a JSON array or value here, unlike Unity's
        /// JsonUtility, which writes only objects and gives {} for an array.
        /// </summary>
        public static string ToJson(object obj, bool prettyPrint) => obj == null ? "" : JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, Serial.Settings);
        /// <summary>
        /// Arrays, primitives and classes derived from UnityEngine.Object are read here like plain
        /// classes, unlike Unity's JsonUtility, which accepts only plain classes and structs at the
        /// top level and throws otherwise.
        /// </summary>
        public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json, Serial.Settings);

        public static void FromJsonOverwrite(string json, object objectToOverwrite) => JsonConvert.PopulateObject(json, objectToOverwrite, Serial.Settings);
    }
}
