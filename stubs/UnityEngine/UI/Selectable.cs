// Stand-in for UnityEngine.UI's Selectable, Button, Toggle, ToggleGroup and Slider (the engine cannot be had here): the
// controls keep their state and raise their events as the engine's do when the game or a pointer (StandIn.Click) changes
// them; a control takes input only when active, interactable and not inside a non-interactable CanvasGroup.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Holds each control's serialized settings and tracks pointer-inside, pointer-down and
    /// selection flags. From these it picks currentSelectionState (disabled first, then pressed,
    /// selected, highlighted) and shows it on the target graphic whenever an event or property
    /// changes it. A Toggle in a ToggleGroup registers with the group while active and calls
    /// NotifyToggleOn, so the group switches the others off. Unlike Unity, the stub has no
    /// navigation between controls and no submit handling, so only pointer events and direct
    /// property sets drive the controls.
    /// </summary>
    [Serializable]
    public struct ColorBlock : IEquatable<ColorBlock>
    {
        [SerializeField] Color m_NormalColor, m_HighlightedColor, m_PressedColor, m_SelectedColor, m_DisabledColor;
        [SerializeField] float m_ColorMultiplier, m_FadeDuration;

        public Color normalColor { get => m_NormalColor; set => m_NormalColor = value; }
        public Color highlightedColor { get => m_HighlightedColor; set => m_HighlightedColor = value; }
        public Color pressedColor { get => m_PressedColor; set => m_PressedColor = value; }
        public Color selectedColor { get => m_SelectedColor; set => m_SelectedColor = value; }
        public Color disabledColor { get => m_DisabledColor; set => m_DisabledColor = value; }
        public float colorMultiplier { get => m_ColorMultiplier; set => m_ColorMultiplier = value; }
        public float fadeDuration { get => m_FadeDuration; set => m_FadeDuration = value; }

        public static ColorBlock defaultColorBlock => new ColorBlock
        {
            m_NormalColor = new Color(1f, 1f, 1f, 1f),
            m_HighlightedColor = new Color(0.9607843f, 0.9607843f, 0.9607843f, 1f),
            m_PressedColor = new Color(0.78431374f, 0.78431374f, 0.78431374f, 1f),
            m_SelectedColor = new Color(0.9607843f, 0.9607843f, 0.9607843f, 1f),
            m_DisabledColor = new Color(0.78431374f, 0.78431374f, 0.78431374f, 0.5019608f),
            m_ColorMultiplier = 1f,
            m_FadeDuration = 0.1f
        };

        public bool Equals(ColorBlock other) => normalColor == other.normalColor && highlightedColor == other.highlightedColor && pressedColor == other.pressedColor
            && selectedColor == other.selectedColor && disabledColor == other.disabledColor && colorMultiplier == other.colorMultiplier && fadeDuration == other.fadeDuration;
        public override bool Equals(object obj) => obj is ColorBlock c && Equals(c);
        public override int GetHashCode() => HashCode.Combine(normalColor, highlightedColor, pressedColor, selectedColor, disabledColor, colorMultiplier, fadeDuration);
    }

    [Serializable]
    public struct SpriteState
    {
        [SerializeField] Sprite m_HighlightedSprite, m_PressedSprite, m_SelectedSprite, m_DisabledSprite;

        public Sprite highlightedSprite { get => m_HighlightedSprite; set => m_HighlightedSprite = value; }
        public Sprite pressedSprite { get => m_PressedSprite; set => m_PressedSprite = value; }
        public Sprite selectedSprite { get => m_SelectedSprite; set => m_SelectedSprite = value; }
        public Sprite disabledSprite { get => m_DisabledSprite; set => m_DisabledSprite = value; }
    }

    /// <summary>Base of the controls: interactability, the visual state (normal, highlighted, pressed, selected,
    /// disabled) from pointer and selection events, and its colour tint or sprite swap on the target graphic.</summary>
    [RequireComponent(typeof(RectTransform))]
    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        public enum Transition { None = 0, ColorTint = 1, SpriteSwap = 2, Animation = 3 }

        protected enum SelectionState { Normal = 0, Highlighted = 1, Pressed = 2, Selected = 3, Disabled = 4 }

        [SerializeField] Transition m_Transition = Transition.ColorTint;
        [SerializeField] ColorBlock m_Colors = ColorBlock.defaultColorBlock;
        [SerializeField] SpriteState m_SpriteState;
        [SerializeField] bool m_Interactable = true;
        [SerializeField] Graphic m_TargetGraphic;

        [NonSerialized] bool isPointerInside, isPointerDown, hasSelection;

        public Transition transition { get => m_Transition; set { m_Transition = value; OnSetProperty(); } }
        public ColorBlock colors { get => m_Colors; set { m_Colors = value; OnSetProperty(); } }
        public SpriteState spriteState { get => m_SpriteState; set { m_SpriteState = value; OnSetProperty(); } }
        public Image image { get => m_TargetGraphic as Image; set => m_TargetGraphic = value; }

        /// <summary>Switching it off deselects the control.</summary>
        public bool interactable
        {
            get => m_Interactable;
            set
            {
                if (m_Interactable == value) return;
                m_Interactable = value;
                if (!m_Interactable && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
                    EventSystem.current.SetSelectedGameObject(null);
                OnSetProperty();
            }
        }

        /// <summary>Interactable itself and allowed by the CanvasGroups above it.</summary>
        public virtual bool IsInteractable()
        {
            if (!m_Interactable) return false;
            for (Transform t = transform; t != null; t = t.parent)
            {
                foreach (CanvasGroup group in t.GetComponents<CanvasGroup>())
                {
                    if (!group.enabled) continue;
                    if (!group.interactable) return false;
                    if (group.ignoreParentGroups) return true;
                }
            }
            return true;
        }

        protected SelectionState currentSelectionState
        {
            get
            {
                if (!IsInteractable()) return SelectionState.Disabled;
                if (isPointerDown) return SelectionState.Pressed;
                if (hasSelection) return SelectionState.Selected;
                if (isPointerInside) return SelectionState.Highlighted;
                return SelectionState.Normal;
            }
        }

        protected override void Awake()
        {
            base.Awake();
            if (m_TargetGraphic == null) m_TargetGraphic = GetComponent<Graphic>();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject) hasSelection = true;
            isPointerDown = false;
            DoStateTransition(currentSelectionState, true);
        }

        protected override void OnDisable()
        {
            // Only the flags are cleared. Unity's OnDisable also resets the shown state at once (a
            // white tint, no override sprite, or the normal animation trigger), which this stub
            // leaves as it was.
            isPointerInside = isPointerDown = hasSelection = false;
            base.OnDisable();
        }

        void OnSetProperty() => DoStateTransition(currentSelectionState, false);

        /// <summary>Shows the state on the target graphic: a tint on its renderer, or a swapped sprite.</summary>
        protected virtual void DoStateTransition(SelectionState state, bool instant)
        {
            if (!gameObject.activeInHierarchy || m_TargetGraphic == null) return;
            // Transition.Animation does nothing here, while Unity sets the matching trigger on the
            // control's Animator.
            switch (m_Transition)
            {
                case Transition.ColorTint:
                    Color tint = state switch
                    {
                        SelectionState.Highlighted => m_Colors.highlightedColor,
                        SelectionState.Pressed => m_Colors.pressedColor,
                        SelectionState.Selected => m_Colors.selectedColor,
                        SelectionState.Disabled => m_Colors.disabledColor,
                        _ => m_Colors.normalColor
                    };
                    m_TargetGraphic.CrossFadeColor(tint * m_Colors.colorMultiplier, instant ? 0f : m_Colors.fadeDuration, true, true);
                    break;
                case Transition.SpriteSwap:
                    if (image == null) break;
                    image.overrideSprite = state switch
                    {
                        SelectionState.Highlighted => m_SpriteState.highlightedSprite,
                        SelectionState.Pressed => m_SpriteState.pressedSprite,
                        SelectionState.Selected => m_SpriteState.selectedSprite,
                        SelectionState.Disabled => m_SpriteState.disabledSprite,
                        _ => null
                    };
                    break;
            }
        }

        /// <summary>Makes this the EventSystem's selected object.</summary>
        public virtual void Select()
        {
            if (EventSystem.current == null || EventSystem.current.alreadySelecting) return;
            EventSystem.current.SetSelectedGameObject(gameObject);
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            if (IsInteractable() && EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject, eventData);
            isPointerDown = true;
            DoStateTransition(currentSelectionState, false);
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            isPointerDown = false;
            DoStateTransition(currentSelectionState, false);
        }

        public virtual void OnPointerEnter(PointerEventData eventData)
        {
            isPointerInside = true;
            DoStateTransition(currentSelectionState, false);
        }

        public virtual void OnPointerExit(PointerEventData eventData)
        {
            isPointerInside = false;
            DoStateTransition(currentSelectionState, false);
        }

        public virtual void OnSelect(BaseEventData eventData)
        {
            hasSelection = true;
            DoStateTransition(currentSelectionState, false);
        }

        public virtual void OnDeselect(BaseEventData eventData)
        {
            hasSelection = false;
            DoStateTransition(currentSelectionState, false);
        }
    }

    /// <summary>
    /// Unlike Unity's Button, this one handles no submit events, so only a left click raises
    /// onClick.
    /// </summary>
    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }

        /// <summary>Raises onClick only while active and interactable.</summary>
        void Press()
        {
            if (!IsActive() || !IsInteractable()) return;
            m_OnClick.Invoke();
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            Press();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool> { }

        [SerializeField] bool m_IsOn;
        [SerializeField] ToggleGroup m_Group;
        public Graphic graphic;
        public ToggleEvent onValueChanged = new ToggleEvent();

        /// <summary>Setting it raises onValueChanged when the value changes; in a group, switching on switches the others off.</summary>
        public bool isOn { get => m_IsOn; set => Set(value, true); }

        public void SetIsOnWithoutNotify(bool value) => Set(value, false);

        /// <summary>Leaving a group unregisters the toggle; joining registers it and, when on, switches the others off.</summary>
        public ToggleGroup group
        {
            get => m_Group;
            set => SetToggleGroup(value, true);
        }

        void SetToggleGroup(ToggleGroup newGroup, bool setMemberValue)
        {
            if (m_Group != null) m_Group.UnregisterToggle(this);
            if (setMemberValue) m_Group = newGroup;
            if (newGroup != null && IsActive()) newGroup.RegisterToggle(this);
            if (newGroup != null && m_IsOn && IsActive()) newGroup.NotifyToggleOn(this);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            SetToggleGroup(m_Group, false);
            ShowState();
        }

        protected override void OnDisable()
        {
            SetToggleGroup(null, false);
            base.OnDisable();
        }

        protected override void OnDestroy()
        {
            if (m_Group != null) m_Group.UnregisterToggle(this);
            base.OnDestroy();
        }

        void Set(bool value, bool sendCallback)
        {
            if (m_IsOn == value) return;
            m_IsOn = value;
            if (m_Group != null && m_Group.isActiveAndEnabled && IsActive())
            {
                if (m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff))
                {
                    m_IsOn = true;
                    m_Group.NotifyToggleOn(this, sendCallback);
                }
            }
            ShowState();
            if (sendCallback) onValueChanged.Invoke(m_IsOn);
        }

        /// <summary>The check mark graphic shows the value.</summary>
        void ShowState()
        {
            // Sets the alpha at once. Unity, with its default Fade transition, cross-fades the
            // alpha over 0.1 seconds, except when the toggle is first enabled.
            if (graphic != null) graphic.canvasRenderer.SetAlpha(m_IsOn ? 1f : 0f);
        }

        void InternalToggle()
        {
            if (!IsActive() || !IsInteractable()) return;
            isOn = !isOn;
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            InternalToggle();
        }
    }

    /// <summary>Keeps at most one of its toggles on (exactly one unless switching off is allowed).</summary>
    public class ToggleGroup : UIBehaviour
    {
        [SerializeField] bool m_AllowSwitchOff;
        [NonSerialized] protected List<Toggle> m_Toggles = new List<Toggle>();

        public bool allowSwitchOff { get => m_AllowSwitchOff; set => m_AllowSwitchOff = value; }

        protected override void Start()
        {
            EnsureValidState();
            base.Start();
        }

        protected override void OnEnable()
        {
            EnsureValidState();
            base.OnEnable();
        }

        /// <summary>Switches the other toggles off.</summary>
        public void NotifyToggleOn(Toggle toggle, bool sendCallback = true)
        {
            if (toggle == null || !m_Toggles.Contains(toggle))
                throw new ArgumentException($"Toggle {toggle} is not part of ToggleGroup {this}");
            foreach (Toggle other in m_Toggles.ToArray())
            {
                if (other == toggle) continue;
                if (sendCallback) other.isOn = false;
                else other.SetIsOnWithoutNotify(false);
            }
        }

        public void UnregisterToggle(Toggle toggle) => m_Toggles.Remove(toggle);

        public void RegisterToggle(Toggle toggle)
        {
            if (!m_Toggles.Contains(toggle)) m_Toggles.Add(toggle);
        }

        /// <summary>Without switching off allowed, one toggle is on: the first, if none is; only the first one on, if several are.</summary>
        public void EnsureValidState()
        {
            m_Toggles.RemoveAll(t => t == null);
            if (!allowSwitchOff && !AnyTogglesOn() && m_Toggles.Count != 0)
            {
                m_Toggles[0].isOn = true;
                NotifyToggleOn(m_Toggles[0]);
            }
            List<Toggle> on = ActiveToggles().ToList();
            if (on.Count > 1)
            {
                Toggle first = GetFirstActiveToggle();
                foreach (Toggle t in on)
                    if (t != first) t.isOn = false;
            }
        }

        public bool AnyTogglesOn() => m_Toggles.Any(t => t != null && t.isOn);
        public IEnumerable<Toggle> ActiveToggles() => m_Toggles.Where(t => t != null && t.isOn);
        public Toggle GetFirstActiveToggle() => ActiveToggles().FirstOrDefault();
    }

    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float> { }

#pragma warning disable CS0649 // set by the scene (the host's builder), as the inspector does
        [SerializeField] float m_MinValue;
#pragma warning restore CS0649
        [SerializeField] float m_MaxValue = 1f;
        [SerializeField] protected float m_Value;
        [SerializeField] SliderEvent m_OnValueChanged = new SliderEvent();

        public SliderEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        /// <summary>Kept between the minimum and the maximum value; a change raises onValueChanged.</summary>
        public virtual float value { get => m_Value; set => Set(value, true); }

        /// <summary>
        /// Only clamps. There is no wholeNumbers setting, which in Unity also rounds the value, and
        /// no fill or handle to update when the value changes.
        /// </summary>
        float ClampValue(float input) => Mathf.Clamp(input, m_MinValue, m_MaxValue);

        protected virtual void Set(float input, bool sendCallback = true)
        {
            float newValue = ClampValue(input);
            if (m_Value == newValue) return;
            m_Value = newValue;
            if (sendCallback) m_OnValueChanged.Invoke(newValue);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            Set(m_Value, false);
        }
    }
}
