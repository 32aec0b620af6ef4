/*
 * Connects a Button to a TabPanel, an optional additional Panel and extra RectTransforms, raising
 * onclickEvent on click and onPanelDisabled when the tab panel deactivates. Select marks the
 * selected tab by rewriting the button's normal tint or its highlighted sprite from values saved
 * once. ShowContent activates or hides the linked content. When hiding as a toggle while the
 * additional panel is interactable, the tab panel and transforms are hidden only after the
 * additional panel finishes deactivating.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TerraScape.UI
{
    [RequireComponent(typeof(Button))]
    public class TabButton : MonoBehaviour
    {
        [SerializeField] bool keepSelected = true;
        [SerializeField] TabPanel tabPanel;
        [SerializeField] Panel additionalPanel;
        [SerializeField] private List<RectTransform> additionalTransforms = new List<RectTransform>();

        public Button button => GetComponent<Button>();
        public bool isSelected { get; private set; }

        /// <summary>
        /// The originals are captured once, because Select overwrites colors.normalColor and
        /// spriteState.highlightedSprite; reading them again later could read back the selected
        /// look.
        /// </summary>
        private bool colorsSaved = false;
        private Color normalColor;
        private Color selectedColor;
        private Sprite normalSprite;
        private Sprite selectedSprite;

        public event Action<TabButton> onclickEvent;
        public event Action<TabButton> onPanelDisabled;

        public void Start()
        {
            GetComponent<Button>().onClick.AddListener(OnClick);
            if (tabPanel != null)
            {
                tabPanel.AddDeactivateCallback(OnPanelDisabled);
            }

            SaveColors();
        }

        private void SaveColors()
        {
            // Save colors
            if (!colorsSaved)
            {
                var colors = button.colors;
                normalColor = colors.normalColor;
                selectedColor = colors.selectedColor;

                var spriteState = button.spriteState;
                // The highlighted sprite, not the plain sprite, serves as the unselected sprite.
                normalSprite = spriteState.highlightedSprite;
                selectedSprite = spriteState.selectedSprite;

                colorsSaved = true;
            }
        }

        private void OnDestroy()
        {
            onclickEvent = null;
            onPanelDisabled = null;
            GetComponent<Button>().onClick.RemoveListener(OnClick);
        }

        public void SelectAndShow(bool select = true, bool isToggled = false, Action onContentDeactivated = null)
        {
            Select(select);
            ShowContent(select, isToggled, onContentDeactivated);
        }

        public void Select(bool select = true)
        {
            isSelected = select;
            // Saving here too covers a Select that comes before Start; the flag stops a second
            // capture.
            SaveColors();

            // With keepSelected off, only isSelected changes.
            if (keepSelected)
            {
                var button = this.button;
                bool interactable = button.interactable;

                switch (button.transition)
                {
                    case UnityEngine.UI.Selectable.Transition.ColorTint:
                        Color color = select ? selectedColor : normalColor;
                        var colors = button.colors;
                        colors.normalColor = color;
                        button.colors = colors;
                        // Disabling and re-enabling makes the Button apply its current state again
                        // with the new normal color.
                        button.enabled = false;
                        button.enabled = true;
                        break;
                    case UnityEngine.UI.Selectable.Transition.SpriteSwap:
                        Sprite highlightedSprite = select ? selectedSprite : normalSprite;
                        var spriteState = button.spriteState;
                        spriteState.highlightedSprite = highlightedSprite;
                        button.spriteState = spriteState;
                        // The sprite is also set on the Image directly, so it shows without
                        // waiting for a state change.
                        button.image.overrideSprite = highlightedSprite;
                        button.image.sprite = highlightedSprite;
                        break;
                }

                // Toggling interactable makes the Button run its state transition again before the
                // original value is restored; for other transition types, this is the only visual
                // step.
                button.interactable = false;
                button.interactable = interactable;
            }
        }

        public void ShowContent(bool select = true, bool isToggled = false, Action onContentDeactivated = null)
        {
            // Hiding while the additional panel is interactable: a toggled close waits for that
            // panel's deactivation callback before hiding the tab panel and transforms, and
            // returns early.
            if (!select && additionalPanel != null && additionalPanel.IsPanelInteractable())
            {
                if (isToggled)
                {
                    additionalPanel.ActivateContent(select, () =>
                    {
                        // The isActive check avoids re-running ActivateContent on a panel already
                        // in the wanted state; in that case, or with no tab panel,
                        // onContentDeactivated is not called from here.
                        if (tabPanel != null && tabPanel.isActive != select)
                        {
                            tabPanel.ActivateContent(select, onContentDeactivated);
                        }
                        foreach (var transform in additionalTransforms)
                        {
                            transform.gameObject.SetActive(select);
                        }
                    }, true);
                    return;
                }
                else {
                    if (tabPanel != null && tabPanel.isActive != select)
                    {
                        tabPanel.ActivateContent(select, onContentDeactivated);
                    }
                    foreach (var transform in additionalTransforms)
                    {
                        transform.gameObject.SetActive(select);
                    }
                }
            }
            else
            {
                // Showing, or hiding when the additional panel is missing or not interactable:
                // everything switches at once, and only the tab panel receives
                // onContentDeactivated.
                if (additionalPanel != null)
                {
                    additionalPanel.ActivateContent(select);
                }
                if (tabPanel != null && tabPanel.isActive != select)
                {
                    tabPanel.ActivateContent(select, onContentDeactivated);
                }
                foreach (var transform in additionalTransforms)
                {
                    transform.gameObject.SetActive(select);
                }
            }
        }

        private void OnClick()
        {
            onclickEvent?.Invoke(this);
        }

        /// <summary>
        /// Registered with the tab panel in Start, so TabBar learns when the panel closes by any
        /// path, not only through a tab click.
        /// </summary>
        private void OnPanelDisabled()
        {
            onPanelDisabled?.Invoke(this);
        }
    }
}
