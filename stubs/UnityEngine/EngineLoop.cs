// Stand-in for the Unity engine: the frame loop (the stand-in's own API, not Unity's), messages by name,
// Time, Input, Screen, Application and Debug.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine;

/// <summary>The stand-in's frame loop, driven by the host and the tests.</summary>
public static class EngineLoop
{
    static Vector3? pendingMouse;
    static readonly HashSet<KeyCode> pendingKeys = new();

    public static string ResourcesPath = Path.Combine(AppContext.BaseDirectory, "Resources");
    public static string PersistentDataPath = Path.Combine(Path.GetTempPath(), "DQ2");

    /// <summary>A snapshot of the live root GameObjects, in creation order.</summary>
    public static IReadOnlyList<GameObject> Roots => GameObject.roots.ToArray();

    /// <summary>Mouse button 0 goes down at this screen point for the next RunFrame only.</summary>
    public static void PressMouse(Vector3 screenPosition) => pendingMouse = screenPosition;

    /// <summary>The key is held for the next RunFrame only.</summary>
    public static void HoldKey(KeyCode key) => pendingKeys.Add(key);

    /// <summary>One frame: time advances, the frame's input becomes current, Start for new behaviours, Update for
    /// active and enabled ones in hierarchy order, then the coroutines; then the input is cleared.</summary>
    public static void RunFrame(float dt)
    {
        Time.time += dt;
        Time.deltaTime = dt;
        Time.frameCount++;
        Input.mouseDown = pendingMouse.HasValue;
        Input.mousePosition = pendingMouse ?? Vector3.zero;
        Input.keys.UnionWith(pendingKeys);
        pendingMouse = null;
        pendingKeys.Clear();
        try
        {
            var behaviours = new List<Behaviour>();
            foreach (var root in GameObject.roots.ToArray()) CollectLive(root, behaviours);
            foreach (var b in behaviours)
                if (!b.started && b.ActiveAndEnabled) { b.started = true; Messages.Send(b, "Start"); }
            foreach (var b in behaviours)
                if (b.started && b.ActiveAndEnabled) Messages.Send(b, "Update");
            Coroutine.RunAll();
        }
        finally
        {
            Input.mouseDown = false;
            Input.mousePosition = Vector3.zero;
            Input.keys.Clear();
        }
    }

    static void CollectLive(GameObject go, List<Behaviour> list)
    {
        if (!go.notified) return;
        foreach (var c in go.components) if (c is Behaviour b && b.enabled) list.Add(b);
        foreach (var child in go.transform.children) CollectLive(child.go, list);
    }

    /// <summary>Destroys every live object, stops coroutines, sets time and frame count to 0, clears input, resource
    /// caches and the screen size, so each test starts fresh.</summary>
    public static void Reset()
    {
        foreach (var root in GameObject.roots.ToArray()) Object.Destroy(root);
        GameObject.roots.Clear();
        Coroutine.Clear();
        Time.time = Time.deltaTime = 0f;
        Time.frameCount = 0;
        pendingMouse = null;
        pendingKeys.Clear();
        Input.mouseDown = false;
        Input.mousePosition = Vector3.zero;
        Input.keys.Clear();
        Resources.ClearCache();
        Screen.SetResolution(170, 300, false);
    }
}

/// <summary>Unity's messages: parameterless methods called by name, at any access level, declared on the runtime type
/// or a base. Exceptions are logged and do not stop the caller.</summary>
internal static class Messages
{
    static readonly Dictionary<(Type, string), MethodInfo> cache = new();

    /// <summary>The method of that name taking no parameter, or the one parameter of type arg.</summary>
    internal static MethodInfo Find(Type type, string name, Type arg = null)
    {
        string key = arg == null ? name : name + "(" + arg.FullName;
        if (cache.TryGetValue((type, key), out var m)) return m;
        for (var t = type; m == null && t != null && t != typeof(object); t = t.BaseType)
            m = t.GetMethod(name, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, arg == null ? Type.EmptyTypes : new[] { arg }, null);
        return cache[(type, key)] = m;
    }

    internal static bool Send(object target, string name, object value = null)
    {
        var m = Find(target.GetType(), name, value?.GetType());
        if (m == null) return false;
        try { m.Invoke(target, value == null ? null : new[] { value }); }
        catch (TargetInvocationException e) { LogException(e.InnerException ?? e); }
        catch (Exception e) { LogException(e); }
        return true;
    }

    internal static void LogException(Exception e) => Debug.LogError($"{e.GetType().FullName}: {e.Message}\n{e.StackTrace}");
}

public static class Time
{
    public static float time { get; internal set; }
    public static float deltaTime { get; internal set; }
    public static int frameCount { get; internal set; }
}

public static class Input
{
    internal static bool mouseDown;
    internal static readonly HashSet<KeyCode> keys = new();

    public static Vector3 mousePosition { get; internal set; }
    public static bool GetMouseButtonDown(int button) => button == 0 && mouseDown;
    public static bool GetMouseButton(int button) => button == 0 && mouseDown;
    public static bool GetKey(KeyCode key) => keys.Contains(key);
    public static bool GetKeyDown(KeyCode key) => keys.Contains(key);
}

public static class Screen
{
    public static int width { get; private set; } = 170;
    public static int height { get; private set; } = 300;

    public static void SetResolution(int width, int height, bool fullscreen)
    {
        Screen.width = width;
        Screen.height = height;
    }
}

public static class Application
{
    /// <summary>EngineLoop.PersistentDataPath, created if missing.</summary>
    public static string persistentDataPath
    {
        get { Directory.CreateDirectory(EngineLoop.PersistentDataPath); return EngineLoop.PersistentDataPath; }
    }
}

/// <summary>Prints each message as one line to Console.Out as it comes.</summary>
public static class Debug
{
    public static void Log(object message) => Console.Out.WriteLine(Text(message));
    public static void LogWarning(object message) => Console.Out.WriteLine("Warning: " + Text(message));
    public static void LogError(object message) => Console.Out.WriteLine("Error: " + Text(message));
    static string Text(object message) => message?.ToString() ?? "Null";
}
