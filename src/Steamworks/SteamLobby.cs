using Steamworks;
using System;
using System.Collections.Generic;
using TerraScape.Networking;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Terrascape.Steamworks
{
    public class SteamLobby : MonoBehaviour //from SteamLobby.cs (Mirror)
    {
        public static string hostAdressKey = "HostAdress";
        public static string nameKey = "LobbyName";

        public static Action<LobbyMatchList_t> onLobbyDataGet = null;
        public static Action<CSteamID> onLobbyDataUpdated = null;

        public static Action<CSteamID> onJoinLobbyFromOutside = null;

        public static List<CSteamID> steamLobbyIds = new List<CSteamID>();
        public static CSteamID steamLobbyId { get; private set; }
        /// <summary>
        /// Set to the first instance that wakes. Static members that join lobbies go through it.
        /// </summary>
        public static SteamLobby _steamLobby;

        /// <summary>
        /// The Callback objects are kept in fields so they stay registered. Without them none of
        /// the On* handlers below run.
        /// </summary>
        protected Callback<LobbyCreated_t> lobbyCreated;
        protected Callback<GameLobbyJoinRequested_t> lobbyJoinRequested;
        protected Callback<LobbyEnter_t> lobbyEntered;
        protected Callback<LobbyInvite_t> lobbyInvited;
        protected Callback<LobbyMatchList_t> lobbyListGet;
        protected Callback<LobbyDataUpdate_t> lobbyDataUpdated;

        private void Awake()
        {
            if (_steamLobby == null) _steamLobby = this;
        }

        private void Start()
        {
            // Outside Steam no callbacks are created, so lobby events are never handled.
            if (!SteamManager.Initialized || !SteamManager.IsSteamProject)
                return;

            lobbyCreated = Callback<LobbyCreated_t>.Create(OnLobbyCreated);
            lobbyJoinRequested = Callback<GameLobbyJoinRequested_t>.Create(OnLobbyJoinRequested);
            lobbyEntered = Callback<LobbyEnter_t>.Create(OnLobbyEntered);
            lobbyInvited = Callback<LobbyInvite_t>.Create(OnLobbyInvited);
            lobbyListGet = Callback<LobbyMatchList_t>.Create(OnLobbyListGet);
            lobbyDataUpdated = Callback<LobbyDataUpdate_t>.Create(OnLobbyDataUpdated);
        }

        // Set whether or not a lobby is joinable - FALSE means nobody can join, even with a friend invite
        // NOTE: Players who are in a lobby count towards the lobby max members. So, a full lobby can have the value FALSE
        public static void SetLobbyJoinable(bool joinable)
        {
            SetLobbyJoinable(steamLobbyId, joinable);
        }

        // Set whether or not a lobby is joinable - FALSE means nobody can join, even with a friend invite
        // NOTE: Players who are in a lobby count towards the lobby max members. So, a full lobby can have the value FALSE
        public static void SetLobbyJoinable(CSteamID lobbyId, bool joinable)
        {
            SteamMatchmaking.SetLobbyJoinable(lobbyId, joinable);
        }

        /// <summary>
        /// Needs a SteamLobby to have run Awake first, because it joins through _steamLobby.
        /// </summary>
        public static void CheckSteamLauchParams()
        {
            // CHECK CONNECT TO STEAM LAUNCH PARAMETERS, IF ANY //
            // https://partner.steamgames.com/doc/features/multiplayer/accepting_invites

            string[] args = Environment.GetCommandLineArgs();

            if (args.Length >= 2)
            {
                // The loop stops one short of the end, so args[i + 1] always exists.
                for (int i = 0; i < args.Length - 1; i += 1)
                {
                    if (args[i].ToLower() == "+connect_lobby")
                    {
                        // An unparsable id or zero ends the search without joining. Only the first
                        // "+connect_lobby" is considered.
                        if (!ulong.TryParse(args[i + 1], out ulong lobby) || lobby <= 0) break;

                        CSteamID steamLobbyId = new CSteamID(lobby);
                        // The main menu joins through its join panel; only without it is the lobby joined here.
                        if (onJoinLobbyFromOutside == null) _steamLobby.JoinLobby(steamLobbyId);
                        _steamLobby.OnJoinLobbyFromOutside(steamLobbyId);
                        return;
                    }
                }
            }
        }

        private void OnJoinLobbyFromOutside(CSteamID lobbyId)
        {
            onJoinLobbyFromOutside?.Invoke(lobbyId);
        }

        /// <summary>
        /// true gives a friends-only lobby and false a public one. The other overload defaults to
        /// friends-only.
        /// </summary>
        public void HostLobby(bool friendsOnly = false)
        {
            HostLobby(lobbyType: friendsOnly ? ELobbyType.k_ELobbyTypeFriendsOnly : ELobbyType.k_ELobbyTypePublic);
        }

        public void HostLobby(ELobbyType lobbyType = ELobbyType.k_ELobbyTypeFriendsOnly)
        {
            Debug.LogFormat("STEAM: HostLobby");
            // The lobby's member limit follows the network manager's maxConnections. The result
            // comes back in OnLobbyCreated.
            SteamMatchmaking.CreateLobby(lobbyType, NetworkManager._networkManager.maxConnections);
        }

        public void JoinLobby(CSteamID lobbyId)
        {
            // Leaves the current lobby first, even when lobbyId turns out to be invalid.
            LeaveLobby();

            if (lobbyId.IsValid())
            {
                Debug.LogFormat("STEAM: JoinLobby {0}", lobbyId);
                // steamLobbyId is not set here. OnLobbyEntered sets it once Steam confirms the
                // join.
                SteamMatchmaking.JoinLobby(lobbyId);
            }
        }

        public void LeaveLobby()
        {
            LeaveLobby(steamLobbyId);
        }

        public void LeaveLobby(CSteamID lobbyId)
        {
            // An invalid id, such as Nil after an earlier leave, does nothing, so repeated calls
            // are harmless.
            if (lobbyId.IsValid())
            {
                Debug.LogFormat("STEAM: LeaveLobby {0}", lobbyId);
                SteamMatchmaking.LeaveLobby(lobbyId);
                steamLobbyId = CSteamID.Nil;
            }
        }

        // Can only be triggered in response to a user action, like a button press
        public void InviteUserToLobby(CSteamID lobbyId, CSteamID userId)
        {
            Debug.LogFormat("STEAM: InviteUserToLobby {0} {1}", userId, lobbyId);
            SteamMatchmaking.InviteUserToLobby(lobbyId, userId);
        }

        public void GetPublicLobbies()
        {
            Debug.LogFormat("STEAM: GetPublicLobbies");
            SteamMatchmaking.RequestLobbyList();
        }

        public void GetFriendsLobbies()
        {
            List<CSteamID> friendsLobbies = new List<CSteamID>();

            // Only immediate friends are checked.
            int friendCount = SteamFriends.GetFriendCount(EFriendFlags.k_EFriendFlagImmediate);

            for (int friend = 0; friend < friendCount; friend++)
            {
                FriendGameInfo_t friendGameInfo;

                // Get Steam ID of friend
                CSteamID member = SteamFriends.GetFriendByIndex(friend, EFriendFlags.k_EFriendFlagImmediate);

                // Get info about game played by friend - returns false if not in a game
                if (SteamFriends.GetFriendGamePlayed(member, out friendGameInfo) && friendGameInfo.m_steamIDLobby.IsValid()) // Is in a game AND in a lobby already
                {
                    // Collect Lobby from friend and do stuff
                    CSteamID lobby = friendGameInfo.m_steamIDLobby;
                    // Lobby data arrives later through OnLobbyDataUpdated, so the name in the log
                    // below may still be empty.
                    SteamMatchmaking.RequestLobbyData(lobby);
                    // The list is local. Only its count is reported.
                    friendsLobbies.Add(lobby);

                    Debug.LogFormat("STEAM: GetFriendsLobbies - found Lobby: {0} {1} from {2} {3}", lobby, SteamMatchmaking.GetLobbyData(lobby, nameKey), member, SteamFriends.GetFriendPersonaName(member));
                }
            }

            Debug.LogFormat("STEAM: GetFriendsLobbies: {0}", friendsLobbies.Count);
        }

        public void GetAllLobbies()
        {
            Debug.LogFormat("STEAM: GetAllLobbies");

            int friendCount = SteamFriends.GetFriendCount(EFriendFlags.k_EFriendFlagImmediate);

            for (int friend = 0; friend < friendCount; friend++)
            {
                FriendGameInfo_t friendGameInfo;

                // Get Steam ID of friend
                CSteamID member = SteamFriends.GetFriendByIndex(friend, EFriendFlags.k_EFriendFlagImmediate);

                // Get info about game played by friend - returns false if not in a game
                if (SteamFriends.GetFriendGamePlayed(member, out friendGameInfo) && friendGameInfo.m_steamIDLobby.IsValid()) // Is in a game AND in a lobby already
                {
                    // Friends' lobbies are reported only through onLobbyDataUpdated. They are
                    // never added to steamLobbyIds.
                    SteamMatchmaking.RequestLobbyData(friendGameInfo.m_steamIDLobby);
                }
            }

            // The public results arrive in OnLobbyListGet.
            SteamMatchmaking.RequestLobbyList(); // Request all public lobbies
        }

        private void OnLobbyCreated(LobbyCreated_t result)
        {
            Debug.LogFormat("STEAM: OnLobbyCreated...");

            // On failure no host is started and no lobby data is set.
            if (result.m_eResult != EResult.k_EResultOK)
                return;

            // Start host if not already started.
            if (!NetworkManager._networkManager.isNetworkActive)
            {
                // The server must be running before OnLobbyEntered fires for the creator, so that
                // handler skips connecting.
                NetworkManager._networkManager.StartHost();
            }

            // Enable lobby and set custom data
            steamLobbyId = new CSteamID(result.m_ulSteamIDLobby);
            // Clients read this value in OnLobbyEntered and use the host's Steam ID as the network
            // address.
            SteamMatchmaking.SetLobbyData(steamLobbyId, hostAdressKey, SteamUser.GetSteamID().ToString());

            // Set Lobby Name (Property of the Lobby, not the Room - if that makes any sense...)
            string lobbyName = string.Format("{0}'s TerraScape Lobby", SteamFriends.GetPersonaName());
            SteamMatchmaking.SetLobbyData(steamLobbyId, nameKey, lobbyName);
            Debug.LogFormat("STEAM: OnLobbyCreated: {0}", SteamMatchmaking.GetLobbyData(steamLobbyId, nameKey));
        }

        private void OnLobbyJoinRequested(GameLobbyJoinRequested_t result)
        {
            if (onJoinLobbyFromOutside == null) JoinLobby(result.m_steamIDLobby);
            OnJoinLobbyFromOutside(result.m_steamIDLobby);
            
            Debug.LogFormat("STEAM: OnLobbyJoinRequested {0}", SteamMatchmaking.GetLobbyData(steamLobbyId, nameKey));
        }

        private void OnLobbyEntered(LobbyEnter_t result)
        {
            Debug.LogFormat("STEAM: OnLobbyEntered...");

            // The player will already be the server and can not / should not connect to it
            if (Mirror.NetworkServer.active) return;

            // Enable lobby and get custom steam data
            steamLobbyId = new CSteamID(result.m_ulSteamIDLobby);
            string hostAdress = SteamMatchmaking.GetLobbyData(steamLobbyId, hostAdressKey);
            // The address is the host's Steam ID string written in OnLobbyCreated.
            NetworkManager._networkManager.networkAddress = hostAdress;
            NetworkManager._networkManager.StartClient();

            Debug.LogFormat("STEAM: OnLobbyEntered: {0}", SteamMatchmaking.GetLobbyData(steamLobbyId, nameKey));
        }

        private void OnLobbyListGet(LobbyMatchList_t result)
        {
            Debug.LogFormat("STEAM: OnLobbyListGet: {0}", result.m_nLobbiesMatching);

            // Clear old List first, then add new lobbies from search result
            steamLobbyIds.Clear();

            for(int i = 0; i < result.m_nLobbiesMatching; i++)
            {
                CSteamID steamLobbyId = SteamMatchmaking.GetLobbyByIndex(i);
                steamLobbyIds.Add(steamLobbyId);
                // Each lobby's data arrives later through OnLobbyDataUpdated.
                SteamMatchmaking.RequestLobbyData(steamLobbyId);

                Debug.LogFormat("STEAM: OnLobbyListGet LOBBY: {0}", steamLobbyId.ToString());
            }

            // Invoked after the list is filled, so subscribers can read steamLobbyIds.
            onLobbyDataGet?.Invoke(result);
        }

        private void OnLobbyDataUpdated(LobbyDataUpdate_t result)
        {
            // Fires for every RequestLobbyData call, from both the public list and friends'
            // lobbies.
            CSteamID steamLobbyId = new CSteamID(result.m_ulSteamIDLobby);

            Debug.LogFormat("STEAM: OnLobbyDataUpdated: {0}", SteamMatchmaking.GetLobbyData(steamLobbyId, nameKey));

            onLobbyDataUpdated?.Invoke(steamLobbyId);
        }

        private void OnLobbyInvited(LobbyInvite_t result)
        {
            // An invite is only logged. Joining happens through OnLobbyJoinRequested.
            CSteamID steamLobbyId = new CSteamID(result.m_ulSteamIDLobby);
            Debug.LogFormat("STEAM: OnLobbyInvited: {0}", SteamMatchmaking.GetLobbyData(steamLobbyId, nameKey));
        }
    }
}
