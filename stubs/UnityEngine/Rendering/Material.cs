// Stand-in for UnityEngine's Material, Shader and MaterialPropertyBlock (UnityEngine.CoreModule):
// they keep the values set on them. Every shader name is found. Shader.GetGlobal* read the globals back.
using System.Collections.Generic;

namespace UnityEngine;

public class Shader : Object
{
    private static readonly Dictionary<string, Shader> Shaders = new();
    private static readonly Dictionary<string, int> Ids = new();
    private static readonly Dictionary<int, object> Globals = new();

    private Shader(string name) => this.name = name;

    public static Shader Find(string name)
    {
        // Any name gives a shader here, made and cached on first request; Unity's Shader.Find
        // returns null for a name it does not know.
        if (!Shaders.TryGetValue(name, out Shader shader) || !shader)
        {
            Shaders[name] = shader = new Shader(name);
        }

        return shader;
    }

    public static int PropertyToID(string name)
    {
        if (!Ids.TryGetValue(name, out int id))
        {
            Ids[name] = id = Ids.Count + 1;
        }

        return id;
    }

    public static void SetGlobalFloat(string name, float value) => Globals[PropertyToID(name)] = value;
    public static void SetGlobalVector(string name, Vector4 value) => Globals[PropertyToID(name)] = value;
    public static float GetGlobalFloat(string name) => GetGlobalFloat(PropertyToID(name));
    public static float GetGlobalFloat(int nameID) => Globals.TryGetValue(nameID, out object v) && v is float f ? f : 0f;
    public static Vector4 GetGlobalVector(string name) => GetGlobalVector(PropertyToID(name));
    public static Vector4 GetGlobalVector(int nameID) => Globals.TryGetValue(nameID, out object v) && v is Vector4 f ? f : Vector4.zero;
    public static Color GetGlobalColor(string name) => GetGlobalVector(name);
}

/// <summary>Named values (floats, vectors, colors, textures) by property id.</summary>
public class MaterialPropertyBlock
{
    internal readonly Dictionary<int, object> Values = new();

    public void SetFloat(string name, float value) => Values[Shader.PropertyToID(name)] = value;
    public void SetInt(string name, int value) => Values[Shader.PropertyToID(name)] = (float)value;
    public void SetColor(int nameID, Color value) => Values[nameID] = (Vector4)value;
    public Vector4 GetVector(int nameID) => Values.TryGetValue(nameID, out object v) && v is Vector4 f ? f : Vector4.zero;
    public Color GetColor(int nameID) => GetVector(nameID);
}

public class Material : Object
{
    private static readonly int ColorId = Shader.PropertyToID("_Color");
    private static readonly int BaseColorId = Shader.PropertyToID("_BaseColor");

    private readonly MaterialPropertyBlock _values = new();
    private readonly HashSet<string> _keywords = new();

    public Material(Shader shader)
    {
        this.shader = shader;
        name = shader != null ? shader.name : "";
    }

    public Shader shader { get; set; }
    public int renderQueue { get; set; } = 2000;

    /// <summary>_Color, which _BaseColor (URP) mirrors; white until set.</summary>
    public Color color
    {
        get => _values.Values.ContainsKey(ColorId) ? GetColor(ColorId) : Color.white;
        set
        {
            SetColor(ColorId, value);
            SetColor(BaseColorId, value);
        }
    }

    /// <summary>Every property exists on the stand-in shaders.</summary>
    public bool HasProperty(string name) => true;

    public void SetFloat(string name, float value) => _values.SetFloat(name, value);
    public void SetInt(string name, int value) => _values.SetInt(name, value);
    public void SetColor(int nameID, Color value) => _values.SetColor(nameID, value);
    public Color GetColor(int nameID) => _values.GetColor(nameID);

    public void EnableKeyword(string keyword) => _keywords.Add(keyword);
    public void DisableKeyword(string keyword) => _keywords.Remove(keyword);
}
