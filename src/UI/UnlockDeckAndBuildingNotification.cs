/*
 * Presents deck-unlock and building-unlock pop-ups built from the deck configuration. Both paths
 * set the deck icon and tooltip, spawn preview icons for the deck's unlocked main buildings with a
 * staggered delay, join the new buildings' loca ids with " & " into the unlock text, rebuild the
 * layout and then show the notification. Deck unlocks can be queued so each appears after the
 * previous one hides. A building unlock tied to an on-screen DeckProgress waits until it is at its
 * first position, may tween it to an anchor, and resets its value once the notification hides.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DG.Tweening;
using MyBox;
using TerraScape.Configs;
using TerraScape.Gameplay;
using TerraScape.Loca;
using TerraScape.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace TerraScape.UI {
    public class UnlockDeckAndBuildingNotification : Notification {
        /// <summary>
        /// Text id for the unlock line; if it holds a building tag the joined names fill that tag,
        /// otherwise they are prefixed to the id string.
        /// </summary>
        [SerializeField] private string buildingUnlockedLocaId = "";
        [SerializeField] private string deckNotificationLocaId = "";
        [SerializeField] private string buildingNotificationLocaId = "";

        [Header("DECK / BUILDING UNLOCK NOTIFICATION")]
        [SerializeField]
        private Image deckIcon;

        [SerializeField] private TMPLocalization unlockLoca;
        [SerializeField] private RectTransform infoLayoutContainer;

        [SerializeField]
        private Transform[] buildingsPreviewContainers;

        [SerializeField]
        private PreviewIcon buildingsPreviewPrefab;

        [SerializeField]
        private TooltipTrigger deckTooltipTrigger;

        /// <summary>
        /// Seconds between preview icons, multiplied by the building's position in the main deck.
        /// </summary>
        [SerializeField]
        private float appearAnimationDelayPerCard = 0.1f;

        [SerializeField]
        private bool animateDeckProgress = false;

        /// <summary>
        /// Target the DeckProgress is tweened to when animateDeckProgress is on.
        /// </summary>
        [SerializeField, ConditionalField("animateDeckProgress", false)]
        private RectTransform deckProgressAnchor;

        [SerializeField, ConditionalField("animateDeckProgress", false)]
        private float deckProgressMoveTime = 1f;

        [SerializeField, ConditionalField("animateDeckProgress", false)]
        private Ease deckProgressMoveEase = Ease.Linear;

        [SerializeField]
        private UnityEvent onDeckUnlockedEvent;

        [SerializeField]
        private UnityEvent onBuildingUnlockedEvent;

        /// <summary>
        /// When true, a building unlock waits for the DeckProgress's onPositionIsCorrect if it is
        /// not already at its first position.
        /// </summary>
        [SerializeField]
        private bool shouldWaitForCorrectProgressPositon = true;

        private int newCount;
        /// <summary>
        /// Holds the deferred step of the latest data-based building unlock so it can be subscribed
        /// to onPositionIsCorrect.
        /// </summary>
        private Action manageDeckProgress;

        /// <summary>
        /// Consumes the caller's list: each hide removes the first deck and recurses. E.g. [A, B]
        /// shows A; hiding A leaves [B] and shows B; hiding B leaves the list empty and stops.
        /// </summary>
        public void TriggerDeckUnlockNotifications(List<DeckType> newlyUnlockedDecks) {
            if (newlyUnlockedDecks.Count > 0) {
                ShowDeckUnlockNotification(newlyUnlockedDecks[0], () => {
                    newlyUnlockedDecks.RemoveAt(0);
                    TriggerDeckUnlockNotifications(newlyUnlockedDecks);
                });
            }
        }

        public string DeckNotificationLocaId => deckNotificationLocaId;

        public void ShowDeckUnlockNotification(UnlockDeckNotificationData data, Action onHideCallback = null) {
            ShowDeckUnlockNotification(data.newlyUnlockedDeck, onHideCallback);
        }

        /// <summary>
        /// Passes no new-building list, so every main-deck building already unlocked is both
        /// previewed and named as new.
        /// </summary>
        public void ShowDeckUnlockNotification(DeckType deckType, Action onHideCallback = null) {
            ActivateContent(true, null, true);

            Deck deck = Configurations._configs.decks.GetDeckByType(deckType);

            deckIcon.sprite = deck.image;
            deckTooltipTrigger.OverrideLocaId(deck.tooltipLoca);

            //pop up in notification
            string unlockedBuildingLocas = ShowBuildingPreviews(deck, null);

            if (buildingUnlockedLocaId.ContainsLocaTag(LocaTagType.Building))
                unlockLoca.SetLoca(buildingUnlockedLocaId,
                    new LocaTag() {locaID = unlockedBuildingLocas, locaTagType = LocaTagType.Building});
            else {
                // Without a building tag the text is the joined names, a space, then the id
                // itself.
                string locaText = $"{unlockedBuildingLocas} {buildingUnlockedLocaId}";
                unlockLoca.SetLoca(locaText);
            }

            // Runs after the text is set and before showing, so the container is laid out for the
            // new content.
            Helper.ForceRebuildLayout(infoLayoutContainer);

            ShowNotification(onHideCallback);

            onDeckUnlockedEvent?.Invoke();
        }

        public void TriggerBuildingUnlockNotification(DeckType deckType, int deckLevel,
            List<BuildingType> newlyUnlockedBuildings) {
            ShowBuildingUnlockNotification(deckType, deckLevel, newlyUnlockedBuildings);
        }

        public string BuildingNotificationLocaId => buildingNotificationLocaId;

        /// <summary>
        /// With a DeckProgress for the deck the work is deferred to ManageDeckProgress, now or once
        /// the progress reports a correct position, and the method returns; without one the
        /// notification shows at once with no progress handling.
        /// </summary>
        public void ShowBuildingUnlockNotification(UnlockBuildingNotificationData data, Action onHideCallback = null) {
            DeckProgress progress = Game.currentGame.gameMenu.GetDeckProgressByType(data.deckType);

            if (progress != null) {
                manageDeckProgress = () =>
                    ManageDeckProgress(progress, data, onHideCallback);

                if (shouldWaitForCorrectProgressPositon && !progress.isAtFirstPosition) {
                    progress.onPositionIsCorrect += manageDeckProgress;
                }
                else {
                    manageDeckProgress();
                }

                return;
            }

            ShowBuildingUnlockNotification(data.deckType, data.deckLevel, data.newlyUnlockedBuildings, onHideCallback);
        }

        /// <summary>
        /// With animateDeckProgress set, auto-positioning is turned off and the progress is tweened
        /// to deckProgressAnchor before showing. Just before hiding the progress plays its dissolve
        /// animation; after hiding the caller's callback runs, then the value goes to 0 and
        /// auto-updating resumes, with auto-positioning restored first in the animated case.
        /// </summary>
        private void ManageDeckProgress(DeckProgress progress, UnlockBuildingNotificationData data,
            Action onHideCallback = null) {
            if (animateDeckProgress) {
                progress.SetMovableAutoPosition(false);
                progress.transform.DOMove(deckProgressAnchor.position, deckProgressMoveTime).SetEase(deckProgressMoveEase)
                    .OnComplete(() => {
                        ShowBuildingUnlockNotification(data.deckType, data.deckLevel, data.newlyUnlockedBuildings,
                            () => {
                                progress.SetMovableAutoPosition(true);
                                onHideCallback?.Invoke();
                                progress.SetProgressValue(0f);
                                progress.AutoUpdateDeckProgressIfNotFullOrEmpty(true);
                            }, () => { progress.PlayDissolveAnimation(); });
                    });
            }
            else {
                ShowBuildingUnlockNotification(data.deckType, data.deckLevel, data.newlyUnlockedBuildings, () => {
                    onHideCallback?.Invoke();
                    progress.SetProgressValue(0f);
                    progress.AutoUpdateDeckProgressIfNotFullOrEmpty(true);
                }, () => { progress.PlayDissolveAnimation(); });
            }
        }

        /// <summary>
        /// Same layout as the deck path, but only buildings in newlyUnlockedBuildings are named and
        /// highlighted; onBeforeHideCallback goes on to ShowNotification.
        /// </summary>
        public void ShowBuildingUnlockNotification(DeckType deckType, int deckLevel,
            List<BuildingType> newlyUnlockedBuildings, Action onHideCallback = null, Action onBeforeHideCallback = null) {
            ActivateContent(true, null, true);

            Deck deck = Configurations._configs.decks.GetDeckByType(deckType);

            deckIcon.sprite = deck.image;
            deckTooltipTrigger.OverrideLocaId(deck.tooltipLoca);

            //pop up in notification
            string unlockedBuildingLocas = ShowBuildingPreviews(deck, newlyUnlockedBuildings);

            if (buildingUnlockedLocaId.ContainsLocaTag(LocaTagType.Building))
                unlockLoca.SetLoca(buildingUnlockedLocaId,
                    new LocaTag() {locaID = unlockedBuildingLocas, locaTagType = LocaTagType.Building});
            else {
                string locaText = $"{unlockedBuildingLocas} {buildingUnlockedLocaId}";
                unlockLoca.SetLoca(locaText);
            }

            Helper.ForceRebuildLayout(infoLayoutContainer);

            ShowNotification(onHideCallback, onBeforeHideCallback);

            onBuildingUnlockedEvent?.Invoke();
        }

        /// <summary>
        /// Walks the main deck in order. With a null list a building is new exactly when unlocked;
        /// with a list, membership decides, so a listed building is shown even if not yet unlocked.
        /// Previews run as unawaited tasks, so this returns the joined names before any icon
        /// appears.
        /// </summary>
        private string ShowBuildingPreviews(Deck deck, List<BuildingType> newlyUnlockedBuildings) {
            string unlockedBuildingLocas = "";

            int appendedCount = 0;

            List<WeightedBuilding> mainDeckBuildings = deck.GetMainDeckBuildings();

            for (int i = 0; i < mainDeckBuildings.Count; i++) {
                WeightedBuilding deckBuilding = mainDeckBuildings[i];
                Building building = Configurations._configs.buildings.GetBuildingByType(deckBuilding.buildingType);

                bool unlocked = building.isUnlocked();
                bool isNewlyUnlocked = newlyUnlockedBuildings == null
                    ? unlocked
                    : newlyUnlockedBuildings.Contains(deckBuilding.buildingType);

                if (unlocked || isNewlyUnlocked) {
                    // Delay and slot both use i, the position in the main deck, so skipped
                    // buildings leave gaps; e.g. at 0.1 s per card the building at i = 3 appears
                    // after 0.3 s in buildingsPreviewContainers[3], which needs at least as many
                    // slots as main-deck buildings.
                    TaskHelper.LogExceptions(TaskHelper.WaitOrCancel(ShowBuildingPreviewWithDelay(building, deck,
                        isNewlyUnlocked, i * appearAnimationDelayPerCard, i)));
                }

                // One new building gives its id alone; three give "a & b & c".
                if (isNewlyUnlocked) {
                    if (appendedCount > 0)
                        unlockedBuildingLocas += " & ";

                    unlockedBuildingLocas += building.buildingLoca;
                    appendedCount++;
                }
            }

            return unlockedBuildingLocas;
        }

        /// <summary>
        /// Waits out the delay, then instantiates the icon into its slot, sets tooltip, image, deck
        /// colour and value, flags new unlocks, and records the object in previews.
        /// </summary>
        private async Task ShowBuildingPreviewWithDelay(Building building, Deck deck, bool isNewlyUnlocked, float delay,
            int index) {
            await TaskHelper.WaitOrCancel(TaskHelper.DelayTask(delay));

            PreviewIcon preview = Instantiate(buildingsPreviewPrefab, buildingsPreviewContainers[index]);
            preview.SetTooltipLoca(building.tooltipLoca);

            preview.SetImageAndBackgroundColor(building.image, deck.color, building.buildingValue);

            if (isNewlyUnlocked)
                preview.TriggerNewlyUnlockedEvent();

            previews.Add(preview.gameObject);
        }
    }
}
