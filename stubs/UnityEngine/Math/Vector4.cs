// Stand-in for UnityEngine's Vector4 (UnityEngine.CoreModule): real math.
using System;
using System.Globalization;
using Newtonsoft.Json;

namespace UnityEngine;

/// <summary>
/// A four-float vector with a dot product, subtraction and an implicit widening from Vector3 that
/// sets w to zero; == allows a squared difference under about 1e-10, as Unity's does, while Equals
/// compares exactly.
/// </summary>
[Serializable, JsonObject(MemberSerialization.Fields)]
public struct Vector4 : IEquatable<Vector4>
{
    public float x;
    public float y;
    public float z;
    public float w;

    public Vector4(float x, float y, float z, float w)
    {
        this.x = x;
        this.y = y;
        this.z = z;
        this.w = w;
    }

    public static Vector4 zero => new(0f, 0f, 0f, 0f);
    public float sqrMagnitude => Dot(this, this);

    public static float Dot(Vector4 a, Vector4 b) => a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;

    public static Vector4 operator -(Vector4 a, Vector4 b) => new(a.x - b.x, a.y - b.y, a.z - b.z, a.w - b.w);
    public static bool operator ==(Vector4 lhs, Vector4 rhs) => (lhs - rhs).sqrMagnitude < 9.99999944E-11f;
    public static bool operator !=(Vector4 lhs, Vector4 rhs) => !(lhs == rhs);
    public static implicit operator Vector4(Vector3 v) => new(v.x, v.y, v.z, 0f);

    public bool Equals(Vector4 other) => x == other.x && y == other.y && z == other.z && w == other.w;
    public override bool Equals(object obj) => obj is Vector4 other && Equals(other);
    public override int GetHashCode() => HashCode.Combine(x, y, z, w);

    public override string ToString() =>
        string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2}, {3:F2})", x, y, z, w);
}
