/*
 * Keeps one PlayerPoints row per player under the panel content, matched by player id. Rows are
 * either updated in place by id or all rebuilt from a player list. Turn and lost markers are set
 * by id across the existing rows.
 */
using System.Collections.Generic;
using UnityEngine;
using TerraScape.Buildings;
using TerraScape.Gameplay;
using TerraScape.Map;
using TerraScape.Networking;

namespace TerraScape.UI
{
    public class PlayersPointsPanel : Panel
    {
        [SerializeField] private GameObject pointsPrefab = null;
        private List<PlayerPoints> playerPointsElements = new List<PlayerPoints>();

        public void CreateOrUpdatePlayerPoints(NetworkPlayer.NetworkPlayerData playerData, int currentPoints, bool isLocalPlayer, bool hasLost)
        {
            bool updatedPlayer = false;
            foreach (PlayerPoints pp in playerPointsElements)
            {
                // An existing row only gets its points updated; isLocalPlayer and hasLost are used
                // only when a new row is created.
                if (pp.playerId.Equals(playerData.playerId))
                {
                    pp.SetPoints(currentPoints);
                    updatedPlayer = true;
                    break;
                }
            }

            if (!updatedPlayer)
            {
                PlayerPoints pp = CreatePlayerPoints(playerData, currentPoints, isLocalPlayer, hasLost);
                playerPointsElements.Add(pp);
            }

            // Shows the panel on every call, whether a row was updated or added.
            ActivateContent();
        }

        public void UpdatePlayers(List<NetworkPlayer> players)
        {
            // Every row is destroyed and recreated, so turn and lost states come fresh from the
            // players.
            foreach (PlayerPoints pp in playerPointsElements)
            {
                Destroy(pp.gameObject);
            }
            playerPointsElements.Clear();
            foreach (NetworkPlayer player in players)
            {
                if (player != null)
                {
                    PlayerPoints newPp = CreatePlayerPoints(player.playerData, player.GetPlayerPoints(), player.isLocalPlayer, player.hasLostMultiplayer);
                    newPp.SetTurnHighlight(player.hasTurn);
                    newPp.SetLost(player.hasLostMultiplayer);
                    playerPointsElements.Add(newPp);
                }
                // Called once per list entry, so an empty list leaves the panel's active state as
                // it was.
                ActivateContent();
            }
        }

        private PlayerPoints CreatePlayerPoints(NetworkPlayer.NetworkPlayerData playerData, int currentPoints, bool isLocalPlayer, bool hasLost)
        {
            // The prefab must carry a PlayerPoints component; the layout is rebuilt after each
            // added row.
            PlayerPoints pp = Instantiate(pointsPrefab, content.transform).GetComponent<PlayerPoints>();
            pp.SetData(playerData.playerId, playerData.displayName, currentPoints, isLocalPlayer, playerData.isHost, hasLost);
            RebuildLayout();
            return pp;
        }

        public void SetPlayersTurn(string playerId)
        {
            foreach (PlayerPoints pp in playerPointsElements)
            {
                // Highlights every row with a matching id and clears the highlight on all others.
                pp.SetTurnHighlight(pp.playerId.Equals(playerId));
            }
        }

        public void SetPlayerHasLost(string playerId, bool hasLost)
        {
            foreach (PlayerPoints pp in playerPointsElements)
            {
                if (pp.playerId.Equals(playerId))
                {
                    pp.SetLost(hasLost);
                }
            }
        }
    }
}
