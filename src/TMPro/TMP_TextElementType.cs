using UnityEngine;

namespace TMPro
{
    /// <summary>
    /// The file name differs from the type name. Unity allows this only for types that are not
    /// MonoBehaviour or ScriptableObject.
    /// </summary>
    public enum TMP_TextElementType { Character, Sprite }
}
