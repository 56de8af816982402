// Stand-in for the Unity engine: JsonUtility, handing on to System.Text.Json with Unity's field rules.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine;

/// <summary>Serializes public instance fields and [SerializeField] non-public ones (inherited too); never properties,
/// static, const, readonly or [NonSerialized] fields, nor fields that cannot be expressed in JSON (components,
/// GameObjects, delegates, interfaces, object). Enums as numbers.</summary>
public static class JsonUtility
{
    /// <summary>
    /// Picks each type's serialized fields once, caches them, and hands reading and writing to
    /// System.Text.Json through the UseFields hook. Unity leaves out Dictionary fields and fields
    /// whose class lacks [Serializable], but this stub writes and reads both.
    /// </summary>
    static readonly Dictionary<Type, Dictionary<string, FieldInfo>> fieldCache = new();

    static readonly JsonSerializerOptions options = new()
    {
        TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { UseFields } },
        NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals,
        AllowTrailingCommas = true,
        ReadCommentHandling = JsonCommentHandling.Skip,
    };

    static readonly JsonSerializerOptions pretty = new(options) { WriteIndented = true };

    public static string ToJson(object obj, bool prettyPrint = false) =>
        obj == null ? "" : JsonSerializer.Serialize(obj, obj.GetType(), prettyPrint ? pretty : options);

    public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

    /// <summary>
    /// Any JSON value is read here, including a top-level array or number, while Unity's FromJson
    /// requires the JSON to be an object.
    /// </summary>
    public static object FromJson(string json, Type type) => JsonSerializer.Deserialize(json, type, options);

    /// <summary>Sets the fields named in the JSON on an existing object; the others keep their values.</summary>
    public static void FromJsonOverwrite(string json, object objectToOverwrite)
    {
        var fields = Fields(objectToOverwrite.GetType());
        using var doc = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip });
        foreach (var p in doc.RootElement.EnumerateObject())
            if (fields.TryGetValue(p.Name, out var f)) f.SetValue(objectToOverwrite, p.Value.Deserialize(f.FieldType, options));
    }

    static void UseFields(JsonTypeInfo info)
    {
        if (info.Kind != JsonTypeInfoKind.Object) return;
        info.Properties.Clear();
        foreach (var f in Fields(info.Type).Values)
        {
            var p = info.CreateJsonPropertyInfo(f.FieldType, f.Name);
            p.Get = f.GetValue;
            p.Set = f.SetValue;
            info.Properties.Add(p);
        }
        if (info.CreateObject == null && !info.Type.IsValueType && !info.Type.IsAbstract && info.Type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null)
            info.CreateObject = () => Activator.CreateInstance(info.Type, true);
    }

    internal static Dictionary<string, FieldInfo> Fields(Type type)
    {
        lock (fieldCache)
        {
            if (fieldCache.TryGetValue(type, out var found)) return found;
            var chain = new List<Type>();
            for (var t = type; t != null && t != typeof(object); t = t.BaseType) chain.Insert(0, t);
            var fields = new Dictionary<string, FieldInfo>();
            foreach (var t in chain)
                foreach (var f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsDefined(typeof(NonSerializedAttribute)) && !f.IsInitOnly && !Unserializable(f.FieldType))
                        fields.TryAdd(f.Name, f);
            return fieldCache[type] = fields;
        }
    }

    static bool Unserializable(Type t)
    {
        if (t.IsArray) return Unserializable(t.GetElementType());
        if (t.IsGenericType && typeof(IEnumerable).IsAssignableFrom(t))
            return Array.Exists(t.GetGenericArguments(), Unserializable);
        return t == typeof(object) || t.IsPointer || t == typeof(IntPtr) || t.IsAbstract
            || typeof(Delegate).IsAssignableFrom(t) || typeof(MemberInfo).IsAssignableFrom(t)
            || typeof(Component).IsAssignableFrom(t) || t == typeof(GameObject) || typeof(YieldInstruction).IsAssignableFrom(t)
            || typeof(System.Threading.Tasks.Task).IsAssignableFrom(t);
    }
}
