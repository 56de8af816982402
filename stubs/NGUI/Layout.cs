// Replacement for the NGUI UI library: layout and motion (UIGrid, UIScrollView, UIDragScrollView, UICenterOnChild,
// TweenPosition, TweenAlpha) and NGUIMath.
using System.Collections.Generic;
using UnityEngine;

public class UIGrid : MonoBehaviour
{
    public enum Arrangement { Horizontal, Vertical }

    public Arrangement arrangement;
    public float cellWidth = 200f, cellHeight = 200f;
    public int maxPerLine;
    public bool hideInactive = true;
    public UIWidget.Pivot pivot = UIWidget.Pivot.TopLeft;

    /// <summary>Lays the children (the active ones if hideInactive) out in cells in sibling order: Horizontal along x,
    /// wrapping to a new row after maxPerLine (when > 0); Vertical along -y, wrapping to a new column. The block is then
    /// moved so its pivot point sits at the grid's origin.</summary>
    public void Reposition()
    {
        var items = new List<Transform>();
        foreach (Transform child in transform)
            if (!hideInactive || child.gameObject.activeSelf) items.Add(child);
        if (items.Count == 0) return;
        int line = maxPerLine > 0 ? Mathf.Min(maxPerLine, items.Count) : items.Count;
        int lines = (items.Count + line - 1) / line;
        bool horizontal = arrangement == Arrangement.Horizontal;
        int cols = horizontal ? line : lines, rows = horizontal ? lines : line;
        float px = (int)pivot % 3 * 0.5f, py = (int)pivot / 3 * 0.5f;
        float dx = -px * (cols - 1) * cellWidth, dy = py * (rows - 1) * cellHeight;
        for (int i = 0; i < items.Count; i++)
        {
            int col = horizontal ? i % line : i / line, row = horizontal ? i / line : i % line;
            float z = items[i].localPosition.z;
            items[i].localPosition = new Vector3(col * cellWidth + dx, -row * cellHeight + dy, z);
        }
    }
}

public class UIScrollView : MonoBehaviour { }

/// <summary>Drags the content it sits on with the finger (NGUI's OnDrag); on OnDragEnd the content's UICenterOnChild
/// recentres.</summary>
public class UIDragScrollView : MonoBehaviour
{
    Vector2 dragged;

    void OnDrag(Vector2 delta)
    {
        if (GetComponent<UICenterOnChild>() == null) return;
        dragged += delta;
        transform.localPosition += new Vector3(delta.x, delta.y);
    }

    void OnDragEnd()
    {
        GetComponent<UICenterOnChild>()?.Recenter(dragged);
        dragged = Vector2.zero;
    }
}

public class UICenterOnChild : MonoBehaviour
{
    public delegate void OnCenterCallback(GameObject centeredObject);

    public OnCenterCallback onCenter;
    public float nextPageThreshold = 10f;
    public float springStrength = 8f;
    public GameObject centeredObject;

    /// <summary>Moves this transform (the content) at once so the target comes to the parent's position (the centre of
    /// the view), then calls onCenter with the target's GameObject.</summary>
    public virtual void CenterOn(Transform target)
    {
        if (target == null) return;
        Vector3 centre = transform.parent != null ? transform.parent.position : Vector3.zero;
        transform.position += centre - target.position;
        centeredObject = target.gameObject;
        onCenter?.Invoke(centeredObject);
    }

    /// <summary>After a horizontal drag: the next active child in the drag's direction when it went past
    /// nextPageThreshold, else the active child nearest the centre.</summary>
    public void Recenter(Vector2 dragged)
    {
        var children = new System.Collections.Generic.List<Transform>();
        foreach (Transform child in transform) if (child.gameObject.activeSelf) children.Add(child);
        if (children.Count == 0) return;
        int index = centeredObject ? children.IndexOf(centeredObject.transform) : -1;
        if (index >= 0 && Mathf.Abs(dragged.x) > nextPageThreshold)
            index = Mathf.Clamp(index + (dragged.x < 0 ? 1 : -1), 0, children.Count - 1);
        else
        {
            Vector3 centre = transform.parent != null ? transform.parent.position : Vector3.zero;
            index = 0;
            for (int i = 1; i < children.Count; i++)
                if (Mathf.Abs(children[i].position.x - centre.x) < Mathf.Abs(children[index].position.x - centre.x)) index = i;
        }
        CenterOn(children[index]);
    }
}

/// <summary>Ping-pongs localPosition between from and to while enabled.</summary>
public class TweenPosition : MonoBehaviour
{
    public Vector3 from, to;
    public float duration = 1f;
    public AnimationCurve animationCurve;
    float elapsed;

    void Update()
    {
        elapsed += Time.deltaTime;
        float f = duration > 0f ? elapsed / duration % 2f : 1f;
        if (f > 1f) f = 2f - f;
        if (animationCurve?.keys is { Length: > 0 }) f = animationCurve.Evaluate(f);
        transform.localPosition = from + (to - from) * f;
    }
}

public class TweenAlpha : MonoBehaviour
{
    public float from, to;
}

public static class NGUIMath
{
    /// <summary>World bounds of the active widgets under t, each a width x height box centred on its world position
    /// (pivot ignored); a zero box at t's position when there are none.</summary>
    public static Bounds CalculateAbsoluteWidgetBounds(Transform t)
    {
        Bounds? bounds = null;
        foreach (var w in t.GetComponentsInChildren<UIWidget>())
        {
            if (!w.enabled) continue;
            var b = new Bounds(w.transform.position, new Vector3(w.width, w.height));
            if (bounds is Bounds all) { all.Encapsulate(b); bounds = all; } else bounds = b;
        }
        return bounds ?? new Bounds(t.position, Vector3.zero);
    }
}
