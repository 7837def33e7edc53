// Stand-in for UnityEngine.Renderer, its kinds (SpriteRenderer, MeshRenderer, TrailRenderer, ParticleSystemRenderer) and MeshFilter: they keep their values and draw nothing.
using System;

namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField] bool m_Enabled = true;
        [SerializeField] Material m_SharedMaterial;
        [SerializeField] string m_SortingLayerName = "Default";
        [SerializeField] int m_SortingLayerID;
        [SerializeField] int m_SortingOrder;
        [NonSerialized] Material m_OwnMaterial;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }

        public Material sharedMaterial { get { return m_SharedMaterial; } set { m_SharedMaterial = value; } }

        // As in Unity, the first read gives this renderer its own copy of the shared material.
        public Material material
        {
            get
            {
                if (m_OwnMaterial == null || m_SharedMaterial != m_OwnMaterial)
                {
                    m_OwnMaterial = m_SharedMaterial != null ? new Material(m_SharedMaterial) : new Material((Shader)null);
                    m_SharedMaterial = m_OwnMaterial;
                }
                return m_OwnMaterial;
            }
            set { m_SharedMaterial = value; }
        }

        // Setting the name sets the layer id too; the scripts never read the name back after setting an id.
        public string sortingLayerName
        {
            get { return m_SortingLayerName; }
            set
            {
                m_SortingLayerName = value;
                m_SortingLayerID = SortingLayer.NameToID(value);
            }
        }
        public int sortingLayerID { get { return m_SortingLayerID; } set { m_SortingLayerID = value; } }
        public int sortingOrder { get { return m_SortingOrder; } set { m_SortingOrder = value; } }
    }

    public sealed class SpriteRenderer : Renderer
    {
        [SerializeField] Sprite m_Sprite;
        [SerializeField] Color m_Color = Color.white;

        public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
        public Color color { get { return m_Color; } set { m_Color = value; } }
    }

    public sealed class MeshRenderer : Renderer
    {
    }

    public sealed class TrailRenderer : Renderer
    {
    }

    public sealed class ParticleSystemRenderer : Renderer
    {
    }

    public sealed class MeshFilter : Component
    {
        [SerializeField] Mesh m_Mesh;

        public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; } }
    }
}
