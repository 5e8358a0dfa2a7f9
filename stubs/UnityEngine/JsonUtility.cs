// Stand-in for the Unity engine: JsonUtility with the engine's serialization rules (fields, not
// properties: public ones and [SerializeField] private ones; nested [Serializable] types, List<T>
// and arrays; enums as numbers; no dictionaries; fields missing from the JSON keep their defaults).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace UnityEngine
{
    /// <summary>Converts objects to and from JSON the way the engine's serializer does.</summary>
    public static class JsonUtility
    {
        const int MaxDepth = 10;

        /// <summary>The JSON of <paramref name="obj"/>'s serialized fields (4-space indents when
        /// <paramref name="prettyPrint"/>); "" for null.</summary>
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            Type type = obj.GetType();
            if (!IsComposite(type, topLevel: true)) return "{}";
            var options = new JsonWriterOptions
            {
                Indented = prettyPrint,
                IndentSize = 4,
                Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
                SkipValidation = true,
            };
            using var stream = new MemoryStream();
            using (var writer = new Utf8JsonWriter(stream, options))
                WriteObject(writer, obj, type, 0);
            return Encoding.UTF8.GetString(stream.ToArray());
        }

        /// <summary>A new <typeparamref name="T"/> (made with its constructor, so its defaults stay
        /// where the JSON says nothing) with the JSON's fields; default for an empty string.</summary>
        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrWhiteSpace(json)) return default;
            Type type = typeof(T);
            if (typeof(Object).IsAssignableFrom(type))
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            if (!IsComposite(type, topLevel: true))
                throw new ArgumentException("JSON must represent an object type.");
            JsonObject root = ParseObject(json);
            object result = NewInstance(type);
            ReadObject(root, ref result, type, 0);
            return (T)result;
        }

        // ---- which types and fields are serialized

        static readonly Assembly s_CoreLib = typeof(object).Assembly;
        static readonly Assembly s_Engine = typeof(JsonUtility).Assembly;

        /// <summary>A class or struct written as a JSON object: the top-level object may be any
        /// plain class or struct; a nested one must be [Serializable] (the engine's own value types,
        /// Vector2, Color..., count as serializable).</summary>
        static bool IsComposite(Type t, bool topLevel)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || t.IsArray) return false;
            if (t.IsAbstract || t.IsInterface || t.IsPointer || typeof(Delegate).IsAssignableFrom(t)) return false;
            if (t.Assembly == s_CoreLib) return false;               // DateTime, Dictionary<,>, List<> ...
            if (typeof(Object).IsAssignableFrom(t)) return topLevel; // engine objects: only as the top level
            if (topLevel) return true;
            if (t.IsValueType && t.Assembly == s_Engine && t.Namespace == "UnityEngine") return true;
            return t.IsDefined(typeof(SerializableAttribute), false);
        }

        static bool IsList(Type t, out Type element)
        {
            element = null;
            if (t.IsArray && t.GetArrayRank() == 1) element = t.GetElementType();
            else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) element = t.GetGenericArguments()[0];
            if (element == null) return false;
            // no lists of lists
            return IsScalar(element) || IsComposite(element, topLevel: false);
        }

        static bool IsScalar(Type t) =>
            t == typeof(string) || t.IsEnum || t == typeof(bool) || t == typeof(char)
            || t == typeof(int) || t == typeof(uint) || t == typeof(long) || t == typeof(ulong)
            || t == typeof(short) || t == typeof(ushort) || t == typeof(byte) || t == typeof(sbyte)
            || t == typeof(float) || t == typeof(double);

        static bool IsSerializedType(Type t) => IsScalar(t) || IsList(t, out _) || IsComposite(t, topLevel: false);

        static readonly Dictionary<Type, List<FieldInfo>> s_Fields = new Dictionary<Type, List<FieldInfo>>();

        /// <summary>The serialized fields, base classes' first: public ones and [SerializeField]
        /// private ones; not static, const, readonly or [NonSerialized]; not properties.</summary>
        static List<FieldInfo> SerializedFields(Type type)
        {
            if (s_Fields.TryGetValue(type, out var cached)) return cached;
            var chain = new List<Type>();
            for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
            {
                // the stand-in's own base classes (MonoBehaviour, Object...) hold nothing to write
                if (t.Assembly == s_Engine && !(t.IsValueType && t == type)) break;
                chain.Insert(0, t);
            }
            var fields = new List<FieldInfo>();
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            foreach (Type t in chain)
                foreach (FieldInfo f in t.GetFields(flags))
                {
                    if (f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                    if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) continue;
                    if (!IsSerializedType(f.FieldType)) continue;
                    fields.Add(f);
                }
            s_Fields[type] = fields;
            return fields;
        }

        static object NewInstance(Type type)
        {
            if (type.IsValueType) return Activator.CreateInstance(type);
            try { return Activator.CreateInstance(type, nonPublic: true); }
            catch (MissingMethodException) { return RuntimeHelpers.GetUninitializedObject(type); }
        }

        // ---- writing

        static void WriteObject(Utf8JsonWriter w, object obj, Type type, int depth)
        {
            w.WriteStartObject();
            if (depth <= MaxDepth)
            {
                foreach (FieldInfo f in SerializedFields(type))
                {
                    w.WritePropertyName(f.Name);
                    WriteValue(w, f.GetValue(obj), f.FieldType, depth);
                }
            }
            w.WriteEndObject();
        }

        static void WriteValue(Utf8JsonWriter w, object value, Type type, int depth)
        {
            if (type == typeof(string)) { w.WriteStringValue((string)value ?? ""); return; }
            if (type.IsEnum) { w.WriteNumberValue(Convert.ToInt64(value, CultureInfo.InvariantCulture)); return; }
            if (type == typeof(bool)) { w.WriteBooleanValue((bool)value); return; }
            if (type == typeof(char)) { w.WriteNumberValue((int)(char)value); return; }
            if (type == typeof(float)) { w.WriteRawValue(FormatReal(((float)value).ToString("R", CultureInfo.InvariantCulture)), skipInputValidation: true); return; }
            if (type == typeof(double)) { w.WriteRawValue(FormatReal(((double)value).ToString("R", CultureInfo.InvariantCulture)), skipInputValidation: true); return; }
            if (type == typeof(ulong)) { w.WriteNumberValue((ulong)value); return; }
            if (IsScalar(type)) { w.WriteNumberValue(Convert.ToInt64(value, CultureInfo.InvariantCulture)); return; }
            if (IsList(type, out Type element))
            {
                w.WriteStartArray();
                if (value is IList list)
                    foreach (object item in list)
                        WriteValue(w, item, element, depth);
                w.WriteEndArray();
                return;
            }
            // a nested object: never null in the engine's serializer, a missing one is written with its defaults
            WriteObject(w, value ?? NewInstance(type), type, depth + 1);
        }

        /// <summary>Whole numbers keep a ".0" as the engine writes them (1.0, not 1).</summary>
        static string FormatReal(string s)
        {
            if (s.IndexOf('.') >= 0 || s.IndexOf('E') >= 0 || s.IndexOf('e') >= 0) return s;
            if (s == "NaN" || s.EndsWith("Infinity", StringComparison.Ordinal)) return s;
            return s + ".0";
        }

        // ---- reading

        static JsonObject ParseObject(string json)
        {
            JsonNode root;
            try
            {
                root = JsonNode.Parse(json, documentOptions: new JsonDocumentOptions
                {
                    AllowTrailingCommas = true,
                    CommentHandling = JsonCommentHandling.Skip,
                });
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
            if (root is JsonObject obj) return obj;
            throw new ArgumentException("JSON must represent an object type.");
        }

        static void ReadObject(JsonObject json, ref object target, Type type, int depth)
        {
            if (depth > MaxDepth) return;
            foreach (FieldInfo f in SerializedFields(type))
            {
                if (!json.TryGetPropertyValue(f.Name, out JsonNode node)) continue; // missing: keeps its default
                if (ReadValue(node, f.FieldType, f.GetValue(target), depth, out object value))
                    f.SetValue(target, value); // on a boxed struct this changes the box, which the caller unboxes
            }
        }

        /// <summary>The value of <paramref name="node"/> as <paramref name="type"/>; false (the
        /// field keeps its value) when the JSON holds something of another kind.</summary>
        static bool ReadValue(JsonNode node, Type type, object current, int depth, out object value)
        {
            value = null;
            if (node == null)
            {
                // null: a string becomes "", anything else keeps its value
                if (type == typeof(string)) { value = ""; return true; }
                return false;
            }
            if (IsList(type, out Type element))
            {
                if (node is not JsonArray array) return false;
                var items = new List<object>();
                foreach (JsonNode item in array)
                    items.Add(ReadValue(item, element, null, depth, out object v) ? v : Default(element));
                if (type.IsArray)
                {
                    Array result = Array.CreateInstance(element, items.Count);
                    for (int i = 0; i < items.Count; i++) result.SetValue(items[i], i);
                    value = result;
                }
                else
                {
                    var result = (IList)Activator.CreateInstance(type);
                    foreach (object item in items) result.Add(item);
                    value = result;
                }
                return true;
            }
            if (IsComposite(type, topLevel: false))
            {
                if (node is not JsonObject obj) return false;
                object target = current ?? NewInstance(type);
                ReadObject(obj, ref target, type, depth + 1);
                value = target;
                return true;
            }
            if (node is not JsonValue scalar) return false;
            return ReadScalar(scalar, type, out value);
        }

        static bool ReadScalar(JsonValue v, Type type, out object value)
        {
            value = null;
            JsonValueKind kind = v.GetValueKind();
            if (type == typeof(string))
            {
                if (kind == JsonValueKind.String) { value = v.GetValue<string>(); return true; }
                if (kind == JsonValueKind.Number) { value = v.ToJsonString(); return true; }
                return false;
            }
            if (type == typeof(bool))
            {
                if (kind == JsonValueKind.True || kind == JsonValueKind.False) { value = kind == JsonValueKind.True; return true; }
                if (kind == JsonValueKind.Number) { value = v.GetValue<double>() != 0; return true; }
                return false;
            }
            if (kind != JsonValueKind.Number) return false;
            if (type == typeof(float)) { value = (float)v.GetValue<double>(); return true; }
            if (type == typeof(double)) { value = v.GetValue<double>(); return true; }
            // whole-number types (and enums, written as their numbers)
            long whole = v.TryGetValue(out long l) ? l : (long)v.GetValue<double>();
            if (type.IsEnum) { value = Enum.ToObject(type, whole); return true; }
            if (type == typeof(char)) { value = (char)whole; return true; }
            if (type == typeof(ulong)) { value = v.TryGetValue(out ulong u) ? u : (ulong)whole; return true; }
            try { value = Convert.ChangeType(whole, type, CultureInfo.InvariantCulture); }
            catch (OverflowException) { return false; }
            return true;
        }

        /// <summary>An unreadable list item: the engine's defaults ("" for a string, a new object for a class).</summary>
        static object Default(Type t) =>
            t.IsValueType ? Activator.CreateInstance(t) : (t == typeof(string) ? "" : (IsComposite(t, topLevel: false) ? NewInstance(t) : null));
    }
}
