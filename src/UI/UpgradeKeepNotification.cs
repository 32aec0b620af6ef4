/*
 * Shows the keep-upgrade pop-up and adds a keep-upgraded entry to the game menu's notification
 * list. The pop-up text is the fixed keepUpgradeLocaId and its tooltip comes from the Timber
 * deck's configuration. The menu entry uses its own text id and tags the level and the keep's
 * name.
 */
using System;
using TerraScape.Configs;
using TerraScape.Gameplay;
using TerraScape.Loca;
using TerraScape.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace TerraScape.UI {
    public class UpgradeKeepNotification : Notification {
        [SerializeField] private string keepUpgradeLocaId = "";
        [SerializeField] private string notificationLocaId = "";

        [Header("UPGRADE KEEP NOTIFICATION")]
        [SerializeField]
        private TMPLocalization upgradeText;

        [SerializeField]
        private RectTransform infoLayoutContainer;

        [SerializeField]
        private TooltipTrigger keepTooltipTrigger;

        public string KeepUpgradeLocaID => keepUpgradeLocaId;
        public int KeepUpgradeNotificationLevel { get; set; }
        public string NotificationLocaId => notificationLocaId;

        public void TriggerUpgradeKeepNotifications(KeepUpgradeStep keepUpgradeStep) {
            ShowUpgradeKeepNotification(keepUpgradeStep);
        }

        public void ShowUpgradeKeepNotification(UpgradeKeepNotificationData data, Action onHideCallback = null) {
            ShowUpgradeKeepNotification(data.keepUpgradeStep, onHideCallback);
        }

        /// <summary>
        /// Sets the fixed upgrade text and the Timber deck's tooltip, rebuilds the layout, then
        /// shows the notification with the caller's hide callback.
        /// </summary>
        public void ShowUpgradeKeepNotification(KeepUpgradeStep keepUpgradeStep, Action onHideCallback = null) {
            ActivateContent(true, null, true);

            Building building = Configurations._configs.buildings.GetBuildingByType(BuildingType.Keep);
            Deck deck = Configurations._configs.decks.GetDeckByType(DeckType.Timber);

            keepTooltipTrigger.OverrideLocaId(deck.tooltipLoca);

            upgradeText.SetLoca(keepUpgradeLocaId);

            Helper.ForceRebuildLayout(infoLayoutContainer);

            ShowNotification(onHideCallback);
        }

        [Header("Has Been Upgraded Notification")]
        [SerializeField] private string hasBeenUpgradeLocaID = "";

        /// <summary>
        /// Adds an UpgradeKeep entry using hasBeenUpgradeLocaID with two tags coloured with the
        /// Timber deck colour: the level number as text and the keep's name as a nesting tag.
        /// </summary>
        public void KeepHasBeenUpgradedNotificationEntry(int level) {
            Deck deck = Configurations._configs.decks.GetDeckByType(DeckType.Timber);
            Building building = Configurations._configs.buildings.GetBuildingByType(BuildingType.Keep);


            Game.currentGame.gameMenu.AddNotificationEntry(NotificationType.UpgradeKeep, hasBeenUpgradeLocaID, new LocaTag[] {
                new LocaTagStyle(level.ToString(), LocaTagType.Level, deck.color, true),
                new LocaTagStyle(building.buildingLoca, LocaTagType.Nesting, deck.color, true)
            });
        }
    }
}
