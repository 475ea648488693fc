// Stand-in for the UnityEngine.Rendering enums the code uses (UnityEngine.CoreModule).
namespace UnityEngine.Rendering;

public enum ShadowCastingMode { Off, On }

public enum IndexFormat { UInt16, UInt32 }

public enum RenderQueue { Transparent = 3000 }

public enum BlendMode
{
    Zero = 0,
    SrcAlpha = 5,
    OneMinusSrcAlpha = 10
}
