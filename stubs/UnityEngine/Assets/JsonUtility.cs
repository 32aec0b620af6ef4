// Stand-in for UnityEngine's JsonUtility (the engine cannot be had here), handed on to Newtonsoft.Json with a contract
// resolver that applies the engine's serialization rules: fields only (public, or marked [SerializeField]; not static,
// readonly, const or [NonSerialized]), base class fields first; field types that the engine serializes (primitives,
// strings, enums as numbers, the engine's own value types, [Serializable] classes and structs, one-level arrays and
// List<T> of those); no properties, dictionaries, nullables, interfaces or nested collections. UnityEngine.Object
// references are written as {"instanceID": n}, never by value. Null strings, arrays, lists and serializable classes are
// written empty, and nesting stops at a depth of 10.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        static readonly JsonSerializer serializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            ContractResolver = new EngineContractResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ReferenceLoopHandling = ReferenceLoopHandling.Serialize,
            MissingMemberHandling = MissingMemberHandling.Ignore,
            MetadataPropertyHandling = MetadataPropertyHandling.Ignore,
            DateParseHandling = DateParseHandling.None,
            TypeNameHandling = TypeNameHandling.None,
            Culture = System.Globalization.CultureInfo.InvariantCulture
        });

        public static string ToJson(object obj) => ToJson(obj, false);

        /// <summary>The object's serialized fields as JSON; "{}" for what is not a class or struct; "" for null.</summary>
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            Type type = obj.GetType();
            if (type.IsPrimitive || type.IsEnum || obj is string || type.IsArray || obj is System.Collections.IEnumerable && !(obj is Object)) return "{}";
            lock (serializer)
            {
                EngineContractResolver.depth = 0;
                EngineContractResolver.writing = true;
                try
                {
                    using (var text = new StringWriter(System.Globalization.CultureInfo.InvariantCulture))
                    using (var writer = new JsonTextWriter(text) { Formatting = prettyPrint ? Formatting.Indented : Formatting.None, Indentation = 4 })
                    {
                        serializer.Serialize(writer, obj);
                        writer.Flush();
                        return text.ToString();
                    }
                }
                finally { EngineContractResolver.writing = false; }
            }
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        /// <summary>A new object of the type with the fields found in the JSON; the default for empty text.</summary>
        public static object FromJson(string json, Type type)
        {
            if (type == null) throw new ArgumentNullException(nameof(type));
            if (typeof(Object).IsAssignableFrom(type))
                throw new ArgumentException($"Cannot deserialize JSON to new instances of type '{type.Name}.'");
            if (string.IsNullOrEmpty(json)) return type.IsValueType ? Activator.CreateInstance(type) : null;
            lock (serializer)
            {
                try
                {
                    using (var reader = new JsonTextReader(new StringReader(json)))
                    {
                        object result = serializer.Deserialize(reader, type);
                        return result ?? (type.IsValueType ? Activator.CreateInstance(type) : null);
                    }
                }
                catch (JsonReaderException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
            }
        }

        /// <summary>Overwrites the fields of the object (a MonoBehaviour or ScriptableObject too) that the JSON names;
        /// the others keep their values.</summary>
        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (objectToOverwrite == null) throw new ArgumentNullException(nameof(objectToOverwrite));
            if (string.IsNullOrEmpty(json)) return;
            lock (serializer)
            {
                try
                {
                    using (var reader = new JsonTextReader(new StringReader(json)))
                        serializer.Populate(reader, objectToOverwrite);
                }
                catch (JsonReaderException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
            }
        }
    }

    /// <summary>The engine's serialization rules for Newtonsoft.Json.</summary>
    internal sealed class EngineContractResolver : DefaultContractResolver
    {
        const int MaxDepth = 10;

        /// <summary>How deep the writer is in nested objects (the serializer is used under a lock).</summary>
        internal static int depth;

        /// <summary>Set while writing: null values are then written as the engine writes them.</summary>
        internal static bool writing;

        static readonly Assembly engine = typeof(Object).Assembly;

        static bool IsEngineBase(Type t) =>
            t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject);

        static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

        static bool IsSystem(Type t) => t.Assembly == typeof(object).Assembly || (t.Assembly.GetName().Name ?? "").StartsWith("System", StringComparison.Ordinal);

        /// <summary>A class or struct serialized by value: the engine's own value types, or [Serializable] ones.</summary>
        internal static bool IsSerializableObject(Type t) =>
            !t.IsAbstract && !t.IsInterface && !t.IsGenericTypeDefinition && !t.IsPrimitive && !t.IsEnum && !t.IsArray && !t.IsPointer
            && t != typeof(string) && t != typeof(object) && !typeof(Delegate).IsAssignableFrom(t) && !typeof(Object).IsAssignableFrom(t)
            && Nullable.GetUnderlyingType(t) == null && !IsSystem(t)
            && (t.Assembly == engine || t.IsSerializable);

        static bool IsSerializableType(Type t)
        {
            if (t == typeof(string) || (t.IsPrimitive && t != typeof(IntPtr) && t != typeof(UIntPtr)) || t.IsEnum) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && IsElement(t.GetElementType());
            if (IsList(t)) return IsElement(t.GetGenericArguments()[0]);
            return IsSerializableObject(t);
        }

        static bool IsElement(Type e) => !e.IsArray && !IsList(e) && IsSerializableType(e);

        static bool IsSerializedField(FieldInfo f) =>
            !f.IsStatic && !f.IsInitOnly && !f.IsLiteral && !f.IsNotSerialized
            && (f.IsPublic || f.IsDefined(typeof(SerializeField), true) || f.IsDefined(typeof(SerializeReference), true))
            && IsSerializableType(f.FieldType);

        static string SerializedName(FieldInfo f) => f.GetCustomAttribute<SerializedNameAttribute>()?.name ?? f.Name;

        protected override JsonContract CreateContract(Type objectType)
        {
            if (IsSerializableObject(objectType) || typeof(Object).IsAssignableFrom(objectType) || (!IsSystem(objectType) && !objectType.IsPrimitive && !objectType.IsEnum && !objectType.IsArray && objectType != typeof(string) && !typeof(System.Collections.IEnumerable).IsAssignableFrom(objectType)))
            {
                JsonObjectContract contract = CreateObjectContract(objectType);
                contract.OnSerializingCallbacks.Add((o, context) => depth++);
                contract.OnSerializedCallbacks.Add((o, context) => depth--);
                if (objectType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null && !objectType.IsValueType)
                {
                    contract.DefaultCreator = () => RuntimeHelpers.GetUninitializedObject(objectType);
                    contract.DefaultCreatorNonPublic = false;
                }
                contract.OverrideCreator = null;
                contract.CreatorParameters.Clear();
                return contract;
            }
            return base.CreateContract(objectType);
        }

        /// <summary>The serialized fields, base class first; no properties.</summary>
        protected override List<MemberInfo> GetSerializableMembers(Type objectType)
        {
            var chain = new List<Type>();
            for (Type t = objectType; t != null && t != typeof(object) && t != typeof(ValueType) && !IsEngineBase(t); t = t.BaseType) chain.Add(t);
            chain.Reverse();
            var names = new HashSet<string>();
            var result = new List<MemberInfo>();
            foreach (Type t in chain)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).OrderBy(f => f.MetadataToken))
                    if (IsSerializedField(f) && names.Add(SerializedName(f))) result.Add(f);
            return result;
        }

        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            JsonProperty property = base.CreateProperty(member, memberSerialization);
            var field = (FieldInfo)member;
            Type type = field.FieldType;
            property.PropertyName = SerializedName(field);
            property.Readable = true;
            property.Writable = true;
            property.Ignored = false;
            property.ShouldSerialize = null;
            property.ShouldDeserialize = null;
            property.NullValueHandling = NullValueHandling.Include;
            property.DefaultValueHandling = DefaultValueHandling.Include;
            property.ValueProvider = new EngineValueProvider(field);

            if (typeof(Object).IsAssignableFrom(type)) property.Converter = ObjectReferenceConverter.Instance;
            Type element = type.IsArray ? type.GetElementType() : IsList(type) ? type.GetGenericArguments()[0] : null;
            if (element != null && typeof(Object).IsAssignableFrom(element)) property.ItemConverter = ObjectReferenceConverter.Instance;
            if (IsSerializableObject(type))
            {
                // Nested objects are overwritten in place, as the engine does; deeper than the limit they are left out.
                property.ObjectCreationHandling = type.IsValueType ? ObjectCreationHandling.Replace : ObjectCreationHandling.Reuse;
                property.ShouldSerialize = _ => depth < MaxDepth;
            }
            else property.ObjectCreationHandling = ObjectCreationHandling.Replace;
            return property;
        }

        /// <summary>Reads and writes the field by reflection (boxed structs too); a null value is written as the engine
        /// writes it: "" for a string, empty for a collection, a new instance for a serializable class, instanceID 0
        /// for an object reference.</summary>
        sealed class EngineValueProvider : IValueProvider
        {
            readonly FieldInfo field;

            public EngineValueProvider(FieldInfo field) { this.field = field; }

            public void SetValue(object target, object value) => field.SetValue(target, value);

            public object GetValue(object target)
            {
                object value = field.GetValue(target);
                if (!writing) return value;
                if (value is Object o && o == null) value = null;
                if (value != null) return value;
                Type t = field.FieldType;
                if (t == typeof(string)) return "";
                if (typeof(Object).IsAssignableFrom(t)) return ObjectReferenceConverter.NullReference;
                if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
                if (IsList(t)) return Activator.CreateInstance(t);
                if (IsSerializableObject(t) && depth < MaxDepth)
                {
                    ConstructorInfo ctor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                    return ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(t);
                }
                return null;
            }
        }
    }

    /// <summary>Writes an object reference as {"instanceID": n} and reads it back to the live object with that id.</summary>
    internal sealed class ObjectReferenceConverter : JsonConverter
    {
        internal static readonly ObjectReferenceConverter Instance = new ObjectReferenceConverter();
        internal static readonly object NullReference = new object();
        static readonly Dictionary<int, WeakReference<Object>> written = new Dictionary<int, WeakReference<Object>>();

        public override bool CanConvert(Type objectType) => typeof(Object).IsAssignableFrom(objectType);

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            int id = 0;
            if (value is Object o && o != null)
            {
                id = o.GetInstanceID();
                written[id] = new WeakReference<Object>(o);
            }
            writer.WriteStartObject();
            writer.WritePropertyName("instanceID");
            writer.WriteValue(id);
            writer.WriteEndObject();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JToken token = JToken.Load(reader);
            if (!(token is JObject obj) || !(obj["instanceID"] is JValue idValue) || idValue.Type != JTokenType.Integer) return null;
            int id = idValue.Value<int>();
            if (id == 0) return null;
            Object found = null;
            if (written.TryGetValue(id, out WeakReference<Object> weak) && weak.TryGetTarget(out Object target) && target != null) found = target;
            if (found == null) found = Object.FindObjectsOfType(typeof(Object), true).FirstOrDefault(x => x.GetInstanceID() == id);
            return found != null && objectType.IsInstanceOfType(found) ? found : null;
        }
    }
}
