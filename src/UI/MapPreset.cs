/*
 * A map preset button. Initialize fills it from a Configs.Map and the player's highscore entry,
 * and SetUnlocked swaps the icon, lock display and background colour. The stored callback reports
 * the map when its toggle turns on or when Select is called.
 */
using MyBox;
using System;
using TerraScape.Configs;
using TerraScape.Gameplay;
using UnityEngine;

namespace TerraScape.UI
{
    public class MapPreset : MapToggleButton
    {
        [SerializeField] protected bool tintBackground = false;
        private Configs.Map mapConfig;
        private Action<Configs.Map> onPresetSelected;

        public void Initialize(Configs.Map mapConfig, HighscoreEntryData highscoreData, Action<Configs.Map> onPresetSelected)
        {
            Initialize();
            this.mapConfig = mapConfig;
            this.onPresetSelected = onPresetSelected;

            nameLoca.SetLoca(mapConfig.loca);
            mapIcon.sprite = mapConfig.mapIcon;
            // Ranking and highscore show only for a ranking above None; otherwise both reset, and
            // a highscore of zero hides its label.
            if (highscoreData != null && highscoreData.ranking > MapRanking.None)
            {
                SetRanking(highscoreData.ranking);
                SetHighscore(highscoreData.highscore);
            }
            else
            {
                SetRanking(MapRanking.None);
                SetHighscore(0);
            }
            if (tintBackground)
                backgroundImage.color = mapConfig.color;

            RebuildLayout();
            RebuildLayoutAtEndOfFrame();
        }

        public bool IsUnlocked(string metaUniqueID)
        {
            // An empty unlock id means the preset is always available.
            if (string.IsNullOrEmpty(metaUniqueID))
                return true;

            return MetaProgression.IsObjectiveCompleted(metaUniqueID);
        }

        /// <summary>
        /// Unlike the base method, this leaves toggle.interactable unchanged; MapPresetPanel sets
        /// it separately.
        /// </summary>
        public override void SetUnlocked(bool unlocked = true)
        {
            isUnlocked = unlocked;
            RebuildLayout();
            RebuildLayoutAtEndOfFrame();

            mapIcon.gameObject.SetActive(unlocked);
            lockedRect.gameObject.SetActive(!unlocked);

            if (unlocked)
            {
                if (tintBackground)
                    backgroundImage.color = mapConfig.color;
                else
                    backgroundImage.color = defaultBackgroundColor;
            }
            else
                backgroundImage.color = lockedBackgroundColor;
        }

        protected override void OnToggleValueChange(bool toggled)
        {
            // Turning a toggle off is ignored, so in a toggle group only the newly chosen preset
            // reports.
            if (toggled)
                onPresetSelected?.Invoke(mapConfig);
        }

        public void Select()
        {
            onPresetSelected?.Invoke(mapConfig);
        }
    }
}
