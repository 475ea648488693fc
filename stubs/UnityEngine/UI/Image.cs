// Stand-in for UnityEngine.UI's Graphic and Image (com.unity.ugui): they keep their values; nothing is drawn.
namespace UnityEngine.UI;

public class Graphic : Behaviour
{
}

public class Image : Graphic
{
    public Sprite sprite;
    public float fillAmount = 1f;
}
