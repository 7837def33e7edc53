// Stand-in for UnityEngine.Sprite: a rectangle of a texture with its pivot (in pixels), border and pixels per unit; nothing is drawn.
namespace UnityEngine
{
    public sealed class Sprite : Object
    {
        [SerializeField] Texture2D m_Texture;
        [SerializeField] Rect m_Rect;
        [SerializeField] Vector2 m_Pivot;
        [SerializeField] float m_PixelsPerUnit = 100f;
        [SerializeField] Vector4 m_Border;

        // pivot is given relative to the rectangle (0..1), as in Unity.
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            var sprite = new Sprite();
            sprite.m_Texture = texture;
            sprite.m_Rect = rect;
            sprite.m_Pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
            sprite.m_PixelsPerUnit = pixelsPerUnit;
            return sprite;
        }

        public Texture2D texture { get { return m_Texture; } }
        public Rect rect { get { return m_Rect; } }
        // Sprites are not packed into atlases here, so the texture rectangle is the sprite's own.
        public Rect textureRect { get { return m_Rect; } }
        public Vector2 pivot { get { return m_Pivot; } }
        public float pixelsPerUnit { get { return m_PixelsPerUnit; } }
        public Vector4 border { get { return m_Border; } }

        public Bounds bounds
        {
            get
            {
                var size = new Vector2(m_Rect.width, m_Rect.height);
                return new Bounds((size * 0.5f - m_Pivot) / m_PixelsPerUnit, size / m_PixelsPerUnit);
            }
        }
    }
}
