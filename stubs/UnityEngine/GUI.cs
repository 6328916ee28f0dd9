// Stand-in for Unity: immediate-mode GUI (GUI, GUILayout) and Gizmos. Plain: they draw nothing, and no button is
// ever clicked.
namespace UnityEngine
{
    public partial class GUI
    {
        public static Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
        public static void Label(Rect position, string text) { }
        public static bool Button(Rect position, string text) { return false; }
        public static void DrawTexture(Rect position, Texture image) { }
    }

    public sealed partial class GUILayoutOption { }

    public partial class GUILayout
    {
        public static void Label(string text, params GUILayoutOption[] options) { }
        public static bool Button(string text, params GUILayoutOption[] options) { return false; }
        public static void BeginArea(Rect screenRect) { }
        public static void EndArea() { }
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
    }

    public sealed partial class Gizmos
    {
        public static Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
        public static void DrawLine(Vector3 from, Vector3 to) { }
    }
}
