/*
 * Fills the host and join panels of the multiplayer menu. Each panel is split into a part shown
 * first and a lobby part that starts inactive, and both parts are handed to the panel in named
 * fields. Each panel gets its own player list from Lobby. Buttons name panel methods through
 * nameof, while fields are named by strings that must match the panel classes.
 */
using System.Collections.Generic;
using TerraScape.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Host.Build;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>The host and join tabs of the multiplayer menu: hosting on LAN or through a Steam lobby, joining by address or
        /// from the lobby list, and the lobby with its player rows.</summary>
        static void MultiplayerPanels(MultiplayerHostPanel hostPanel, MultiplayerJoinPanel joinPanel)
        {
            Transform host = Content(hostPanel);
            GameObject setup = Ui("Setup", host);
            Set(hostPanel, "mapLoca", Label("MapName", setup.transform, ""));
            Set(hostPanel, "mapDescription", Label("MapDescription", setup.transform, ""));
            Set(hostPanel, "customSeedInput", Add<TMP_InputField>(Ui("SeedInput", setup.transform)));
            Button("RandomSeedButton", setup.transform, "ui_multiplayer_random_seed", hostPanel, nameof(MultiplayerHostPanel.SelectCreateRandomSeed));
            Set(hostPanel, "publicLobbyToggle", Toggle("PublicLobbyToggle", setup.transform, "ui_multiplayer_public_lobby"));
            Button("HostLanButton", setup.transform, "ui_multiplayer_host_lan", hostPanel, nameof(MultiplayerHostPanel.SelectHostServerLAN));
            Button("HostOnlineButton", setup.transform, "ui_multiplayer_host_online", hostPanel, nameof(MultiplayerHostPanel.SelectHostServerOnline));
            GameObject hostLobby = Ui("Lobby", host);
            Set(hostPanel, "lobbyManager", Lobby(hostLobby.transform));
            Button("StartButton", hostLobby.transform, "ui_start", hostPanel, nameof(MultiplayerHostPanel.SelectStartGame));
            Button("CancelButton", hostLobby.transform, "ui_cancel", hostPanel, nameof(MultiplayerHostPanel.SelectCancel));
            // The lobby part is deactivated only after its buttons are added, so the host first
            // sees the setup part.
            hostLobby.SetActive(false);
            // Each list holds a single RectTransform: hostContent holds the setup part and
            // lobbyContent holds the lobby part.
            Set(hostPanel, "hostContent", new List<RectTransform> { setup.GetComponent<RectTransform>() });
            Set(hostPanel, "lobbyContent", new List<RectTransform> { hostLobby.GetComponent<RectTransform>() });

            Transform join = Content(joinPanel);
            GameObject servers = Ui("Join", join);
            Button("ConnectLanButton", servers.transform, "ui_multiplayer_join_lan", joinPanel, nameof(MultiplayerJoinPanel.SelectConnectLAN));
            Set(joinPanel, "friendsOnlyLobbyToggle", Toggle("FriendsOnlyToggle", servers.transform, "ui_multiplayer_friends_only"));
            Button("RefreshButton", servers.transform, "ui_multiplayer_refresh", joinPanel, nameof(MultiplayerJoinPanel.OnSelectRefresh));
            Set(joinPanel, "clientLobbyServerListContent", Ui("Servers", servers.transform).GetComponent<RectTransform>());
            Button("BackButton", servers.transform, "ui_back", joinPanel, nameof(MultiplayerJoinPanel.SelectCancel));
            // The entry template's Join button targets the entry component itself; instantiating
            // the template remaps that reference to the clone, so each row calls
            // OnJoinLobbyClicked on its own entry.
            GameObject entry = Prefab("SteamServerEntry", true);
            SteamServerEntry serverEntry = Add<SteamServerEntry>(entry, ("nameText", Add<TextMeshProUGUI>(Ui("Name", entry.transform))),
                ("playerCountText", Label("PlayerCount", entry.transform, "")));
            Button("JoinButton", entry.transform, "ui_multiplayer_join", serverEntry, nameof(SteamServerEntry.OnJoinLobbyClicked));
            Set(joinPanel, "lobbyServerEntryPrefab", serverEntry);
            GameObject joinLobby = Ui("Lobby", join);
            Set(joinPanel, "mapLoca", Label("MapName", joinLobby.transform, ""));
            Set(joinPanel, "mapDescription", Label("MapDescription", joinLobby.transform, ""));
            GameObject seed = Ui("SeedInput", joinLobby.transform);
            // Unlike the host's seed input, the join lobby's seed field gets a Text child as its
            // m_TextComponent.
            Set(joinPanel, "customSeedInput", Add<TMP_InputField>(seed, ("m_TextComponent", Add<TextMeshProUGUI>(Ui("Text", seed.transform)))));
            Set(joinPanel, "lobbyManager", Lobby(joinLobby.transform));
            Button("LeaveButton", joinLobby.transform, "ui_multiplayer_leave", joinPanel, nameof(MultiplayerJoinPanel.SelectCancel));
            joinLobby.SetActive(false);
            // The field named joinPanel on the join panel receives the server list part, and
            // lobbyPanel receives the lobby part, which starts inactive.
            Set(joinPanel, "joinPanel", servers.GetComponent<RectTransform>());
            Set(joinPanel, "lobbyPanel", joinLobby.GetComponent<RectTransform>());
        }

        static Toggle Toggle(string name, Transform parent, string locaId)
        {
            GameObject go = Ui(name, parent);
            Label("Label", go.transform, locaId);
            // The toggle starts off, and its Label child carries the localized name.
            return Add<Toggle>(go, ("m_IsOn", false));
        }

        /// <summary>The lobby's player list: one row a player, with the kick button the host sees on the others' rows.</summary>
        static LobbyManager Lobby(Transform parent)
        {
            GameObject lobby = Ui("Players", parent);
            GameObject row = Prefab("LobbyPlayerEntry", true);
            LobbyPlayerEntry entry = Add<LobbyPlayerEntry>(row, ("nameText", Add<TextMeshProUGUI>(Ui("Name", row.transform))));
            // The kick button targets its own row's entry, so each cloned row calls
            // OnKickUserClicked on itself.
            GameObject kick = Button("KickButton", row.transform, "ui_multiplayer_kick", entry, nameof(LobbyPlayerEntry.OnKickUserClicked)).gameObject;
            // The same kick object is in both lists, so either condition alone is enough to hide
            // it.
            Set(entry, "hideIfClient", new List<GameObject> { kick });
            Set(entry, "hideIfSelf", new List<GameObject> { kick });
            Placeholders.FillAll(row);
            // The container is the Players object itself, so player rows go directly under it.
            return Add<LobbyManager>(lobby, ("lobbyPlayerEntryPrefab", entry), ("playerEntriesContainer", lobby.GetComponent<RectTransform>()));
        }
    }
}
