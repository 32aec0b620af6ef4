// Stand-in for TextMesh Pro (TMPro; the engine cannot be had here): texts keep what is set and draw nothing; the input
// field and the dropdown keep their values and raise their events as the library's do, when the game or the host
// (StandIn.Type, StandIn.SelectOption) changes them.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    [Flags]
    public enum FontStyles { Normal = 0, Bold = 1, Italic = 2, Underline = 4, LowerCase = 8, UpperCase = 16, SmallCaps = 32, Strikethrough = 64, Superscript = 128, Subscript = 256, Highlight = 512 }

    /// <summary>Base of the TextMesh Pro texts: the text exactly as set, and its style settings.</summary>
    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] protected string m_text = "";
        [SerializeField] protected FontStyles m_fontStyle = FontStyles.Normal;

        public virtual string text { get => m_text; set => m_text = value ?? ""; }
        public FontStyles fontStyle { get => m_fontStyle; set => m_fontStyle = value; }

        public void SetText(string sourceText) => text = sourceText;
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : Selectable, IPointerClickHandler
    {
        public enum ContentType { Standard = 0, Autocorrected = 1, IntegerNumber = 2, DecimalNumber = 3, Alphanumeric = 4, Name = 5, EmailAddress = 6, Password = 7, Pin = 8, Custom = 9 }
        public enum LineType { SingleLine = 0, MultiLineSubmit = 1, MultiLineNewline = 2 }

        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SelectionEvent : UnityEvent<string> { }

        [SerializeField] protected TMP_Text m_TextComponent;
        [SerializeField] protected Graphic m_Placeholder;
        [SerializeField] protected ContentType m_ContentType = ContentType.Standard;
        [SerializeField] protected LineType m_LineType = LineType.SingleLine;
        [SerializeField] protected int m_CharacterLimit;
        [SerializeField] protected bool m_ReadOnly;
        [SerializeField] protected bool m_OnFocusSelectAll = true;
        [SerializeField] protected string m_Text = "";
        [SerializeField] SubmitEvent m_OnEndEdit = new SubmitEvent();
        [SerializeField] SubmitEvent m_OnSubmit = new SubmitEvent();
        [SerializeField] SelectionEvent m_OnSelect = new SelectionEvent();
        [SerializeField] SelectionEvent m_OnDeselect = new SelectionEvent();
        [SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        [NonSerialized] bool m_HasFocus;

        public SubmitEvent onEndEdit { get => m_OnEndEdit; set => m_OnEndEdit = value; }
        public OnChangeEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        /// <summary>Setting a different text raises onValueChanged.</summary>
        public string text { get => m_Text; set => SetText(value, true); }

        protected void SetText(string value, bool sendCallback)
        {
            value = value ?? "";
            if (m_CharacterLimit > 0 && value.Length > m_CharacterLimit) value = value.Substring(0, m_CharacterLimit);
            if (m_Text == value) return;
            m_Text = value;
            ShowText();
            if (sendCallback) m_OnValueChanged.Invoke(m_Text);
        }

        /// <summary>The text component shows the text (masked for passwords); the placeholder shows while it is empty.</summary>
        void ShowText()
        {
            if (m_TextComponent != null)
                m_TextComponent.text = m_ContentType == ContentType.Password || m_ContentType == ContentType.Pin ? new string('*', m_Text.Length) : m_Text;
            if (m_Placeholder != null) m_Placeholder.enabled = m_Text.Length == 0;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            ShowText();
        }

        protected override void OnDisable()
        {
            m_HasFocus = false;
            base.OnDisable();
        }

        /// <summary>Whether the character may be typed at this position under the content type.</summary>
        protected virtual char Validate(string current, int pos, char ch)
        {
            switch (m_ContentType)
            {
                case ContentType.IntegerNumber:
                    if (char.IsDigit(ch)) return ch;
                    return ch == '-' && pos == 0 && !current.Contains("-") ? ch : '\0';
                case ContentType.DecimalNumber:
                    if (char.IsDigit(ch)) return ch;
                    if (ch == '-' && pos == 0 && !current.Contains("-")) return ch;
                    return (ch == '.' || ch == ',') && !current.Contains(".") && !current.Contains(",") ? ch : '\0';
                case ContentType.Alphanumeric:
                    return char.IsLetterOrDigit(ch) ? ch : '\0';
                case ContentType.Pin:
                    return char.IsDigit(ch) ? ch : '\0';
                // Name, EmailAddress, Autocorrected and Custom fields accept any character here
                // except a line break in a single-line field. In TextMesh Pro, Name and
                // EmailAddress check each character, and Custom uses the field's input validator.
                default:
                    return m_LineType == LineType.SingleLine && (ch == '\n' || ch == '\r') ? '\0' : ch;
            }
        }

        /// <summary>Focuses the field (it is selected); with onFocusSelectAll, what is typed next replaces the text.</summary>
        public void ActivateInputField()
        {
            if (m_HasFocus || !IsActive() || !IsInteractable()) return;
            m_HasFocus = true;
            if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject != gameObject && !EventSystem.current.alreadySelecting)
                EventSystem.current.SetSelectedGameObject(gameObject);
        }

        /// <summary>Ends editing: raises onEndEdit with the text.</summary>
        public void DeactivateInputField(bool clearSelection = false)
        {
            // clearSelection is ignored here. In TextMesh Pro, passing true also clears the
            // EventSystem's selection.
            if (!m_HasFocus) return;
            m_HasFocus = false;
            m_OnEndEdit.Invoke(m_Text);
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            m_OnSelect.Invoke(m_Text);
            ActivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            base.OnDeselect(eventData);
            m_OnDeselect.Invoke(m_Text);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left) ActivateInputField();
        }

        /// <summary>Typing as a player does: focus, each accepted character (replacing the text first when the focus selects
        /// it all) with onValueChanged, then Enter: onSubmit and onEndEdit. Returns false when the field takes no input.</summary>
        internal bool Type(string input, bool submit)
        {
            if (!IsActive() || !IsInteractable() || m_ReadOnly) return false;
            ActivateInputField();
            bool replace = m_OnFocusSelectAll;
            foreach (char c in input ?? "")
            {
                string current = replace ? "" : m_Text;
                if (m_CharacterLimit > 0 && current.Length >= m_CharacterLimit) continue;
                char accepted = Validate(current, current.Length, c);
                if (accepted == '\0') continue;
                replace = false;
                SetText(current + accepted, true);
            }
            if (replace && string.IsNullOrEmpty(input)) SetText("", true);
            if (submit)
            {
                m_OnSubmit.Invoke(m_Text);
                DeactivateInputField();
            }
            return true;
        }
    }

    public class TMP_Dropdown : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class OptionData
        {
            [SerializeField] string m_Text;

            public OptionData() { }
            public OptionData(string text) { m_Text = text; }

            public string text { get => m_Text; set => m_Text = value; }
        }

        [Serializable]
        public class OptionDataList
        {
            [SerializeField] List<OptionData> m_Options = new List<OptionData>();
            public List<OptionData> options { get => m_Options; set => m_Options = value; }
        }

        [Serializable] public class DropdownEvent : UnityEvent<int> { }

