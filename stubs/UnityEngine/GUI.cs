// Stand-in for the Unity engine: immediate-mode GUI types keep what is set and draw nothing; Event.current is a pressed key's event (Input.PressKey) during OnGUI.
using System;

namespace UnityEngine
{
    /// <summary>
    /// A button never reports a click in this stub and always returns false, while Unity returns
    /// true in the frame the user clicks it.
    /// </summary>
    public enum FontStyle { Normal, Bold, Italic }

    [Flags]
    public enum EventModifiers { None = 0, Shift = 1, Control = 2, Alt = 4, Command = 8, Numeric = 16 }

    public enum EventType { KeyDown = 4, Layout = 8, Ignore = 11, Used = 12 }

    public class Font : Object
    {
        public Font() { }
        public Font(string name) { m_Name = name; }
        public int fontSize { get; set; } = 16;
        /// <summary>
        /// dynamic is fixed at true in this stub, while Unity reports it per font and gives false
        /// for a font imported with fixed glyphs.
        /// </summary>
        public bool dynamic => true;
        public Material material { get; set; }
    }

    public class Event
    {
        public static Event current { get; set; }
        public EventType type { get; set; } = EventType.Ignore;
        public EventType rawType => type;
        public KeyCode keyCode { get; set; }
        public char character { get; set; }
        public EventModifiers modifiers { get; set; }
        public Vector2 mousePosition { get; set; }
        public Vector2 delta { get; set; }
        public int button { get; set; }
        public bool shift => (modifiers & EventModifiers.Shift) != 0;
        public bool control => (modifiers & EventModifiers.Control) != 0;
        public bool alt => (modifiers & EventModifiers.Alt) != 0;
        public bool command => (modifiers & EventModifiers.Command) != 0;
        public void Use() => type = EventType.Used;
    }

    public class GUIContent
    {
        public static GUIContent none => new GUIContent("");
        public GUIContent() : this("") { }
        public GUIContent(string text) { this.text = text; }
        public GUIContent(Texture image) { this.image = image; text = ""; }
        public GUIContent(string text, string tooltip) { this.text = text; this.tooltip = tooltip; }
        public string text { get; set; }
        public Texture image { get; set; }
        public string tooltip { get; set; } = "";
    }

    public class GUIStyleState
    {
        public Texture2D background { get; set; }
    }

    public class GUIStyle
    {
        public GUIStyle() { }

        public static GUIStyle none => new GUIStyle();
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public GUIStyleState hover { get; set; } = new GUIStyleState();
        public GUIStyleState active { get; set; } = new GUIStyleState();
        public Font font { get; set; }
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
    }

    public static class GUI
    {
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static Color color { get; set; } = Color.white;
        public static Color backgroundColor { get; set; } = Color.white;
        public static bool enabled { get; set; } = true;
        public static int depth { get; set; }

        public static void Label(Rect position, string text) { }
        public static void Label(Rect position, string text, GUIStyle style) { }
        public static void Box(Rect position, string text) { }
        public static void Box(Rect position, string text, GUIStyle style) { }
        public static void Box(Rect position, GUIContent content, GUIStyle style) { }
        public static void Box(Rect position, Texture image) { }
        public static void DrawTexture(Rect position, Texture image) { }
        public static bool Button(Rect position, string text) => false;
    }
}
