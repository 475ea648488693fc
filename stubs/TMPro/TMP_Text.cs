// Stand-in for TextMeshPro's TMP_Text and TextMeshPro (TMPro): they keep their text
// and style values; nothing is drawn.
namespace TMPro;

public class TMP_Text : UnityEngine.UI.Graphic
{
    public string text = "";
}

public class TextMeshPro : TMP_Text
{
}
