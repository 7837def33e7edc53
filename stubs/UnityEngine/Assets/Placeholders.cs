// Stand-in for the namespaces the scripts only import (UnityEngine.Tilemaps, UnityEngine.U2D, UnityEngine.Assertions, UnityEngine.Serialization): one empty placeholder each, so the imports resolve.
namespace UnityEngine.Tilemaps
{
    internal static class TilemapsPlaceholder
    {
    }
}

namespace UnityEngine.U2D
{
    internal static class U2DPlaceholder
    {
    }
}

namespace UnityEngine.Assertions
{
    internal static class AssertionsPlaceholder
    {
    }
}

namespace UnityEngine.Serialization
{
    internal static class SerializationPlaceholder
    {
    }
}
