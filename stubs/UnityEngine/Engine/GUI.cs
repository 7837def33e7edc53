// Stand-in for UnityEngine.Gizmos, GUI, GUIStyle, GUISkin and GUIContent: values only; nothing is drawn (GUI keeps the
// last frame's label texts).
namespace UnityEngine
{
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        public static void DrawWireCube(Vector3 center, Vector3 size)
        {
        }

        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }
    }

    public static class GUI
    {
        public static Color color { get; set; } = Color.white;
        public static GUISkin skin { get; } = new GUISkin();

        // The texts the last frame's OnGUI drew, for the host's screen.
        internal static readonly System.Collections.Generic.List<string> labels = new System.Collections.Generic.List<string>();

        public static void Label(Rect position, string text, GUIStyle style)
        {
            labels.Add(text);
        }
    }

    public class GUIStyle
    {
        public int fontSize;
        public TextAnchor alignment;
        public FontStyle fontStyle;

        public GUIStyle()
        {
        }

        public GUIStyle(GUIStyle other)
        {
            fontSize = other.fontSize;
            alignment = other.alignment;
            fontStyle = other.fontStyle;
        }
    }

    public class GUISkin
    {
        public GUIStyle label = new GUIStyle();
    }

    public class GUIContent
    {
    }
}
