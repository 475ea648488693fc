// Stand-in for UnityEngine's Physics, RaycastHit and QueryTriggerInteraction (UnityEngine.PhysicsModule):
// rays and shapes tested against the enabled colliders of active scene objects (boxes and spheres by
// their shape, capsules, character controllers and meshes by their world bounds), honouring layer masks
// and triggers. There is no ground plane here: CharacterController stands on the colliders under it.
using System;
using System.Collections.Generic;

namespace UnityEngine;

/// <summary>
/// Each query first gathers every enabled collider on an active object that passes the layer mask
/// and trigger setting. Rays then go through RaycastShape, sphere overlaps through ClosestPoint,
/// and box overlaps and capsule sweeps through world bounds; ray and sweep hits come back nearest
/// first, and the NonAlloc forms copy as many as fit.
/// </summary>
public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

public struct RaycastHit
{
    private Collider _collider;

    internal RaycastHit(Collider collider, Vector3 point, Vector3 normal, float distance)
    {
        _collider = collider;
        this.point = point;
        this.normal = normal;
        this.distance = distance;
    }

    public Vector3 point { get; set; }
    public Vector3 normal { get; set; }
    public float distance { get; set; }
    public Collider collider => _collider;
}

public static class Physics
{
    public const int IgnoreRaycastLayer = 1 << 2;
    public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
    public const int AllLayers = ~0;

    /// <summary>
    /// Gravity is only stored here; nothing is simulated under it as in Unity.
    /// </summary>
    private static readonly Vector3 DefaultGravity = new(0f, -9.81f, 0f);

    public static Vector3 gravity { get; set; } = DefaultGravity;
    public static bool queriesHitTriggers { get; set; } = true;

    /// <summary>Nothing to sync: queries read the transforms directly.</summary>
    public static void SyncTransforms()
    {
    }

    // ---- rays ----

    public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity,
        int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
    {
        RaycastHit[] hits = RaycastAll(origin, direction, maxDistance, layerMask, queryTriggerInteraction);
        hitInfo = hits.Length > 0 ? hits[0] : default;
        return hits.Length > 0;
    }

    public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers,
        QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
        Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

    /// <summary>Every collider the ray enters within maxDistance, nearest first.</summary>
    public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity,
        int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
    {
        var hits = new List<RaycastHit>();
        Vector3 dir = direction.normalized;
        if (dir.sqrMagnitude < 0.5f)
        {
            return hits.ToArray();
        }

        foreach (Collider c in Candidates(layerMask, queryTriggerInteraction))
        {
            if (c.RaycastShape(origin, dir, out float distance, out Vector3 normal) && distance <= maxDistance)
            {
                hits.Add(new RaycastHit(c, origin + dir * distance, normal, distance));
            }
        }

        hits.Sort((a, b) => a.distance.CompareTo(b.distance));
        return hits.ToArray();
    }

    public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance = Mathf.Infinity,
        int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
        Fill(RaycastAll(origin, direction, maxDistance, layerMask, queryTriggerInteraction), results);

    // ---- sweeps ----

    /// <summary>
    /// Sweeps the capsule p0..p1 along direction against each collider's bounds grown by the radius
    /// (sampled along the segment). Colliders overlapping at the start give distance 0, point zero and
    /// the normal opposite the sweep, as Unity's do.
    /// </summary>
    public static RaycastHit[] CapsuleCastAll(Vector3 point1, Vector3 point2, float radius, Vector3 direction,
        float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers,
        QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
    {
        var hits = new List<RaycastHit>();
        Vector3 dir = direction.normalized;
        const int samples = 5;
        foreach (Collider c in Candidates(layerMask, queryTriggerInteraction))
        {
            // Each collider is swept as its world box grown by the radius, with five sample rays
            // along the segment, so corners stay square, unlike Unity's exact capsule sweep.
            Bounds b = c.bounds;
            b.Expand(radius * 2f);
            float best = float.PositiveInfinity;
            Vector3 bestNormal = Vector3.zero;
            Vector3 bestPoint = Vector3.zero;
            for (int i = 0; i < samples; i++)
            {
                Vector3 o = Vector3.Lerp(point1, point2, i / (samples - 1f));
                if (b.Contains(o))
                {
                    best = 0f;
                    bestNormal = -dir;
                    bestPoint = Vector3.zero;
                    break;
                }

                if (Collider.RayBox(o, dir, b.min, b.max, out float d, out Vector3 n) && d < best)
                {
                    best = d;
                    bestNormal = n;
                    bestPoint = o + dir * d - n * radius;
                }
            }

            if (best <= maxDistance)
            {
                hits.Add(new RaycastHit(c, bestPoint, bestNormal, best));
            }
        }

        hits.Sort((a, b) => a.distance.CompareTo(b.distance));
        return hits.ToArray();
    }

    // ---- overlaps ----

    public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers,
        QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
    {
        var result = new List<Collider>();
        foreach (Collider c in Candidates(layerMask, queryTriggerInteraction))
        {
            if ((c.ClosestPoint(position) - position).sqrMagnitude <= radius * radius)
            {
                result.Add(c);
            }
        }

        return result.ToArray();
    }

    public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = AllLayers,
        QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
        Fill(OverlapSphere(position, radius, layerMask, queryTriggerInteraction), results);

    public static bool CheckSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers,
        QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
        OverlapSphere(position, radius, layerMask, queryTriggerInteraction).Length > 0;

    /// <summary>Colliders whose world bounds meet the world bounds of the oriented box.</summary>
    public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask = AllLayers,
        QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
    {
        // The oriented box and each collider are reduced to world axis-aligned boxes, so rotated
        // shapes overlap more than Unity's exact test allows.
        Vector3 ex = Collider.Abs(orientation * new Vector3(halfExtents.x, 0f, 0f));
        Vector3 ey = Collider.Abs(orientation * new Vector3(0f, halfExtents.y, 0f));
        Vector3 ez = Collider.Abs(orientation * new Vector3(0f, 0f, halfExtents.z));
        var box = new Bounds(center, (ex + ey + ez) * 2f);
        var result = new List<Collider>();
        foreach (Collider c in Candidates(layerMask, queryTriggerInteraction))
        {
            if (box.Intersects(c.bounds))
            {
                result.Add(c);
            }
        }

        return result.ToArray();
    }

    public static int OverlapBoxNonAlloc(Vector3 center, Vector3 halfExtents, Collider[] results, Quaternion orientation,
        int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
        Fill(OverlapBox(center, halfExtents, orientation, layerMask, queryTriggerInteraction), results);

    // ---- helpers ----

    private static IEnumerable<Collider> Candidates(int layerMask, QueryTriggerInteraction query)
    {
        bool hitTriggers = query == QueryTriggerInteraction.Collide || (query == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
        foreach (Collider c in Object.FindObjectsByType<Collider>(FindObjectsSortMode.None))
        {
            if (c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0 && (hitTriggers || !c.isTrigger))
            {
                yield return c;
            }
        }
    }

    private static int Fill<T>(T[] found, T[] results)
    {
        int count = Math.Min(found.Length, results.Length);
        Array.Copy(found, results, count);
        return count;
    }
}
