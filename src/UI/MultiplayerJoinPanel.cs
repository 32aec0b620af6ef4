/*
 * Drives the client side of multiplayer, finding and joining a game either by LAN address or from
 * a list of Steam lobbies. Initialize subscribes to player-stop events and, when Steam is usable,
 * to the friends toggle and lobby data events; OnDestroy removes the same handlers under the same
 * check. A refresh destroys all listed entries and asks Steam for friend or public lobbies. The
 * results come back through GetSteamLobbies and CreateOrUpdateSteamLobby, which keep one entry per
 * lobby id. Either way of joining swaps joinPanel for lobbyPanel. Cancel, or the local player
 * stopping, swaps them back, and UpdateGameData shows the host's chosen map and seed.
 */
using DG.Tweening;
using MyBox;
using Steamworks;
using System.Collections.Generic;
using TerraScape.Configs;
using TerraScape.Gameplay;
using TerraScape.Loca;
using TerraScape.Networking;
using TerraScape.Utilities;
using UnityEngine;
using UnityEngine.UI;
using Terrascape.Steamworks;
using System;
using TMPro;

namespace TerraScape.UI
{
    public class MultiplayerJoinPanel : TabPanel
    {
        [SerializeField] private TMPLocalization mapLoca;
        [SerializeField] private TMPLocalization mapDescription;
        [SerializeField] private Image mapIcon;
        [SerializeField] private TMP_InputField customSeedInput;

        [Header("Join Server")]
        [SerializeField] private RectTransform joinPanel;
        [SerializeField] private RectTransform lobbyPanel;
        [SerializeField] private DialogPanel dialogPanel;
        [SerializeField] private LobbyManager lobbyManager;

        [SerializeField] private string joinLanNameHeadingLoca = "ui_multiplayer_join_lan";
        [SerializeField] private string joinLanNameTextLoca = "ui_multiplayer_name";
        [SerializeField] private string joinLanIpTextLoca = "ui_multiplayer_ip";

        [Header("Steam Lobby Server List")]
        [SerializeField] private RectTransform clientLobbyServerListContent;
        [SerializeField] private SteamServerEntry lobbyServerEntryPrefab;
        [SerializeField] private Toggle friendsOnlyLobbyToggle;

        [Header("Steam Oflline")]
        [SerializeField] private List<GameObject> showWhenSteamOffline = new List<GameObject>();
        [SerializeField] private List<GameObject> hideWhenSteamOffline = new List<GameObject>();
        [SerializeField] private List<Button> disableWhenSteamOffline = new List<Button>();

        /// <summary>
        /// Holds at most one entry per lobby id, as enforced by CreateOrUpdateSteamLobby; it is
        /// emptied at the start of every refresh.
        /// </summary>
        private List<SteamServerEntry> steamLobbyEntries = new List<SteamServerEntry>();


        public void Initialize()
        {
            lobbyManager.Initialize();

            // Subscribed whether or not Steam is available, so a stopped local player always
            // resets the panel.
            NetworkManager._networkManager.onPlayerStopped += PlayerRemoved;

            if (SteamManager.Initialized && SteamManager.IsSteamProject)
            {
                // The toggle's new value goes straight into RefreshSteamLobbies(bool), so flipping
                // it refetches in the new mode at once.
                friendsOnlyLobbyToggle.onValueChanged.AddListener(RefreshSteamLobbies);
                SteamLobby.onLobbyDataUpdated += CreateOrUpdateSteamLobby;
                SteamLobby.onLobbyDataGet += GetSteamLobbies;
            }
        }

        protected override void OnDestroy()
        {
            NetworkManager._networkManager.onPlayerStopped -= PlayerRemoved;

            if (SteamManager.Initialized && SteamManager.IsSteamProject)
            {
                friendsOnlyLobbyToggle.onValueChanged.RemoveListener(RefreshSteamLobbies);
                SteamLobby.onLobbyDataUpdated -= CreateOrUpdateSteamLobby;
                SteamLobby.onLobbyDataGet -= GetSteamLobbies;
            }
            base.OnDestroy();
        }

