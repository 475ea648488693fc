// Stand-in for UnityEngine's Light (UnityEngine.CoreModule): keeps its settings.
namespace UnityEngine;

public enum LightType { Spot, Directional, Point, Area }

public enum LightShadows { None, Hard, Soft }

public class Light : Behaviour
{
    public LightType type = LightType.Point;
    public float intensity = 1f;
    public Color color = Color.white;
    public float range = 10f;
    public float spotAngle = 30f;
    public LightShadows shadows;
}
