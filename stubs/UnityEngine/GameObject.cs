// Stand-in for the Unity engine: GameObject and Transform, the scene hierarchy and its activation messages.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine;

/// <summary>
/// Keeps the scene hierarchy and sends Awake, OnEnable, OnDisable and OnDestroy at once, as objects
/// are added, activated, reparented or destroyed. Unity throws MissingReferenceException when
/// members of a destroyed GameObject are used. This stub lets them run: SetActive only sets the
/// flag, and GetComponent still returns the destroyed components.
/// </summary>
public sealed class GameObject : Object
{
    internal static readonly List<GameObject> roots = new();
    internal static int building;
    internal readonly List<Component> components = new();
    internal readonly bool isAsset;
    internal PrefabNode prefabNode;   // set on loaded prefab assets: Instantiate builds from it
    internal bool notified;           // the activeInHierarchy its components were last told about
    bool dying;
    bool _activeSelf = true;

    public Transform transform { get; }

    public GameObject() : this("New Game Object") { }
    public GameObject(string name) : this(name, false) { }

    internal GameObject(string name, bool asset)
    {
        this.name = name;
        isAsset = asset;
        transform = new Transform { go = this };
        components.Add(transform);
        notified = !asset && building == 0;
        if (!asset) roots.Add(this);
    }

    public bool activeSelf => _activeSelf;
    public bool activeInHierarchy => _activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

    public void SetActive(bool value)
    {
        if (_activeSelf == value) return;
        _activeSelf = value;
        Refresh(this);
    }

    public T GetComponent<T>()
    {
        foreach (var c in components) if (c is T t) return t;
        return default;
    }

    public T GetComponentInChildren<T>(bool includeInactive = false)
    {
        var all = GetComponentsInChildren<T>(includeInactive);
        return all.Length > 0 ? all[0] : default;
    }

    /// <summary>Components of type T on this object and its descendants, depth first in sibling order.</summary>
    public T[] GetComponentsInChildren<T>(bool includeInactive = false)
    {
        var list = new List<T>();
        Collect(this, includeInactive, list);
        return list.ToArray();
    }

    static void Collect<T>(GameObject go, bool includeInactive, List<T> list)
    {
        if (!includeInactive && !go.activeInHierarchy) return;
        foreach (var c in go.components) if (c is T t) list.Add(t);
        foreach (var child in go.transform.children) Collect(child.go, includeInactive, list);
    }

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

    public Component AddComponent(Type componentType)
    {
        if (!typeof(Component).IsAssignableFrom(componentType) || componentType == typeof(Transform) || componentType.IsAbstract)
            throw new ArgumentException($"Cannot add component of type {componentType.Name} to {name}.");
        var c = (Component)Activator.CreateInstance(componentType, true);
        c.go = this;
        components.Add(c);
        if (notified) Wake(c);
        return c;
    }

    /// <summary>Calls the named method, parameterless or taking the value, on every component of this object that has one.</summary>
    public void SendMessage(string methodName, object value = null)
    {
        foreach (var c in components.ToArray()) if (!c.destroyed) Messages.Send(c, methodName, value);
    }

    static void Wake(Component c)
    {
        if (!c.awoken) { c.awoken = true; Messages.Send(c, "Awake"); }
        if (c is Behaviour b && b.enabled && c.go.notified && !c.destroyed) Messages.Send(c, "OnEnable");
    }

    static void Sleep(Component c)
    {
        if (c is Behaviour b && b.enabled && c.awoken) Messages.Send(c, "OnDisable");
        if (c is MonoBehaviour m) Coroutine.StopAll(m);
    }

