// Stand-in for the Unity engine: Resources.Load from the Resources folder, and the plain prefab files it reads
// (one line per GameObject: "Name: Component Component{json}", two more spaces of indent for a child).
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine;

public static class Resources
{
    static readonly Dictionary<(string, Type), Object> cache = new();

    /// <summary>A GameObject prefab (or a component on its root) from "path.prefab", a TextAsset from "path.txt" or "path.json", any other
    /// type from "path.json"; null when the file is missing. The same asset is returned until EngineLoop.Reset.</summary>
    public static T Load<T>(string path) where T : Object
    {
        if (cache.TryGetValue((path, typeof(T)), out var found) && found) return found as T;
        string file = Path.Combine(EngineLoop.ResourcesPath, path);
        Object asset;
        if (typeof(T) == typeof(GameObject))
        {
            if (!File.Exists(file + ".prefab")) return null;
            asset = PrefabNode.Build(PrefabNode.Parse(file + ".prefab"), true, null);
        }
        else if (typeof(Component).IsAssignableFrom(typeof(T)))
        {
            asset = Load<GameObject>(path)?.GetComponent<T>();
            if (asset == null) return null;
        }
        else if (typeof(T) == typeof(TextAsset))
        {
            // As in Unity, a .json file is a text asset too.
            string textFile = File.Exists(file + ".txt") ? file + ".txt" : file + ".json";
            if (!File.Exists(textFile)) return null;
            asset = new TextAsset { text = File.ReadAllText(textFile) };
        }
        else
        {
            if (!File.Exists(file + ".json")) return null;
            asset = (Object)Activator.CreateInstance(typeof(T), true);
            JsonUtility.FromJsonOverwrite(File.ReadAllText(file + ".json"), asset);
        }
        if (asset is not GameObject and not Component) asset.name = Path.GetFileName(path);
        cache[(path, typeof(T))] = asset;
        return asset as T;
    }

    internal static void ClearCache() => cache.Clear();
}

/// <summary>One GameObject of a prefab: its name, components (type, JSON of fields) and children.</summary>
internal sealed class PrefabNode
{
    static readonly Dictionary<string, Type> types = new();
    static int scannedAssemblies;

    string name, where;
    bool active = true;
    readonly List<(Type type, string json, bool enabled)> components = new();
    readonly List<PrefabNode> children = new();

    internal static PrefabNode Parse(string file)
    {
        var lines = File.ReadAllLines(file);
        var stack = new List<PrefabNode>();
        for (int i = 0; i < lines.Length; i++)
        {
            string text = lines[i].Trim();
            if (text.Length == 0 || text[0] == '#') continue;
            string where = $"{file}:{i + 1}";
            int indent = lines[i].Length - lines[i].TrimStart().Length;
            if (indent % 2 != 0 || (stack.Count == 0 ? indent != 0 : indent == 0 || indent / 2 > stack.Count))
                throw new FormatException($"{where}: bad indent (the first line is the root; a child is indented two spaces more than its parent)");
            int depth = indent / 2;
            int colon = text.IndexOf(':');
            var node = new PrefabNode { name = (colon < 0 ? text : text[..colon]).Trim(), where = where };
            if (colon >= 0) node.ParseComponents(text[(colon + 1)..]);
            if (depth > 0)
            {
                stack.RemoveRange(depth, stack.Count - depth);
                stack[depth - 1].children.Add(node);
            }
            stack.Add(node);
        }
        if (stack.Count == 0) throw new FormatException($"{file}: empty prefab");
        return stack[0];
    }

    void ParseComponents(string s)
    {
        for (int i = 0; ;)
        {
            while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
            if (i >= s.Length) return;
            int start = i;
            while (i < s.Length && !char.IsWhiteSpace(s[i]) && s[i] != '{') i++;
            string typeName = s[start..i];
            // "GameObject{"m_IsActive":false}" is the GameObject's own serialized state, as in a Unity prefab.
            Type type = typeName == "GameObject" ? typeof(GameObject) : ResolveType(typeName);
            string json = null;
            if (i < s.Length && s[i] == '{')
            {
                start = i;
                i = SkipJsonObject(s, i);
                json = s[start..i];
                try { using var doc = JsonDocument.Parse(json); if (type == typeof(GameObject)) active = !doc.RootElement.TryGetProperty("m_IsActive", out var a) || a.GetBoolean(); }
                catch (JsonException e) { throw new FormatException($"{where}: bad JSON for {type.Name}: {e.Message}"); }
            }
            if (type != typeof(GameObject)) components.Add((type, json, true));
        }
    }

