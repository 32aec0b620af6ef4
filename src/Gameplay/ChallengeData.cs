/*
 * Holds one challenge's setup (a timestamp, an id, building and extra card counts, and point
 * thresholds for 3-, 2- and 1-star rankings) and saves or loads it as JSON under
 * projectDirectoryPath. Every constructor starts from empty lists and zero-point rankings. The
 * copy constructor then copies a source's contents into new lists, or falls back to Initialize for
 * a null source, which stamps the current time and a time-derived id. Counts are edited through
 * list helpers keyed by building or card type, and ranking points are read or set by star rank.
 */
using System;
using System.Collections.Generic;
using TerraScape.Configs;
using TerraScape.Utilities;
using UnityEngine;
using UnityEngine.UI;

namespace TerraScape.Gameplay
{
    [Serializable]
    public class ChallengeData
    {
        /// <summary>
        /// Save and load paths are built by Helper.FilenameToPath from projectDirectoryPath, the
        /// file name and this suffix.
        /// </summary>
        public static string saveAppendix = ".challengesave.json";
        public static string savePrefix = "";
        public static string projectDirectoryPath = "Assets/ScriptableObjects/Challenges/";

        [SerializeField]
        public Timestamp timestamp;
        [SerializeField]
        public string challengeId;

        [SerializeField]
        public List<DeckBuilding> buildings;
        [SerializeField]
        public List<CardStack> extras;
        [SerializeField]
        public List<ChallengeRanking> rankings;


        /// <summary>
        /// Unlike the copy constructor, this one always ends in Initialize, so a new instance gets
        /// a fresh timestamp and id, and the defaults set above are replaced.
        /// </summary>
        public ChallengeData()
        {
            challengeId = "";
            buildings = new List<DeckBuilding>();
            extras = new List<CardStack>();
            rankings = new List<ChallengeRanking>()
            {
                new ChallengeRanking() {mapRanking = MapRanking.ranking3Star, points = 0 },
                new ChallengeRanking() {mapRanking = MapRanking.ranking2Star, points = 0 },
                new ChallengeRanking() {mapRanking = MapRanking.ranking1Star, points = 0 }
            };
            Initialize();
        }
        public ChallengeData(ChallengeData challengeData)
        {
            challengeId = "";
            buildings = new List<DeckBuilding>();
            extras = new List<CardStack>();
            rankings = new List<ChallengeRanking>()
            {
                new ChallengeRanking() {mapRanking = MapRanking.ranking3Star, points = 0 },
                new ChallengeRanking() {mapRanking = MapRanking.ranking2Star, points = 0 },
                new ChallengeRanking() {mapRanking = MapRanking.ranking1Star, points = 0 }
            };

            if (challengeData != null)
            {
                timestamp = challengeData.timestamp;
                challengeId = challengeData.challengeId;
                // New lists are made so that adding to or removing from this copy's lists leaves
                // the source's lists unchanged.
                buildings = new List<DeckBuilding>(challengeData.buildings);
                extras = new List<CardStack>(challengeData.extras);
                rankings = new List<ChallengeRanking>(challengeData.rankings);
            }
            else
            {
                Initialize();
            }
        }

        private void Initialize()
        {
            timestamp = new Timestamp(DateTime.Now);
            // The id is the hash of the current time written as a decimal string, so two calls at
            // the same instant give the same id.
            challengeId = DateTime.Now.GetHashCode().ToString();
            buildings = new List<DeckBuilding>();
            extras = new List<CardStack>();
            rankings = new List<ChallengeRanking>()
            {
                new ChallengeRanking() {mapRanking = MapRanking.ranking3Star, points = 0 },
                new ChallengeRanking() {mapRanking = MapRanking.ranking2Star, points = 0 },
                new ChallengeRanking() {mapRanking = MapRanking.ranking1Star, points = 0 }
            };
        }

        public void SetDeckBuilding(DeckBuilding deckBuilding)
        {
            // The entry's type and count are handed to a list helper keyed by building type;
            // AddDeckBuilding below uses the helper that adds or removes by count instead.
            buildings.SetBuilding(deckBuilding.buildingType, deckBuilding.count);
        }

        public void AddDeckBuilding(DeckBuilding deckBuilding)
        {
            buildings.AddOrRemoveBuilding(deckBuilding.buildingType, deckBuilding.count);
        }

        public void SetExtraStack(CardStack extaCardStack)
        {
            extras.SetExtra(extaCardStack.cardType, extaCardStack.count);
        }

        public void AddExtraStack(CardStack extaCardStack)
        {
            extras.AddOrRemoveExtra(extaCardStack.cardType, extaCardStack.count);
        }

        public List<ChallengeRanking> GetChallengeRankings()
        {
            return rankings;
        }

        public int GetChallengeRankingValue(MapRanking ranking)
        {
            // Returns 0 when no entry has this star rank, so a missing rank reads the same as a
            // zero threshold.
            int index = rankings.FindIndex(x => x.mapRanking == ranking);
            if (index > -1)
            {
                return rankings[index].points;
            }
            else
            { 
                return 0;
            }
        }

        public void SetMapPointsObjectiveValue(MapRanking ranking, int points)
        {
            // The rank must already be in the list: otherwise FindIndex returns -1 and indexing
            // with it throws ArgumentOutOfRangeException. The entry is read, changed and written
            // back at the same index, so the new points are kept even when reading the entry
            // yields a copy.
            int index = rankings.FindIndex(x => x.mapRanking == ranking);
            ChallengeRanking d = rankings[index];
            d.points = points;
            rankings[index] = d;
        }

        public void Save(string filename, Action<bool> callback, bool createNewId = false)
        {
            // A new id is made only when createNewId is set; the timestamp is renewed on every
            // save.
            if (createNewId)
            {
                challengeId = DateTime.Now.GetHashCode().ToString();
            }
            timestamp = new Timestamp(DateTime.Now);
            string path = Helper.FilenameToPath(projectDirectoryPath, filename, saveAppendix);
            Helper.SaveAsJson<ChallengeData>(this, path, false, (success) =>
            {
                callback?.Invoke(success);
            });
        }

        public ChallengeData Load(string filename, Action<ChallengeData> callbackSuccess = null, Action callbackFailure = null)
        {
            filename = Helper.FilenameToPath(projectDirectoryPath, filename, saveAppendix);
            // The read data replaces this instance's id and its three lists, but not its
            // timestamp; on a null result this instance is left as it was and still returned.
            ChallengeData data = Helper.ReadFromJson<ChallengeData>(filename, callbackSuccess, callbackFailure);
            if (data != null)
            {
                challengeId = data.challengeId;
                buildings = data.buildings;
                extras = data.extras;
                rankings = data.rankings;
            }
            return this;
        }
    }
}
