// Stand-in for the Unity engine: Object, Component, Behaviour, MonoBehaviour, ScriptableObject and the plain asset types.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine;

/// <summary>
/// Object lifetime, the MonoBehaviour message hooks and coroutine scheduling. Unity overloads ==
/// and != so that a destroyed Object compares equal to null. This stub does not, so only the bool
/// conversion notices destruction, and obj == null stays false for a destroyed object.
/// </summary>
public class Object
{
    string _name = "";
    internal bool destroyed;

    public virtual string name { get => _name; set => _name = value; }

    /// <summary>Unity's "exists" test: false for null and for destroyed objects.</summary>
    public static implicit operator bool(Object o) => o is not null && !o.destroyed;

    /// <summary>
    /// Destruction happens at once here, with OnDisable and OnDestroy sent before this returns.
    /// Unity defers destroying an Object to the end of the current frame, so code after this call
    /// sees it gone here but still present in Unity.
    /// </summary>
    public static void Destroy(Object obj)
    {
        if (!obj) return;
        switch (obj)
        {
            case GameObject go: go.DestroyTree(); break;
            case Transform: Debug.LogError("Destroying the Transform component is not allowed; destroy its GameObject."); break;
            case Component c: c.gameObject.RemoveComponent(c); break;
            default: obj.destroyed = true; break;
        }
    }

    public static GameObject Instantiate(GameObject original) => Instantiate(original, null);

    /// <summary>Builds a new live hierarchy like the original (from its prefab file for a loaded prefab), parents it with
    /// its local position kept, then sends Awake/OnEnable in hierarchy order if it ends up active.</summary>
    public static GameObject Instantiate(GameObject original, Transform parent)
    {
        if (!original) throw new ArgumentException("The Object you want to instantiate is null or destroyed.");
        PrefabNode spec = original.prefabNode ?? PrefabNode.FromLive(original);
        GameObject go = PrefabNode.Build(spec, false, parent);
        GameObject.Refresh(go);
        return go;
    }

    public override string ToString() => $"{name} ({GetType().Name})";
}

public class Component : Object
{
    internal GameObject go;
    internal bool awoken, started;

    public GameObject gameObject => go;
    public Transform transform => go?.transform;
    public override string name { get => go?.name; set { if (go != null) go.name = value; } }

    public T GetComponent<T>() => go.GetComponent<T>();
    public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
}

public class Behaviour : Component
{
    bool _enabled = true;

    public bool enabled
    {
        get => _enabled;
        set
        {
            if (_enabled == value) return;
            _enabled = value;
            if (go != null && go.notified && awoken && !destroyed) Messages.Send(this, value ? "OnEnable" : "OnDisable");
        }
    }

    internal bool ActiveAndEnabled => !destroyed && _enabled && go != null && go.notified;
}

public class MonoBehaviour : Behaviour
{
    /// <summary>Runs the routine up to its first yield at once; the frame loop resumes it after Update.</summary>
    public Coroutine StartCoroutine(IEnumerator routine)
    {
        if (routine == null) throw new ArgumentNullException(nameof(routine));
        if (!this || !gameObject.activeInHierarchy)
        {
            Debug.LogError($"Coroutine couldn't be started because the game object '{name}' is inactive!");
            return null;
        }
        return Coroutine.Start(this, routine);
    }

    public void StopCoroutine(Coroutine routine) { if (routine != null) routine.done = true; }

    public void StopAllCoroutines() => Coroutine.StopAll(this);
}

public class ScriptableObject : Object
{
    /// <summary>
    /// No Awake or OnEnable is sent here, though Unity's CreateInstance calls both on the new
    /// instance.
    /// </summary>
    public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true);
}

public class TextAsset : Object
{
    public string text { get; internal set; } = "";
    public override string ToString() => text;
}

public class RenderTexture : Object { }

public class AudioClip : Object
{
    /// <summary>A blank placeholder clip: only its name is kept.</summary>
    public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) => new AudioClip { name = name };
}

public class YieldInstruction { }

public sealed class WaitForSeconds : YieldInstruction
{
    internal readonly float seconds;
    public WaitForSeconds(float seconds) { this.seconds = seconds; }
}

public sealed class WaitUntil : YieldInstruction
{
    internal readonly Func<bool> predicate;
    public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
}

/// <summary>A running coroutine; yield it to wait until it has finished.</summary>
public sealed class Coroutine : YieldInstruction
{
    static readonly List<Coroutine> running = new();
    readonly MonoBehaviour owner;
    readonly IEnumerator routine;
    readonly List<Coroutine> waiters = new();
    internal bool done;
    object wait;
    float resumeAt;
    int frame = -1;

    Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; this.routine = routine; }

    internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
    {
        var co = new Coroutine(owner, routine);
        running.Add(co);
        co.Step();
        return co;
    }

    internal static void StopAll(MonoBehaviour owner)
    {
        foreach (var co in running) if (co.owner == owner) co.done = true;
    }

    internal static void Clear() { foreach (var co in running) co.done = true; running.Clear(); }

    /// <summary>Resumes, once per frame, every coroutine whose wait is over.</summary>
    internal static void RunAll()
    {
        foreach (var co in running.ToArray())
        {
            if (co.done || !co.owner) { co.done = true; continue; }
            if (co.frame == Time.frameCount || !co.Ready()) continue;
            co.Step();
        }
        running.RemoveAll(c => c.done);
    }

    bool Ready()
    {
        try
        {
            return wait switch
            {
                WaitForSeconds => Time.time >= resumeAt,
                WaitUntil u => u.predicate(),
                Coroutine c => c.done,
                _ => true,
            };
        }
        catch (Exception e) { Messages.LogException(e); done = true; return false; }
    }

    void Step()
    {
        while (!done)
        {
            frame = Time.frameCount;
            wait = null;
            try
            {
                if (!routine.MoveNext()) { Finish(); return; }
            }
            catch (Exception e) { Messages.LogException(e); Finish(); return; }
            object current = routine.Current;
            if (current is IEnumerator nested) current = Start(owner, nested);
            switch (current)
            {
                case WaitForSeconds w: wait = w; resumeAt = Time.time + w.seconds; return;
                case Coroutine c when c.done: continue;
                case Coroutine c: wait = c; c.waiters.Add(this); return;
                default: wait = current; return;
            }
        }
    }

    void Finish()
    {
        done = true;
        foreach (var w in waiters.ToArray()) if (!w.done && w.wait == this && w.owner) w.Step();
        waiters.Clear();
    }
}
