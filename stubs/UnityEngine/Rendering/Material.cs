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
    public static void SetGlobalFloat(int nameID, float value) => Globals[nameID] = value;
    public static void SetGlobalInt(string name, int value) => Globals[PropertyToID(name)] = (float)value;
    public static void SetGlobalVector(string name, Vector4 value) => Globals[PropertyToID(name)] = value;
    public static void SetGlobalVector(int nameID, Vector4 value) => Globals[nameID] = value;
    public static void SetGlobalColor(string name, Color value) => Globals[PropertyToID(name)] = (Vector4)value;
    public static void SetGlobalColor(int nameID, Color value) => Globals[nameID] = (Vector4)value;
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

    public bool isEmpty => Values.Count == 0;
    public void Clear() => Values.Clear();
    public void SetFloat(string name, float value) => Values[Shader.PropertyToID(name)] = value;
    public void SetFloat(int nameID, float value) => Values[nameID] = value;
    public void SetInt(string name, int value) => Values[Shader.PropertyToID(name)] = (float)value;
    public void SetInt(int nameID, int value) => Values[nameID] = (float)value;
    public void SetVector(string name, Vector4 value) => Values[Shader.PropertyToID(name)] = value;
    public void SetVector(int nameID, Vector4 value) => Values[nameID] = value;
    public void SetColor(string name, Color value) => Values[Shader.PropertyToID(name)] = (Vector4)value;
    public void SetColor(int nameID, Color value) => Values[nameID] = (Vector4)value;
    public void SetTexture(string name, Texture value) => Values[Shader.PropertyToID(name)] = value;
    public void SetTexture(int nameID, Texture value) => Values[nameID] = value;
    public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));
    public float GetFloat(int nameID) => Values.TryGetValue(nameID, out object v) && v is float f ? f : 0f;
    public int GetInt(string name) => (int)GetFloat(name);
    public int GetInt(int nameID) => (int)GetFloat(nameID);
    public Vector4 GetVector(string name) => GetVector(Shader.PropertyToID(name));
    public Vector4 GetVector(int nameID) => Values.TryGetValue(nameID, out object v) && v is Vector4 f ? f : Vector4.zero;
    public Color GetColor(string name) => GetVector(name);
    public Color GetColor(int nameID) => GetVector(nameID);
    public Texture GetTexture(string name) => GetTexture(Shader.PropertyToID(name));
    public Texture GetTexture(int nameID) => Values.TryGetValue(nameID, out object v) ? v as Texture : null;

    internal void CopyFrom(MaterialPropertyBlock other)
    {
        Values.Clear();
        foreach (KeyValuePair<int, object> pair in other.Values)
        {
            Values[pair.Key] = pair.Value;
        }
    }
}

public class Material : Object
{
    private static readonly int ColorId = Shader.PropertyToID("_Color");
    private static readonly int BaseColorId = Shader.PropertyToID("_BaseColor");
    private static readonly int MainTexId = Shader.PropertyToID("_MainTex");

    private readonly MaterialPropertyBlock _values = new();
    private readonly HashSet<string> _keywords = new();

    public Material(Shader shader)
    {
        this.shader = shader;
        name = shader != null ? shader.name : "";
    }

    public Material(Material source)
    {
        shader = source.shader;
        name = source.name;
        renderQueue = source.renderQueue;
        _values.CopyFrom(source._values);
        _keywords.UnionWith(source._keywords);
    }

    public Shader shader { get; set; }
    public int renderQueue { get; set; } = 2000;
    public string[] shaderKeywords => new List<string>(_keywords).ToArray();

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

    public Texture mainTexture
    {
        get => GetTexture(MainTexId);
        set => SetTexture(MainTexId, value);
    }

    /// <summary>Every property exists on the stand-in shaders.</summary>
    public bool HasProperty(string name) => true;
    public bool HasProperty(int nameID) => true;

    public void SetFloat(string name, float value) => _values.SetFloat(name, value);
    public void SetFloat(int nameID, float value) => _values.SetFloat(nameID, value);
    public void SetInt(string name, int value) => _values.SetInt(name, value);
    public void SetInt(int nameID, int value) => _values.SetInt(nameID, value);
    public void SetInteger(string name, int value) => _values.SetInt(name, value);
    public void SetVector(string name, Vector4 value) => _values.SetVector(name, value);
    public void SetVector(int nameID, Vector4 value) => _values.SetVector(nameID, value);
    public void SetColor(string name, Color value) => _values.SetColor(name, value);
    public void SetColor(int nameID, Color value) => _values.SetColor(nameID, value);
    public void SetTexture(string name, Texture value) => _values.SetTexture(name, value);
    public void SetTexture(int nameID, Texture value) => _values.SetTexture(nameID, value);
    public float GetFloat(string name) => _values.GetFloat(name);
    public float GetFloat(int nameID) => _values.GetFloat(nameID);
    public int GetInt(string name) => _values.GetInt(name);
    public int GetInt(int nameID) => _values.GetInt(nameID);
    public Vector4 GetVector(string name) => _values.GetVector(name);
    public Vector4 GetVector(int nameID) => _values.GetVector(nameID);
    public Color GetColor(string name) => _values.GetColor(name);
    public Color GetColor(int nameID) => _values.GetColor(nameID);
    public Texture GetTexture(string name) => _values.GetTexture(name);
    public Texture GetTexture(int nameID) => _values.GetTexture(nameID);

    public void EnableKeyword(string keyword) => _keywords.Add(keyword);
    public void DisableKeyword(string keyword) => _keywords.Remove(keyword);
    public bool IsKeywordEnabled(string keyword) => _keywords.Contains(keyword);
}
