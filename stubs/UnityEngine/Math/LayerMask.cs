// Stand-in for UnityEngine.LayerMask: a bit mask of layers, with Unity's built-in layer names.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct LayerMask
    {
        [SerializeField] int m_Mask;

        // Unity's built-in layers; the game names no layer of its own in code.
        static readonly string[] layerNames = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" };

        public int value { get { return m_Mask; } set { m_Mask = value; } }

        public static int NameToLayer(string layerName)
        {
            return Array.IndexOf(layerNames, layerName);
        }

        public static implicit operator int(LayerMask mask) { return mask.m_Mask; }

        public static implicit operator LayerMask(int intVal)
        {
            LayerMask mask = new LayerMask();
            mask.m_Mask = intVal;
            return mask;
        }
    }
}
