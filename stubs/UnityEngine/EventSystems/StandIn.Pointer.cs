// Stand-in-only entry points for the UI part of the engine stand-in (the engine cannot be had here): the host places the
// pointer on UI objects and clicks, types and chooses through the EventSystem, as a player's pointer and keyboard would.
using TMPro;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public static partial class StandIn
    {
        /// <summary>Whether a player sees the UI object: its canvas groups do not make it fully transparent.</summary>
        public static bool Seen(GameObject go) => CanvasGroup.EffectiveAlpha(go) > 0f;

        /// <summary>The screen point at the centre of a UI object (for screen-space canvases world positions are pixels).</summary>
        static Vector2 ScreenPointOf(GameObject target)
        {
            if (target.transform is RectTransform rt) return rt.TransformPoint(rt.rect.center);
            return target.transform.position;
        }

        static EventSystem PointerSystem(GameObject target, out string problem)
        {
            problem = null;
            EventSystem system = EventSystem.current;
            if (system == null) problem = "there is no active EventSystem";
            else if (target == null) problem = "there is no such object";
            else if (!target.activeInHierarchy) problem = $"'{target.name}' is not active";
            else if (!EventSystem.BlocksRaycasts(target)) problem = $"'{target.name}' lets the pointer through (a CanvasGroup does not block raycasts)";
            return problem == null ? system : null;
        }

        /// <summary>Moves the pointer onto a UI object (pointer exit/enter go to the handlers); null moves it off the UI,
        /// e.g. onto the world. While it is on an active object, EventSystem.IsPointerOverGameObject() is true.</summary>
        public static void PointerEnter(GameObject target)
        {
            EventSystem system = EventSystem.current;
            if (system == null) return;
            if (target == null || PointerSystem(target, out _) == null) system.MovePointer(null, system.Pointer().position);
            else system.MovePointer(target, ScreenPointOf(target));
        }

        public static void PointerExit() => PointerEnter(null);

        /// <summary>Clicks the object with the left button through the EventSystem: enter, down, up and click go to the
        /// handlers on it and its parents. Returns null on success, else why nothing took the click. The pointer stays on
        /// the object afterwards, as a player's would.</summary>
        public static string Click(GameObject target)
        {
            EventSystem system = PointerSystem(target, out string problem);
            if (system == null) return problem;
            GameObject clicked = system.Click(target, ScreenPointOf(target));
            // A handled click may have destroyed its button (e.g. a click that quits the game): it still counts.
            return !(clicked is null) ? null : $"nothing on '{target.name}' or above it handles a click";
        }

        /// <summary>Clicks a TMP_InputField, types the text into it (each character as a key press, replacing the selected
        /// text) and, when asked, presses Enter. Returns null on success, else the reason.</summary>
        public static string Type(GameObject target, string text, bool submit = true)
        {
            EventSystem system = PointerSystem(target, out string problem);
            if (system == null) return problem;
            TMP_InputField field = target.GetComponent<TMP_InputField>();
            if (field == null) return $"'{target.name}' has no TMP_InputField";
            system.Click(target, ScreenPointOf(target));
            return field.Type(text, submit) ? null : $"the input field '{target.name}' takes no input";
        }

        /// <summary>Opens a TMP_Dropdown with a click and chooses the option at the index. Returns null on success, else the reason.</summary>
        public static string SelectOption(GameObject target, int index)
        {
            EventSystem system = PointerSystem(target, out string problem);
            if (system == null) return problem;
            TMP_Dropdown dropdown = target.GetComponent<TMP_Dropdown>();
            if (dropdown == null) return $"'{target.name}' has no TMP_Dropdown";
            system.Click(target, ScreenPointOf(target));
            return dropdown.Choose(index) ? null : $"the dropdown '{target.name}' cannot choose option {index}";
        }

        /// <summary>Presses the pointer on a Slider and drags its handle to the value (kept within the slider's range), as a
        /// player does. Returns null on success, else the reason.</summary>
        public static string Slide(GameObject target, float value)
        {
            EventSystem system = PointerSystem(target, out string problem);
            if (system == null) return problem;
            UI.Slider slider = target.GetComponent<UI.Slider>();
            if (slider == null) return $"'{target.name}' has no Slider";
            if (!slider.IsActive() || !slider.IsInteractable()) return $"the slider '{target.name}' takes no input";
            system.Click(target, ScreenPointOf(target));
            slider.value = value;
            return null;
        }

        /// <summary>Adds a listener as the inspector does (a method of an object, called by name); unlike listeners added in
        /// code, Instantiate copies it, pointed at the copy when the object is inside the copied hierarchy.</summary>
        public static void AddPersistentListener(UnityEventBase unityEvent, Object target, string methodName)
            => unityEvent.AddPersistentCall(target, methodName, false, null);

        /// <summary>A persistent listener called with a fixed argument instead of the event's.</summary>
        public static void AddPersistentListener(UnityEventBase unityEvent, Object target, string methodName, object argument)
            => unityEvent.AddPersistentCall(target, methodName, true, argument);
    }
}
