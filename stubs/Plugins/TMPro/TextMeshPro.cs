// Stand-in for TextMesh Pro's TextMeshPro: a text in the world that keeps its text and settings (see TMP_Text).
namespace TMPro
{
    public class TextMeshPro : TMP_Text
    {
    }
}
