// Stand-in for Unity's immediate-mode GUI (IMGUI), as a configuration manager draws a setting with it.
// Nothing is drawn: a button answers true on the draw after the host says it is pressed, as a
// player's click would.
namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, MiddleCenter }

    public sealed class GUIStyle
    {
        public GUIStyle() { }
        public GUIStyle(GUIStyle other) { alignment = other.alignment; }
        public TextAnchor alignment { get; set; }
    }

    public sealed class GUISkin
    {
        public GUIStyle label { get; } = new GUIStyle();
    }

    public static class GUI
    {
        public static GUISkin skin { get; } = new GUISkin();
    }

    public sealed class GUILayoutOption { }

    public static class GUILayout
    {
        // The caption of the button the player presses on the next draw; a press is used up once seen.
        public static string pressed;

        public static bool Button(string text, params GUILayoutOption[] options)
        {
            if (text != pressed) return false;
            pressed = null;
            return true;
        }

        public static void Label(string text, params GUILayoutOption[] options) { }
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { }

        public static GUILayoutOption Width(float width) => new GUILayoutOption();
        public static GUILayoutOption MinWidth(float width) => new GUILayoutOption();
        public static GUILayoutOption ExpandWidth(bool expand) => new GUILayoutOption();
    }
}
