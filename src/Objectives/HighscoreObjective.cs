/*
 * Displayed objective that adds a highscore line to the objective panel. It builds the panel
 * element on initialization and fills it with the best score of the current challenge or free map,
 * plus a star icon derived from the stored ranking. Creation needs a running game and the
 * challenge condition when that is active; otherwise the terra condition must pass and the map
 * must already hold a positive highscore.
 */
using TerraScape.Configs;
using TerraScape.Configs.Objectives;
using TerraScape.Gameplay;
using TerraScape.GameEvents;
using TerraScape.Loca;
using TerraScape.Settings;
using UnityEngine;

namespace TerraScape.Objectives
{
    public class HighscoreObjective : DisplayedObjective, ICanCreateGameEvent
    {
        [SerializeField] private ChallengeMapCounterParameter challengeMapParameter;
        [SerializeField] protected TerraCounterParamter terraCounterParamter;

        /// <summary>
        /// Only builds the panel element; base.Initialize() is not called here.
        /// </summary>
        public override void Initialize()
        {
            CreateUiElement();
        }

        protected override void CreateUiElement()
        {
            // The element is created before either branch fills it, so in any other game mode it
            // gets no text or icon here.
            uiObjective = Game.currentGame.gameMenu.GetObjectivePanel().CreateHighscore();

            if (GameData.loadedData.gameMode == GameMode.Challenge)
            {
                SetChallengeInfo();
            }
            else if (GameData.loadedData.gameMode == GameMode.Free)
            {
                SetTerraInfo();
            }
        }

        public bool CanCreate()
        {
            if (Game.currentGame == null) return false;

            if (challengeMapParameter.Active)
            {
                return challengeMapParameter.CanCreate();
            }

            return terraCounterParamter.CanCreate() && CanCreateTerra();
        }

        /// <summary>
        /// Rejects maps with no stored entry or a highscore of zero or less, so free maps get this
        /// objective only once a score exists.
        /// </summary>
        private bool CanCreateTerra()
        {
            var entry = GameManager.highscores.GetHighscoreDataForMap(GameData.loadedData.mapData.mapSize,
                GameData.loadedData.mapData.mapShape);
            if (entry == null || entry.highscore <= 0)
            {
                return false;
            }
            
            return true;
        }

        private void SetTerraInfo()
        {
            var entry = GameManager.highscores.GetHighscoreDataForMap(GameData.loadedData.mapData.mapSize, GameData.loadedData.mapData.mapShape);
            ObjectiveIconType objectiveType = GetObjectiveIconType(entry.ranking);
            string mapName = LocaDB.Get(Game.currentGame.currentMapInfo.loca, CurrentSettings.currentLanguage);
            // The text is the optional prefix, the map name and the score. For example, the name
            // Island with score 1200 and no prefix reads "Island 1200".
            uiObjective.SetText(GetPreText() + mapName + " " + entry.highscore.ToString());
            uiObjective.SetIcon(objectiveType, false);
        }

        private void SetChallengeInfo()
        {
            ChallengeData challengeData = GameData.loadedData.challengeData;
            Challenge challenge = GameManager.GetChallengeById(challengeData.challengeId);
            ChallengeEntryData entry = GameManager.highscores.GetHighscoreDataChallenge(challengeData.challengeId);

            // A missing challenge entry is tolerated here: the ranking stays None and the score
            // stays 0, which gives the check icon and an empty score text.
            MapRanking ranking = MapRanking.None;
            int highscore = 0;
            if (entry != null)
            {
                highscore = entry.highscore;
                ranking = entry.ranking;
            }
            ObjectiveIconType objectiveType = GetObjectiveIconType(ranking);
            string preText = GetPreText();
            string challengeName = LocaDB.Get(challenge.loca, CurrentSettings.currentLanguage);
            // A score of 0 or less prints nothing, leaving the challenge name followed by a
            // trailing space.
            string scoreText = highscore > 0 ? highscore.ToString() : "";
            uiObjective.SetText(preText + challengeName + " " + scoreText);
            uiObjective.SetIcon(objectiveType, false);
        }

        /// <summary>
        /// Returns the localized locaID plus a separating space, or empty when no id is set.
        /// </summary>
        private string GetPreText()
        {
            if (!string.IsNullOrEmpty(locaID))
            {
                return LocaDB.Get(locaID, CurrentSettings.currentLanguage) + " ";
            }

            return string.Empty;
        }

        /// <summary>
        /// One, two and three stars map to bronze, silver and gold; None and any unlisted ranking
        /// fall back to the check icon.
        /// </summary>
        private ObjectiveIconType GetObjectiveIconType(MapRanking mapRanking)
        {
            switch (mapRanking)
            {
                case MapRanking.None:
                    return ObjectiveIconType.Check;
                case MapRanking.ranking1Star:
                    return ObjectiveIconType.Star_Bronze;
                case MapRanking.ranking2Star:
                    return ObjectiveIconType.Star_Silver;
                case MapRanking.ranking3Star:
                    return ObjectiveIconType.Star_Gold;
                default:
                    return ObjectiveIconType.Check;
            }
        }
    }
}
