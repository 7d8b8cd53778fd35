// Stand-in for the Input System's devices (working): one keyboard, one mouse and one gamepad are always
// connected, each with the controls of the real layouts (names, aliases, display names), addressable by path.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public class InputDevice : InputControl
    {
        internal InputDevice(string name, params string[] layouts)
            : base(name, name)
        {
            this.layouts = layouts;
        }

        /// <summary>
        /// The layout and its bases, e.g. Mouse, Pointer: "&lt;Pointer&gt;/delta" matches a mouse.
        /// </summary>
        internal string[] layouts { get; }

        internal bool HasLayout(string layout) => layouts.Any(l => string.Equals(l, layout, StringComparison.OrdinalIgnoreCase));

        internal override object ReadValueAsObject() => null;

        internal override float EvaluateMagnitude() => 0f;
    }

    public enum Key
    {
        /// <summary>
        /// Has no alias members such as AltGr, LeftWindows or LeftCommand, which the Input System's
        /// Key enum defines as second names for existing keys.
        /// </summary>
        None, Space, Enter, Tab, Backquote, Quote, Semicolon, Comma, Period, Slash, Backslash, LeftBracket, RightBracket,
        Minus, Equals, A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9, Digit0,
        LeftShift, RightShift, LeftAlt, RightAlt, LeftCtrl, RightCtrl, LeftMeta, RightMeta, ContextMenu, Escape,
        LeftArrow, RightArrow, UpArrow, DownArrow, Backspace, PageDown, PageUp, Home, End, Insert, Delete,
        CapsLock, NumLock, PrintScreen, ScrollLock, Pause,
        NumpadEnter, NumpadDivide, NumpadMultiply, NumpadPlus, NumpadMinus, NumpadPeriod, NumpadEquals,
        Numpad0, Numpad1, Numpad2, Numpad3, Numpad4, Numpad5, Numpad6, Numpad7, Numpad8, Numpad9,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, OEM1, OEM2, OEM3, OEM4, OEM5
    }

    public class Keyboard : InputDevice
    {
        private static readonly Dictionary<Key, string> s_symbols = new Dictionary<Key, string>
        {
            { Key.Backquote, "`" }, { Key.Quote, "'" }, { Key.Semicolon, ";" }, { Key.Comma, "," }, { Key.Period, "." },
            { Key.Slash, "/" }, { Key.Backslash, "\\" }, { Key.LeftBracket, "[" }, { Key.RightBracket, "]" },
            { Key.Minus, "-" }, { Key.Equals, "=" }, { Key.LeftCtrl, "Left Control" }, { Key.RightCtrl, "Right Control" },
            { Key.LeftMeta, "Left System" }, { Key.RightMeta, "Right System" }, { Key.Pause, "Pause/Break" },
            { Key.NumpadDivide, "Numpad /" }, { Key.NumpadMultiply, "Numpad *" }, { Key.NumpadPlus, "Numpad +" },
            { Key.NumpadMinus, "Numpad -" }, { Key.NumpadPeriod, "Numpad ." }, { Key.NumpadEquals, "Numpad =" },
        };

        private readonly KeyControl[] _keys;

        internal Keyboard()
            : base("Keyboard", "Keyboard")
        {
            _keys = new KeyControl[(int)Key.OEM5 + 1];
            for (Key key = Key.Space; key <= Key.OEM5; key++)
            {
                _keys[(int)key] = Add(new KeyControl(key, ControlName(key), DisplayName(key)));
            }
        }

        public static Keyboard current => InputSystem.GetDevice<Keyboard>();

        public KeyControl this[Key key] =>
            key > Key.None && (int)key < _keys.Length ? _keys[(int)key] : throw new ArgumentOutOfRangeException(nameof(key));

        public KeyControl aKey => this[Key.A];

        public KeyControl dKey => this[Key.D];

        public KeyControl eKey => this[Key.E];

        public KeyControl qKey => this[Key.Q];

        public KeyControl sKey => this[Key.S];

        public KeyControl wKey => this[Key.W];

        public KeyControl spaceKey => this[Key.Space];

        public KeyControl leftShiftKey => this[Key.LeftShift];

        public KeyControl rightShiftKey => this[Key.RightShift];

        public KeyControl leftCtrlKey => this[Key.LeftCtrl];

        public KeyControl rightCtrlKey => this[Key.RightCtrl];

        /// <summary>
        /// The control name of a key in the Keyboard layout: "space", "leftShift", "1", "numpad1", "OEM1".
        /// </summary>
        private static string ControlName(Key key)
        {
            string text = key.ToString();
            if (text.StartsWith("Digit", StringComparison.Ordinal))
            {
                return text.Substring("Digit".Length);
            }

            return text.StartsWith("OEM", StringComparison.Ordinal) ? text : char.ToLowerInvariant(text[0]) + text.Substring(1);
        }

        /// <summary>
        /// The readable name of a key: "Space", "Left Shift", "1", "Numpad 1", "[".
        /// </summary>
        private static string DisplayName(Key key)
        {
            // Names here come from fixed rules and a table. The Input System instead asks the
            // platform for a key's display name under the current keyboard layout, so a letter
            // key's name there can differ from the one built here.
            if (s_symbols.TryGetValue(key, out string symbol))
            {
                return symbol;
            }

            string text = key.ToString();
            if (text.StartsWith("Digit", StringComparison.Ordinal))
            {
                return text.Substring("Digit".Length);
            }

            var builder = new StringBuilder();
            for (int i = 0; i < text.Length; i++)
            {
                bool boundary = i > 0 && !text.StartsWith("OEM", StringComparison.Ordinal) &&
                                (char.IsUpper(text[i]) || (char.IsDigit(text[i]) && !char.IsDigit(text[i - 1]) && text[i - 1] != 'F'));
                if (boundary)
                {
                    builder.Append(' ');
                }

                builder.Append(text[i]);
            }

            return builder.ToString();
        }
    }

    public class Pointer : InputDevice
    {
        internal Pointer(string name, params string[] layouts)
            : base(name, layouts)
        {
            position = Add(new Vector2Control("position", "Position"));
            delta = Add(new DeltaControl("delta", "Delta"));
        }

        internal Vector2Control position { get; }

        public DeltaControl delta { get; }
    }

    public class Mouse : Pointer
    {
        internal Mouse()
            : base("Mouse", "Mouse", "Pointer")
        {
            scroll = Add(new DeltaControl("scroll", "Scroll"));
            // Only these three buttons are added, unlike the Input System's Mouse, which also has
            // forwardButton, backButton and clickCount controls.
            Add(new ButtonControl("leftButton", "Left Button", "LMB"));
            Add(new ButtonControl("rightButton", "Right Button", "RMB"));
            Add(new ButtonControl("middleButton", "Middle Button", "MMB"));
        }

        public static Mouse current => InputSystem.GetDevice<Mouse>();

        public DeltaControl scroll { get; }
    }

    public class Gamepad : InputDevice
    {
        internal Gamepad()
            : base("Gamepad", "Gamepad")
        {
            Add(new ButtonControl("buttonSouth", "Button South", "A", "a", "cross"));
            Add(new ButtonControl("buttonEast", "Button East", "B", "b", "circle"));
            Add(new ButtonControl("buttonWest", "Button West", "X", "x", "square"));
            Add(new ButtonControl("buttonNorth", "Button North", "Y", "y", "triangle"));
            Add(new ButtonControl("start", "Start"));
            Add(new ButtonControl("select", "Select"));
            Add(new DpadControl("dpad", "D-Pad"));
            leftShoulder = Add(new ButtonControl("leftShoulder", "Left Shoulder", "LB"));
            rightShoulder = Add(new ButtonControl("rightShoulder", "Right Shoulder", "RB"));
            leftTrigger = Add(new ButtonControl("leftTrigger", "Left Trigger", "LT"));
            rightTrigger = Add(new ButtonControl("rightTrigger", "Right Trigger", "RT"));
            // These sticks apply no processors, so they read exactly what was set. The Input
            // System's Gamepad layout gives both sticks a stickDeadzone processor that maps small
            // deflections to zero.
            leftStick = Add(new StickControl("leftStick", "Left Stick", "LS"));
            rightStick = Add(new StickControl("rightStick", "Right Stick", "RS"));
            Add(new ButtonControl("leftStickPress", "Left Stick Press", "LSB"));
            Add(new ButtonControl("rightStickPress", "Right Stick Press", "RSB"));
        }

        public static Gamepad current => InputSystem.GetDevice<Gamepad>();

        public ButtonControl leftShoulder { get; }

        public ButtonControl rightShoulder { get; }

        public ButtonControl leftTrigger { get; }

        public ButtonControl rightTrigger { get; }

        public StickControl leftStick { get; }

        public StickControl rightStick { get; }
    }
}
