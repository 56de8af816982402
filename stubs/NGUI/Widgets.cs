// Replacement for the NGUI UI library: widgets (UIWidget, UISprite, UILabel, UITexture), UIAtlas and UIPanel.
// Widgets keep their values; nothing is drawn.
using UnityEngine;

public class UIWidget : MonoBehaviour
{
    public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

    public Color color = Color.white;
    public int width, height;
    public int depth;
    public Pivot pivot = Pivot.Center;

    public float alpha
    {
        get => color.a;
        set => color.a = value;
    }

    /// <summary>Nothing to do without art.</summary>
    public virtual void MakePixelPerfect() { }
}

public class UISprite : UIWidget
{
    public string spriteName;
    public UIAtlas atlas;
    public float fillAmount = 1f;
}

public class UILabel : UIWidget
{
    public string text = "";

    /// <summary>A plain rule: 4 units per character of the longest line, 8 per line.</summary>
    public Vector2 printedSize
    {
        get
        {
            if (string.IsNullOrEmpty(text)) return Vector2.zero;
            var lines = text.Split('\n');
            int longest = 0;
            foreach (var line in lines) longest = Mathf.Max(longest, line.Length);
            return new Vector2(4f * longest, 8f * lines.Length);
        }
    }
}

public class UITexture : UIWidget { }

public class UIAtlas : ScriptableObject { }

public class UIPanel : MonoBehaviour
{
    public float alpha = 1f;
    public float clipWidth, clipHeight;

    /// <summary>True without clipping, else when the point is inside the clip rect centred on the panel.</summary>
    public bool IsVisible(Vector3 worldPosition)
    {
        if (clipWidth <= 0f || clipHeight <= 0f) return true;
        var clip = new Bounds(transform.position, new Vector3(clipWidth, clipHeight));
        return clip.Contains(worldPosition);
    }
}
