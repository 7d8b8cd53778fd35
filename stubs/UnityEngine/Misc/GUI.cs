// Stand-in for UnityEngine's immediate-mode GUI: GUI, GUILayout, GUIStyle, GUISkin, GUIUtility and their
// enums (plain: nothing is drawn and there is no OnGUI pass; controls return the value they are given,
// buttons are never clicked; the clipboard holds what is copied to it).
namespace UnityEngine
{
    public enum FontStyle
    {
        Normal,
        Bold,
        Italic,
        BoldAndItalic
    }

    public enum TextAnchor
    {
        UpperLeft,
        UpperCenter,
        UpperRight,
        MiddleLeft,
        MiddleCenter,
        MiddleRight,
        LowerLeft,
        LowerCenter,
        LowerRight
    }

    public class GUIStyle
    {
        public GUIStyle()
        {
        }

        /// <summary>
        /// Only these three settings are copied; Unity's copy constructor copies the whole style.
        /// </summary>
        public GUIStyle(GUIStyle other)
        {
            alignment = other.alignment;
            fontSize = other.fontSize;
            fontStyle = other.fontStyle;
        }

        public TextAnchor alignment { get; set; }

        public int fontSize { get; set; }

        public FontStyle fontStyle { get; set; }
    }

    public sealed class GUISkin : ScriptableObject
    {
        public GUIStyle label { get; set; } = new GUIStyle();

        public GUIStyle button { get; set; } = new GUIStyle { alignment = TextAnchor.MiddleCenter };
    }

    public sealed class GUILayoutOption
    {
        internal GUILayoutOption()
        {
        }
    }

    public static class GUI
    {
        private static GUISkin s_skin;

        public static bool enabled { get; set; } = true;

        public static GUISkin skin
        {
            get => s_skin ??= ScriptableObject.CreateInstance<GUISkin>();
            set => s_skin = value;
        }
    }

    public static class GUILayout
    {
        public static GUILayoutOption Width(float width) => new GUILayoutOption();

        public static GUILayoutOption Height(float height) => new GUILayoutOption();

        public static void BeginHorizontal(params GUILayoutOption[] options)
        {
        }

        public static void EndHorizontal()
        {
        }

        public static void BeginVertical(string style, params GUILayoutOption[] options)
        {
        }

        public static void EndVertical()
        {
        }

        public static void Space(float pixels)
        {
        }

        public static void FlexibleSpace()
        {
        }

        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options)
        {
        }

        /// <summary>
        /// Always false, unlike Unity, where it is true on the frame the button is clicked.
        /// </summary>
        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) => false;

        /// <summary>
        /// Returns the given value, unlike Unity, which returns it as changed by the user's click.
        /// </summary>
        public static bool Toggle(bool value, string text, params GUILayoutOption[] options) => value;

        public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options) => value;
    }

    public static class GUIUtility
    {
        public static string systemCopyBuffer { get; set; } = "";
    }
}
