// Stand-in for the Unity engine (UnityEngine): immediate-mode GUI that records each frame's draws (GUI.Draw, GUI.LastFrame), GUIStyle, Event and Screen; a plain engine, not a renderer.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }
    public enum EventType { MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6, Repaint = 7, Layout = 8, Used = 12 }

    public class Event
    {
        public EventType type = EventType.Layout;
        public static Event current { get; } = new Event();
    }

    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public class GUIStyleState
    {
        public Color textColor = Color.black;
        public Texture2D background;
    }

    public class GUIStyle
    {
        public int fontSize;
        public FontStyle fontStyle;
        public TextAnchor alignment;
        public bool wordWrap, richText = true;
        public GUIStyleState normal = new GUIStyleState();

        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            fontSize = other.fontSize;
            fontStyle = other.fontStyle;
            alignment = other.alignment;
            wordWrap = other.wordWrap;
            richText = other.richText;
            normal = new GUIStyleState { textColor = other.normal.textColor, background = other.normal.background };
        }
    }

    public class GUISkin : ScriptableObject
    {
        public GUIStyle label = new GUIStyle { normal = { textColor = new Color(0.9f, 0.9f, 0.9f) }, wordWrap = true };
        public GUIStyle box = new GUIStyle { normal = { textColor = new Color(0.8f, 0.8f, 0.8f) }, alignment = TextAnchor.UpperCenter };
        public GUIStyle button = new GUIStyle { normal = { textColor = new Color(0.9f, 0.9f, 0.9f) }, alignment = TextAnchor.MiddleCenter };
    }

    public static class GUI
    {
        // One recorded draw: kind is "label", "box" or "texture".
        public class Draw
        {
            public string kind, text;
            public Rect rect, texCoords;
            public Color color, backgroundColor, textColor;
            public Texture texture;
            public int fontSize;
            public override string ToString() => $"{kind} {rect} \"{text}\" {color}";
        }

        internal static List<Draw> current = new List<Draw>();
        public static List<Draw> LastFrame { get; internal set; } = new List<Draw>();

        public static Color color = Color.white;
        public static Color backgroundColor = Color.white;
        public static Color contentColor = Color.white;
        public static bool enabled = true;
        public static GUISkin skin { get; set; } = ScriptableObject.CreateInstance<GUISkin>();

        private static void Add(string kind, Rect r, string text, GUIStyle st, Texture tex, Rect uv) => current.Add(new Draw
        {
            kind = kind, rect = r, text = text, color = color, backgroundColor = backgroundColor, texture = tex, texCoords = uv,
            textColor = st != null ? st.normal.textColor : color, fontSize = st != null ? st.fontSize : 0
        });

        public static void Label(Rect position, string text) => Label(position, text, skin.label);
        public static void Label(Rect position, string text, GUIStyle style) => Add("label", position, text, style, null, default);
        public static void Box(Rect position, string text) => Box(position, text, skin.box);
        public static void Box(Rect position, string text, GUIStyle style) => Add("box", position, text, style, null, default);
        public static void DrawTexture(Rect position, Texture image) => DrawTexture(position, image, ScaleMode.StretchToFill);
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend = true, float imageAspect = 0f) =>
            Add("texture", position, null, null, image, new Rect(0f, 0f, 1f, 1f));
        public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords, bool alphaBlend = true) =>
            Add("texture", position, null, null, image, texCoords);
    }
}
