using System.Collections.Generic;
using System.Linq;
using TerraScape.Gameplay;
using TerraScape.Loca;
using TerraScape.Settings;
using UnityEngine;

namespace TerraScape.UI
{
    /// <summary>
    /// The log of past notifications, newest on top. Each filter toggle shows or hides the entries
    /// of its type, and the filter states are kept in the settings. New entries are also stored
    /// with the local player, so a saved game brings its log back.
    /// </summary>
    public class NotificationHistoryPanel : Panel
    {
        [SerializeField] private NotificationEntry entryPrefab;
        [SerializeField] private RectTransform entriesContainer;
        [SerializeField] private List<NotificationFilterToggle> filterToggles = new List<NotificationFilterToggle>();
        [Tooltip("Oldest entries are removed beyond this count")]
        [SerializeField] private int maxEntries = 100;

        private List<NotificationEntry> entries = new List<NotificationEntry>();
        private bool filtersInitialized;
        private bool wasOpenBeforeClose;

        /// <summary>
        /// Removes all entries and applies the saved filter states. Filters are wired only on the
        /// first call.
        /// </summary>
        public void Init()
        {
            foreach (NotificationEntry entry in entries)
            {
                Destroy(entry.gameObject);
            }
            entries.Clear();

            if (!filtersInitialized)
            {
                string states = CurrentSettings.ReadCurrentNotificationFilter();
                foreach (NotificationFilterToggle filter in filterToggles)
                {
                    filter.OnInitialize(states);
                }
                filtersInitialized = true;
            }
        }

        /// <summary>
        /// A new notification: shown in the log and stored with the local player.
        /// </summary>
        public void AddNotificationEntry(NotificationType notificationType, string locaID, LocaTag[] locaParams)
        {
            NotificationEntryData data = new NotificationEntryData(notificationType, locaID);
            data.locaParams = locaParams;
            CreateEntry(data);

            if (Game.currentGame != null)
            {
                Game.currentGame.AddNotificationEntryData(data);
            }
        }

        /// <summary>
        /// An entry that is already stored, e.g. from a loaded game.
        /// </summary>
        public void AddNotificationEntry(NotificationEntryData notificationEntryData)
        {
            CreateEntry(notificationEntryData);
        }

        private void CreateEntry(NotificationEntryData data)
        {
            NotificationEntry entry = Instantiate(entryPrefab, entriesContainer);
            entry.Set(data);
            entries.Add(entry);

            if (IsTypeShown(data.notificationType))
            {
                entry.Activate();
            }
            else
            {
                entry.Deactivate();
            }

            while (entries.Count > maxEntries)
            {
                Destroy(entries[0].gameObject);
                entries.RemoveAt(0);
            }
            RebuildLayout();
        }

        /// <summary>
        /// Re-applies the filters to every entry, oldest first so the newest ends on top, and saves
        /// the filter states.
        /// </summary>
        public void UpdateShownEntries()
        {
            foreach (NotificationEntry entry in entries)
            {
                if (IsTypeShown(entry.NotificationEntryData.notificationType))
                {
                    entry.Activate();
                }
                else
                {
                    entry.Deactivate();
                }
            }

            CurrentSettings.SetNotificationFiltersValue(string.Join(" ", filterToggles.Select(filter => filter.State ? filter.ActiveStateCode : filter.InActiveStateCode)));
            RebuildLayout();
        }

        /// <summary>
        /// Types without a filter toggle are always shown.
        /// </summary>
        private bool IsTypeShown(NotificationType notificationType)
        {
            foreach (NotificationFilterToggle filter in filterToggles)
            {
                if (filter.NotificationType == notificationType)
                {
                    return filter.State;
                }
            }
            return true;
        }

        /// <summary>
        /// Ignored while interaction is disabled.
        /// </summary>
        public void TogglePanel()
        {
            if (IsPanelInteractable())
            {
                ActivateContent(!isActive);
            }
        }

        /// <summary>
        /// rememberState keeps whether the log was open, so OpenPanelAtLastPosition can restore it.
        /// </summary>
        public void ClosePanel(bool rememberState)
        {
            if (rememberState)
            {
                wasOpenBeforeClose = isActive;
            }
            ActivateContent(false);
        }

        /// <summary>
        /// Blocks TogglePanel, e.g. while a notification pop-up is shown.
        /// </summary>
        public void DisablePanelInteraction()
        {
            SetPanelInteractable(false, false);
        }

        /// <summary>
        /// Reopens the log if it was open before the last remembered close and allows interaction
        /// again.
        /// </summary>
        public void OpenPanelAtLastPosition()
        {
            SetPanelInteractable(true, false);
            if (wasOpenBeforeClose)
            {
                ActivateContent(true);
            }
        }
    }
}
