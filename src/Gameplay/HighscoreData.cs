/*
 * Keeps the locally saved best scores, with one entry per map size and shape for free games and
 * one per challenge id, and writes them as JSON under the persistent data path.
 * AddCurrentHighscoreData reads the local player's points from the running game, builds a
 * free-mode or challenge entry and merges it, keeping only an improved highscore. Points and
 * medals passed to AddNewPoints and AddNewMedals wait in private counters until Save adds them to
 * the free-mode entry for the current map, so they reach the file only through Save. Load replaces
 * both lists with the file's contents when the read returns data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MyBox;
using TerraScape.Configs;
using TerraScape.Utilities;
using UnityEngine;

namespace TerraScape.Gameplay
{
    [Serializable]
    public class HighscoreData
    {

        /// <summary>
        /// Base file name; Save and Load join it with saveAppendix under
        /// Application.persistentDataPath through Helper.FilenameToPath.
        /// </summary>
        public static string saveName = "highscores";

        public static string saveAppendix = ".save";

        public List<HighscoreEntryData> highscoreDatas = new List<HighscoreEntryData>();

        public List<ChallengeEntryData> challengeDatas = new List<ChallengeEntryData>();

        /// <summary>
        /// Pending totals not yet added to any entry; AddNewPointsAndMedalsToEntry moves them into
        /// the current free-mode map entry and then resets them to zero.
        /// </summary>
        private int newPoints = 0;
        private int newMedals = 0;

        /// <summary>
        /// Invoked by AddCurrentHighscoreData whenever a game is loaded and a local player exists,
        /// even when the stored highscore did not improve.
        /// </summary>
        public Action onAddNewMedal;

        /// <summary>
        /// Only adds to the pending total; with saveInstant, Save immediately tries to move that
        /// total into the current free-mode map entry.
        /// </summary>
        public void AddNewPoints(int points, bool saveInstant = false)
        {
            newPoints += points;
            if (saveInstant)
                Save();
        }

        public void AddNewMedals(int medals, bool saveInstant = false)
        {
            newMedals += medals;
            if (saveInstant)
                Save();
        }

        /// <summary>
        /// Returns null when no entry has this size and shape, because HighscoreEntryData is a
        /// class.
        /// </summary>
        public HighscoreEntryData GetHighscoreDataForMap(MapSize mapSize, MapShape mapShape)
        {
            return highscoreDatas.FirstOrDefault(x => x.mapSize == mapSize && x.mapShape == mapShape);
        }

        /// <summary>
        /// Returns null when no challenge entry has this id.
        /// </summary>
        public ChallengeEntryData GetHighscoreDataChallenge(string challengeId)
        {
            return challengeDatas.FirstOrDefault(x => x.challengeId == challengeId);
        }

        /// <summary>
        /// Does nothing when no game is loaded or no local player exists. A free game takes its
        /// ranking from the map config for the current size and shape; a challenge game takes it
        /// from the challenge's point thresholds.
        /// </summary>
        public void AddCurrentHighscoreData(bool saveInstant = true)
        {
            GameData game = GameData.loadedData;
            if (game != null)
            {
                if (Game.currentGame != null && Game.currentGame.localPlayer != null)
                {
                    int points = Game.currentGame.localPlayer.GetCurrentPoints();
                    if (game.gameMode == GameMode.Free)
                    {
                        // The new entry starts with zero overall totals. This is needed because
                        // AddHighscoreData copies only highscore and ranking into an existing
                        // entry, so the stored totals are kept.
                        MapRanking mapRanking = Configurations._configs.mapInfos.GetMapBySizeAndShape(game.GetCurrentMapSize(), game.GetCurrentMapShape()).GetMapRakingFromPoints(points);
                        HighscoreEntryData newHighscoreEntry = new HighscoreEntryData(game.GetCurrentMapSize(), game.GetCurrentMapShape(), points, mapRanking, 0, 0);
                        AddHighscoreData(newHighscoreEntry, saveInstant);
                    }
                    else if (game.gameMode == GameMode.Challenge)
                    {
                        // Challenge ranking starts at None and rises to the highest ranking whose
                        // point threshold is met. The order of the ranking list does not matter.
                        // For example, with thresholds 100 giving TWO and 200 giving THREE, 150
                        // points yields TWO.
                        MapRanking mapRanking = MapRanking.None;
                        foreach (ChallengeRanking challengeRanking in game.challengeData.GetChallengeRankings())
                        {
                            if (points >= challengeRanking.points && challengeRanking.mapRanking > mapRanking)
                                mapRanking = challengeRanking.mapRanking;
                        }
                        ChallengeEntryData newHighscoreEntry = new ChallengeEntryData(game.challengeData.challengeId, points, mapRanking);
                        AddChallengeData(newHighscoreEntry, saveInstant);
                    }
                    onAddNewMedal?.Invoke();
                }
            }
        }

        /// <summary>
        /// Merges by map size and shape. An existing entry takes the new highscore and ranking only
        /// if the new score is strictly higher: a stored 300 stays as it is when 300 or 250 comes
        /// in. Overall totals are never changed here. A new key is added as the passed object
        /// itself.
        /// </summary>
        public void AddHighscoreData(HighscoreEntryData highscoreData, bool saveInstant = true)
        {
            int index = highscoreDatas.FirstIndex(x => x.mapSize == highscoreData.mapSize && x.mapShape == highscoreData.mapShape);
            if (index > -1)
            {
                if (highscoreDatas[index].highscore < highscoreData.highscore)
                {
                    highscoreDatas[index].highscore = highscoreData.highscore;
                    highscoreDatas[index].ranking = highscoreData.ranking;
                }
            }
            else
            {
                highscoreDatas.Add(highscoreData);
            }
            if (saveInstant)
                Save();
        }

        /// <summary>
        /// Same merge for challenges, keyed by challengeId: a tie or a lower score leaves both the
        /// stored highscore and the stored ranking unchanged.
        /// </summary>
        public void AddChallengeData(ChallengeEntryData challengeEntryData, bool saveInstant = true)
        {
            int index = challengeDatas.FirstIndex(x => x.challengeId == challengeEntryData.challengeId);
            if (index > -1)
            {
                if (challengeDatas[index].highscore < challengeEntryData.highscore)
                {
                    challengeDatas[index].highscore = challengeEntryData.highscore;
                    challengeDatas[index].ranking = challengeEntryData.ranking;
                }
            }
            else
            {
                challengeDatas.Add(challengeEntryData);
            }
            if (saveInstant)
                Save();
        }

        /// <summary>
        /// Only a loaded free-mode game qualifies; in any other mode, or with no loaded game, the
        /// pending totals stay for a later Save.
        /// </summary>
        private void AddNewPointsAndMedalsToEntry()
        {
            GameData game = GameData.loadedData;
            if (game != null && game.gameMode == GameMode.Free)
            {
                MapSize mapSize = game.GetCurrentMapSize();
                MapShape mapShape = game.GetCurrentMapShape();
                if (game != null)
                {
                    int index = highscoreDatas.FirstIndex(x => x.mapSize == mapSize && x.mapShape == mapShape);
                    if (index == -1)
                    {
                        // This tries to create the missing entry and, because saveInstant defaults to
                        // true, calls Save and so re-enters this method. The entry is looked up
                        // again afterwards; if none was created the totals stay pending.
                        AddCurrentHighscoreData();
                        index = highscoreDatas.FirstIndex(x => x.mapSize == mapSize && x.mapShape == mapShape);
                        if (index == -1)
                            return;
                    }
                    // Example: an entry with overallPoints 500 and 120 pending points becomes 620.
                    // The pending counter is then reset to 0, so a second Save does not add the
                    // same points again.
                    highscoreDatas[index].overallPoints += newPoints;
                    highscoreDatas[index].overallMedals += newMedals;
                    newPoints = 0;
                    newMedals = 0;
                }
            }
        }

        /// <summary>
        /// Pending totals are added to an entry before writing, so the written file includes them;
        /// the callback goes to Helper.SaveAsJson.
        /// </summary>
        public void Save(Action<bool> callback = null)
        {
            AddNewPointsAndMedalsToEntry();
            Helper.SaveAsJson(this, Helper.FilenameToPath(Application.persistentDataPath, saveName, saveAppendix), false, callback);
        }

        /// <summary>
        /// Copies only the two lists from the read result; the pending totals and onAddNewMedal
        /// handlers on this instance are kept. Returns this even when nothing was read, leaving the
        /// current lists unchanged.
        /// </summary>
        public HighscoreData Load(Action<HighscoreData> callbackSuccess = null, Action callbackFailure = null)
        {
            HighscoreData loadedData = Helper.ReadFromJson<HighscoreData>(Helper.FilenameToPath(Application.persistentDataPath, saveName, saveAppendix), callbackSuccess, callbackFailure);
            if (loadedData != null)
            {
                this.highscoreDatas = loadedData.highscoreDatas;
                this.challengeDatas = loadedData.challengeDatas;
            }
            return this;
        }
    }

    /// <summary>
    /// Free-mode record for one map size and shape: the best single-game score and its ranking,
    /// plus the running totals of points and medals across games.
    /// </summary>
    [Serializable]
    public class HighscoreEntryData
    {
        public MapSize mapSize = MapSize.Medium;

        public MapShape mapShape;

        public int highscore;

        public MapRanking ranking;

        public int overallPoints;

        public int overallMedals;

        public HighscoreEntryData(MapSize mapSize, MapShape mapShape, int highscore, MapRanking mapRanking, int overallPoints, int overallMedals)
        {
            this.mapSize = mapSize;
            this.mapShape = mapShape;
            this.highscore = highscore;
            this.ranking = mapRanking;
            this.overallPoints = overallPoints;
            this.overallMedals = overallMedals;
        }
    }

    /// <summary>
    /// Challenge record: the best score and its ranking for one challenge id.
    /// </summary>
    [Serializable]
    public class ChallengeEntryData
    {
        public string challengeId;

        public int highscore;

        public MapRanking ranking;

        public ChallengeEntryData(string challengeId, int highscore, MapRanking mapRanking)
        {
            this.challengeId = challengeId;
            this.highscore = highscore;
            this.ranking = mapRanking;
        }
    }
}
