/*
 * Keeps a row of draggable card buttons in sync with the player's building stacks and extra-card
 * stacks. Incremental additions through AddDeckBuilding or AddExtraCards merge into an existing
 * button of the same type, while the SetCurrentSelectable methods destroy a list and rebuild it
 * from scratch. Both kinds of button are created under one container and tracked in two parallel
 * lists of type-plus-button pairs, which every lookup scans linearly by type. One shared field
 * remembers the selected button across both lists, so selecting any card first deselects the
 * previous one.
 */
using System.Collections.Generic;
using MyBox;
using TerraScape.Configs;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.Serialization;

namespace TerraScape.UI {
    public class BuildingsPanel : Panel {
        /// <summary>
        /// Prefab cloned for every building card; the clone, not this template, goes into the list.
        /// </summary>
        [SerializeField]
        private BuildingCardButton
            defaultBuildingButton;

        [SerializeField]
        private ExtraCardButton defaultExtraCardButtonButton;

        /// <summary>
        /// Parent for both building and extra-card buttons, so their sibling indices share one
        /// ordering, which GetCardButtonBySortedIndex relies on.
        /// </summary>
        [SerializeField]
        [FormerlySerializedAs("buildingsContainer")]
        private RectTransform cardsContainer;

        /// <summary>
        /// Handed to each new button's Draggable; the panel itself never parents anything under it.
        /// </summary>
        [SerializeField]
        private RectTransform buildingsDummyContainer;

        /// <summary>
        /// Shared by both lists: holds whichever building or extra-card button was last selected
        /// with selected set to true, or null.
        /// </summary>
        private CardButton currentCardButton;
        /// <summary>
        /// Entries pair the button with the DeckBuilding it was created from; lookups compare only
        /// buildingType.
        /// </summary>
        private List<BulidingPanelButton> buildingCardButtons = new List<BulidingPanelButton>();
        private List<ExtraCardPanelButton> extraCardButtons = new List<ExtraCardPanelButton>();

        public List<BulidingPanelButton> BuildingCardButtons => buildingCardButtons;
        public List<ExtraCardPanelButton> ExtraCardButtons => extraCardButtons;

        /// <summary>
        /// Looks the CanvasGroup up on every call and does nothing when the object has none.
        /// </summary>
        public void SetInteractable(bool interactible) {
            CanvasGroup group = GetComponent<CanvasGroup>();

            if (group != null)
                group.interactable = interactible;
        }


        /// <summary>
        /// A null list is ignored. A building counts as newly unlocked when the whole deck is new
        /// or its type appears in newlyUnlockedBuildingsInDeck; e.g. with isNewlyUnlockedDeck false
        /// and a list holding only type X, only the X entry is flagged.
        /// </summary>
        public void AddDeckBuildings(List<DeckBuilding> deckBuildings, bool isNewlyUnlockedDeck = false,
            List<BuildingType> newlyUnlockedBuildingsInDeck = null) {
            if (deckBuildings == null)
                return;

            foreach (DeckBuilding deckBuilding in deckBuildings) {
                bool isNewlyUnlocked = isNewlyUnlockedDeck ||
                                       (newlyUnlockedBuildingsInDeck != null &&
                                        newlyUnlockedBuildingsInDeck.Contains(deckBuilding.buildingType));

                AddDeckBuilding(deckBuilding, isNewlyUnlocked);
            }
        }

        /// <summary>
        /// Merges by type: an existing button gets building.count added, and a true result from
        /// AddCount makes the panel destroy that button and drop its entry. A new button is created
        /// only when none of this type exists, so the newlyUnlocked highlight reaches freshly
        /// created buttons and never a merged one.
        /// </summary>
        public void AddDeckBuilding(DeckBuilding building, bool newlyUnlocked = false) {
            int index = -1;
            for (int i = 0; i < buildingCardButtons.Count; i++) {
                if (buildingCardButtons[i].deckBuilding.buildingType == building.buildingType) {
                    index = i;
                    break;
                }
            }

            if (index > -1) {
                if (buildingCardButtons[index].button.AddCount(building.count)) {
                    // Destroy runs before RemoveAt because index still points at this entry;
                    // removing first would shift the list.
                    Destroy(buildingCardButtons[index].button.gameObject);
                    buildingCardButtons.RemoveAt(index);
                }
            }
            else {
                CreateBuildingButton(building, newlyUnlocked);
            }
        }

