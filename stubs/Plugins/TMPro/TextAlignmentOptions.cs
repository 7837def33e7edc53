// Stand-in for TextMesh Pro's TextAlignmentOptions: the alignments the scripts set.
namespace TMPro
{
    public enum TextAlignmentOptions
    {
        Left,
    }
}
