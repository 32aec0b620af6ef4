/*
 * Keeps one DeckProgress element per deck type, but only in free or multiplayer mode and never for
 * challenge cards. Elements are created on demand when a type is looked up or updated. After each
 * progress change, UpdatePosition reorders them so the highest progress comes first. Clear
 * destroys them all.
 */
using TerraScape.Settings;
using System.Collections.Generic;
using UnityEngine;
using TerraScape.Gameplay;
using TerraScape.Configs;
using System.Linq;
using TerraScape.Utilities;

namespace TerraScape.UI
{
    public class DeckProgressPanel : Panel
    {
        [SerializeField] private RectTransform deckProgresContainer;
        [SerializeField] private RectTransform deckProgresDummyContainer;

        [SerializeField] private DeckProgress deckProgressPrefab;
        private List<DeckProgress> deckProgressElements = new List<DeckProgress>();
        [SerializeField, Range(0f, 1f)] private float showProgressLimit = 0.5f;

        private DeckProgress AddDeckProgress(DeckType deckType, bool withAnimation = true)
        {
            // Outside these modes, and for ChallengeCards, this returns null, so callers must
            // handle null.
            if (GameData.loadedData.gameMode == GameMode.Free || GameData.loadedData.GetCurrentGameMode() == GameMode.Multiplayer)
            {
                if (deckType != DeckType.ChallengeCards)
                {
                    Deck deck = Configurations._configs.decks.GetDeckByType(deckType);
                    // A deck with no saved progress starts at level 0, with 0 as the previous
                    // unlock and the deck's first unlock level as the next target.
                    int previousDeckLevel = 0;
                    int nextDeckLevel = deck.GetFirstDeckUnlockLevel();
                    int deckLevel = 0;

                    DeckProgress instance = Instantiate(deckProgressPrefab, deckProgresContainer);
                    deckProgressElements.Add(instance);

                    // The element gets UpdatePosition as a callback so it can trigger reordering
                    // itself.
                    instance.Initialize(deckType, deckLevel, nextDeckLevel, previousDeckLevel, deckProgresDummyContainer, showProgressLimit, UpdatePosition);

                    return instance;
                }
            }
            return null;
        }

        public DeckProgress AddDeckProgress(DeckLevel deckLevel)
        {
            if (GameData.loadedData.gameMode == GameMode.Free || GameData.loadedData.GetCurrentGameMode() == GameMode.Multiplayer)
            {
                if (deckLevel.deckType != DeckType.ChallengeCards)
                {
                    Deck deck = Configurations._configs.decks.GetDeckByType(deckLevel.deckType);
                    int deckProgress = deckLevel.level;
                    // The unlock levels on either side of the saved level frame the bar for an
                    // existing deck.
                    int previousDeckLevel = deck.GetPreviousDeckUnlockLevel(deckProgress);
                    int nextDeckLevel = deck.GetNextDeckUnlockLevel(deckProgress);

                    DeckProgress instance = Instantiate(deckProgressPrefab, deckProgresContainer);
                    deckProgressElements.Add(instance);

                    instance.Initialize(deckLevel.deckType, deckProgress, nextDeckLevel, previousDeckLevel, deckProgresDummyContainer, showProgressLimit, UpdatePosition);

                    return instance;
                }
            }
            return null;
        }

        public void UpdateDeckProgress(DeckLevel deckLevel, bool withAnimation)
        {
            if (GameData.loadedData.gameMode == GameMode.Free || GameData.loadedData.GetCurrentGameMode() == GameMode.Multiplayer)
            {
                DeckType deckType = deckLevel.deckType;

                // Rebuilds the container layout before elements are looked up and moved.
                Helper.ForceRebuildLayout(deckProgresContainer);

                DeckProgress progress = GetDeckProgressByType(deckType);
                if (progress == null)
                {
                    progress = AddDeckProgress(deckType);
                }

                if (progress != null)
                {
                    progress.SetProgress(deckLevel,
                        withAnimation,
                        (float value) => { UpdatePosition(progress); }
                        );
                }
            }
        }

        /// <summary>
        /// Creates the element when it is missing, so calling this can add a new child. The result
        /// is still null when creation is refused.
        /// </summary>
        public DeckProgress GetDeckProgressByType(DeckType deckType)
        {
            int index = deckProgressElements.FindIndex(x => x.deckType == deckType);
            if (index > -1)
            {
                return deckProgressElements[index];
            }
            else
            {
                return AddDeckProgress(deckType);
            }
        }

        public DeckProgress GetActiveDeckProgressByType(DeckType deckType)
        {
            // Only looks up, never creates; returns null for a type without an element.
            return deckProgressElements.FirstOrDefault(x => x.deckType == deckType);
        }

        public List<DeckProgress> GetActiveDeckProgresses()
        {
            // Returns the internal list itself, so changes made by the caller affect the panel.
            return deckProgressElements;
        }

        private void UpdatePosition(DeckProgress progress)
        {
            // Example: progresses A 0.2, B 0.8 and C 0.5 become B, C, A at sibling indices 0, 1
            // and 2. Equal progress keeps the list order.
            List<DeckProgress> sortedList = deckProgressElements.OrderByDescending(x => x.progress).ToList();
            for (int i = 0; i < sortedList.Count; i++)
            {
                // The element that triggered the update is passed false and the others true.
                bool moveInstant = progress == sortedList[i];
                sortedList[i].MoveToSiblingIndex(i, !moveInstant);
            }
        }

        public void Clear()
        {
            foreach (DeckProgress deckProgress in deckProgressElements)
            {
                Destroy(deckProgress.gameObject);
            }
            // Emptied after the objects are destroyed, so later lookups create fresh elements.
            deckProgressElements.Clear();
        }

        public bool HasDeckProgress()
        {
            if (deckProgressElements != null && deckProgressElements.Count > 0)
            {
                return true;
            }
            return false;
        }
    }
}
