// Stand-in-only entry points of the Input System stand-in (the package cannot be had here): the host drives the mouse,
// the keyboard and the actions by name through these; the game's code never calls them.
using System;
using UnityEngine.InputSystem;

namespace UnityEngine
{
    public static partial class StandIn
    {
        /// <summary>Presses the action (value 1) at the next frame's input update and releases it at the one after, in
        /// every asset that has an action of that name ("Action" or "Map/Action"): started, performed, then canceled.</summary>
        public static void PerformAction(string actionName)
        {
            if (string.IsNullOrEmpty(actionName)) throw new ArgumentException("An action name is needed.", nameof(actionName));
            InputState.Schedule(1, () => InputAction.hostValues[actionName] = 1f);
            InputState.Schedule(2, () => InputAction.hostValues.Remove(actionName));
        }

        /// <summary>Holds the action at the value (a float, or a Vector2 for vector actions) from the next frame's input
        /// update on; null lets go of it.</summary>
        public static void SetActionValue(string actionName, object value)
        {
            if (string.IsNullOrEmpty(actionName)) throw new ArgumentException("An action name is needed.", nameof(actionName));
            if (value != null && !(value is float) && !(value is Vector2)) throw new ArgumentException("The value must be a float or a Vector2.", nameof(value));
            InputState.Schedule(1, () =>
            {
                if (value == null) InputAction.hostValues.Remove(actionName);
                else InputAction.hostValues[actionName] = value;
            });
        }

        /// <summary>Moves the mouse pointer to the screen position (pixels from the bottom left); the move is its delta.</summary>
        public static void SetPointer(Vector2 screenPosition)
        {
            Mouse mouse = Mouse.current;
            mouse.delta.value += screenPosition - mouse.position.value;
            mouse.position.value = screenPosition;
        }

        public static Vector2 PointerPosition => Mouse.current.position.value;

        /// <summary>Presses or releases a mouse button: 0 left, 1 right, 2 middle.</summary>
        public static void SetMouseButton(int button, bool pressed)
        {
            Mouse mouse = Mouse.current;
            InputSystem.Controls.ButtonControl control = button == 0 ? mouse.leftButton : button == 1 ? mouse.rightButton : button == 2 ? mouse.middleButton
                : throw new ArgumentOutOfRangeException(nameof(button));
            control.Set(pressed);
        }

        /// <summary>Turns the wheel for one frame (120 per notch).</summary>
        public static void SetScroll(Vector2 scroll) => Mouse.current.scroll.value = scroll;

        public static void SetKey(Key key, bool pressed) => Keyboard.current[key].Set(pressed);
    }
}
