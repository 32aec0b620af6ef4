/*
 * Keeps one TabButton of a list current and shows its content, hiding the others when a button
 * reports a click. With togglePanels, clicking the current button closes it and leaves none
 * selected. With waitForContentDeactivationAnimation, the next tab is shown only from the old
 * tab's deactivation callback. A button whose panel is deactivated by any other path reports back
 * through onPanelDisabled and stops being current.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TerraScape.UI
{
    public class TabBar : MonoBehaviour
    {
        [SerializeField] bool waitForContentDeactivationAnimation;
        [SerializeField] bool autoActivateFirst = true;
        [SerializeField] private List<TabButton> tabButtons;
        [SerializeField] private bool togglePanels;

        private TabButton currentTabButton;
        /// <summary>
        /// The first listed button, or null when the list is empty or missing; Start selects it
        /// when autoActivateFirst is set.
        /// </summary>
        private TabButton defaultTabButton => tabButtons != null && tabButtons.Count > 0 ? tabButtons[0] : null;

        public event Action<TabButton> onCurrentTabButtonChanged;

        private void Start()
        {
            // Register button ckick
            foreach (var tabButton in tabButtons)
            {
                // Removing before adding keeps a single subscription per handler, also for a
                // button that AddTabButton already registered.
                tabButton.onclickEvent -= SelectTabButton;
                tabButton.onclickEvent += SelectTabButton;

                tabButton.onPanelDisabled -= DeselectTabButton;
                tabButton.onPanelDisabled += DeselectTabButton;
            }

            // Activate first panel
            if (autoActivateFirst && defaultTabButton != null)
            {
                SelectTabButton(defaultTabButton);
            }
        }

        public void AddTabButton(TabButton tabButton)
        {
            tabButtons.Add(tabButton);

            tabButton.onclickEvent -= SelectTabButton;
            tabButton.onclickEvent += SelectTabButton;

            tabButton.onPanelDisabled -= DeselectTabButton;
            tabButton.onPanelDisabled += DeselectTabButton;
        }

        public void SelectTabButton(GameObject buttonObject)
        {
            TabButton tabButton = buttonObject.GetComponent<TabButton>();
            if (tabButton != null)
            {
                SelectTabButton(tabButton);
            }
        }

        public void SelectTabButton(TabButton tabButton)
        {
            bool isToggle = false;

            // Deselect current tabbutton if it has been clicked and togglePanels is true
            if (togglePanels && currentTabButton == tabButton)
            {
                // Clicking the current button with togglePanels turns the target into null, so the
                // current tab closes and none opens; isToggle tells the button it was closed by
                // toggling.
                tabButton = null;
                isToggle = true;
            }

            if (currentTabButton != tabButton)
            {
                if (waitForContentDeactivationAnimation && currentTabButton != null)
                {
                    // The new tab is shown only once the old content has finished deactivating,
                    // but currentTabButton and the event change right away, before that happens.
                    currentTabButton.SelectAndShow(false, isToggle, () =>
                    {
                        if (tabButton != null)
                        {
                            tabButton.SelectAndShow();
                        }
                    });
                    if (currentTabButton != null)
                    {
                        currentTabButton.Select(false);
                    }

                    currentTabButton = tabButton;
                    onCurrentTabButtonChanged?.Invoke(currentTabButton);
                }
                else
                {
                    currentTabButton = tabButton;

                    foreach (var button in tabButtons)
                    {
                        // Every button is updated, so only the target stays shown; with a null
                        // target, all are hidden.
                        button.SelectAndShow(button == tabButton, isToggle);
                    }
                    onCurrentTabButtonChanged?.Invoke(currentTabButton);
                }
            }
        }

        public void DeselectTabButton(TabButton tabButton)
        {
            if(currentTabButton == tabButton)
            {
                currentTabButton = null;
            }
            tabButton.SelectAndShow(false, false);
            // The event passes the closed button, not null, even though currentTabButton may now
            // be null.
            onCurrentTabButtonChanged?.Invoke(tabButton);
        }

        public void DeselectAllTabButtons()
        {
            foreach (var button in tabButtons)
            {
                // Only the current button is told it was toggled off.
                button.SelectAndShow(false, currentTabButton == button);
            }
            currentTabButton = null;
            onCurrentTabButtonChanged?.Invoke(null);
        }
    }
}
