// Stand-in for UnityEngine.UI's Graphic and Image (com.unity.ugui): they keep their values; nothing is drawn.
namespace UnityEngine.UI;

public class Graphic : Behaviour
{
    public Color color = Color.white;
    public bool raycastTarget = true;
    public Material material;

    public RectTransform rectTransform => transform as RectTransform;
    public Canvas canvas => GetComponentInParent<Canvas>();
}

public class Image : Graphic
{
    public enum Type { Simple, Sliced, Tiled, Filled }

    public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }

    public Sprite sprite;
    public Sprite overrideSprite;
    public Type type;
    public FillMethod fillMethod = FillMethod.Radial360;
    public float fillAmount = 1f;
    public bool fillClockwise = true;
    public bool preserveAspect;
}
