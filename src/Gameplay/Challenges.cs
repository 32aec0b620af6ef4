/*
 * Lists the challenges set up in a Unity asset. Each entry pairs a challenge JSON file with a map
 * JSON file, plus name and description keys, a menu position and an icon. Lookups by challenge id
 * parse each entry's challenge file in turn until one matches.
 */
using System;
using System.Collections.Generic;
using TerraScape.Utilities;
using UnityEngine;

namespace TerraScape.Gameplay
{
    [Serializable]
    public class Challenge
    {
        [SerializeField]
        public string loca = ""; // Challenge Name localization key
        [SerializeField]
        public string descriptionLoca = ""; // Description localization key

        [SerializeField]
        public Vector2 menuPosition = Vector2.zero; // the menu position of the level
        [SerializeField]
        public Sprite challengeIcon;

        [Header("Data")]
        [SerializeField]
        public TextAsset challengeFile;
        [SerializeField]
        public TextAsset mapFile;
        /// <summary>
        /// Both properties parse their TextAsset again on every read, so each access returns a new
        /// object, or null when no file is assigned.
        /// </summary>
        public ChallengeData ChallengeData => LoadChallengeData();
        public MapData MapData => LoadMapData();

        private ChallengeData LoadChallengeData()
        {
            if (challengeFile != null)
            {
                return JsonUtility.FromJson<ChallengeData>(challengeFile.text);
            }
            return null;
        }

        private MapData LoadMapData()
        {
            if (mapFile != null)
            {
                return JsonUtility.FromJson<MapData>(mapFile.text);
            }
            return null;
        }
    }

    [CreateAssetMenu(fileName = "Challenges", menuName = "TerraScape/Challenges/Challenges", order = 1)]
    public class Challenges : ScriptableObject
    {
        [SerializeField] private List<Challenge> challenges = new List<Challenge>();
        private bool alwaysSaveToNew = true;

        public List<Challenge> GetChallenges()
        {
            // Returns a new list so callers cannot reorder or resize the asset's list, though the
            // Challenge objects themselves are shared.
            return new List<Challenge>(challenges);
        }
        public Challenge GetChallengeById(string id)
        {
            // Every entry searched must have a challenge file, since the lookup reads challengeId
            // from the parsed data.
            int index = challenges.FindIndex(x => x.ChallengeData.challengeId == id);
            if (index > -1)
            {
                return challenges[index];
            }
            else
            {
                return null;
            }
        }

        public Challenge GetChallengeAfterId(string id)
        {
            int currentIndex = challenges.FindIndex(x => x.ChallengeData.challengeId == id);
            // Gives the next entry in list order, or null when the id is unknown or belongs to the
            // last entry.
            int index = currentIndex + 1;
            if (currentIndex > -1 && index < challenges.Count)
            {
                return challenges[index];
            }
            else
            {
                return null;
            }
        }
    }
}
