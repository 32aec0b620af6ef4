// Stand-in for the Input System package's devices and controls (UnityEngine.InputSystem: InputDevice, Pointer, Mouse,
// Keyboard, Key; UnityEngine.InputSystem.Controls) (it cannot be had here): one mouse and one keyboard whose state the
// host sets through UnityEngine.StandIn (SetPointer, SetMouseButton, SetScroll, SetKey). Per-frame values (pointer delta,
// scroll) go back to zero at the end of the frame they came in.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem.Controls
{
    /// <summary>A named value on a device, addressed by a path such as "&lt;Mouse&gt;/leftButton".</summary>
    public abstract class InputControl
    {
        internal InputControl(InputDevice device, string name)
        {
            this.device = device;
            this.name = name;
        }

        internal InputDevice device { get; }
        internal string name { get; }
        string path => "/" + device.name + "/" + name;

        /// <summary>The value boxed: a float for buttons and axes, a Vector2 for positions and deltas.</summary>
        internal abstract object Value { get; }

        /// <summary>How far the control is actuated (0 at rest).</summary>
        internal abstract float Magnitude { get; }

        public override string ToString() => path;
    }

    public abstract class InputControl<TValue> : InputControl where TValue : struct
    {
        internal InputControl(InputDevice device, string name) : base(device, name) { }

        public abstract TValue ReadValue();

        internal override object Value => ReadValue();
    }

    public class AxisControl : InputControl<float>
    {
        internal float value;

        internal AxisControl(InputDevice device, string name) : base(device, name) { }

        public override float ReadValue() => value;

        internal override float Magnitude => Math.Abs(value);
    }

    /// <summary>A button: 1 when held, 0 when not; pressed from 0.5 on.</summary>
    public class ButtonControl : AxisControl
    {
        internal ButtonControl(InputDevice device, string name) : base(device, name) { }

        public bool isPressed => value >= 0.5f;

        internal void Set(bool pressed) => value = pressed ? 1f : 0f;
    }

    public sealed class KeyControl : ButtonControl
    {
        internal KeyControl(InputDevice device, Key key) : base(device, InputState.KeyControlName(key)) { }
    }

    public sealed class Vector2Control : InputControl<Vector2>
    {
        internal Vector2 value;

        internal Vector2Control(InputDevice device, string name) : base(device, name)
        {
            x = new Vector2Component(device, name + "/x", this, 0);
            y = new Vector2Component(device, name + "/y", this, 1);
        }

        internal AxisControl x { get; }
        internal AxisControl y { get; }

        public override Vector2 ReadValue() => value;

        internal override float Magnitude => value.magnitude;

        /// <summary>One axis of a Vector2 control ("&lt;Mouse&gt;/scroll/y").</summary>
        sealed class Vector2Component : AxisControl
        {
            readonly Vector2Control parent;
            readonly int axis;

            internal Vector2Component(InputDevice device, string name, Vector2Control parent, int axis) : base(device, name)
            {
                this.parent = parent;
                this.axis = axis;
            }

            public override float ReadValue() => parent.value[axis];

            internal override float Magnitude => Math.Abs(ReadValue());
        }
    }
}

namespace UnityEngine.InputSystem
{
    public enum Key
    {
        None = 0, Space, Enter, Tab, Backquote, Quote, Semicolon, Comma, Period, Slash, Backslash, LeftBracket, RightBracket,
        Minus, Equals, A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9, Digit0,
        LeftShift, RightShift, LeftAlt, RightAlt, LeftCtrl, RightCtrl, LeftMeta, RightMeta, ContextMenu,
        Escape, LeftArrow, RightArrow, UpArrow, DownArrow, Backspace, PageDown, PageUp, Home, End, Insert, Delete,
        CapsLock, NumLock, PrintScreen, ScrollLock, Pause,
        NumpadEnter, NumpadDivide, NumpadMultiply, NumpadPlus, NumpadMinus, NumpadPeriod, NumpadEquals,
        Numpad0, Numpad1, Numpad2, Numpad3, Numpad4, Numpad5, Numpad6, Numpad7, Numpad8, Numpad9,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12
    }

    public abstract class InputDevice
    {
        internal InputDevice(string name) { this.name = name; }

        internal string name { get; }

        /// <summary>The control at the path below the device ("leftButton", "scroll/y"), or null.</summary>
        internal abstract InputControl Find(string controlPath);

        public override string ToString() => name;
    }

    public class Pointer : InputDevice
    {
        internal Pointer(string name) : base(name)
        {
            position = new Vector2Control(this, "position");
            delta = new Vector2Control(this, "delta");
        }

        public Vector2Control position { get; }
        internal Vector2Control delta { get; }