        /// <summary>
        /// Same merge-or-create rule as AddDeckBuilding, matched on cardType; extra cards carry no
        /// unlock highlight.
        /// </summary>
        public void AddExtraCards(CardStack extraCard) {
            int index = -1;
            for (int i = 0; i < extraCardButtons.Count; i++) {
                if (extraCardButtons[i].cardType == extraCard.cardType) {
                    index = i;
                    break;
                }
            }

            if (index > -1) {
                if (extraCardButtons[index].button.AddCount(extraCard.count)) {
                    Destroy(extraCardButtons[index].button.gameObject);
                    extraCardButtons.RemoveAt(index);
                }
            }
            else {
                CreateExtraCardButton(extraCard);
            }
        }

        /// <summary>
        /// Unlike AddDeckBuilding this does not merge: old buttons are destroyed and every entry
        /// gets its own button, so two entries of one type yield two buttons. Clearing also drops
        /// the current selection.
        /// </summary>
        public void SetCurrentSelectableBuildings(List<DeckBuilding> buildings) {
            ClearBuildings();

            foreach (DeckBuilding building in buildings) {
                CreateBuildingButton(building);
            }
        }

        /// <summary>
        /// Clones the prefab under cardsContainer, initializes it with that container, applies the
        /// unlock highlight and registers the pair before wiring the optional Draggable to the
        /// dummy container.
        /// </summary>
        private BuildingCardButton CreateBuildingButton(DeckBuilding building, bool newlyUnlocked = false) {
            BuildingCardButton button = Instantiate(defaultBuildingButton, cardsContainer);
            button.Intialize(building, cardsContainer);
            button.HighlightNewUnlock(newlyUnlocked);
            buildingCardButtons.Add(new BulidingPanelButton(building, button));

            Draggable draggable = button.GetComponent<Draggable>();

            if (draggable != null)
                draggable.Intialize(buildingsDummyContainer);

            return button;
        }

        public void SetCurrentSelectableExtraCards(List<CardStack> extraCards) {
            ClearExtraCards();

            foreach (CardStack extraCard in extraCards) {
                CreateExtraCardButton(extraCard);
            }
        }

        private ExtraCardButton CreateExtraCardButton(CardStack extraCard) {
            ExtraCardButton button = Instantiate(defaultExtraCardButtonButton, cardsContainer);
            button.Intialize(extraCard, cardsContainer);
            extraCardButtons.Add(new ExtraCardPanelButton(extraCard, button));

            Draggable draggable = button.GetComponent<Draggable>();

            if (draggable != null)
                draggable.Intialize(buildingsDummyContainer);

            return button;
        }

        /// <summary>
        /// Only the first button of the type is touched. If ReduceCount returns false the loop
        /// breaks with index still -1 and the button stays; if it returns true the button is
        /// destroyed and removed. An unknown type changes nothing.
        /// </summary>
        public void ReduceBuildingCount(BuildingType type) {
            int index = -1;
            for (int i = 0; i < buildingCardButtons.Count; i++) {
                if (buildingCardButtons[i].deckBuilding.buildingType == type) {
                    if (!buildingCardButtons[i].button.ReduceCount())
                        break;

                    index = i;
                    break;
                }
            }

            if (index > -1) {
                Destroy(buildingCardButtons[index].button.gameObject);
                buildingCardButtons.RemoveAt(index);
            }
        }

        /// <summary>
        /// Mirror of ReduceBuildingCount for extra cards, matched on cardType.
        /// </summary>
        public void ReduceExtraCardCount(ExtraCardType type) {
            int index = -1;
            for (int i = 0; i < extraCardButtons.Count; i++) {
                if (extraCardButtons[i].cardType == type) {
                    if (!extraCardButtons[i].button.ReduceCount())
                        break;

                    index = i;
                    break;
                }
            }

            if (index > -1) {
                Destroy(extraCardButtons[index].button.gameObject);
                extraCardButtons.RemoveAt(index);
            }
        }

        /// <summary>
        /// Unselects the tracked button before forgetting it, so no button keeps a selected look
        /// the panel no longer tracks.
        /// </summary>
        public void DeselectCurrentButtonCard() {
            if (currentCardButton != null) {
                currentCardButton.SetSelected(false);
                currentCardButton = null;
            }
        }

