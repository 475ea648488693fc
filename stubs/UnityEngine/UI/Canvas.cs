// Stand-in for UnityEngine's Canvas (UnityEngine.UIModule) and RectTransform
// (UnityEngine.CoreModule): they keep their values; nothing is laid out or drawn.
namespace UnityEngine;

public class Canvas : Behaviour
{
}

public class RectTransform : Transform
{
}
