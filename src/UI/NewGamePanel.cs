/*
 * Runs the single-player new-game screen. Initialize stores the start and preset callbacks,
 * forwards seed edits and builds the map presets. Picking a preset sends its terrain settings to
 * the caller and enables Start only when the map is unlocked. For a locked map it lists the unlock
 * conditions; it also shows the stored highscore and a ranking of up to
 * mapRankingTransforms.Length markers. PlayBackwardsAllDotweens reverses the tweens collected
 * during Initialize, so it needs Initialize to have run.
 */
using DG.Tweening;
using MyBox;
using System;
using TerraScape.Configs;
using TerraScape.Gameplay;
using TerraScape.Loca;
using TerraScape.Networking;
using TerraScape.Objectives;
using TerraScape.UI;
using TerraScape.Utilities;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace TerraScape.UI
{
    public class NewGamePanel : TabPanel
    {
        [SerializeField] private MapPresetPanel presetPanel;
        [SerializeField] private Transform mapDetailsPanel;
        [SerializeField] private Button startButton;
        [SerializeField] private TMPLocalization mapLoca;
        [SerializeField] private TMPLocalization mapDescription;
        [SerializeField] private Image mapIcon;
        [SerializeField] private TMPLocalization highscoreLoca;
        [SerializeField] private string highscoreLocaId = "ui_map_highscore";
        [Tooltip("make sure to serialize them in the correct order 1->3")]
        [SerializeField] private Transform[] mapRankingTransforms;
        [SerializeField] private TMP_InputField customSeedInput;
        [SerializeField] private RectTransform conditionsContainer;
        [SerializeField] private UnlockObjectiveEntry conditionPrefab;

        private Action onStartSelected;
        private Action<MapSize, MapShape, LandscapeType, int, Vector2> onPresetSelected;

        private DOTweenAnimation[] animations;


        public void Initialize(Action onStartSelected, Action<TMP_InputField> onSaveSeed, Action<MapSize, MapShape, LandscapeType, int, Vector2> onMapPresetSelected)
        {
            this.onStartSelected = onStartSelected;
            onPresetSelected = onMapPresetSelected;

            customSeedInput.onEndEdit.AddListener((text) =>
            {

                onSaveSeed?.Invoke(customSeedInput);
            });

            presetPanel.CreatePresets(OnPresetSelected, true);
            animations = GetComponentsInChildren<DOTweenAnimation>(true);
        }

        private void OnPresetSelected(Configs.Map mapConfig)
        {
            // The two normalized curve offsets are packed into one Vector2, with X first and Y
            // second.
            onPresetSelected?.Invoke(mapConfig.mapSize, mapConfig.mapShape, mapConfig.landscapeType, mapConfig.elevationOffset, new Vector2(mapConfig.normalizedCurveOffsetX, mapConfig.normalizedCurveOffsetY));
            // This must be set before SetUnlockDescription runs, because that method reads
            // startButton.interactable to decide whether to list conditions.
            startButton.interactable = IsUnlocked(mapConfig.unlockID);

            var metaData = GameManager.highscores.GetHighscoreDataForMap(mapConfig.mapSize, mapConfig.mapShape);
            SetUnlockDescription(mapConfig.unlockID);

            mapLoca.SetLoca(mapConfig.loca);
            mapDescription.SetLoca(mapConfig.descriptionLoca);
            mapIcon.sprite = mapConfig.mapIcon;

            // Having no stored data counts as a score of 0, which hides the highscore text.
            int highscore = metaData != null ? metaData.highscore : 0;
            highscoreLoca.gameObject.SetActive(highscore > 0);
            if (highscore > 0)
            {
                // The id and the score are joined with a space into a single string for SetLoca.
                highscoreLoca.SetLoca($"{highscoreLocaId} {highscore}");
            }

            var ranking = metaData != null ? metaData.ranking : MapRanking.None;
            for (int i = 0; i < mapRankingTransforms.Length; i++)
            {
                // For example, a ranking whose integer value is 2 shows markers 0 and 1 and hides
                // every later one.
                mapRankingTransforms[i].gameObject.SetActive(i < (int)ranking);
            }

            mapDetailsPanel.gameObject.SetActive(true);
        }

        private bool IsUnlocked(string metaUniqueID)
        {
            // A map with no unlock id is always playable; otherwise the named objective must be
            // completed.
            if (string.IsNullOrEmpty(metaUniqueID))
            {
                return true;
            }
            return MetaProgression.IsObjectiveCompleted(metaUniqueID);
        }

        private void SetUnlockDescription(string unlockID)
        {
            // Old condition entries are destroyed first, so an unlocked or unconditioned map
            // leaves the container empty.
            foreach (Transform child in conditionsContainer)
            {
                Destroy(child.gameObject);
            }

            GameEventSetting setting = Configurations._configs.objectives.GetSettingByID(unlockID);
            // Returns without listing anything when the map is playable, has no unlock id, or has
            // no matching setting.
            if (startButton.interactable || string.IsNullOrEmpty(unlockID) || setting == null)
            {
                return;
            }

            GameObject prefab = setting.GetPrefab;
            // A counter objective adds one entry per child description. Any other prefab adds a
            // single entry from its DisplayedObjective description.
            if (prefab.GetComponent<CompletedObjectivesCounter>())
            {
                foreach (var item in prefab.GetComponent<CompletedObjectivesCounter>().GetChildDescriptions())
                {
                    var entry = Instantiate(conditionPrefab, conditionsContainer);
                    entry.SetLoca(item);
                }
            }
            else
            {
                var desc = prefab.GetComponent<DisplayedObjective>().GetDesciption;
                var entry = Instantiate(conditionPrefab, conditionsContainer);
                entry.SetLoca(desc);
            }
            conditionsContainer.ForceUpdateRectTransforms();

        }

        public void PlayBackwardsAllDotweens()
        {
            // Reverses every tween found under this panel at Initialize, including ones on
            // inactive children.
            foreach (var anim in animations)
            {
                anim.DOPlayBackwards();
            }
        }

        public void SelectCreateRandomSeed()
        {
            string seed = Helper.GenerateRandomSeed();
            customSeedInput.text = seed;
        }
        public void SelectStart()
        {
            onStartSelected?.Invoke();
        }

        /// <summary>
        /// Only deactivates the panel content; no network or preset state is reset here.
        /// </summary>
        public void SelectCancel()
        {
            ActivateContent(false);
        }
    }
}
