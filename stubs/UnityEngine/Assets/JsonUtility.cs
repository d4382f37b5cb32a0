// Stand-in for Unity's JsonUtility, over Newtonsoft.Json with Unity's serialisation rules:
// public fields and [SerializeField] private fields of [Serializable] types; no properties, no dictionaries,
// null strings/lists/objects written as empty ones; enums as numbers; UnityEngine.Object fields not written.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static partial class JsonUtility
    {
        static readonly JsonSerializerSettings s_Settings = new JsonSerializerSettings
        {
            ContractResolver = new UnityFieldResolver(),
            MissingMemberHandling = MissingMemberHandling.Ignore,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            FloatFormatHandling = FloatFormatHandling.Symbol,
            Culture = System.Globalization.CultureInfo.InvariantCulture,
            Error = (s, e) => { if (e.CurrentObject != null && !(e.ErrorContext.Error is JsonReaderException)) e.ErrorContext.Handled = true; },
        };

        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            if (!IsObjectType(obj.GetType())) return "{}";
            var ser = JsonSerializer.Create(s_Settings);
            using (var sw = new StringWriter(System.Globalization.CultureInfo.InvariantCulture))
            {
                using (var w = new JsonTextWriter(sw) { Formatting = prettyPrint ? Formatting.Indented : Formatting.None, Indentation = 4 })
                    ser.Serialize(w, obj);
                return sw.ToString();
            }
        }
        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            if (type == null) throw new ArgumentNullException(nameof(type));
            if (typeof(Object).IsAssignableFrom(type) && (typeof(Component).IsAssignableFrom(type) || typeof(ScriptableObject).IsAssignableFrom(type)))
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            if (!IsObjectType(type)) throw new ArgumentException("JSON must represent an object type.");
            try { return JsonConvert.DeserializeObject(json, type, s_Settings); }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message); }
        }

        static bool IsObjectType(Type t) => !(t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || t.IsArray || typeof(IEnumerable).IsAssignableFrom(t));

        internal static bool IsUnityBase(Type t) => t.Assembly == typeof(Object).Assembly && typeof(Object).IsAssignableFrom(t);

        // Which field types Unity's serialiser writes.
        internal static bool IsSerializableFieldType(Type t, int depth = 0)
        {
            if (depth > 2) return false;
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return t != typeof(IntPtr) && t != typeof(UIntPtr);
            if (t.IsArray) return t.GetArrayRank() == 1 && !t.GetElementType().IsArray && !IsList(t.GetElementType()) && IsSerializableFieldType(t.GetElementType(), depth + 1);
            if (IsList(t)) { var e = t.GetGenericArguments()[0]; return !e.IsArray && !IsList(e) && IsSerializableFieldType(e, depth + 1); }
            // Unity instead writes such a field as an object that holds the referenced object's
            // instance ID.
            if (typeof(Object).IsAssignableFrom(t)) return false; // references to engine objects are not written as JSON here
            if (t.IsGenericType && !IsList(t)) return false;
            if (t.IsInterface || t.IsAbstract || typeof(Delegate).IsAssignableFrom(t)) return false;
            if (t == typeof(decimal) || t == typeof(DateTime) || t == typeof(Guid)) return false;
            return t.IsSerializable || t.GetCustomAttributes(typeof(SerializableAttribute), false).Length > 0;
        }
        static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

        internal static IEnumerable<FieldInfo> SerializedFields(Type t)
        {
            var chain = new List<Type>();
            for (var b = t; b != null && b != typeof(object) && b != typeof(ValueType) && !IsUnityBase(b); b = b.BaseType) chain.Insert(0, b);
            if (t.Assembly == typeof(Object).Assembly && typeof(Object).IsAssignableFrom(t)) chain.Clear();
            foreach (var b in chain)
                foreach (var f in b.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsLiteral || f.IsNotSerialized) continue;
                    if (!f.IsPublic && f.GetCustomAttributes(typeof(SerializeField), true).Length == 0) continue;
                    if (f.Name.Contains("<")) continue; // compiler-generated backing fields of properties
                    if (!IsSerializableFieldType(f.FieldType)) continue;
                    yield return f;
                }
        }

        sealed class UnityFieldResolver : DefaultContractResolver
        {
            public UnityFieldResolver() { IgnoreSerializableAttribute = true; IgnoreSerializableInterface = true; }
            protected override JsonContract CreateContract(Type objectType)
            {
                if (IsObjectType(objectType) && !objectType.IsPrimitive && objectType != typeof(DateTime) && objectType != typeof(Guid) && !objectType.IsGenericType && Nullable.GetUnderlyingType(objectType) == null)
                    return CreateObjectContract(objectType);
                return base.CreateContract(objectType);
            }
            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                var c = base.CreateObjectContract(objectType);
                c.OverrideCreator = null;
                c.CreatorParameters.Clear();
                if (objectType.IsValueType || objectType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null)
                    c.DefaultCreator = () => objectType.IsValueType ? Activator.CreateInstance(objectType) : FormatterServices.GetUninitializedObject(objectType);
                else c.DefaultCreator = () => Activator.CreateInstance(objectType, true);
                c.DefaultCreatorNonPublic = false;
                c.ExtensionDataGetter = null; c.ExtensionDataSetter = null;
                return c;
            }
            protected override List<MemberInfo> GetSerializableMembers(Type objectType) => SerializedFields(objectType).Cast<MemberInfo>().ToList();
            protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
            {
                var list = new List<JsonProperty>();
                foreach (var f in SerializedFields(type))
                {
                    var p = CreateProperty(f, memberSerialization);
                    p.PropertyName = f.Name;
                    p.Readable = p.Writable = true;
                    p.Ignored = false;
                    p.ShouldSerialize = null;
                    p.DefaultValueHandling = DefaultValueHandling.Include;
                    p.NullValueHandling = NullValueHandling.Include;
                    p.ValueProvider = new NullAsEmpty(new ReflectionValueProvider(f), f.FieldType, type);
                    list.Add(p);
                }
                return list;
            }
        }

        // Unity never writes null: strings become "", lists and arrays empty, serializable classes a fresh instance.
        sealed class NullAsEmpty : IValueProvider
        {
            readonly IValueProvider m_Inner; readonly Type m_Type, m_Owner;
            public NullAsEmpty(IValueProvider inner, Type type, Type owner) { m_Inner = inner; m_Type = type; m_Owner = owner; }
            public void SetValue(object target, object value) => m_Inner.SetValue(target, value);
            public object GetValue(object target)
            {
                var v = m_Inner.GetValue(target);
                if (v != null) return v;
                if (m_Type == typeof(string)) return "";
                if (m_Type.IsArray) return Array.CreateInstance(m_Type.GetElementType(), 0);
                if (m_Type.IsGenericType) return Activator.CreateInstance(m_Type);
                // A null field whose type is the owner's class or one of its bases is written as
                // null by this stub. Unity's serialiser instead fills it with a new instance and
                // keeps nesting until it reaches its depth limit.
                if (m_Type.IsClass && m_Type != m_Owner && !m_Type.IsAssignableFrom(m_Owner))
                {
                    try { return m_Type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null ? Activator.CreateInstance(m_Type, true) : FormatterServices.GetUninitializedObject(m_Type); }
                    catch { return null; }
                }
                return null;
            }
        }
    }
}
