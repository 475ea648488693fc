// Stand-in for UnityEngine's Collider, BoxCollider, SphereCollider, CapsuleCollider and MeshCollider
// (UnityEngine.PhysicsModule): shapes placed by their transform, queried by the Physics stand-in.
using System;

namespace UnityEngine;

/// <summary>
/// Each shape maps its local center and size into world space through its transform, taking radii
/// from the lossy scale; the Physics queries call bounds, ClosestPoint and RaycastShape. The base
/// class treats a collider as a zero-size box at its position, and any shape without its own ray
/// test is hit through its world bounds.
/// </summary>
public class Collider : Component
{
    [SerializeField] private bool _enabled = true;
    public bool isTrigger;

    /// <summary>Disabling drops the collider's trigger contacts without OnTriggerExit, as Unity does.</summary>
    public bool enabled
    {
        get => _enabled;
        set
        {
            if (!value)
            {
                EngineLoop.DropTriggers(this);
            }
            _enabled = value;
        }
    }

    /// <summary>World-space axis-aligned bounds of the shape.</summary>
    public virtual Bounds bounds => new(transform.position, Vector3.zero);

    /// <summary>The point of the shape nearest to position (position itself when inside).</summary>
    public virtual Vector3 ClosestPoint(Vector3 position) => bounds.ClosestPoint(position);

    /// <summary>A ray (unit direction) entering the shape from outside: the distance to the entry and the surface normal there.</summary>
    internal virtual bool RaycastShape(Vector3 origin, Vector3 direction, out float distance, out Vector3 normal)
    {
        Bounds b = bounds;
        return RayBox(origin, direction, b.min, b.max, out distance, out normal);
    }

    internal static bool RayBox(Vector3 origin, Vector3 direction, Vector3 min, Vector3 max, out float distance, out Vector3 normal)
    {
        distance = 0f;
        normal = Vector3.zero;
        if (!Bounds.RaySlab(origin, direction, min, max, out float enter, out float exit, out int axis) || enter < 0f || exit < 0f)
        {
            return false;
        }

        distance = enter;
        normal[Math.Abs(axis) - 1] = Math.Sign(axis);
        return true;
    }

    /// <summary>World bounds of a local box under a transform.</summary>
    internal static Bounds ToWorld(Transform t, Vector3 localCenter, Vector3 localSize)
    {
        Vector3 half = localSize * 0.5f;
        Vector3 ex = Abs(t.TransformVector(new Vector3(half.x, 0f, 0f)));
        Vector3 ey = Abs(t.TransformVector(new Vector3(0f, half.y, 0f)));
        Vector3 ez = Abs(t.TransformVector(new Vector3(0f, 0f, half.z)));
        return new Bounds(t.TransformPoint(localCenter), (ex + ey + ez) * 2f);
    }

    internal static Vector3 Abs(Vector3 v) => new(MathF.Abs(v.x), MathF.Abs(v.y), MathF.Abs(v.z));
    internal static float MaxAbs(Vector3 v) => MathF.Max(MathF.Abs(v.x), MathF.Max(MathF.Abs(v.y), MathF.Abs(v.z)));

    internal static Vector3 ClosestOnSegment(Vector3 a, Vector3 b, Vector3 p)
    {
        Vector3 ab = b - a;
        float len = ab.sqrMagnitude;
        return len < 1e-12f ? a : a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / len);
    }

    /// <summary>Capsule (segment p0..p1, radius) closest point; position itself when inside.</summary>
    internal static Vector3 ClosestOnCapsule(Vector3 p0, Vector3 p1, float radius, Vector3 position)
    {
        Vector3 q = ClosestOnSegment(p0, p1, position);
        Vector3 d = position - q;
        return d.sqrMagnitude <= radius * radius ? position : q + d.normalized * radius;
    }

    internal static Bounds CapsuleBounds(Vector3 p0, Vector3 p1, float radius)
    {
        var b = new Bounds(p0, Vector3.zero);
        b.Encapsulate(p1);
        b.Expand(radius * 2f);
        return b;
    }

    /// <summary>World segment and radius of a capsule given in local space (direction 0, 1, 2 = X, Y, Z).</summary>
    internal static void WorldCapsule(Transform t, Vector3 center, float radius, float height, int direction,
        out Vector3 p0, out Vector3 p1, out float worldRadius)
    {
        Vector3 axis = direction == 0 ? Vector3.right : direction == 2 ? Vector3.forward : Vector3.up;
        Vector3 s = t.lossyScale;
        worldRadius = radius * MaxAbs(Vector3.Scale(s, Vector3.one - axis));
        float axisScale = MathF.Abs(Vector3.Dot(s, axis));
        float half = MathF.Max(0f, height * 0.5f * axisScale - worldRadius);
        Vector3 c = t.TransformPoint(center);
        Vector3 worldAxis = t.TransformDirection(axis);
        p0 = c - worldAxis * half;
        p1 = c + worldAxis * half;
    }
}

