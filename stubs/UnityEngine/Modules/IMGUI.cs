// Stand-in for Unity: immediate-mode GUI and gizmos; nothing is drawn, values are kept.
namespace UnityEngine
{
    public class GUIStyle
    {
        public string name = "";
        public RectOffset padding = new RectOffset();
        public float fixedWidth;
        public GUIStyle(string styleName) { name = styleName; }
    }

    public static class GUI
    {
        public static Color color = Color.white;
        public static void Box(Rect position, string text) { }
    }

    /// <summary>
    /// Calls are accepted anywhere here, while Unity throws when GUILayout is used outside OnGUI.
    /// </summary>
    public static class GUILayout
    {
        public static void BeginArea(Rect screenRect) { }
        public static void EndArea() { }
        public static void BeginVertical() { }
        public static void EndVertical() { }
        public static void Space(float pixels) { }
        public static void Label(string text) { }
        public static void Label(string text, GUIStyle style) { }
    }

    public static class Gizmos
    {
        public static Color color = Color.white;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawSphere(Vector3 center, float radius) { }
    }
}