        /// <summary>
        /// Always deselects the current card first. With selected false the matched button is set
        /// unselected and nothing is tracked, so the call just clears the selection; with true the
        /// first button of the type becomes currentCardButton.
        /// </summary>
        public void SelectBuildingButtonCardByType(BuildingType type, bool selected = true) {
            DeselectCurrentButtonCard();

            for (int i = 0; i < buildingCardButtons.Count; i++) {
                if (buildingCardButtons[i].deckBuilding.buildingType == type) {
                    buildingCardButtons[i].button.SetSelected(selected);

                    if (!selected) break;

                    currentCardButton = buildingCardButtons[i].button;
                    break;
                }
            }
        }

        /// <summary>
        /// Same as the building variant; because currentCardButton is shared, selecting an extra
        /// card also deselects a selected building card.
        /// </summary>
        public void SelectExtraButtonCardByType(ExtraCardType type, bool selected = true) {
            DeselectCurrentButtonCard();

            for (int i = 0; i < extraCardButtons.Count; i++) {
                if (extraCardButtons[i].cardType == type) {
                    extraCardButtons[i].button.SetSelected(selected);

                    if (!selected) break;

                    currentCardButton = extraCardButtons[i].button;
                    break;
                }
            }
        }

        /// <summary>
        /// Merges each stack in turn, so two stacks of one type in the list both add to the same
        /// button.
        /// </summary>
        public void AddExtraCards(List<CardStack> extraCards) {
            foreach (CardStack extraCard in extraCards) {
                AddExtraCards(extraCard);
            }
        }

        /// <summary>
        /// Destroys every building button and empties the list; the tracked selection is cleared
        /// whichever list it came from.
        /// </summary>
        public void ClearBuildings() {
            foreach (BulidingPanelButton panelButton in buildingCardButtons) {
                Destroy(panelButton.button.gameObject);
            }

            buildingCardButtons.Clear();
            currentCardButton = null;
        }

        /// <summary>
        /// Same for extra cards; this too clears currentCardButton even when it points at a
        /// building button.
        /// </summary>
        public void ClearExtraCards() {
            foreach (ExtraCardPanelButton panelButton in extraCardButtons) {
                Destroy(panelButton.button.gameObject);
            }

            extraCardButtons.Clear();
            currentCardButton = null;
        }


        /// <summary>
        /// Index into the internal list, i.e. creation order after removals, not on-screen order;
        /// returns null when the index is past the end.
        /// </summary>
        public BuildingCardButton GetBuildingCardButtonByIndex(int index) {
            if (index < buildingCardButtons.Count) {
                return (buildingCardButtons[index].button);
            }

            return null;
        }

        /// <summary>
        /// Finds a card by its sibling index under its parent, searching building buttons before
        /// extra-card buttons. Indices at or beyond the combined count return null at once; e.g.
        /// with two buildings and one extra card, index 3 returns null, while index 2 returns the
        /// button whose transform sits third.
        /// </summary>
        public CardButton GetCardButtonBySortedIndex(int index) {
            if (index < buildingCardButtons.Count + extraCardButtons.Count) {
                for (int i = 0; i < buildingCardButtons.Count; i++) {
                    if (buildingCardButtons[i].button.transform.GetSiblingIndex() == index) {
                        return buildingCardButtons[i].button;
                    }
                }

                for (int i = 0; i < extraCardButtons.Count; i++) {
                    if (extraCardButtons[i].button.transform.GetSiblingIndex() == index) {
                        return extraCardButtons[i].button;
                    }
                }
            }

            return null;
        }
    }


    /// <summary>
    /// As a struct each pair is copied into the list, but button is a reference, so calls through
    /// it reach the live button.
    /// </summary>
    [System.Serializable]
    public struct BulidingPanelButton {
        public DeckBuilding deckBuilding;
        public BuildingCardButton button;

        public BulidingPanelButton(DeckBuilding deckBuilding, BuildingCardButton button) {
            this.deckBuilding = deckBuilding;
            this.button = button;
        }
    }

    [System.Serializable]
    public struct ExtraCardPanelButton {
        public ExtraCardType cardType;
        public ExtraCardButton button;

        /// <summary>
        /// Keeps only the card type from the CardStack; lookups and merges compare nothing else.
        /// </summary>
        public ExtraCardPanelButton(CardStack card, ExtraCardButton button) {
            cardType = card.cardType;
            this.button = button;
        }
    }
}