public class BoxCollider : Collider
{
    public Vector3 center;
    public Vector3 size = Vector3.one;

    public override Bounds bounds => ToWorld(transform, center, size);

    public override Vector3 ClosestPoint(Vector3 position)
    {
        Vector3 local = transform.InverseTransformPoint(position) - center;
        Vector3 half = size * 0.5f;
        var clamped = new Vector3(Math.Clamp(local.x, -half.x, half.x), Math.Clamp(local.y, -half.y, half.y), Math.Clamp(local.z, -half.z, half.z));
        return clamped == local ? position : transform.TransformPoint(clamped + center);
    }

    internal override bool RaycastShape(Vector3 origin, Vector3 direction, out float distance, out Vector3 normal)
    {
        // In local space the box is axis-aligned; the ray parameter stays a world distance as the map is affine.
        Vector3 o = transform.InverseTransformPoint(origin);
        Vector3 d = transform.InverseTransformVector(direction);
        if (!RayBox(o, d, center - size * 0.5f, center + size * 0.5f, out distance, out Vector3 localNormal))
        {
            normal = Vector3.zero;
            return false;
        }

        Vector3 s = transform.lossyScale;
        var n = new Vector3(localNormal.x / s.x, localNormal.y / s.y, localNormal.z / s.z);
        normal = (transform.rotation * n).normalized;
        return true;
    }
}

public class SphereCollider : Collider
{
    public Vector3 center;
    public float radius = 0.5f;

    private float WorldRadius => radius * MaxAbs(transform.lossyScale);
    public override Bounds bounds => new(transform.TransformPoint(center), Vector3.one * (WorldRadius * 2f));

    public override Vector3 ClosestPoint(Vector3 position)
    {
        Vector3 c = transform.TransformPoint(center);
        Vector3 d = position - c;
        float r = WorldRadius;
        return d.sqrMagnitude <= r * r ? position : c + d.normalized * r;
    }

    internal override bool RaycastShape(Vector3 origin, Vector3 direction, out float distance, out Vector3 normal)
    {
        Vector3 c = transform.TransformPoint(center);
        float r = WorldRadius;
        Vector3 oc = origin - c;
        float b = Vector3.Dot(oc, direction);
        float disc = b * b - (oc.sqrMagnitude - r * r);
        distance = -b - MathF.Sqrt(MathF.Max(disc, 0f));
        normal = Vector3.zero;
        if (disc < 0f || oc.sqrMagnitude < r * r || distance < 0f)
        {
            return false;
        }

        normal = (origin + direction * distance - c).normalized;
        return true;
    }
}

public class CapsuleCollider : Collider
{
    public Vector3 center;
    public float radius = 0.5f;
    public float height = 2f;

    /// <summary>Axis of the capsule: 0 = X, 1 = Y, 2 = Z.</summary>
    public int direction = 1;

    /// <summary>
    /// No RaycastShape override exists for this class, so rays hit this axis-aligned box rather
    /// than the rounded capsule Unity tests.
    /// </summary>
    public override Bounds bounds
    {
        get
        {
            WorldCapsule(transform, center, radius, height, direction, out Vector3 p0, out Vector3 p1, out float r);
            return CapsuleBounds(p0, p1, r);
        }
    }

    public override Vector3 ClosestPoint(Vector3 position)
    {
        WorldCapsule(transform, center, radius, height, direction, out Vector3 p0, out Vector3 p1, out float r);
        return ClosestOnCapsule(p0, p1, r, position);
    }
}

public class MeshCollider : Collider
{
    public Mesh sharedMesh;

    /// <summary>
    /// Rays and overlaps meet the mesh's bounding box under the transform, not its triangles as in
    /// Unity; with no mesh on this collider or a MeshFilter, it falls back to a zero-size box at
    /// the position.
    /// </summary>
    public override Bounds bounds
    {
        get
        {
            Mesh mesh = sharedMesh != null ? sharedMesh : GetComponent<MeshFilter>()?.sharedMesh;
            return mesh != null ? ToWorld(transform, mesh.bounds.center, mesh.bounds.size) : base.bounds;
        }
    }
}
