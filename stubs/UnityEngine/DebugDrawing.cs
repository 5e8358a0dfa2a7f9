// Stand-in for the Unity engine: Gizmos and immediate-mode GUI as plain data (nothing is drawn), and Font.
namespace UnityEngine
{
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, Vector3.one);

        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }

    public static class GUI
    {
        static GUISkin s_Skin;

        public static Color color { get; set; } = Color.white;

        public static GUISkin skin => s_Skin ??= new GUISkin();

        public static void DrawTexture(Rect position, Texture image) { }
        public static void Label(Rect position, string text, GUIStyle style) { }
    }

    public class GUISkin : ScriptableObject
    {
        public GUIStyle label { get; set; } = new GUIStyle();
    }

    public class GUIStyleState
    {
        public Color textColor { get; set; } = Color.black;
    }

    public class GUIStyle
    {
        internal GUIStyle() { }

        /// <summary>
        /// Copies only the text colour and fontSize, whereas Unity's copy constructor copies every
        /// style setting; a null source leaves the defaults here.
        /// </summary>
        public GUIStyle(GUIStyle other)
        {
            if (other == null) return;
            normal = new GUIStyleState { textColor = other.normal.textColor };
            fontSize = other.fontSize;
        }

        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public int fontSize { get; set; }
    }

    /// <summary>A font asset: a plain object (no glyphs).</summary>
    public class Font : Object
    {
        internal Font() { }
    }
}
