/*
 * Holds the challenge being edited and tracks whether it has unsaved changes. Initialize must run
 * first: it stores the grid and its map editor and starts from an empty ChallengeData. The preset
 * setters write into that data and set the changes flag. Generating also sets the flag, while a
 * successful load or save clears it. Load and save report their results only through the delegates
 * passed in.
 */
using System;
using System.Runtime.CompilerServices;
using TerraScape.Configs;
using TerraScape.Gameplay;
using TerraScape.Map;
using TerraScape.Map.Editor;
using TerraScape.Objectives;
using TerraScape.UI;
using UnityEngine;

namespace TerraScape.Challenges.Editor
{
    public class ChallengeMapEditor : MonoBehaviour
    {
        private static ChallengeMapEditor _challengeMapEditor;

        [SerializeField] private ChallengeData challengeData;

        private HexGrid hexGrid;

        private HexMapEditor hexMapEditor;

        private bool hasChanges;

        public bool HasChanges
        {
            get { return hasChanges; }
        }

        public void Initialize(HexGrid hexGrid)
        {
            // The static field keeps the most recently initialized instance, so a second
            // Initialize call replaces it.
            _challengeMapEditor = this;
            this.hexGrid = hexGrid;
            this.hexMapEditor = this.hexGrid.hexMapEditor;
            // Any previous challenge is replaced here without checking hasChanges.
            this.challengeData = new ChallengeData();
        }

        #region Editor Presets

        /// <summary>
        /// The preset setters write straight into the current challenge and mark it as having
        /// unsaved changes.
        /// </summary>
        public void SetBuilding(BuildingType building, int count)
        {
            challengeData.SetDeckBuilding(new DeckBuilding(building, count));
            hasChanges = true;
        }

        public void SetExtra(ExtraCardType extra, int count)
        {
            challengeData.SetExtraStack(new CardStack(extra, count));
            hasChanges = true;
        }

        public void SetMapPoints(MapRanking ranking, int points)
        {
            challengeData.SetMapPointsObjectiveValue(ranking, points);
            hasChanges = true;
        }

        public void SetObjective()
        {
        }

        #endregion

        public void GenerateNewChallenge(ChallengeData challengeData, System.Action onGenerated = null)
        {
            this.challengeData = challengeData;
            hasChanges = true;
            onGenerated?.Invoke();
        }

        public void LoadChallenge(string fileName, System.Action<bool, ChallengeData> onloaded = null)
        {
            // A fresh instance is put in place before loading. If the load fails, that instance
            // stays as the current challenge and hasChanges keeps its previous value.
            challengeData = new ChallengeData();
            challengeData.Load(fileName, (challengeData) =>
            {
                // The success callback hands over the loaded instance, which replaces the one Load
                // was called on.
                this.challengeData = challengeData;
                hasChanges = false;
                onloaded?.Invoke(true, challengeData);
            }, () =>
            {
                onloaded?.Invoke(false, null);
            });
        }

        public void SaveChallenge(string fileName, System.Action<bool> onSaved = null)
        {
            challengeData.Save(fileName, (success) =>
            {
                // Only a successful save clears the flag; after a failure the challenge still
                // counts as changed.
                if (success)
                {
                    onSaved?.Invoke(true);
                    hasChanges = false;
                }
                else
                {
                    onSaved?.Invoke(false);
                }
            }, false);
        }
    }
}
