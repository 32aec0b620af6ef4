/*
 * Fills one row of a multiplayer ranking list with a rank label, the player's name, a points text
 * and the medal for that rank.
 */
using System.Collections.Generic;
using TerraScape.Loca;
using TMPro;
using UnityEngine;

namespace TerraScape.UI
{
    public class MPPlayerRatingEntry : MonoBehaviour
    {
        [SerializeField]
        private TMPLocalization rankingText;
        [SerializeField]
        private TextMeshProUGUI playerNameText;
        [SerializeField]
        private TMPLocalization pointsText;
        [SerializeField]
        private string pointsLocaId = "ui_multiplayer_score";
        [SerializeField, Tooltip("MUST be in order first -> last")]
        private List<string> rankingLocaIds = new List<string>()
        {
            "ui_multiplayer_ranking1",
            "ui_multiplayer_ranking2",
            "ui_multiplayer_ranking3",
            "ui_multiplayer_ranking4",
        };
        [SerializeField, Tooltip("MUST be in order gold -> nothing")]
        private List<GameObject> rankingMedals = new List<GameObject>();

        public void SetPlayerData(int rankingIndex, string playerName, int points)
        {
            // rankingIndex is zero-based and is used directly as an index, so it must be below the
            // number of ranking ids, four by default.
            rankingText.SetLoca(rankingLocaIds[rankingIndex]);
            playerNameText.text = playerName;
            // The score text fills the Points tag of pointsLocaId with the number as text.
            pointsText.SetLoca(pointsLocaId, new LocaTag()
            {
                locaID = points.ToString(),
                locaTagType = LocaTagType.Points
            });
            
            // At most one medal is active: the one at rankingIndex. An index past the end of the
            // medals list shows none.
            for (int i = 0; i < rankingMedals.Count; i++)
            {
                rankingMedals[i].SetActive(i == rankingIndex);
            }
        }
    }
}
