// Stand-in for UnityEngine's Rect (UnityEngine.CoreModule).
using System;
using System.Globalization;
using Newtonsoft.Json;

namespace UnityEngine;

/// <summary>
/// Unlike Unity's Rect, this stub has no == or != operators, no size, min or max, and no Overlaps
/// or MinMaxRect, so comparisons must use Equals.
/// </summary>
[Serializable, JsonObject(MemberSerialization.OptIn)]
public struct Rect : IEquatable<Rect>
{
    [JsonProperty("x")] private float _x;
    [JsonProperty("y")] private float _y;
    [JsonProperty("width")] private float _width;
    [JsonProperty("height")] private float _height;

    public Rect(float x, float y, float width, float height)
    {
        _x = x;
        _y = y;
        _width = width;
        _height = height;
    }

    public float x { get => _x; set => _x = value; }
    public float y { get => _y; set => _y = value; }
    public float width { get => _width; set => _width = value; }
    public float height { get => _height; set => _height = value; }
    public Vector2 position { get => new(_x, _y); set { _x = value.x; _y = value.y; } }
    public Vector2 center { get => new(_x + _width / 2f, _y + _height / 2f); set { _x = value.x - _width / 2f; _y = value.y - _height / 2f; } }

    public float xMin
    {
        get => _x;
        set
        {
            float oldMax = xMax;
            _x = value;
            _width = oldMax - _x;
        }
    }

    public float yMin
    {
        get => _y;
        set
        {
            float oldMax = yMax;
            _y = value;
            _height = oldMax - _y;
        }
    }

    public float xMax { get => _width + _x; set => _width = value - _x; }
    public float yMax { get => _height + _y; set => _height = value - _y; }

    public bool Contains(Vector2 point) => point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax;

    public bool Equals(Rect other) => _x == other._x && _y == other._y && _width == other._width && _height == other._height;
    public override bool Equals(object obj) => obj is Rect other && Equals(other);
    public override int GetHashCode() => HashCode.Combine(_x, _y, _width, _height);

    public override string ToString() =>
        string.Format(CultureInfo.InvariantCulture, "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", _x, _y, _width, _height);
}
