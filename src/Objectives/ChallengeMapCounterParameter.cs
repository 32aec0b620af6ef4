/*
 * Serializable counter condition that decides whether an objective may be created in the loaded
 * game. It passes only in challenge mode, and then either for any challenge or only for the
 * challenge whose id equals the configured path id.
 */
using MyBox;
using TerraScape.Gameplay;
using UnityEngine;

namespace TerraScape.Objectives
{
    [System.Serializable]
    public class ChallengeMapCounterParameter : CounterParameter
    {
        public enum MapCounterType {AnyChallenge, SpecificChallenge,}
        
        [SerializeField] private MapCounterType mapCounterType;
        [SerializeField, ConditionalField(nameof(mapCounterType), false, MapCounterType.SpecificChallenge)]
        private string challengePathID = string.Empty;
        

        public override bool CanCreate()
        {
            // Any other game mode rejects at once, so the challenge id is never compared outside
            // challenge mode.
            if (GameData.loadedData.gameMode != GameMode.Challenge)
            {
                return false;
            }

            if (mapCounterType == MapCounterType.AnyChallenge)
            {
                return true;
            }
            else if (challengePathID == GameData.loadedData.challengeData.challengeId)
            {
                return true;
            }

            return false;


        }
    }
}
