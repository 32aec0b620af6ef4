/*
 * Builds and drives the challenge editor's UI: one numeric input per building type, extra card
 * type and map ranking, each forwarding its edits to ChallengeMapEditor. Initialize connects the
 * generate, load and save panels to private handlers. Those handlers update the name label, call
 * the editor and rebuild the inputs once it reports back. Before a generate or load panel opens,
 * unsaved changes bring up a yes/no dialog that can open the save panel. Inputs are destroyed and
 * recreated as a whole rather than updated in place.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TerraScape.Configs;
using TerraScape.Gameplay;
using TerraScape.Loca;
using TerraScape.Map;
using TerraScape.Map.Editor;
using TerraScape.UI;
using TerraScape.Utilities;
using UnityEngine;

namespace TerraScape.Challenges.Editor
{
    public class ChallengeMapEditorUi : MonoBehaviour
    {
        [SerializeField] private ChallengeMapEditor challengeMapEditor;

        [SerializeField] private HexMapEditor hexMapEditor;

        [Header("UI"), SerializeField] private TMPLocalization challengeName;

        [SerializeField] private RectTransform buildingsContainer;

        [SerializeField] private RectTransform extrasContainer;

        [SerializeField] private RectTransform objectivesContainer;

        [SerializeField] private NumInputButton numInputButtonPrefab;

        [SerializeField] private GenerateChallengePanel generateChallengePanel;

        [SerializeField] private LoadChallengePanel loadChallengePanel;

        [SerializeField] private SaveChallengePanel saveChallengePanel;

        [SerializeField] private DialogPanel dialogPanel;

        [SerializeField] private string newDialogHeadingLoca = "ui_new";

        [SerializeField] private string newDialogTextLoca = "ui_save_before";

        [SerializeField] private List<NumInputButton> inputButtons = new List<NumInputButton>();

        /// <summary>
        /// The list is handed unchanged to Helper.ForceRebuildLayouts, so its order is the order
        /// the tooltip refers to.
        /// </summary>
        [Header("Layout"),Tooltip("Will be rebuild in this exact order!"),SerializeField] private List<RectTransform> forcedRebuildTransforms = new List<RectTransform>();

        public void Initialize()
        {
            try
            {
                // GameObject.Find returns null when no object has that name, so a missing grid
                // surfaces as an exception here. The catch below discards it, leaving the UI
                // uninitialized.
                HexGrid grid = (GameObject.Find("Hex Grid")).GetComponent<HexGrid>();
                Initialize(grid);
            }
            catch (Exception)
            {
            }
        }

        public void Initialize(HexGrid hexGrid)
        {
            hexMapEditor = hexGrid.hexMapEditor;

            // Without loaded configurations no inputs, panels or editor state are set up; only
            // hexMapEditor has been assigned by this point.
            if (Configurations._configs == null) return;

            // Built with no data, so every input starts at 0, matching the empty challenge the
            // editor creates on the next line.
            CreateUi();

            challengeMapEditor.Initialize(hexGrid);

            generateChallengePanel.Initialize(dialogPanel, GenerateNexChallenge, OnOpenGenerateOrLoad);

            loadChallengePanel.Initialize(dialogPanel, LoadChallenge, OnOpenGenerateOrLoad);

            saveChallengePanel.Initialize(dialogPanel, SaveChallenge);

            // Deferred so the layout rebuild runs at the end of the frame in which the inputs were
            // instantiated.
            StartCoroutine(RebuildLayoutAtEndOfFrame());
        }

        private void GenerateNexChallenge(ChallengeData data, System.Action OnGenerated)
        {
            challengeName.SetLoca("new...");

            // The caller's callback runs first, then the inputs are rebuilt with no data, so every
            // field shows 0 after generation.
            challengeMapEditor.GenerateNewChallenge(data, () =>
            {
                OnGenerated?.Invoke();
                CreateUi();
            });
        }

        private void LoadChallenge(string fileName, System.Action<bool> onLoaded = null)
        {
            // The label shows the file name from Helper.PathToFilename with
            // ChallengeData.saveAppendix removed.
            challengeName.SetLoca(Helper.PathToFilename(fileName).Replace(ChallengeData.saveAppendix, ""));

            challengeMapEditor.LoadChallenge(fileName, (bool success, ChallengeData data) =>
            {
                onLoaded(success);
                // The inputs are rebuilt from the challenge the editor returns, so they show the
                // loaded counts. On failure the data is null, so every input shows 0.
                CreateUi(data);
            });
        }

        private void SaveChallenge(string fileName, System.Action<bool> onSaved = null)
        {
            challengeName.SetLoca(Helper.PathToFilename(fileName).Replace(ChallengeData.saveAppendix, ""));
            challengeMapEditor.SaveChallenge(fileName, onSaved);
        }

        private void OnOpenGenerateOrLoad()
        {
            if (challengeMapEditor.HasChanges)
            {
                // Only the positive answer acts here, opening the save panel; any other answer
                // does nothing.
                dialogPanel.ShowDialog(DialogType.YesNo, newDialogHeadingLoca, newDialogTextLoca, (option, inputValue) =>
                {
                    switch (option)
                    {
                        case DialogOption.Positive:
                            saveChallengePanel.ActivateContent(true);
                            break;
                    }
                });
            }
        }

        public void CreateUi(ChallengeData challengeData = null)
        {
            // Unity defers Destroy to the end of the frame, but clearing the list right away keeps
            // it holding only the new buttons.
            foreach (var item in inputButtons)
            {
                Destroy(item.gameObject);
            }

            inputButtons.Clear();

            CreateBuildingsUi(challengeData);
            CreateExtrasUi(challengeData);
            CreateChallengesUi(challengeData);
        }

        public void CreateBuildingsUi(ChallengeData challengeData = null)
        {
            foreach (BuildingType buildingType in Enum.GetValues(typeof(BuildingType)))
            {
                if (buildingType == BuildingType.None) continue;

                Building building = Configurations._configs.buildings.GetBuildingByType(buildingType);

                int amount = 0;

                if (challengeData != null)
                {
                    // Only the first entry for a building type is used; types without an entry
                    // show 0.
                    DeckBuilding deckBuilding = challengeData.buildings.FirstOrDefault(x => x.buildingType == buildingType);

                    if (deckBuilding != null)
                    {
                        amount = deckBuilding.count;
                    }
                }

                NumInputButton newButton = Instantiate(numInputButtonPrefab, buildingsContainer);
                newButton.SetBuilding(building, amount.ToString(), OnBuildingCountChanged);
                inputButtons.Add(newButton);
            }
        }

        public void CreateExtrasUi(ChallengeData challengeData = null)
        {
            foreach (ExtraCardType extraType in Enum.GetValues(typeof(ExtraCardType)))
            {
                if (extraType == ExtraCardType.None) continue;

                ExtraCard extra = Configurations._configs.extraCards.GetCardByType(extraType);

                int amount = 0;

                if (challengeData != null)
                {
                    // Same lookup as for buildings: the first stack of this card type is used,
                    // otherwise 0.
                    CardStack extraStack = challengeData.extras.FirstOrDefault(x => x.cardType == extraType);

                    if (extraStack != null)
                    {
                        amount = extraStack.count;
                    }
                }

                NumInputButton newButton = Instantiate(numInputButtonPrefab, extrasContainer);
                newButton.SetExtra(extra, amount.ToString(), OnExtraCountChanged);
                inputButtons.Add(newButton);
            }
        }

        public void CreateChallengesUi(ChallengeData challengeData = null)
        {
            foreach (MapRanking ranking in Enum.GetValues(typeof(MapRanking)))
            {
                if (ranking == MapRanking.None) continue;

                int value = 0;

                if (challengeData != null)
                {
                    // Ranking values come from the challenge's own lookup rather than a list
                    // search.
                    value = challengeData.GetChallengeRankingValue(ranking);
                }

                NumInputButton numInputButton = Instantiate(numInputButtonPrefab, objectivesContainer);
                numInputButton.SetMapRanking(ranking, value.ToString(), OnMapPointsChanged);
                inputButtons.Add(numInputButton);
            }
        }

        /// <summary>
        /// Each input calls its handler with the new number. The handler passes it to the editor's
        /// setter, which also marks the challenge as changed.
        /// </summary>
        public void OnBuildingCountChanged(BuildingType building, int count)
        {
            challengeMapEditor.SetBuilding(building, count);
        }

        public void OnExtraCountChanged(ExtraCardType extra, int count)
        {
            challengeMapEditor.SetExtra(extra, count);
        }

        public void OnMapPointsChanged(MapRanking ranking, int points)
        {
            challengeMapEditor.SetMapPoints(ranking, points);
        }

        public void OnObjectiveAdded()
        {
        }

        public void OnObjectiveChanged()
        {
        }

        private IEnumerator RebuildLayoutAtEndOfFrame()
        {
            yield return new WaitForEndOfFrame();
            RebuildLayout();
        }

        public void RebuildLayout()
        {
            Helper.ForceRebuildLayouts(forcedRebuildTransforms);
        }
    }
}
