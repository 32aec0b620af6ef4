/*
 * Shows one Steam lobby in a server list: its name from the lobby data and its member count out of
 * 4. When clicked, it passes the lobby id to the stored join callback.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Steamworks;
using System;
using Terrascape.Steamworks;
using TerraScape.Loca;

namespace TerraScape.UI
{
    public class SteamServerEntry : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI nameText;
        [SerializeField] private TMPLocalization playerCountText;

        public CSteamID lobbyId { get; private set; }
        private Action<CSteamID> onJoinLobby;


        private void OnDestroy()
        {
            onJoinLobby = null;
        }

        public void SetData(CSteamID lobbyId, Action<CSteamID> onJoinLobby)
        {
            // An invalid id leaves the entry untouched, including any earlier id and callback.
            if (lobbyId.IsValid())
            {
                this.lobbyId = lobbyId;
                this.onJoinLobby = onJoinLobby;

                var serverName = SteamMatchmaking.GetLobbyData(lobbyId, SteamLobby.nameKey);
                nameText.text = serverName;

                // The count text, such as "2/4", is handed to SetLoca as the loca id.
                string playerCountString = $"{SteamMatchmaking.GetNumLobbyMembers(lobbyId)}/4";
                playerCountText.SetLoca(playerCountString);
            }
        }

        /// <summary>
        /// Refreshes only the name; the member count keeps its earlier text and the id is not
        /// checked for validity.
        /// </summary>
        public void UpdateData(CSteamID lobbyId)
        {
            this.lobbyId = lobbyId;

            var serverName = SteamMatchmaking.GetLobbyData(lobbyId, SteamLobby.nameKey);
            nameText.text = serverName;
        }

        public void OnJoinLobbyClicked()
        {
            onJoinLobby?.Invoke(lobbyId);
        }
    }
}
