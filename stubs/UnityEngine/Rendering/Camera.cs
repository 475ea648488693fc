// Stand-in for UnityEngine's Camera (UnityEngine.CoreModule): keeps its settings and maps between
// world, viewport and screen space by a plain perspective (or orthographic) projection from its
// transform, field of view and the Screen size. Nothing is rendered.
using System;
using System.Linq;

namespace UnityEngine;

public class Camera : Behaviour
{
    public float fieldOfView = 60f;
    public float nearClipPlane = 0.3f;
    public bool orthographic;
    public float orthographicSize = 5f;

    private float _aspect = -1f;

    /// <summary>The first enabled camera tagged MainCamera in the scene.</summary>
    public static Camera main => FindObjectsByType<Camera>(FindObjectsSortMode.None).FirstOrDefault(c => c.isActiveAndEnabled && c.CompareTag("MainCamera"));

    public int pixelWidth => Screen.width;
    public int pixelHeight => Screen.height;

    public float aspect
    {
        get => _aspect > 0f ? _aspect : pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f;
        set => _aspect = value;
    }

    /// <summary>Half extents of the view at distance 1 (perspective) or of the whole view (orthographic).</summary>
    private Vector2 HalfView => orthographic
        ? new Vector2(orthographicSize * aspect, orthographicSize)
        : new Vector2(MathF.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * aspect, MathF.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad));

    /// <summary>x, y in 0..1 across the view, z the distance along the camera's forward axis.</summary>
    public Vector3 WorldToViewportPoint(Vector3 position)
    {
        Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
        Vector2 half = HalfView;
        float scale = orthographic || MathF.Abs(local.z) < 1e-6f ? 1f : local.z;
        return new Vector3((local.x / (half.x * scale) + 1f) * 0.5f, (local.y / (half.y * scale) + 1f) * 0.5f, local.z);
    }

    public Vector3 ViewportToWorldPoint(Vector3 position)
    {
        Vector2 half = HalfView;
        float scale = orthographic ? 1f : position.z;
        var local = new Vector3((position.x * 2f - 1f) * half.x * scale, (position.y * 2f - 1f) * half.y * scale, position.z);
        return transform.position + transform.rotation * local;
    }

    public Vector3 WorldToScreenPoint(Vector3 position)
    {
        Vector3 v = WorldToViewportPoint(position);
        return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
    }

    public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(ScreenToViewportPoint(position));
    public Vector3 ScreenToViewportPoint(Vector3 position) => new(position.x / pixelWidth, position.y / pixelHeight, position.z);

    /// <summary>A ray from the near plane through the viewport point.</summary>
    public Ray ViewportPointToRay(Vector3 position)
    {
        Vector3 near = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
        Vector3 direction = orthographic ? transform.forward : near - transform.position;
        return new Ray(near, direction);
    }
}
