// Stand-in for UnityEngine's Random (UnityEngine.CoreModule): System.Random underneath.
using System;

namespace UnityEngine;

public static class Random
{
    /// <summary>
    /// Unity's Random can be reseeded with InitState or saved and restored through state; this stub
    /// offers neither, so its sequence cannot be reproduced.
    /// </summary>
    private static System.Random _rng = new();

    public static float value => (float)_rng.NextDouble();

    public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;

    /// <summary>An int in [minInclusive, maxExclusive); min when the range is empty.</summary>
    public static int Range(int minInclusive, int maxExclusive)
    {
        return maxExclusive > minInclusive ? _rng.Next(minInclusive, maxExclusive) : minInclusive;
    }

    public static Vector2 insideUnitCircle
    {
        get
        {
            float angle = Range(0f, 2f * MathF.PI);
            float r = MathF.Sqrt(value);
            return new Vector2(r * MathF.Cos(angle), r * MathF.Sin(angle));
        }
    }

    /// <summary>A uniformly distributed rotation (Shoemake's method).</summary>
    public static Quaternion rotation
    {
        get
        {
            float u1 = value, u2 = Range(0f, 2f * MathF.PI), u3 = Range(0f, 2f * MathF.PI);
            float a = MathF.Sqrt(1f - u1), b = MathF.Sqrt(u1);
            return new Quaternion(a * MathF.Sin(u2), a * MathF.Cos(u2), b * MathF.Sin(u3), b * MathF.Cos(u3));
        }
    }
}
