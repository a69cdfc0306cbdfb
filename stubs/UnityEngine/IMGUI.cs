// Stand-in for UnityEngine's immediate-mode GUI and Gizmos (GUI, GUISkin, GUIStyle, Gizmos) (Unity is not on this machine): plain, nothing is drawn; styles keep what is set.
namespace UnityEngine
{
    public partial class GUIStyleState
    {
        public Color textColor { get; set; } = Color.black;
    }

    public partial class GUIStyle
    {
        public GUIStyle()
        {
        }

        public GUIStyle(GUIStyle other)
        {
            normal.textColor = other.normal.textColor;
        }

        public GUIStyleState normal { get; set; } = new GUIStyleState();
    }

    public sealed partial class GUISkin : Object
    {
        public GUIStyle textArea { get; set; } = new GUIStyle();
    }

    public static partial class GUI
    {
        public static GUISkin skin { get; set; } = new GUISkin();

        public static string TextArea(Rect position, string text, GUIStyle style)
        {
            return text;
        }
    }

    public static partial class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        public static void DrawSphere(Vector3 center, float radius)
        {
        }

        public static void DrawCube(Vector3 center, Vector3 size)
        {
        }
    }
}
