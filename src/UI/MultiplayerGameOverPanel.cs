/*
 * Fills the end-of-match panel once. Players are sorted by points, each gets a rating row, and the
 * medal for the local player's rank is switched on.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using TerraScape.Buildings;
using TerraScape.Gameplay;
using TerraScape.Networking;
using DG.Tweening;

namespace TerraScape.UI
{
    public class MultiplayerGameOverPanel : Panel
    {
        [SerializeField] private TextMeshProUGUI headingText = null;
        [SerializeField] private MPPlayerRatingEntry playerEntryPrefab = null;
        [SerializeField] private RectTransform playerListContainer = null;
        [SerializeField, Tooltip("MUST be in order gold -> bronze")]
        private List<GameObject> rankingMedals = new List<GameObject>();

        public void ShowMultiplayerGameOverPanel(List<NetworkPlayer> players)
        {
            // Ignored while the panel is already showing, so rows are not added twice.
            if (!isActive)
            {
                // Order players by points
                players = players.OrderByDescending(x => x.GetPlayerPoints()).ToList();

                // The rank index starts at 0 for the highest score. OrderByDescending is stable,
                // so tied players keep the order they arrived in.
                int medalIndex = 0;
                foreach (NetworkPlayer player in players)
                {
                    MPPlayerRatingEntry entry = Instantiate(playerEntryPrefab, playerListContainer);
                    entry.SetPlayerData(medalIndex, player.GetPlayerDisplayName(), player.GetPlayerPoints());

                    if (player.GetPlayerId() == Game.currentGame.localPlayer.GetPlayerId())
                    {
                        EnableMedal(medalIndex);
                    }
                    medalIndex++;
                }

                RebuildLayout();
                SetContentActive(true);
            }
        }

        /// <summary>
        /// Activates only the medal at rankingIndex and hides the rest. A rank past the last medal
        /// hides them all; for example, index 3 with three medals shows none.
        /// </summary>
        private void EnableMedal(int rankingIndex)
        {
            for (int i = 0; i < rankingMedals.Count; i++)
            {
                rankingMedals[i].SetActive(rankingIndex == i);
            }
        }

        public void MainMenu()
        {
            GameManager.OpenMainMenu();
        }
    }
}
