// Stand-in for UnityEngine's Bounds (UnityEngine.CoreModule): an axis-aligned box, real math.
using System;
using Newtonsoft.Json;

namespace UnityEngine;

[Serializable, JsonObject(MemberSerialization.OptIn)]
public struct Bounds : IEquatable<Bounds>
{
    [JsonProperty("center")] private Vector3 _center;
    [JsonProperty("extents")] private Vector3 _extents;

    public Bounds(Vector3 center, Vector3 size)
    {
        _center = center;
        _extents = size * 0.5f;
    }

    public Vector3 center { get => _center; set => _center = value; }
    public Vector3 extents { get => _extents; set => _extents = value; }
    public Vector3 size { get => _extents * 2f; set => _extents = value * 0.5f; }
    public Vector3 min { get => _center - _extents; set => SetMinMax(value, max); }
    public Vector3 max { get => _center + _extents; set => SetMinMax(min, value); }

    public void SetMinMax(Vector3 min, Vector3 max)
    {
        _extents = (max - min) * 0.5f;
        _center = min + _extents;
    }

    public void Encapsulate(Vector3 point) => SetMinMax(Vector3.Min(min, point), Vector3.Max(max, point));

    public void Expand(float amount) => _extents += new Vector3(amount, amount, amount) * 0.5f;

    public bool Contains(Vector3 point)
    {
        Vector3 lo = min;
        Vector3 hi = max;
        return point.x >= lo.x && point.x <= hi.x && point.y >= lo.y && point.y <= hi.y && point.z >= lo.z && point.z <= hi.z;
    }

    public bool Intersects(Bounds bounds)
    {
        Vector3 lo = min;
        Vector3 hi = max;
        Vector3 blo = bounds.min;
        Vector3 bhi = bounds.max;
        return lo.x <= bhi.x && hi.x >= blo.x && lo.y <= bhi.y && hi.y >= blo.y && lo.z <= bhi.z && hi.z >= blo.z;
    }

    public Vector3 ClosestPoint(Vector3 point) => Vector3.Min(Vector3.Max(point, min), max);

    /// <summary>Ray against the box lo..hi: the entry and exit parameters and the axis of entry (sign in the value: +-1..3).</summary>
    internal static bool RaySlab(Vector3 origin, Vector3 dir, Vector3 lo, Vector3 hi, out float enter, out float exit, out int enterAxis)
    {
        enter = float.NegativeInfinity;
        exit = float.PositiveInfinity;
        enterAxis = 0;
        for (int i = 0; i < 3; i++)
        {
            if (MathF.Abs(dir[i]) < 1e-12f)
            {
                if (origin[i] < lo[i] || origin[i] > hi[i])
                {
                    return false;
                }

                continue;
            }

            float t1 = (lo[i] - origin[i]) / dir[i];
            float t2 = (hi[i] - origin[i]) / dir[i];
            int axis = -(i + 1);
            if (t1 > t2)
            {
                (t1, t2) = (t2, t1);
                axis = i + 1;
            }

            if (t1 > enter)
            {
                enter = t1;
                enterAxis = axis;
            }

            exit = MathF.Min(exit, t2);
            if (enter > exit)
            {
                return false;
            }
        }

        return true;
    }

    public static bool operator ==(Bounds a, Bounds b) => a._center == b._center && a._extents == b._extents;
    public static bool operator !=(Bounds a, Bounds b) => !(a == b);
    public bool Equals(Bounds other) => _center.Equals(other._center) && _extents.Equals(other._extents);
    public override bool Equals(object obj) => obj is Bounds other && Equals(other);
    public override int GetHashCode() => HashCode.Combine(_center, _extents);
    public override string ToString() => $"Center: {_center}, Extents: {_extents}";
}