#pragma warning disable CS0649 // set by the scene (the host's builder), as the inspector does
        [SerializeField] TMP_Text m_CaptionText;
#pragma warning restore CS0649
        [SerializeField] int m_Value;
        [SerializeField] OptionDataList m_Options = new OptionDataList();
        [SerializeField] DropdownEvent m_OnValueChanged = new DropdownEvent();

        public List<OptionData> options { get => m_Options.options; set { m_Options.options = value; RefreshShownValue(); } }
        public DropdownEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        /// <summary>Kept within the options; a change shows the option and raises onValueChanged.</summary>
        public int value { get => m_Value; set => SetValue(value, true); }

        void SetValue(int input, bool sendCallback)
        {
            if (input == m_Value || options.Count == 0) return;
            m_Value = Mathf.Clamp(input, 0, options.Count - 1);
            RefreshShownValue();
            if (sendCallback) m_OnValueChanged.Invoke(m_Value);
        }

        /// <summary>The caption shows the selected option's text.</summary>
        public void RefreshShownValue()
        {
            OptionData data = options.Count > 0 && m_Value >= 0 && m_Value < options.Count ? options[m_Value] : new OptionData();
            if (m_CaptionText != null) m_CaptionText.text = data.text ?? "";
        }

        public void ClearOptions()
        {
            options.Clear();
            m_Value = 0;
            RefreshShownValue();
        }

        protected override void Awake()
        {
            base.Awake();
            RefreshShownValue();
        }

        /// <summary>Opening the list shows nothing here; a choice is made through StandIn.SelectOption.</summary>
        public virtual void OnPointerClick(PointerEventData eventData) { }

        /// <summary>A player choosing an option from the opened list.</summary>
        internal bool Choose(int index)
        {
            if (!IsActive() || !IsInteractable() || index < 0 || index >= options.Count) return false;
            value = index;
            return true;
        }
    }
}