        public void RefeshSteamComponents()
        {
            bool steamOffline = !SteamManager.Initialized || !SteamManager.IsSteamProject;

            foreach (var obj in showWhenSteamOffline)
            {
                obj.SetActive(steamOffline);
            }
            foreach (var obj in hideWhenSteamOffline)
            {
                obj.SetActive(!steamOffline);
            }
            foreach (var btn in disableWhenSteamOffline)
            {
                btn.interactable = !steamOffline;
            }

            // Rebuilds the list layout after the visibility changes above.
            Helper.ForceRebuildLayout(clientLobbyServerListContent);
        }

        public void RefreshSteamLobbies()
        {
            RefreshSteamLobbies(friendsOnlyLobbyToggle.isOn);
        }

        /// <summary>
        /// true requests friends' lobbies and false requests all lobbies; both do nothing while
        /// Steam is offline.
        /// </summary>
        public void RefreshSteamLobbies(bool isOn)
        {
            if (isOn)
            {
                RefreshFriendsSteamLobbies();
            }
            else
            {
                RefreshPublicSteamLobbies();
            }
        }

        public void RefreshFriendsSteamLobbies()
        {
            if (SteamManager.Initialized && SteamManager.IsSteamProject)
            {
                // Old entries are destroyed and the list is cleared before the request, so entries
                // from the previous mode never mix with the new results, which arrive later
                // through GetSteamLobbies.
                foreach (var item in steamLobbyEntries)
                {
                    Destroy(item.gameObject);
                }

                steamLobbyEntries.Clear();
                SteamLobby._steamLobby.GetFriendsLobbies();
            }
        }

        private void RefreshPublicSteamLobbies()
        {
            if (SteamManager.Initialized && SteamManager.IsSteamProject)
            {
                foreach (var item in steamLobbyEntries)
                {
                    Destroy(item.gameObject);
                }

                steamLobbyEntries.Clear();
                SteamLobby._steamLobby.GetAllLobbies();
            }
        }

        /// <summary>
        /// Reads lobbies by index from 0 to m_nLobbiesMatching - 1. With 0 matches nothing is
        /// added, so the list stays empty after the refresh cleared it.
        /// </summary>
        private void GetSteamLobbies(LobbyMatchList_t result)
        {
            for (int i = 0; i < result.m_nLobbiesMatching; i++)
            {
                CSteamID lobbyId = SteamMatchmaking.GetLobbyByIndex(i);
                CreateOrUpdateSteamLobby(lobbyId);
            }
        }

        /// <summary>
        /// Searches linearly by lobby id. A match only has its data updated, with no layout
        /// rebuild. An unknown id gets a new entry under the list content, with JoinServerSteam as
        /// its join callback, and then the layout is rebuilt. The same path handles
        /// onLobbyDataUpdated events.
        /// </summary>
        private void CreateOrUpdateSteamLobby(CSteamID lobbyId)
        {
            foreach (var item in steamLobbyEntries)
            {
                if (item.lobbyId == lobbyId)
                {
                    item.UpdateData(lobbyId);
                    return;
                }
            }

            SteamServerEntry entry = Instantiate(lobbyServerEntryPrefab, clientLobbyServerListContent);
            entry.SetData(lobbyId, JoinServerSteam);

            steamLobbyEntries.Add(entry);

            Helper.ForceRebuildLayout(clientLobbyServerListContent);
        }


        public void SelectConnectLAN()
        {
            // Two dialogs run in a chain: first the player name, filled with the saved one, then
            // the address, starting empty.
            dialogPanel.ShowDialog(DialogType.Input, joinLanNameHeadingLoca, joinLanNameTextLoca,
                (option, name) =>
                {
                    if (option == DialogOption.Positive)
                    {
                        // The name is saved before the address dialog opens, so cancelling the
                        // second dialog still keeps the new name.
                        NetworkPlayer.SetPlayerNameFromPlayerPrefs(name);

                        dialogPanel.ShowDialog(DialogType.Input, joinLanNameHeadingLoca, joinLanIpTextLoca,
                            (option, uri) =>
                            {
                                if (option == DialogOption.Positive)
                                {
                                    Uri formattedAddress = FormatUri(uri);
                                    // An address that cannot be parsed returns null, and nothing
                                    // happens beyond closing the dialog.
                                    if (formattedAddress != null)
                                    {
                                        JoinServerLAN(formattedAddress);
                                    }
                                }
                            }, true, "");
                    }
                }, true, NetworkPlayer.GetPlayerNameFromPlayerPrefs());
        }

