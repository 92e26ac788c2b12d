// Stand-in for the Unity engine (UnityEngine): immediate-mode GUI that records each frame's draws (GUI.Draw, GUI.LastFrame), GUIStyle, Event and Screen; a plain engine, not a renderer.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FontStyle { Bold }
    public enum TextAnchor { UpperLeft, LowerLeft, LowerRight }
    public enum EventType { Repaint, Layout }

    public class Event
    {
        public EventType type = EventType.Layout;
        public static Event current { get; } = new Event();
    }

    public static class Screen
    {
        /// <summary>
        /// The screen size is fixed at 1920 by 1080 in this stub, while Unity reports the actual
        /// screen or window size.
        /// </summary>
        public static int width { get; } = 1920;
        public static int height { get; } = 1080;
    }

    public class GUIStyleState
    {
        public Color textColor;
    }

    public class GUIStyle
    {
        public int fontSize;
        public FontStyle fontStyle;
        public TextAnchor alignment;
        public bool wordWrap, richText;
        public GUIStyleState normal = new GUIStyleState();

        public GUIStyle() { }
        /// <summary>
        /// The source style is ignored here, so the copy keeps default settings, while Unity's copy
        /// constructor copies the other style's settings.
        /// </summary>
        public GUIStyle(GUIStyle other) { }
    }

    public class GUISkin : ScriptableObject
    {
        public GUIStyle label = new GUIStyle();
        public GUIStyle box = new GUIStyle();
    }

    public static class GUI
    {
        // One recorded draw: kind is "label", "box" or "texture".
        public class Draw
        {
            public string kind, text;
            public Rect rect;
            public Color color;
        }

        internal static List<Draw> current = new List<Draw>();
        public static List<Draw> LastFrame { get; internal set; } = new List<Draw>();

        public static Color color = Color.white;
        public static Color backgroundColor;
        public static GUISkin skin { get; } = ScriptableObject.CreateInstance<GUISkin>();

        private static void Add(string kind, Rect r, string text) => current.Add(new Draw { kind = kind, rect = r, text = text, color = color });

        public static void Label(Rect position, string text) => Add("label", position, text);
        public static void Label(Rect position, string text, GUIStyle style) => Add("label", position, text);
        public static void Box(Rect position, string text, GUIStyle style) => Add("box", position, text);
        public static void DrawTexture(Rect position, Texture image) => Add("texture", position, null);
        public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords) => Add("texture", position, null);
    }
}