    /// <summary>Tells the components of go and its descendants about activation changes: Awake (once) and OnEnable on
    /// becoming active in the hierarchy, OnDisable (and coroutines stopped) on becoming inactive.</summary>
    internal static void Refresh(GameObject go)
    {
        if (go.isAsset || go.destroyed || go.dying || building > 0) return;
        var parent = go.transform.parent;
        bool now = go._activeSelf && (parent == null || parent.go.notified);
        if (now != go.notified)
        {
            go.notified = now;
            foreach (var c in go.components.ToArray())
            {
                if (go.notified != now) break;
                if (c.destroyed) continue;
                if (now) Wake(c); else Sleep(c);
            }
        }
        foreach (var child in go.transform.children.ToArray()) Refresh(child.go);
    }

    internal void RemoveComponent(Component c)
    {
        if (notified) Sleep(c);
        if (c.awoken) Messages.Send(c, "OnDestroy");
        components.Remove(c);
        c.destroyed = true;
    }

    internal void DestroyTree()
    {
        if (dying) return;
        var all = new List<GameObject>();
        void Walk(GameObject g) { g.dying = true; all.Add(g); foreach (var t in g.transform.children) Walk(t.go); }
        Walk(this);
        foreach (var g in all)
        {
            bool was = g.notified;
            g.notified = false;
            foreach (var c in g.components.ToArray()) if (was) Sleep(c); else if (c is MonoBehaviour m) Coroutine.StopAll(m);
        }
        foreach (var g in all)
            foreach (var c in g.components.ToArray()) if (c.awoken) Messages.Send(c, "OnDestroy");
        transform.Detach();
        foreach (var g in all)
        {
            g.destroyed = true;
            foreach (var c in g.components) c.destroyed = true;
        }
    }
}

public sealed class Transform : Component, IEnumerable
{
    internal readonly List<Transform> children = new();
    Transform _parent;
    [SerializeField] Vector3 m_LocalPosition;

    public Transform parent { get => _parent; set => SetParent(value, true); }
    public int childCount => children.Count;
    public Transform GetChild(int index) => children[index];

    public Vector3 localPosition { get => m_LocalPosition; set => m_LocalPosition = value; }

    /// <summary>World position: the parents' local positions added up (no rotation or scale here).</summary>
    public Vector3 position
    {
        get => _parent == null ? m_LocalPosition : _parent.position + m_LocalPosition;
        set => m_LocalPosition = _parent == null ? value : value - _parent.position;
    }

    public void SetParent(Transform parent, bool worldPositionStays = true)
    {
        if (parent == _parent) return;
        for (var t = parent; t != null; t = t._parent)
            if (t == this) { Debug.LogError($"Cannot make {name} a child of its own descendant {parent.name}."); return; }
        Vector3 world = position;
        Detach();
        _parent = parent;
        if (parent != null) parent.children.Add(this);
        else if (!go.isAsset && !go.destroyed) GameObject.roots.Add(go);
        if (worldPositionStays) position = world;
        GameObject.Refresh(go);
    }

    internal void Detach()
    {
        if (_parent != null) _parent.children.Remove(this); else GameObject.roots.Remove(go);
        _parent = null;
    }

    List<Transform> Siblings => _parent?.children ?? (go.isAsset ? new List<Transform> { this } : GameObject.roots.ConvertAll(g => g.transform));

    public int GetSiblingIndex() => Siblings.IndexOf(this);

    public void SetSiblingIndex(int index)
    {
        if (_parent == null)
        {
            if (go.isAsset) return;
            GameObject.roots.Remove(go);
            GameObject.roots.Insert(Math.Clamp(index, 0, GameObject.roots.Count), go);
            return;
        }
        _parent.children.Remove(this);
        _parent.children.Insert(Math.Clamp(index, 0, _parent.children.Count), this);
    }

    public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

    /// <summary>A direct child by name, or a descendant by a "a/b" path; inactive ones included.</summary>
    public Transform Find(string n)
    {
        Transform t = this;
        foreach (var part in n.Split('/'))
        {
            Transform next = null;
            foreach (var c in t.children) if (c.go.name == part) { next = c; break; }
            if (next == null) return null;
            t = next;
        }
        return t;
    }

    /// <summary>Enumerates a snapshot of the children, so they can be destroyed or moved while enumerating.</summary>
    public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
}
