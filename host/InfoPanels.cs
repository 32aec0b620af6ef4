using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using DG.Tweening.Core;
using TerraScape.Animations;
using TerraScape.Gameplay;
using TerraScape.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using static Host.Build;
using static Host.Scenes;

namespace Host
{
    /// <summary>The game scene's notifications with their history, and the world tooltip panel.</summary>
    public static class InfoPanels
    {
        /// <summary>
        /// The deck/building unlock and keep upgrade notifications (texts under their content, hidden by time or when the
        /// pointer leaves them, fading out first) and the history panel: its entries, and its content (fading in and back out)
        /// with a filter toggle per notification type.
        /// </summary>
        public static NotificationHistory Notifications(Transform menu)
        {
            GameObject notifications = Ui("Notifications", menu);
            UnlockDeckAndBuildingNotification unlock = Panel<UnlockDeckAndBuildingNotification>("UnlockDeckAndBuildingNotification", notifications.transform);
            Transform unlockContent = Content(unlock);
            Transform previews = Ui("BuildingPreviews", unlockContent).transform;
            Add<UnlockDeckAndBuildingNotification>(unlock.gameObject, ("unlockLoca", Label("Text", unlockContent, "")),
                ("buildingsPreviewContainers", Enumerable.Range(0, 8).Select(i => Ui("Preview" + i, previews).transform).ToArray()),
                ("buildingsPreviewPrefab", Prefab<PreviewIcon>("PreviewIcon", go => Add<Image>(go))), ("hover", Add<NotificationHover>(unlockContent.gameObject)),
                ("buildingUnlockedLocaId", "ui_notification_buildings_unlocked"),
                ("deckNotificationLocaId", "ui_notification_deck_unlocked"), ("buildingNotificationLocaId", "ui_notification_building_unlocked"));

            UpgradeKeepNotification upgrade = Panel<UpgradeKeepNotification>("UpgradeKeepNotification", notifications.transform);
            Transform upgradeContent = Content(upgrade);
            Add<UpgradeKeepNotification>(upgrade.gameObject, ("upgradeText", Label("Text", upgradeContent, "")), ("hover", Add<NotificationHover>(upgradeContent.gameObject)),
                ("keepUpgradeLocaId", "ui_notification_keep_upgrade"),
                ("notificationLocaId", "ui_notification_keep_upgrade_entry"), ("hasBeenUpgradeLocaID", "ui_notification_keep_upgraded"));

            FadeOnHide(unlock, unlockContent);
            FadeOnHide(upgrade, upgradeContent);

            NotificationHistoryPanel historyPanel = Panel<NotificationHistoryPanel>("NotificationHistoryPanel", notifications.transform);
            Transform history = Content(historyPanel);
            // Its content fades in when it opens; its DoTweenHooks play that fade backwards when it closes, then hide it.
            Add<CanvasGroup>(history.gameObject);
            DOTweenAnimation fadeIn = Add<DOTweenAnimation>(history.gameObject, ("animationType", DOTweenAnimationType.Fade), ("endValueFloat", 0f),
                ("isFrom", true), ("duration", 0.3f), ("autoPlay", false), ("autoKill", false));
            Add<DoTweenHooks>(history.gameObject, ("deactivateAnimations", new List<DOTweenAnimation> { fadeIn }));
            Set(historyPanel, "onContentActivatedEvent", new UnityEvent());
            StandIn.AddPersistentListener((UnityEvent)Get(historyPanel, "onContentActivatedEvent"), fadeIn, nameof(DOTweenAnimation.DOPlayForward));
            GameObject entry = Build.Prefab("NotificationEntry", true);
            Add<NotificationEntry>(entry, ("textLocalization", Label("Text", entry.transform, "")));
            Placeholders.FillAll(entry);
            Set(historyPanel, "entryPrefab", entry.GetComponent<NotificationEntry>());
            // The entries sit beside the content (the filters), so an entry wakes when it is added, not when the panel opens; their
            // canvas group shows them while the content is shown.
            GameObject entries = Ui("Entries", historyPanel.transform);
            CanvasGroup entriesGroup = Add<CanvasGroup>(entries);
            Set(historyPanel, "entriesContainer", entries.GetComponent<RectTransform>());
            Set(historyPanel, "onContentDeactivatedEvent", new UnityEvent());
            StandIn.AddPersistentListener((UnityEvent)Get(historyPanel, "onContentActivatedEvent"), entriesGroup, "set_alpha", 1f);
            StandIn.AddPersistentListener((UnityEvent)Get(historyPanel, "onContentDeactivatedEvent"), entriesGroup, "set_alpha", 0f);
            GameObject filters = Ui("Filters", history);
            Set(historyPanel, "filterToggles", new[] { NotificationType.UnlockDeck, NotificationType.UnlockBuilding, NotificationType.UpgradeKeep }
                .Select(type =>
                {
                    UnityEngine.UI.Button button = Button(type.ToString(), filters.transform, null);
                    return Add<NotificationFilterToggle>(button.gameObject, ("notificationHistoryPanel", historyPanel), ("notificationType", type),
                        ("button", button), ("activeColor", Color.white), ("inactiveColor", Color.gray));
                }).ToList());

            return Add<NotificationHistory>(notifications, ("notificationHistoryPanel", historyPanel),
                ("notificationFiltersCloser", Add<NotificationFilterCloser>(Ui("FiltersCloser", notifications.transform))),
                ("unlockDeckAndBuildigNotification", unlock), ("upgradeKeepNotification", upgrade));
        }

