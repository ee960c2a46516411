// Stand-in for the Unity engine: Input reads no device: a key pressed through PressKey is down (with its modifiers held) for
// one frame, in which OnGUI gets its KeyDown event, and comes up in the frame after; a mouse button is down while
// HoldMouseButton holds it; other keys and buttons are up, the pointer rests where MovePointer put it.
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32, Hash = 35,
        Percent = 37, Plus = 43, Minus = 45, Slash = 47, Alpha0 = 48, Alpha1 = 49, Alpha2 = 50, Equals = 61, At = 64,
        BackQuote = 96, A = 97, B = 98, C = 99, D = 100, E = 101, F = 102, G = 103, H = 104, I = 105, K = 107, L = 108,
        M = 109, N = 110, O = 111, P = 112, Q = 113, R = 114, S = 115, T = 116, U = 117, V = 118, W = 119, X = 120, Y = 121,
        Z = 122, Pipe = 124, Delete = 127, Keypad1 = 257, Keypad2 = 258, Keypad3 = 259, Keypad4 = 260, Keypad5 = 261,
        Keypad6 = 262, Keypad7 = 263, KeypadEnter = 271, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
        Insert = 277, Home = 278, End = 279, PageUp = 280, PageDown = 281, F2 = 283, F6 = 287, F12 = 293, RightShift = 303,
        LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308, RightCommand = 309,
        LeftCommand = 310, Help = 315, Print = 316, Menu = 319, Mouse2 = 325
    }

    public static class Input
    {
        static readonly ConcurrentQueue<Event> s_Pressed = new();
        static readonly HashSet<KeyCode> s_Down = new();
        static readonly HashSet<KeyCode> s_Held = new();
        static readonly HashSet<KeyCode> s_Up = new();

        public static Vector3 mousePosition { get; private set; }

        // Stand-in's entry point (no Unity member): the pointer moves to the screen position.
        public static void MovePointer(Vector3 position) => mousePosition = position;
        public static string inputString => "";

        public static bool GetKey(KeyCode key) => s_Down.Contains(key);
        public static bool GetKey(string name) => false;
        public static bool GetKeyDown(KeyCode key) => s_Down.Contains(key);
        public static bool GetKeyDown(string name) => false;
        public static bool GetKeyUp(KeyCode key) => s_Up.Contains(key);
        public static bool GetKeyUp(string name) => false;
        static readonly HashSet<int> s_Buttons = new();
        public static bool GetMouseButton(int button) => s_Buttons.Contains(button);
        // Stand-in's entry point (no Unity member): the mouse button goes down, or up.
        public static void HoldMouseButton(int button, bool down) { if (down) s_Buttons.Add(button); else s_Buttons.Remove(button); }
        public static bool GetMouseButtonDown(int button) => false;
        public static void ResetInputAxes() => s_Down.Clear();

        // Stand-in's entry point (no Unity member): the key is pressed in the next frame, with the modifiers' keys held.
        public static void PressKey(KeyCode key, EventModifiers modifiers = EventModifiers.None) =>
            s_Pressed.Enqueue(new Event { type = EventType.KeyDown, keyCode = key, modifiers = modifiers });

        // Called by the frame loop: at the start of a frame the next pressed key goes down; the keys that went down in the last
        // frame and not again come up.
        internal static Event BeginFrame()
        {
            s_Down.Clear();
            s_Up.Clear();
            s_Up.UnionWith(s_Held);
            s_Held.Clear();
            if (!s_Pressed.TryDequeue(out Event e)) return null;
            s_Down.Add(e.keyCode);
            if (e.shift) s_Down.Add(KeyCode.LeftShift);
            if (e.control) s_Down.Add(KeyCode.LeftControl);
            if (e.alt) s_Down.Add(KeyCode.LeftAlt);
            if (e.command) s_Down.Add(KeyCode.LeftCommand);
            s_Held.UnionWith(s_Down);
            s_Up.ExceptWith(s_Down);
            return e;
        }
    }
}
