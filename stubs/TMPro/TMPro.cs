// Stand-in for TextMesh Pro (TMPro; the engine cannot be had here): texts keep what is set and draw nothing; the input
// field and the dropdown keep their values and raise their events as the library's do, when the game or the host
// (StandIn.Type, StandIn.SelectOption) changes them.
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    [Flags]
    public enum FontStyles { Normal = 0, Bold = 1, Italic = 2, Underline = 4, LowerCase = 8, UpperCase = 16, SmallCaps = 32, Strikethrough = 64, Superscript = 128, Subscript = 256, Highlight = 512 }

    public enum TextAlignmentOptions
    {
        TopLeft = 257, Top = 258, TopRight = 260, TopJustified = 264,
        Left = 513, Center = 514, Right = 516, Justified = 520,
        BottomLeft = 1025, Bottom = 1026, BottomRight = 1028, BottomJustified = 1032,
        BaselineLeft = 2049, Baseline = 2050, BaselineRight = 2052,
        MidlineLeft = 4097, Midline = 4098, MidlineRight = 4100,
        CaplineLeft = 8193, Capline = 8194, CaplineRight = 8196
    }

    public enum TextOverflowModes { Overflow = 0, Ellipsis = 1, Masking = 2, Truncate = 3, ScrollRect = 4, Page = 5, Linked = 6 }

    public class TMP_FontAsset : UnityEngine.Object { }
    public class TMP_SpriteAsset : UnityEngine.Object { }

    /// <summary>Base of the TextMesh Pro texts: the text exactly as set, and its style settings.</summary>
    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] protected string m_text = "";
        [SerializeField] protected TMP_FontAsset m_fontAsset;
        [SerializeField] protected float m_fontSize = 36f;
        [SerializeField] protected FontStyles m_fontStyle = FontStyles.Normal;
        [SerializeField] protected TextAlignmentOptions m_textAlignment = TextAlignmentOptions.TopLeft;
        [SerializeField] protected bool m_isRichText = true;
        [SerializeField] protected bool m_enableWordWrapping = true;
        [SerializeField] protected bool m_enableAutoSizing;
        [SerializeField] protected TextOverflowModes m_overflowMode = TextOverflowModes.Overflow;
        [SerializeField] protected int m_maxVisibleCharacters = 99999;
        [SerializeField] protected Vector4 m_margin;

        public virtual string text { get => m_text; set => m_text = value ?? ""; }
        public TMP_FontAsset font { get => m_fontAsset; set => m_fontAsset = value; }
        public float fontSize { get => m_fontSize; set => m_fontSize = value; }
        public FontStyles fontStyle { get => m_fontStyle; set => m_fontStyle = value; }
        public TextAlignmentOptions alignment { get => m_textAlignment; set => m_textAlignment = value; }
        public bool richText { get => m_isRichText; set => m_isRichText = value; }
        public bool enableWordWrapping { get => m_enableWordWrapping; set => m_enableWordWrapping = value; }
        public bool enableAutoSizing { get => m_enableAutoSizing; set => m_enableAutoSizing = value; }
        public TextOverflowModes overflowMode { get => m_overflowMode; set => m_overflowMode = value; }
        public int maxVisibleCharacters { get => m_maxVisibleCharacters; set => m_maxVisibleCharacters = value; }
        public Vector4 margin { get => m_margin; set => m_margin = value; }

        public void SetText(string sourceText) => text = sourceText;
        public void SetText(StringBuilder sourceText) => text = sourceText?.ToString();

        /// <summary>The text without its rich-text tags (what a reader sees).</summary>
        public string GetParsedText() => m_isRichText ? Regex.Replace(m_text, "<[^<>]+>", "") : m_text;

        /// <summary>No mesh is generated here.</summary>
        public void ForceMeshUpdate() { }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TextMeshPro : TMP_Text { }

    public class TMP_InputField : Selectable, IPointerClickHandler, ISubmitHandler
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

        public TMP_Text textComponent { get => m_TextComponent; set { m_TextComponent = value; ShowText(); } }
        public Graphic placeholder { get => m_Placeholder; set { m_Placeholder = value; ShowText(); } }
        public ContentType contentType { get => m_ContentType; set => m_ContentType = value; }
        public LineType lineType { get => m_LineType; set => m_LineType = value; }
        public bool readOnly { get => m_ReadOnly; set => m_ReadOnly = value; }
        public bool onFocusSelectAll { get => m_OnFocusSelectAll; set => m_OnFocusSelectAll = value; }
        public bool isFocused => m_HasFocus;
        public SubmitEvent onEndEdit { get => m_OnEndEdit; set => m_OnEndEdit = value; }
        public SubmitEvent onSubmit { get => m_OnSubmit; set => m_OnSubmit = value; }
        public SelectionEvent onSelect { get => m_OnSelect; set => m_OnSelect = value; }
        public SelectionEvent onDeselect { get => m_OnDeselect; set => m_OnDeselect = value; }
        public OnChangeEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        /// <summary>A limit above zero cuts longer texts.</summary>
        public int characterLimit
        {
            get => m_CharacterLimit;
            set { m_CharacterLimit = Math.Max(0, value); if (m_CharacterLimit > 0 && m_Text.Length > m_CharacterLimit) text = m_Text.Substring(0, m_CharacterLimit); }
        }

        /// <summary>Setting a different text raises onValueChanged.</summary>
        public string text { get => m_Text; set => SetText(value, true); }

        public void SetTextWithoutNotify(string input) => SetText(input, false);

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

        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (IsActive() && IsInteractable() && !m_HasFocus) ActivateInputField();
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

    public class TMP_Dropdown : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable]
        public class OptionData
        {
            [SerializeField] string m_Text;
            [SerializeField] Sprite m_Image;

            public OptionData() { }
            public OptionData(string text) { m_Text = text; }
            public OptionData(Sprite image) { m_Image = image; }
            public OptionData(string text, Sprite image) { m_Text = text; m_Image = image; }

            public string text { get => m_Text; set => m_Text = value; }
            public Sprite image { get => m_Image; set => m_Image = value; }
        }

        [Serializable]
        public class OptionDataList
        {
            [SerializeField] List<OptionData> m_Options = new List<OptionData>();
            public List<OptionData> options { get => m_Options; set => m_Options = value; }
        }

        [Serializable] public class DropdownEvent : UnityEvent<int> { }

        [SerializeField] RectTransform m_Template;
        [SerializeField] TMP_Text m_CaptionText;
        [SerializeField] Image m_CaptionImage;
        [SerializeField] TMP_Text m_ItemText;
        [SerializeField] Image m_ItemImage;
        [SerializeField] int m_Value;
        [SerializeField] OptionDataList m_Options = new OptionDataList();
        [SerializeField] DropdownEvent m_OnValueChanged = new DropdownEvent();
        [NonSerialized] bool m_Expanded;

        public RectTransform template { get => m_Template; set => m_Template = value; }
        public TMP_Text captionText { get => m_CaptionText; set { m_CaptionText = value; RefreshShownValue(); } }
        public Image captionImage { get => m_CaptionImage; set { m_CaptionImage = value; RefreshShownValue(); } }
        public TMP_Text itemText { get => m_ItemText; set => m_ItemText = value; }
        public Image itemImage { get => m_ItemImage; set => m_ItemImage = value; }
        public List<OptionData> options { get => m_Options.options; set { m_Options.options = value; RefreshShownValue(); } }
        public DropdownEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public bool IsExpanded => m_Expanded;

        /// <summary>Kept within the options; a change shows the option and raises onValueChanged.</summary>
        public int value { get => m_Value; set => SetValue(value, true); }

        public void SetValueWithoutNotify(int input) => SetValue(input, false);

        void SetValue(int input, bool sendCallback)
        {
            if (input == m_Value || options.Count == 0) return;
            m_Value = Mathf.Clamp(input, 0, options.Count - 1);
            RefreshShownValue();
            if (sendCallback) m_OnValueChanged.Invoke(m_Value);
        }

        /// <summary>The caption shows the selected option's text and image.</summary>
        public void RefreshShownValue()
        {
            OptionData data = options.Count > 0 && m_Value >= 0 && m_Value < options.Count ? options[m_Value] : new OptionData();
            if (m_CaptionText != null) m_CaptionText.text = data.text ?? "";
            if (m_CaptionImage != null)
            {
                m_CaptionImage.sprite = data.image;
                m_CaptionImage.enabled = data.image != null;
            }
        }

        public void AddOptions(List<OptionData> options) { this.options.AddRange(options); RefreshShownValue(); }

        public void AddOptions(List<string> options)
        {
            foreach (string s in options) this.options.Add(new OptionData(s));
            RefreshShownValue();
        }

        public void AddOptions(List<Sprite> options)
        {
            foreach (Sprite s in options) this.options.Add(new OptionData(s));
            RefreshShownValue();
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
        public void Show()
        {
            if (IsActive() && IsInteractable()) m_Expanded = true;
        }

        public void Hide() => m_Expanded = false;

        public virtual void OnPointerClick(PointerEventData eventData) => Show();
        public virtual void OnSubmit(BaseEventData eventData) => Show();

        /// <summary>A player choosing an option from the opened list.</summary>
        internal bool Choose(int index)
        {
            if (!IsActive() || !IsInteractable() || index < 0 || index >= options.Count) return false;
            Show();
            value = index;
            Hide();
            return true;
        }
    }
}
