// Stand-in for TextMeshPro's TMP_Text, TextMeshProUGUI and TextMeshPro (TMPro): they keep their text
// and style values; nothing is drawn.
namespace TMPro;

public enum TextAlignmentOptions { TopLeft = 257, Top = 258, TopRight = 260, Left = 513, Center = 514, Right = 516, BottomLeft = 1025, Bottom = 1026, BottomRight = 1028 }

public class TMP_Text : UnityEngine.UI.Graphic
{
    public string text = "";
    public float fontSize = 36f;
    public TextAlignmentOptions alignment = TextAlignmentOptions.TopLeft;

    public void SetText(string sourceText) => text = sourceText;
}

public class TextMeshProUGUI : TMP_Text
{
}

public class TextMeshPro : TMP_Text
{
}
