// Stand-in for UnityEngine's Canvas, CanvasGroup (UnityEngine.UIModule) and RectTransform
// (UnityEngine.CoreModule): they keep their values; nothing is laid out or drawn.
namespace UnityEngine;

public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

public class Canvas : Behaviour
{
    public RenderMode renderMode;
    public Camera worldCamera;
    public int sortingOrder;
    public float scaleFactor = 1f;
    public bool overrideSorting;
}

public class CanvasGroup : Behaviour
{
    public float alpha = 1f;
    public bool interactable = true;
    public bool blocksRaycasts = true;
    public bool ignoreParentGroups;
}

public class RectTransform : Transform
{
    public Vector2 anchorMin = new(0.5f, 0.5f);
    public Vector2 anchorMax = new(0.5f, 0.5f);
    public Vector2 anchoredPosition;
    public Vector2 sizeDelta = new(100f, 100f);
    public Vector2 pivot = new(0.5f, 0.5f);

    public Rect rect => new(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);

    public void SetSizeWithCurrentAnchors(Axis axis, float size) => sizeDelta = axis == Axis.Horizontal ? new Vector2(size, sizeDelta.y) : new Vector2(sizeDelta.x, size);

    public enum Axis { Horizontal, Vertical }
}
