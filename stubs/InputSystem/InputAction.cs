// Stand-in for the Input System package's InputAction, InputBinding and InputAction.CallbackContext (it cannot be had
// here): an enabled action takes its value from its bound controls (composites 1DAxis and 2DVector included, binding
// overrides first) or from a value the host gives it by name (StandIn.PerformAction, StandIn.SetActionValue). At the
// start of each frame every enabled action compares its value with the last one and raises started / performed /
// canceled as the package does for its action types (Button, Value, PassThrough).
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public enum InputActionType { Value = 0, Button = 1, PassThrough = 2 }

    public enum InputActionPhase { Disabled = 0, Waiting = 1, Started = 2, Performed = 3, Canceled = 4 }

    /// <summary>A control path bound to an action (with its override, when rebound).</summary>
    internal struct InputBinding
    {
        public string name { get; set; }
        public string path { get; set; }
        public string overridePath { get; set; }
        public string groups { get; set; }
        public string action { get; set; }
        public bool isComposite { get; set; }
        public bool isPartOfComposite { get; set; }
        public Guid id { get; set; }

        /// <summary>The path in use: the override when there is one.</summary>
        public string effectivePath => !string.IsNullOrEmpty(overridePath) ? overridePath : path;
    }

    public sealed class InputAction
    {
        const float PressPoint = 0.5f;

        /// <summary>The enabled actions, in the order they were enabled.</summary>
        static readonly List<InputAction> enabledActions = new List<InputAction>();

        /// <summary>Values the host gave to actions, by action name or "Map/Action".</summary>
        internal static readonly Dictionary<string, object> hostValues = new Dictionary<string, object>();

        readonly string m_Name;
        readonly InputActionType m_Type;
        internal readonly List<InputBinding> m_Bindings = new List<InputBinding>();
        internal InputActionMap m_Map;

        bool m_Enabled;
        InputActionPhase m_Phase = InputActionPhase.Disabled;
        object m_Value;
        bool m_Pressed;

        internal InputAction(string name, InputActionType type)
        {
            m_Name = name ?? "";
            m_Type = type;
        }

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        public string name => m_Name;

        public bool IsPressed() => m_Enabled && m_Pressed;

        public void Enable()
        {
            if (m_Enabled) return;
            InputState.EnsureStarted();
            m_Enabled = true;
            m_Phase = InputActionPhase.Waiting;
            m_Value = null;
            m_Pressed = false;
            enabledActions.Add(this);
        }

        /// <summary>An action that is under way is canceled.</summary>
        public void Disable()
        {
            if (!m_Enabled) return;
            InputActionPhase before = m_Phase;
            object value = m_Value;
            m_Enabled = false;
            m_Value = null;
            m_Pressed = false;
            enabledActions.Remove(this);
            if (before == InputActionPhase.Started || before == InputActionPhase.Performed)
            {
                m_Phase = InputActionPhase.Canceled;
                Raise(canceled, InputActionPhase.Canceled, value);
            }
            m_Phase = InputActionPhase.Disabled;
        }

        /// <summary>The value at the last input update; default when nothing drives the action.</summary>
        public TValue ReadValue<TValue>() where TValue : struct => Convert<TValue>(m_Enabled ? m_Value : null, this);

        internal string FullName => m_Map != null ? m_Map.name + "/" + m_Name : m_Name;

        public override string ToString() => m_Map != null ? $"{m_Map.name}/{m_Name}" : m_Name;

        static TValue Convert<TValue>(object value, InputAction action) where TValue : struct
        {
            if (value == null) return default;
            if (value is TValue v) return v;
            throw new InvalidOperationException($"Cannot read value of type '{typeof(TValue).Name}' from control bound to action '{action}' (value is a '{value.GetType().Name}')");
        }

        // ---------------------------------------------------------------- the input update

        static float Magnitude(object value) => value is Vector2 v ? v.magnitude : value is float f ? Math.Abs(f) : 0f;

        /// <summary>The host's value for the action if it gave one, else that of the most actuated binding.</summary>
        object CurrentValue()
        {
            // A value the host gave, looked up under "Map/Action" first and then under the bare
            // action name, wins over every binding. The package has no such by-name value, so in
            // this stub a bound control is ignored for as long as a host value for the action is
            // set.
            if (hostValues.TryGetValue(FullName, out object given) || hostValues.TryGetValue(m_Name, out given)) return given;
            object best = null;
            float bestMagnitude = 0f;
            for (int i = 0; i < m_Bindings.Count; i++)
            {
                InputBinding b = m_Bindings[i];
                if (b.isPartOfComposite) continue;
                object value;
                if (b.isComposite) value = Composite(i);
                else
                {
                    InputControl control = InputState.Resolve(b.effectivePath);
                    value = control?.Value;
                }
                float magnitude = Magnitude(value);
                if (value != null && (best == null || magnitude > bestMagnitude))
                {
                    best = value;
                    bestMagnitude = magnitude;
                }
            }
            return bestMagnitude > 0f ? best : null;
        }

        float Part(int compositeIndex, string partName)
        {
            float value = 0f;
            for (int i = compositeIndex + 1; i < m_Bindings.Count && m_Bindings[i].isPartOfComposite; i++)
            {
                if (!string.Equals(m_Bindings[i].name, partName, StringComparison.OrdinalIgnoreCase)) continue;
                InputControl control = InputState.Resolve(m_Bindings[i].effectivePath);
                if (control != null) value = Math.Max(value, control.Magnitude);
            }
            return value;
        }

        object Composite(int index)
        {
            string kind = m_Bindings[index].effectivePath ?? "";
            if (kind.StartsWith("1DAxis", StringComparison.OrdinalIgnoreCase) || kind.StartsWith("Axis", StringComparison.OrdinalIgnoreCase))
                return Part(index, "positive") - Part(index, "negative");
            if (kind.StartsWith("2DVector", StringComparison.OrdinalIgnoreCase) || kind.StartsWith("Dpad", StringComparison.OrdinalIgnoreCase))
            {
                var v = new Vector2(Part(index, "right") - Part(index, "left"), Part(index, "up") - Part(index, "down"));
                // The default mode normalizes digital input, so diagonals are not faster.
                return v.sqrMagnitude > 0f ? v.normalized : v;
            }
            return null;
        }

        static bool SameValue(object a, object b) => a == null ? b == null : a.Equals(b);

        void Update()
        {
            object value = CurrentValue();
            float magnitude = Magnitude(value);
            object previous = m_Value;
            m_Value = value;

            // The stub presses and releases at the same point, 0.5. A magnitude that drops from 1
            // to 0.45 releases here. The package by default releases only below 75% of the press
            // point (0.375), so it would still count that control as held.
            bool pressedNow = magnitude >= PressPoint;
            bool wasPressed = m_Pressed;
            m_Pressed = pressedNow;

            switch (m_Type)
            {
                case InputActionType.Button:
                    if (pressedNow && !wasPressed)
                    {
                        m_Phase = InputActionPhase.Started;
                        Raise(started, InputActionPhase.Started, value);
                        Perform(value);
                    }
                    else if (!pressedNow && wasPressed)
                    {
                        m_Phase = InputActionPhase.Canceled;
                        Raise(canceled, InputActionPhase.Canceled, value);
                        if (m_Enabled) m_Phase = InputActionPhase.Waiting;
                    }
                    break;

                case InputActionType.Value:
                    if (magnitude > 0f)
                    {
                        if (m_Phase == InputActionPhase.Waiting)
                        {
                            m_Phase = InputActionPhase.Started;
                            Raise(started, InputActionPhase.Started, value);
                            Perform(value);
                        }
                        else if (!SameValue(previous, value)) Perform(value);
                    }
                    else if (m_Phase == InputActionPhase.Started || m_Phase == InputActionPhase.Performed)
                    {
                        m_Phase = InputActionPhase.Canceled;
                        Raise(canceled, InputActionPhase.Canceled, value);
                        if (m_Enabled) m_Phase = InputActionPhase.Waiting;
                    }
                    break;

                default:
                    // A pass-through action performs on every change, release included.
                    if (!SameValue(previous, value)) Perform(value);
                    break;
            }
        }

        void Perform(object value)
        {
            if (!m_Enabled) return;
            m_Phase = InputActionPhase.Performed;
            Raise(performed, InputActionPhase.Performed, value);
        }

        void Raise(Action<CallbackContext> handlers, InputActionPhase phase, object value)
        {
            if (handlers == null) return;
            var context = new CallbackContext(this, phase, value);
            foreach (Action<CallbackContext> handler in handlers.GetInvocationList())
            {
                try { handler(context); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        /// <summary>Runs the input update of every enabled action (those of destroyed assets are dropped).</summary>
        internal static void UpdateAll()
        {
            foreach (InputAction action in enabledActions.ToArray())
            {
                if (!action.m_Enabled) continue;
                InputActionAsset asset = action.m_Map?.m_Asset;
                if (!(asset is null) && asset == null)
                {
                    action.Disable();
                    continue;
                }
                action.Update();
            }
        }

        internal static void ForgetAll()
        {
            enabledActions.Clear();
            hostValues.Clear();
        }

        /// <summary>What a callback of the action is given: the phase and the value at that moment.</summary>
        public struct CallbackContext
        {
            readonly InputAction m_Action;
            readonly InputActionPhase m_Phase;
            readonly object m_Value;

            internal CallbackContext(InputAction action, InputActionPhase phase, object value)
            {
                m_Action = action;
                m_Phase = phase;
                m_Value = value;
            }

            public TValue ReadValue<TValue>() where TValue : struct => Convert<TValue>(m_Value, m_Action);

            public override string ToString() =>
                string.Format(CultureInfo.InvariantCulture, "{{ action={0} phase={1} time={2} value={3} }}", m_Action, m_Phase, Time.realtimeSinceStartup, m_Value ?? "null");
        }
    }
}
