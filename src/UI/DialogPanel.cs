/*
 * Shows a reusable modal dialog in one of three layouts (yes/no, text input, single ok button) and
 * reports the pressed button and the input text to a callback. The Show helpers all route through
 * the general ShowDialog. It sets the buttons and the input row for the dialog type, resets the
 * button labels to the serialized default keys, sets the heading and body, stores the callback and
 * activates the panel. The helpers then overwrite the button labels, so their overrides must run
 * after that reset. Button clicks, wired in Start, go through OnClick, which may hide the panel
 * before invoking the callback and the inspector event.
 */
using System;
using TerraScape.Loca;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TerraScape.UI
{
    public class DialogPanel : Panel
    {
        /// <summary>
        /// When true, OnClick deactivates the content before the callback runs. A callback that
        /// shows another dialog on this panel therefore leaves it visible.
        /// </summary>
        [SerializeField] private bool hideOnButtonSelect = true;
        /// <summary>
        /// Localization keys for the default button labels; ShowDialog reapplies them on every call
        /// before any override.
        /// </summary>
        [SerializeField] private string yesLoca = "ui_yes";
        [SerializeField] private string noLoca = "ui_no";
        [SerializeField] private string okLoca = "ui_okay";
        [SerializeField] private TMPLocalization heading;
        [SerializeField] private TMPLocalization text;

        [SerializeField] private TMPLocalization negative;
        [SerializeField] private TMPLocalization positive;
        [SerializeField] private TMPLocalization okay;

        [SerializeField] private Transform inputContainer;
        [SerializeField] private TMP_InputField inputField;
        [SerializeField] private Button negativeButton;
        [SerializeField] private Button positiveButton;
        [SerializeField] private Button okButton;
        [SerializeField] private UnityEvent onButtonSelect;

        [SerializeField] private DialogType type;

        /// <summary>
        /// Only the callback from the latest ShowDialog is kept. It stays stored after a click
        /// until the next ShowDialog replaces it, so every later click on this dialog invokes it
        /// again.
        /// </summary>
        private Action<DialogOption, string> callback;

        /// <summary>
        /// Unity calls this in the editor when serialized values change, so the visible buttons
        /// match the inspector's type field.
        /// </summary>
        private void OnValidate()
        {
            UpdateButtonVisibility(type);
        }

        public override void Start()
        {
            base.Start();

            negativeButton.onClick.AddListener(() => OnClick(DialogOption.Negative));
            positiveButton.onClick.AddListener(() => OnClick(DialogOption.Positive));
            okButton.onClick.AddListener(() => OnClick(DialogOption.Ok));
        }

        public void ShowYesNoDialog(string headingLoca, string textLoca, string overrideNegativeLoca, string overridePositiveLoca,
            Action<DialogOption, string> callback = null, bool show = true)
        {
            ShowDialog(DialogType.YesNo, headingLoca, textLoca, callback, show, "");

            // Runs after ShowDialog because ShowDialog resets these labels to noLoca and yesLoca.
            negative.SetLoca(overrideNegativeLoca);
            positive.SetLoca(overridePositiveLoca);
        }

        public void ShowInputDialog(string headingLoca, string textLoca, string overrideNegativeLoca, string overridePositiveLoca,
            Action<DialogOption, string> callback = null, bool show = true, string inputText = "")
        {
            ShowDialog(DialogType.Input, headingLoca, textLoca, callback, show, inputText);

            negative.SetLoca(overrideNegativeLoca);
            positive.SetLoca(overridePositiveLoca);
        }

        public void ShowOkDialog(string headingLoca, string textLoca, string overrideOkLoca,
            Action<DialogOption, string> callback = null, bool show = true)
        {
            ShowDialog(DialogType.Ok, headingLoca, textLoca, callback, show, "");

            okay.SetLoca(overrideOkLoca);
        }

        public void ShowDialog(DialogType type, string headingLoca, string textLoca, Action<DialogOption, string> callback = null
            , bool show = true, string inputText = "")
        {
            UpdateButtonVisibility(type);
            UpdateInputField(type, inputText);

            // Reset all localizations to default
            negative.SetLoca(noLoca);
            positive.SetLoca(yesLoca);
            okay.SetLoca(okLoca);

            heading.SetLoca(headingLoca);
            text.SetLoca(textLoca);

            this.callback = callback;

            // With show false, the labels, callback and input are prepared but the content stays
            // as it was until ShowDialog(true) is called.
            ShowDialog(show);
        }

        private void UpdateButtonVisibility(DialogType type)
        {
            // YesNo and Input share the negative/positive pair; only Ok shows the single button,
            // and any other type hides all three.
            negativeButton.gameObject.SetActive(type == DialogType.YesNo || type == DialogType.Input);
            positiveButton.gameObject.SetActive(type == DialogType.YesNo || type == DialogType.Input);
            okButton.gameObject.SetActive(type == DialogType.Ok);
        }

        private void UpdateInputField(DialogType type, string text = "")
        {
            inputField.text = text;
            // Clearing listeners keeps ValidateInputButton from being added again on each Input
            // dialog, and it removes that listener for other types.
            inputField.onValueChanged.RemoveAllListeners();

            inputContainer.gameObject.SetActive(type == DialogType.Input);
            // Non-input dialogs get an enabled positive button. An Input dialog opened with
            // inputText "" starts disabled until the user types, while one opened with "abc"
            // starts enabled.
            positiveButton.interactable = type != DialogType.Input || !string.IsNullOrEmpty(text);

            if (type == DialogType.Input)
            {
                inputField.onValueChanged.AddListener(ValidateInputButton);
            }
        }

        private void ValidateInputButton(string value)
        {
            positiveButton.interactable = !string.IsNullOrEmpty(value);
        }

        public void ShowDialog(bool show = true)
        {
            ActivateContent(show);
        }

        private void OnClick(DialogOption option)
        {
            if (hideOnButtonSelect)
            {
                ActivateContent(false);
            }

            // The text is passed for every option. For YesNo and Ok dialogs opened through their
            // helpers, it is the empty string set by UpdateInputField. onButtonSelect fires after
            // the callback.
            callback?.Invoke(option, inputField.text);
            onButtonSelect?.Invoke();
        }
    }
}
