using UnityEngine;

/// <summary>
/// Labels the elements of an array based on the names of the values in the provided enum.
/// The enum must be sequential from 0 to count - 1 (so it can be used to index the array).
/// </summary>
public class NamedArrayElementsAttribute : PropertyAttribute
{
    /// <summary>
    /// Enum whose value names label the array elements in the inspector.
    /// </summary>
    public readonly System.Type EnumType;

    public NamedArrayElementsAttribute(System.Type enumType)
    {
        EnumType = enumType;
    }
}
