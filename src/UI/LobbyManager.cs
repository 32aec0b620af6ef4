using System.Collections.Generic;
using System.Linq;
using TerraScape.Networking;
using UnityEngine;

namespace TerraScape.UI
{
    /// <summary>
    /// The player list of a multiplayer lobby. It rebuilds one LobbyPlayerEntry per connected
    /// player whenever the network manager reports a changed list, changed player data or a stopped
    /// player; the host may kick other players from it. The host lists its connected players, a
    /// client the players the server spawned for it.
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
            subscribedManager.onClientPlayerDataChanged += OnPlayerDataChanged;
            subscribedManager.onPlayerStopped += OnPlayerStopped;
            UpdatePlayerList(Players);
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
                subscribedManager.onClientPlayerDataChanged -= OnPlayerDataChanged;
                subscribedManager.onPlayerStopped -= OnPlayerStopped;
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
                UpdatePlayerList(Players);
            }
        }

        private void OnPlayerStopped(NetworkPlayer player)
        {
            OnPlayerDataChanged(player.playerData);
        }

        private List<NetworkPlayer> Players => Mirror.NetworkServer.active ? subscribedManager.connectedPlayers
            : Mirror.NetworkClient.spawned.Values.Where(identity => identity != null).Select(identity => identity.GetComponent<NetworkPlayer>())
                .Where(player => player != null).OrderBy(player => player.GetPlayerId()).ToList();

        /// <summary>
        /// Replaces all rows, in the order of the list. A lobby that is gone shows nothing: its
        /// events can outlive it (a player keeps the manager's list event as it was when the player
        /// joined, and a lobby never shown is not told it is destroyed).
        /// </summary>
        private void UpdatePlayerList(List<NetworkPlayer> players)
        {
            if (this == null)
            {
                return;
            }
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
