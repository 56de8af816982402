/*
 * A ScriptableObject asset, made from the TinyUI/UISettings asset menu, holds inspector-tuned
 * values for the UI. These cover screen size and fitting, click and drag thresholds, page swipe
 * distance, sort orders for screens, subscreens and popups, background scroll and flash, gizmo
 * drawing and language. It has no logic of its own; it only stores defaults for other code to
 * read.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "UISettings", menuName = "TinyUI/UISettings")]
public class UISettings : ScriptableObject
{
    // Screen Settings
    [Header("Inner Screen Settings")]
    public float innerScreenPadding;
    public int Width = 170;
    public int Height = 300;
    public bool FitWidth;
    public bool FitHeight = true;
    public Vector3 defaultPos;

    // Click Settings
    public float doubleClickTime = 0.5f;
    [Tooltip("How much the mouse has to be moved after pressing a button before it starts to send out drag events.")]
    public float mouseClickThreshold;
    [Tooltip("How much the touch has to be moved after pressing a button before it starts to send out drag events.")]
    public float touchClickThreshold;
    [Tooltip("How far the mouse is allowed to move in pixels before it's no longer considered for click events, if the click notification is based on delta.")]
    public float mouseDragThreshold;
    [Tooltip("How far the touch is allowed to move in pixels before it's no longer considered for click events, if the click notification is based on delta.")]
    public float touchDragThreshold;


    // Page Swipe Settings
    [Tooltip("How far you have to drag on a UICenterOnChild component before it goes to the next page")]
    public float nextPageThreshold = 75f;

    // Screen Layering Settings
    public int screenSortOrder;
    /// <summary>
    /// With the defaults 0, 1 and 2, subscreens sort above screens and popups above both, since a
    /// higher sort order draws on top.
    /// </summary>
    public int subScreenSortOrder = 1;
    public int popupSortOrder = 2;
    public RenderTexture screenshotTexture;

    // Main Background Screen Settings
    [Header("Main Background Settings")]
    public Vector2 BGDirection;
    public float BGSpeed;

    // Gizmo Settings
    [Header("UI Gizmos")]
    public Color GizmoColor = Color.red;
    public Color GridColor = Color.cyan;
    public bool DrawGizmos;
    public bool DrawCorners;
    public bool DrawMiddles;
    public bool DrawInnerLines;
    public bool DrawDiagonals;
    public bool DrawGridLines;
    /// <summary>
    /// Selects which UIGridType grid the gizmos use, Pixels by default; NumLines defaults to 10.
    /// </summary>
    public UIGridType gridType = UIGridType.Pixels;
    public int NumLines = 10;

    public bool DrawTransPositions;
    public bool UseUISnappingTool = true;

    //Game Gizmos
    [Header("Game Gizmos")]
    public bool UseGameGridSnapping;
    public Color GameGridColor = Color.cyan;

    public float BGFlashTime = 0.5f;
    public float BGFlashAmount = 0.8f;

    [Header("Language")]
    public LocalizedLanguage language;
}

/// <summary>
/// Options for the gridType field in the gizmo settings.
/// </summary>
public enum UIGridType
{
    Lines,
    Pixels
}