    int SkipJsonObject(string s, int i)
    {
        int depth = 0;
        bool inString = false;
        for (; i < s.Length; i++)
        {
            char c = s[i];
            if (inString) { if (c == '\\') i++; else if (c == '"') inString = false; }
            else if (c == '"') inString = true;
            else if (c == '{') depth++;
            else if (c == '}' && --depth == 0) return i + 1;
        }
        throw new FormatException($"{where}: unbalanced braces in the JSON");
    }

    /// <summary>A component type by its simple name, over the program's assemblies (UnityEngine, NGUI, the game's),
    /// loading the referenced ones that are not loaded yet.</summary>
    Type ResolveType(string typeName)
    {
        lock (types)
        {
            if (!types.ContainsKey(typeName) && AppDomain.CurrentDomain.GetAssemblies().Length != scannedAssemblies)
            {
                var seen = new HashSet<string>();
                var queue = new Queue<Assembly>(AppDomain.CurrentDomain.GetAssemblies());
                while (queue.Count > 0)
                {
                    var asm = queue.Dequeue();
                    string name = asm.GetName().Name;
                    if (!seen.Add(name) || name.StartsWith("System") || name.StartsWith("Microsoft") || name == "netstandard" || name == "mscorlib") continue;
                    foreach (var r in asm.GetReferencedAssemblies())
                        if (!seen.Contains(r.Name)) try { queue.Enqueue(Assembly.Load(r)); } catch (Exception) { }
                    Type[] all;
                    try { all = asm.GetTypes(); }
                    catch (ReflectionTypeLoadException e) { all = e.Types; }
                    foreach (var t in all)
                        if (t != null && !t.IsAbstract && typeof(Component).IsAssignableFrom(t)) types.TryAdd(t.Name, t);
                }
                scannedAssemblies = AppDomain.CurrentDomain.GetAssemblies().Length;
            }
            return types.TryGetValue(typeName, out var type) ? type : throw new FormatException($"{where}: unknown component type '{typeName}'");
        }
    }

    /// <summary>A new hierarchy from this node: live (in the scene, messages left to the caller) or an asset.</summary>
    internal static GameObject Build(PrefabNode node, bool asset, Transform parent)
    {
        GameObject.building++;
        try
        {
            var go = node.Make(asset);
            if (parent != null) go.transform.SetParent(parent, false);
            return go;
        }
        finally { GameObject.building--; }
    }

    GameObject Make(bool asset)
    {
        var go = new GameObject(name, asset);
        if (asset) go.prefabNode = this;
        go.SetActive(active);
        foreach (var (type, json, enabled) in components)
        {
            Component c = type == typeof(Transform) ? go.transform : go.AddComponent(type);
            try { if (json != null) JsonUtility.FromJsonOverwrite(json, c); }
            catch (Exception e) when (where != null) { throw new FormatException($"{where}: {type.Name}: {e.Message}", e); }
            if (!enabled && c is Behaviour b) b.enabled = false;
        }
        foreach (var child in children) child.Make(asset).transform.SetParent(go.transform, false);
        return go;
    }

    /// <summary>The node of a live GameObject, its components copied by their serialized fields.</summary>
    internal static PrefabNode FromLive(GameObject go)
    {
        var node = new PrefabNode { name = go.name, active = go.activeSelf };
        foreach (var c in go.components)
        {
            // Transform is enumerable (its children), so its one field is written by hand.
            string json = c is Transform t ? "{\"m_LocalPosition\":" + JsonUtility.ToJson(t.localPosition) + "}" : JsonUtility.ToJson(c);
            node.components.Add((c.GetType(), json, c is not Behaviour b || b.enabled));
        }
        foreach (var t in go.transform.children) node.children.Add(FromLive(t.gameObject));
        return node;
    }
}