        internal override InputControl Find(string controlPath)
        {
            switch (controlPath)
            {
                case "position": return position;
                case "position/x": return position.x;
                case "position/y": return position.y;
                case "delta": return delta;
                case "delta/x": return delta.x;
                case "delta/y": return delta.y;
                default: return null;
            }
        }
    }

    public sealed class Mouse : Pointer
    {
        internal Mouse() : base("Mouse")
        {
            leftButton = new ButtonControl(this, "leftButton");
            rightButton = new ButtonControl(this, "rightButton");
            middleButton = new ButtonControl(this, "middleButton");
            scroll = new Vector2Control(this, "scroll");
        }

        /// <summary>The one mouse (made afresh at every engine start).</summary>
        public static Mouse current => InputState.mouse;

        internal ButtonControl leftButton { get; }
        internal ButtonControl rightButton { get; }
        internal ButtonControl middleButton { get; }
        internal Vector2Control scroll { get; }

        internal override InputControl Find(string controlPath)
        {
            switch (controlPath)
            {
                case "leftButton": return leftButton;
                case "rightButton": return rightButton;
                case "middleButton": return middleButton;
                case "scroll": return scroll;
                case "scroll/x": return scroll.x;
                case "scroll/y": return scroll.y;
                default: return base.Find(controlPath);
            }
        }
    }

    public sealed class Keyboard : InputDevice
    {
        readonly Dictionary<Key, KeyControl> keys = new Dictionary<Key, KeyControl>();

        internal Keyboard() : base("Keyboard")
        {
            foreach (Key key in Enum.GetValues(typeof(Key)))
                if (key != Key.None) keys[key] = new KeyControl(this, key);
        }

        /// <summary>The one keyboard (made afresh at every engine start).</summary>
        public static Keyboard current => InputState.keyboard;

        internal KeyControl this[Key key] => keys[key];

        public KeyControl enterKey => keys[Key.Enter];
        public KeyControl hKey => keys[Key.H];
        public KeyControl wKey => keys[Key.W];

        internal override InputControl Find(string controlPath)
        {
            foreach (KeyControl control in keys.Values)
                if (string.Equals(control.name, controlPath, StringComparison.OrdinalIgnoreCase)) return control;
            return null;
        }
    }

    /// <summary>The devices and the input update at the start of each frame, where the enabled actions see the new
    /// state.</summary>
    internal static class InputState
    {
        internal static Mouse mouse;
        internal static Keyboard keyboard;

        static InputState()
        {
            Engine.Resetting += Reset;
            Engine.FrameStarting += Update;
            Engine.FrameEnded += EndFrame;
            Reset();
        }

        static void Reset()
        {
            mouse = new Mouse();
            keyboard = new Keyboard();
            scheduled.Clear();
            InputAction.ForgetAll();
        }

        /// <summary>Makes sure the input update runs at each frame.</summary>
        internal static void EnsureStarted() { }

        static readonly List<(int frame, Action change)> scheduled = new List<(int, Action)>();

        /// <summary>Makes a change at the input update of a coming frame (1 = the next frame to run).</summary>
        internal static void Schedule(int framesAhead, Action change)
        {
            EnsureStarted();
            scheduled.Add((Time.frameCount + framesAhead, change));
        }

        static void Update()
        {
            var due = scheduled.FindAll(s => s.frame <= Time.frameCount);
            scheduled.RemoveAll(s => s.frame <= Time.frameCount);
            foreach (var s in due) s.change();
            InputAction.UpdateAll();
        }

        static void EndFrame()
        {
            // Deltas and the wheel count for the frame they came in only.
            mouse.delta.value = Vector2.zero;
            mouse.scroll.value = Vector2.zero;
        }

        /// <summary>The control at a binding path such as "&lt;Mouse&gt;/scroll/y" or "&lt;Keyboard&gt;/escape".</summary>
        internal static InputControl Resolve(string path)
        {
            if (string.IsNullOrEmpty(path) || path[0] != '<') return null;
            int close = path.IndexOf('>');
            if (close < 0 || close + 2 > path.Length) return null;
            string layout = path.Substring(1, close - 1);
            string control = path.Substring(close + 2);
            switch (layout)
            {
                case "Mouse": return mouse.Find(control);
                case "Pointer": return mouse.Find(control);
                case "Keyboard": return keyboard.Find(control);
                default: return null;
            }
        }

        /// <summary>The control name of a key as binding paths write it: "escape", "upArrow", "1" for Digit1, "f1".</summary>
        internal static string KeyControlName(Key key)
        {
            string n = key.ToString();
            if (n.StartsWith("Digit", StringComparison.Ordinal)) return n.Substring(5);
            return char.ToLowerInvariant(n[0]) + n.Substring(1);
        }
    }
}
