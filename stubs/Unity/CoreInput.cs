// Stand-in for the Unity engine's keyboard and mouse input (UnityEngine); not the real engine.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Input is fed by the host between frames and read by behaviours during the next frame.</summary>
    public static class Input
    {
        private static readonly HashSet<KeyCode> Held = new();
        private static readonly HashSet<KeyCode> Down = new();
        private static readonly HashSet<KeyCode> Up = new();
        private static readonly HashSet<KeyCode> QueuedDown = new();
        private static readonly HashSet<KeyCode> QueuedUp = new();
        private static readonly HashSet<KeyCode> Tapped = new();

        private static Vector2 _queuedScroll;

        /// <summary>
        /// Settable so the host can place the pointer; in Unity this property is read-only.
        /// </summary>
        public static Vector3 mousePosition { get; set; }

        /// <summary>The wheel movement of this frame, fed by SetScroll.</summary>
        public static Vector2 mouseScrollDelta { get; private set; }

        public static bool GetKey(KeyCode key) => Held.Contains(key);

        public static bool GetKeyDown(KeyCode key) => Down.Contains(key);

        public static bool GetKeyUp(KeyCode key) => Up.Contains(key);

        /// <summary>No mouse button is held: the host feeds keys and the wheel only.</summary>
        public static bool GetMouseButton(int button) => false;

        /// <summary>The keys go down (and are held) during the next frame only; they come up in the frame after.</summary>
        public static void Press(params KeyCode[] keys)
        {
            foreach (KeyCode key in keys)
            {
                QueuedDown.Add(key);
                Tapped.Add(key);
            }
        }

        /// <summary>The wheel moves by this much during the next frame only.</summary>
        public static void SetScroll(float y) => _queuedScroll = new Vector2(0f, y);

        /// <summary>
        /// Trace for Press(A): this call puts A in Down and Held. EndFrame then drops A from Held
        /// and queues it up. The next BeginFrame puts A in Up, so GetKeyUp is true exactly one
        /// frame after GetKeyDown.
        /// </summary>
        internal static void BeginFrame()
        {
            Down.UnionWith(QueuedDown);
            Up.UnionWith(QueuedUp);
            Held.ExceptWith(QueuedUp);
            Held.UnionWith(QueuedDown);
            QueuedDown.Clear();
            QueuedUp.Clear();
            mouseScrollDelta = _queuedScroll;
            _queuedScroll = Vector2.zero;
        }

        internal static void EndFrame()
        {
            mouseScrollDelta = Vector2.zero;
            Down.Clear();
            Up.Clear();
            // Keys that were only tapped are released here. This keeps Held from holding them
            // beyond their single frame.
            Held.ExceptWith(Tapped);
            QueuedUp.UnionWith(Tapped);
            Tapped.Clear();
        }

        internal static void Clear()
        {
            Held.Clear();
            Down.Clear();
            Up.Clear();
            QueuedDown.Clear();
            QueuedUp.Clear();
            Tapped.Clear();
            mousePosition = Vector3.zero;
            mouseScrollDelta = _queuedScroll = Vector2.zero;
        }
    }

    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Clear = 12,
        Return = 13,
        Pause = 19,
        Escape = 27,
        Space = 32,
        Quote = 39,
        Comma = 44,
        Minus = 45,
        Period = 46,
        Slash = 47,
        Alpha0 = 48,
        Alpha1,
        Alpha2,
        Alpha3,
        Alpha4,
        Alpha5,
        Alpha6,
        Alpha7,
        Alpha8,
        Alpha9,
        Semicolon = 59,
        Equals = 61,
        LeftBracket = 91,
        Backslash = 92,
        RightBracket = 93,
        BackQuote = 96,
        A = 97,
        B,
        C,
        D,
        E,
        F,
        G,
        H,
        I,
        J,
        K,
        L,
        M,
        N,
        O,
        P,
        Q,
        R,
        S,
        T,
        U,
        V,
        W,
        X,
        Y,
        Z,
        Delete = 127,
        Keypad0 = 256,
        Keypad1,
        Keypad2,
        Keypad3,
        Keypad4,
        Keypad5,
        Keypad6,
        Keypad7,
        Keypad8,
        Keypad9,
        KeypadPeriod,
        KeypadDivide,
        KeypadMultiply,
        KeypadMinus,
        KeypadPlus,
        KeypadEnter,
        KeypadEquals,
        UpArrow,
        DownArrow,
        RightArrow,
        LeftArrow,
        Insert,
        Home,
        End,
        PageUp,
        PageDown,
        F1,
        F2,
        F3,
        F4,
        F5,
        F6,
        F7,
        F8,
        F9,
        F10,
        F11,
        F12,
        F13,
        F14,
        F15,
        Numlock = 300,
        CapsLock,
        ScrollLock,
        RightShift,
        LeftShift,
        RightControl,
        LeftControl,
        RightAlt,
        LeftAlt,
        RightCommand,
        LeftCommand,
        LeftWindows,
        RightWindows,
        AltGr,
        Help = 315,
        Print,
        SysReq,
        Break,
        Menu,
        Mouse0 = 323,
        Mouse1,
        Mouse2,
        Mouse3,
        Mouse4,
        Mouse5,
        Mouse6
    }

    public enum CursorLockMode
    {
        None,
        Locked,
        Confined
    }
}
