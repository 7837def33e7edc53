// Stand-in for TextMesh Pro's TMP_FontAsset: a font asset; no glyphs, nothing is drawn.
using UnityEngine;

namespace TMPro
{
    public class TMP_FontAsset : ScriptableObject
    {
    }
}