        /// <summary>A notification hidden with its animation: its content fades out, then the fade's end hides the notification;
        /// shown again, the fade goes back to its start.</summary>
        static void FadeOnHide(Notification notification, Transform content)
        {
            Add<CanvasGroup>(content.gameObject);
            DOTweenAnimation fade = Add<DOTweenAnimation>(content.gameObject, ("animationType", DOTweenAnimationType.Fade), ("endValueFloat", 0f),
                ("duration", 0.3f), ("autoPlay", false), ("autoKill", false));
            StandIn.AddPersistentListener(fade.onComplete, notification, nameof(Notification.Hide));
            Set(notification, "onShowNotification", new UnityEvent());
            StandIn.AddPersistentListener((UnityEvent)Get(notification, "onShowNotification"), fade, nameof(DOTweenAnimation.DORewind));
            Set(notification, "animationTrigger", Add<DoTweenAnimationTrigger>(content.gameObject, ("animations", new List<DOTweenAnimation> { fade })));
        }

        /// <summary>The tooltip of the cell under the pointer: a row (its text and icon) a kind of tooltip.</summary>
        public static WorldTooltipPanel WorldTooltipPanel(Transform menu)
        {
            WorldTooltipPanel panel = Panel<WorldTooltipPanel>("WorldTooltipPanel", menu);
            Transform content = Content(panel);
            var settings = (System.Collections.IList)Get(panel, "tooltipSettings");
            Type settingType = settings.GetType().GetGenericArguments()[0];
            foreach (WorldTooltipSystem.TooltipType type in Enum.GetValues(typeof(WorldTooltipSystem.TooltipType)))
            {
                if (type == WorldTooltipSystem.TooltipType.NONE) continue;
                GameObject row = Ui(type.ToString(), content);
                object setting = Activator.CreateInstance(settingType);
                Set(setting, "container", row);
                Set(setting, "tooltipType", type);
                Set(setting, "localization", Label("Text", row.transform, ""));
                Set(setting, "icon", Add<Image>(Ui("Icon", row.transform)));
                settings.Add(setting);
            }
            return panel;
        }

        static T Prefab<T>(string name, Action<GameObject> make) where T : Component
        {
            GameObject prefab = Build.Prefab(name, true);
            make(prefab);
            T component = Add<T>(prefab);
            Placeholders.FillAll(prefab);
            return component;
        }
    }
}
