using System.Collections.Generic;
using TerraScape.Networking;
using UnityEngine;

namespace TerraScape.UI
{
    /// <summary>
    /// The player list of a multiplayer lobby. It rebuilds one LobbyPlayerEntry per connected
    /// player whenever the network manager reports a changed list or changed player data; the host
    /// may kick other players from it.
    /// </summary>
    public class LobbyManager : MonoBehaviour
    {
        [SerializeField] private LobbyPlayerEntry lobbyPlayerEntryPrefab;
        [SerializeField] private RectTransform playerEntriesContainer;

        private List<LobbyPlayerEntry> entries = new List<LobbyPlayerEntry>();
        private NetworkManager subscribedManager;

        /// <summary>
        /// Subscribes to the current network manager once and shows its players.
        /// </summary>
        public void Initialize()
        {
            NetworkManager manager = NetworkManager._networkManager;
            if (manager == null || manager == subscribedManager)
            {
                return;
            }

            Unsubscribe();
            subscribedManager = manager;
            subscribedManager.onPlayerListChanged += OnPlayerListChanged;
            subscribedManager.onPlayerDataChanged += OnPlayerDataChanged;
            UpdatePlayerList(subscribedManager.connectedPlayers);
        }

        private void OnDestroy()
        {
            Unsubscribe();
        }

        private void Unsubscribe()
        {
            if (subscribedManager != null)
            {
                subscribedManager.onPlayerListChanged -= OnPlayerListChanged;
                subscribedManager.onPlayerDataChanged -= OnPlayerDataChanged;
            }
            subscribedManager = null;
        }

        private void OnPlayerListChanged(List<NetworkPlayer> players)
        {
            UpdatePlayerList(players);
        }

        private void OnPlayerDataChanged(NetworkPlayer.NetworkPlayerData playerData)
        {
            if (subscribedManager != null)
            {
                UpdatePlayerList(subscribedManager.connectedPlayers);
            }
        }

        /// <summary>
        /// Replaces all rows, in the order of the list.
        /// </summary>
        private void UpdatePlayerList(List<NetworkPlayer> players)
        {
            foreach (LobbyPlayerEntry entry in entries)
            {
                if (entry != null)
                {
                    Destroy(entry.gameObject);
                }
            }
            entries.Clear();

            bool isHost = Mirror.NetworkServer.active;
            foreach (NetworkPlayer player in players)
            {
                if (player == null)
                {
                    continue;
                }
                LobbyPlayerEntry entry = Instantiate(lobbyPlayerEntryPrefab, playerEntriesContainer);
                entry.SetData(player.playerData, isHost, player.isLocalPlayer, KickPlayer);
                entries.Add(entry);
            }
        }

        /// <summary>
        /// Only the host can remove a player; on a client this does nothing.
        /// </summary>
        private void KickPlayer(string playerId)
        {
            if (Mirror.NetworkServer.active && subscribedManager != null)
            {
                subscribedManager.RemovePlayerById(playerId);
            }
        }
    }
}