        private Uri FormatUri(string uri)
        {
            if (uri != null)
            {
                if (!string.IsNullOrEmpty(uri) && !string.IsNullOrWhiteSpace(uri))
                {
                    if (uri.StartsWith("http://"))
                    {
                        uri = uri.Replace("http://", "kcp://");
                    }
                    else if (!uri.StartsWith("kcp://"))
                    {
                        uri = "kcp://" + uri;
                    }
                    uri = uri.Replace(",", ".");

                    if (Uri.IsWellFormedUriString(uri, UriKind.Absolute))
                    {
                        Uri.TryCreate(uri, UriKind.Absolute, out Uri address);
                        return address;
                    }
                }
            }
            return null;
        }

        private void JoinServerLAN(Uri uri)
        {
            Debug.Log("JOIN SERVER LAN...");

            // The transport flag is set before StartClient, so the client connects over the
            // non-Steam transport. The panels switch right after the call, without waiting for the
            // connection.
            NetworkManager._networkManager.UseSteamworksTransport = false;

            NetworkManager._networkManager.StartClient(uri);

            OnJoined();
        }

        /// <summary>
        /// Used as the join callback of each lobby entry. The Steamworks transport is always
        /// selected, but the lobby join happens only when Steam is usable; OnJoined swaps the
        /// panels either way.
        /// </summary>
        public void JoinServerSteam(CSteamID lobbyId)
        {
            Debug.Log("JOIN SERVER STEAM...");

            NetworkManager._networkManager.UseSteamworksTransport = true;

            if (SteamManager.Initialized && SteamManager.IsSteamProject)
            {
                SteamLobby._steamLobby.JoinLobby(lobbyId);
            }

            OnJoined();
        }

        private void OnJoined()
        {
            joinPanel.gameObject.SetActive(false);
            lobbyPanel.gameObject.SetActive(true);
        }

        public void LeaveServer()
        {
            Debug.Log("LEAVE SERVER...");
            // Only stops the client; the panels are not switched here.
            NetworkManager._networkManager.StopClient();
        }

        public void UpdateGameData(MapSize mapSize, MapShape mapShape, LandscapeType landshape, string seed)
        {
            // The map is looked up by size and shape, and its name, description and icon are shown
            // with the host's seed.
            Configs.Map mapConfig = Configurations._configs.mapInfos.GetMapBySizeAndShape(mapSize, mapShape);
            mapLoca.SetLoca(mapConfig.loca);
            mapDescription.SetLoca(mapConfig.descriptionLoca);
            mapIcon.sprite = mapConfig.mapIcon;
            customSeedInput.text = seed;
        }

        public void PlayerRemoved(NetworkPlayer player)
        {
            // Reacts only to the local player; other players stopping leave the panel as it is.
            // Unlike SelectCancel, it does not stop the network manager.
            if (player.isLocalPlayer)
            {
                Cancel();

                if (SteamManager.Initialized && SteamManager.IsSteamProject)
                {
                    SteamLobby._steamLobby.LeaveLobby();
                }
            }
        }

        /// <summary>
        /// Calls the inherited ActivateContent with false, then shows joinPanel again and hides
        /// lobbyPanel.
        /// </summary>
        public void Cancel()
        {
            ActivateContent(false);

            if (joinPanel != null)
            {
                joinPanel.gameObject.SetActive(true);
            }
            if (joinPanel != null)
            {
                lobbyPanel.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Adds leaving the Steam lobby and a full network Stop on top of Cancel.
        /// </summary>
        public void SelectCancel()
        {
            Cancel();

            if (SteamManager.Initialized && SteamManager.IsSteamProject)
            {
                SteamLobby._steamLobby.LeaveLobby();
            }
            NetworkManager._networkManager.Stop();
        }

        /// <summary>
        /// Refreshes in whichever mode the friends toggle is currently set to.
        /// </summary>
        public void OnSelectRefresh()
        {
            RefreshSteamLobbies();
        }
    }
}
