// Stand-in for UnityEngine's Light (UnityEngine.CoreModule): keeps its settings.
namespace UnityEngine;

public class Light : Behaviour
{
    public float intensity = 1f;
}
