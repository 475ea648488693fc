// Stand-in for UnityEngine's LayerMask (UnityEngine.CoreModule). The layer names are a stand-in
// table (the project's TagManager is not here): Unity's built-in layers plus the names the code
// asks for; other layers (11, 19 ...) are numbers only. LayerMask.SetLayerName is stand-in only.
using System;
using Newtonsoft.Json;

namespace UnityEngine;

[Serializable, JsonConverter(typeof(LayerMaskJsonConverter))]
public struct LayerMask
{
    private static readonly string[] Names = new string[32];

    private int _mask;

    static LayerMask()
    {
        Names[0] = "Default";
        Names[1] = "TransparentFX";
        Names[2] = "Ignore Raycast";
        Names[4] = "Water";
        Names[5] = "UI";
        Names[6] = "Terrain";
        Names[12] = "Gatherable";
        Names[13] = "Caught";
    }

    public int value
    {
        get => _mask;
        set => _mask = value;
    }

    public static implicit operator int(LayerMask mask) => mask._mask;
    public static implicit operator LayerMask(int intVal) => new() { _mask = intVal };

    public static int NameToLayer(string layerName)
    {
        int index = Array.IndexOf(Names, layerName);
        return string.IsNullOrEmpty(layerName) ? -1 : index;
    }

    public static int GetMask(params string[] layerNames)
    {
        int mask = 0;
        foreach (string name in layerNames)
        {
            int layer = NameToLayer(name);
            if (layer != -1)
            {
                mask |= 1 << layer;
            }
        }

        return mask;
    }

    public override string ToString() => _mask.ToString();
}

/// <summary>Reads a LayerMask from a number or from {"value": n} / {"m_Bits": n}; writes a number.</summary>
internal sealed class LayerMaskJsonConverter : JsonConverter<LayerMask>
{
    public override void WriteJson(JsonWriter writer, LayerMask value, JsonSerializer serializer) => writer.WriteValue(value.value);

    public override LayerMask ReadJson(JsonReader reader, Type objectType, LayerMask existingValue, bool hasExistingValue,
        JsonSerializer serializer)
    {
        if (reader.TokenType == JsonToken.StartObject)
        {
            var obj = Newtonsoft.Json.Linq.JObject.Load(reader);
            var token = obj["value"] ?? obj["m_Bits"];
            return token != null ? (int)(long)token : 0;
        }

        return reader.TokenType == JsonToken.Null ? existingValue : (int)Convert.ToInt64(reader.Value);
    }
}
