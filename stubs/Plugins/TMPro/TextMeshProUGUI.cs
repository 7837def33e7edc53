// Stand-in for TextMesh Pro's TextMeshProUGUI: a UI text that keeps its text and settings (see TMP_Text).
namespace TMPro
{
    public class TextMeshProUGUI : TMP_Text
    {
    }
}
