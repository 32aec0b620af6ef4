// Stand-in for UnityEngine.EventSystems (the engine cannot be had here): the EventSystem, pointer event data, the handler
// interfaces, ExecuteEvents and the base of UI components. The pointer is driven by the host (StandIn.PointerEnter/Click/…):
// there is no screen to raycast against, so the object under the pointer is the one the host placed it on.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    /// <summary>Base of the UI components: the engine's messages as overridable methods.</summary>
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }

        /// <summary>Enabled and its object active in the hierarchy.</summary>
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public abstract class AbstractEventData
    {
    }

    public class BaseEventData : AbstractEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    /// <summary>What a raycast of the pointer found.</summary>
    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
        public Vector2 screenPosition;
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public GameObject pointerEnter { get; set; }
        public GameObject pointerPress { get; set; }
        public GameObject rawPointerPress { get; set; }
        public RaycastResult pointerCurrentRaycast { get; set; }
        public RaycastResult pointerPressRaycast { get; set; }
        public List<GameObject> hovered = new List<GameObject>();
        public bool eligibleForClick { get; set; }
        public int pointerId { get; set; } = -1;
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 pressPosition { get; set; }
        public float clickTime { get; set; }
        public int clickCount { get; set; }
        public bool dragging { get; set; }
        public InputButton button { get; set; }
    }

    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }

    /// <summary>Sends an event to the handlers on a GameObject (or the first of its parents that has one).</summary>
    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static EventFunction<IPointerEnterHandler> pointerEnterHandler { get; } = (h, e) => h.OnPointerEnter((PointerEventData)e);
        public static EventFunction<IPointerExitHandler> pointerExitHandler { get; } = (h, e) => h.OnPointerExit((PointerEventData)e);
        public static EventFunction<IPointerDownHandler> pointerDownHandler { get; } = (h, e) => h.OnPointerDown((PointerEventData)e);
        public static EventFunction<IPointerUpHandler> pointerUpHandler { get; } = (h, e) => h.OnPointerUp((PointerEventData)e);
        public static EventFunction<IPointerClickHandler> pointerClickHandler { get; } = (h, e) => h.OnPointerClick((PointerEventData)e);
        public static EventFunction<ISelectHandler> selectHandler { get; } = (h, e) => h.OnSelect(e);
        public static EventFunction<IDeselectHandler> deselectHandler { get; } = (h, e) => h.OnDeselect(e);

        /// <summary>The handlers of type T on the object: components that implement it and are active and enabled.</summary>
        static List<T> Handlers<T>(GameObject go) where T : IEventSystemHandler
        {
            var result = new List<T>();
            if (go == null || !go.activeInHierarchy) return result;
            foreach (Component c in go.GetComponents<Component>())
                if (c is T handler && (!(c is Behaviour b) || b.isActiveAndEnabled)) result.Add(handler);
            return result;
        }

        public static bool CanHandleEvent<T>(GameObject go) where T : IEventSystemHandler => Handlers<T>(go).Count > 0;

        /// <summary>Calls every handler of type T on the object; an exception is logged, as the engine does.</summary>
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            List<T> handlers = Handlers<T>(target);
            foreach (T handler in handlers)
            {
                try { functor(handler, eventData); }
                catch (Exception e) { Debug.LogException(e); }
            }
            return handlers.Count > 0;
        }

        /// <summary>The object itself or the first of its parents that handles T.</summary>
        public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
        {
            for (Transform t = root != null ? root.transform : null; t != null; t = t.parent)
                if (CanHandleEvent<T>(t.gameObject)) return t.gameObject;
            return null;
        }

        /// <summary>Sends the event to the first object up the hierarchy that handles it; returns that object.</summary>
        public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler
        {
            GameObject handler = GetEventHandler<T>(root);
            if (handler != null) Execute(handler, eventData, callbackFunction);
            return handler;
        }
    }

    /// <summary>Base of the input modules (the Input System's UI module derives from it).</summary>
    [RequireComponent(typeof(EventSystem))]
    public abstract class BaseInputModule : UIBehaviour
    {
        EventSystem m_EventSystem;

        protected EventSystem eventSystem => m_EventSystem != null ? m_EventSystem : (m_EventSystem = GetComponent<EventSystem>());

        public virtual bool IsPointerOverGameObject(int pointerId) => eventSystem != null && eventSystem.PointerOverUI();
    }

    /// <summary>Tracks the selected object and the object under the pointer, and delivers pointer events to handlers.</summary>
    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> systems = new List<EventSystem>();

        [NonSerialized] GameObject m_CurrentSelected;
        [NonSerialized] bool m_SelectionGuard;
        [NonSerialized] internal PointerEventData pointer;

        static EventSystem() { Engine.Resetting += () => systems.Clear(); }

        /// <summary>The first enabled EventSystem.</summary>
        public static EventSystem current
        {
            get
            {
                systems.RemoveAll(s => s == null);
                return systems.Count > 0 ? systems[0] : null;
            }
            set
            {
                int index = systems.IndexOf(value);
                if (index > 0) { systems.RemoveAt(index); systems.Insert(0, value); }
            }
        }

        public GameObject currentSelectedGameObject => m_CurrentSelected;
        public bool alreadySelecting => m_SelectionGuard;

        public BaseInputModule currentInputModule
        {
            get
            {
                foreach (BaseInputModule module in GetComponents<BaseInputModule>())
                    if (module.isActiveAndEnabled) return module;
                return null;
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            systems.Add(this);
        }

        protected override void OnDisable()
        {
            systems.Remove(this);
            base.OnDisable();
        }

        /// <summary>Deselects the previous object and selects the new one (OnDeselect, then OnSelect).</summary>
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (m_SelectionGuard)
            {
                Debug.LogError("Attempting to select " + selected + "while already selecting an object.");
                return;
            }
            m_SelectionGuard = true;
            try
            {
                if (selected == m_CurrentSelected) return;
                ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.deselectHandler);
                m_CurrentSelected = selected;
                ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.selectHandler);
            }
            finally { m_SelectionGuard = false; }
        }

        public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, new BaseEventData(this));

        /// <summary>True while the pointer is over an active UI object (the host places the pointer: StandIn.PointerEnter).</summary>
        public bool IsPointerOverGameObject() => IsPointerOverGameObject(-1);

        public bool IsPointerOverGameObject(int pointerId)
        {
            BaseInputModule module = currentInputModule;
            return module != null ? module.IsPointerOverGameObject(pointerId) : PointerOverUI();
        }

        internal bool PointerOverUI()
        {
            GameObject over = pointer?.pointerEnter;
            return over != null && over.activeInHierarchy && BlocksRaycasts(over);
        }

        /// <summary>A CanvasGroup with blocksRaycasts off lets the pointer through to what lies behind.</summary>
        internal static bool BlocksRaycasts(GameObject go)
        {
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                CanvasGroup group = t.GetComponent<CanvasGroup>();
                if (group != null && group.enabled)
                {
                    if (!group.blocksRaycasts) return false;
                    if (group.ignoreParentGroups) break;
                }
            }
            return true;
        }

        internal PointerEventData Pointer()
        {
            if (pointer == null) pointer = new PointerEventData(this) { pointerId = -1 };
            return pointer;
        }

        static List<GameObject> Chain(GameObject go)
        {
            var chain = new List<GameObject>();
            for (Transform t = go != null ? go.transform : null; t != null; t = t.parent) chain.Add(t.gameObject);
            return chain;
        }

        /// <summary>Moves the pointer onto an object (null: off the UI): exit goes to the objects left, enter to the objects
        /// entered, each up to the common parent, as the engine's input module does.</summary>
        internal void MovePointer(GameObject target, Vector2 position)
        {
            PointerEventData data = Pointer();
            data.delta = position - data.position;
            data.position = position;
            data.pointerCurrentRaycast = new RaycastResult { gameObject = target, screenPosition = position };
            GameObject old = data.pointerEnter;
            if (old == target && old != null) return;
            List<GameObject> oldChain = Chain(old), newChain = Chain(target);
            foreach (GameObject go in oldChain)
            {
                if (newChain.Contains(go)) break;
                ExecuteEvents.Execute(go, data, ExecuteEvents.pointerExitHandler);
                data.hovered.Remove(go);
            }
            data.pointerEnter = target;
            for (int i = newChain.Count - 1; i >= 0; i--)
            {
                GameObject go = newChain[i];
                if (oldChain.Contains(go)) continue;
                ExecuteEvents.Execute(go, data, ExecuteEvents.pointerEnterHandler);
                data.hovered.Add(go);
            }
        }

        /// <summary>A left click on the object as a pointer would make it: enter, down (and selection), up, click.
        /// Returns the object whose click handlers ran, or null.</summary>
        internal GameObject Click(GameObject target, Vector2 position)
        {
            MovePointer(target, position);
            PointerEventData data = Pointer();
            data.button = PointerEventData.InputButton.Left;
            data.eligibleForClick = true;
            data.delta = Vector2.zero;
            data.dragging = false;
            data.pressPosition = position;
            data.pointerPressRaycast = data.pointerCurrentRaycast;

            GameObject pressed = ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.pointerDownHandler);
            GameObject clickHandler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(target);
            if (pressed == null) pressed = clickHandler;
            // Pressing on something that cannot be selected clears the selection.
            GameObject selectHandler = ExecuteEvents.GetEventHandler<ISelectHandler>(target);
            if (selectHandler != m_CurrentSelected && !m_SelectionGuard && selectHandler == null) SetSelectedGameObject(null, data);

            data.clickCount = Time.realtimeSinceStartup - data.clickTime < 0.3f ? data.clickCount + 1 : 1;
            data.clickTime = Time.realtimeSinceStartup;
            data.pointerPress = pressed;
            data.rawPointerPress = target;

            ExecuteEvents.Execute(pressed, data, ExecuteEvents.pointerUpHandler);
            GameObject clicked = null;
            if (pressed != null && pressed == ExecuteEvents.GetEventHandler<IPointerClickHandler>(target) && data.eligibleForClick)
            {
                ExecuteEvents.Execute(pressed, data, ExecuteEvents.pointerClickHandler);
                clicked = pressed;
            }
            data.eligibleForClick = false;
            data.pointerPress = null;
            data.rawPointerPress = null;
            return clicked;
        }
    }
}
