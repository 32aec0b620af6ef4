// Stand-in for Steamworks.NET's SteamMatchmaking (Steam cannot be reached here): lobbies and their data are kept in this
// process, so a lobby created here is found by a lobby list request made here. Results arrive as callbacks.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Steamworks
{
    public static class SteamMatchmaking
    {
        /// <summary>Lobby searches return at most this many lobbies, as Steam does by default.</summary>
        const int MaxListResults = 50;
        const int MaxLobbyMembers = 250;

        internal sealed class Lobby
        {
            internal CSteamID id;
            internal ELobbyType type;
            internal int maxMembers;
            internal bool joinable = true;
            internal CSteamID owner;
            internal readonly List<CSteamID> members = new List<CSteamID>();
            internal readonly Dictionary<string, string> data = new Dictionary<string, string>();
        }

        static readonly List<Lobby> lobbies = new List<Lobby>();
        static List<CSteamID> lastList = new List<CSteamID>();
        static uint nextLobbyAccount = 1;
        static ulong nextCall = 1;

        static Lobby Find(CSteamID id) => lobbies.FirstOrDefault(l => l.id == id);

        static SteamAPICall_t NextCall() => new SteamAPICall_t(nextCall++);

        /// <summary>Creates a lobby owned by the local user, who enters it: LobbyCreated_t, then LobbyEnter_t.</summary>
        public static SteamAPICall_t CreateLobby(ELobbyType eLobbyType, int cMaxMembers)
        {
            SteamAPI.TestIfAvailable();
            if (cMaxMembers < 1 || cMaxMembers > MaxLobbyMembers)
            {
                CallbackDispatcher.Post(new LobbyCreated_t { m_eResult = EResult.k_EResultFail, m_ulSteamIDLobby = 0 });
                return NextCall();
            }
            CSteamID user = SteamUser.GetSteamID();
            var lobby = new Lobby
            {
                id = new CSteamID(nextLobbyAccount++, 0x40000, CSteamID.AccountTypeChat),
                type = eLobbyType,
                maxMembers = cMaxMembers,
                owner = user
            };
            lobby.members.Add(user);
            lobbies.Add(lobby);
            CallbackDispatcher.Post(new LobbyCreated_t { m_eResult = EResult.k_EResultOK, m_ulSteamIDLobby = lobby.id.m_SteamID });
            CallbackDispatcher.Post(new LobbyEnter_t { m_ulSteamIDLobby = lobby.id.m_SteamID, m_EChatRoomEnterResponse = (uint)EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess });
            return NextCall();
        }

        /// <summary>Enters the lobby if it exists, is joinable and has room: LobbyEnter_t tells the outcome.</summary>
        public static SteamAPICall_t JoinLobby(CSteamID steamIDLobby)
        {
            SteamAPI.TestIfAvailable();
            CSteamID user = SteamUser.GetSteamID();
            Lobby lobby = Find(steamIDLobby);
            EChatRoomEnterResponse response;
            if (lobby == null) response = EChatRoomEnterResponse.k_EChatRoomEnterResponseDoesntExist;
            else if (lobby.members.Contains(user)) response = EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess;
            else if (!lobby.joinable) response = EChatRoomEnterResponse.k_EChatRoomEnterResponseNotAllowed;
            else if (lobby.members.Count >= lobby.maxMembers) response = EChatRoomEnterResponse.k_EChatRoomEnterResponseFull;
            else
            {
                lobby.members.Add(user);
                response = EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess;
            }
            CallbackDispatcher.Post(new LobbyEnter_t { m_ulSteamIDLobby = steamIDLobby.m_SteamID, m_EChatRoomEnterResponse = (uint)response });
            return NextCall();
        }

        /// <summary>The local user leaves; an empty lobby is gone, and a lobby whose owner left passes to the next member.</summary>
        public static void LeaveLobby(CSteamID steamIDLobby)
        {
            SteamAPI.TestIfAvailable();
            Lobby lobby = Find(steamIDLobby);
            if (lobby == null) return;
            CSteamID user = SteamUser.GetSteamID();
            lobby.members.Remove(user);
            if (lobby.members.Count == 0) lobbies.Remove(lobby);
            else if (lobby.owner == user) lobby.owner = lobby.members[0];
        }

        /// <summary>The local user leaves every lobby.</summary>
        internal static void LeaveAllLobbies()
        {
            foreach (Lobby lobby in lobbies.Where(l => l.members.Contains(SteamUser.LocalUser)).ToList()) LeaveLobby(lobby.id);
        }

        /// <summary>Only the owner may open or close a lobby; a closed lobby is neither joined nor listed.</summary>
        public static bool SetLobbyJoinable(CSteamID steamIDLobby, bool bLobbyJoinable)
        {
            SteamAPI.TestIfAvailable();
            Lobby lobby = Find(steamIDLobby);
            if (lobby == null || lobby.owner != SteamUser.GetSteamID()) return false;
            lobby.joinable = bLobbyJoinable;
            return true;
        }

        /// <summary>Sent when the local user is in the lobby and the invitee is a user; there is no one else here to receive it.</summary>
        public static bool InviteUserToLobby(CSteamID steamIDLobby, CSteamID steamIDInvitee)
        {
            SteamAPI.TestIfAvailable();
            Lobby lobby = Find(steamIDLobby);
            return lobby != null && lobby.members.Contains(SteamUser.GetSteamID()) && steamIDInvitee.IsValid();
        }

        /// <summary>Finds the public, joinable lobbies of this process (at most 50, oldest first): LobbyMatchList_t
        /// gives the count and GetLobbyByIndex each lobby.</summary>
        public static SteamAPICall_t RequestLobbyList()
        {
            SteamAPI.TestIfAvailable();
            lastList = lobbies.Where(l => l.type == ELobbyType.k_ELobbyTypePublic && l.joinable).Take(MaxListResults).Select(l => l.id).ToList();
            CallbackDispatcher.Post(new LobbyMatchList_t { m_nLobbiesMatching = (uint)lastList.Count });
            return NextCall();
        }

        /// <summary>The lobby at that index of the last list result; Nil outside it.</summary>
        public static CSteamID GetLobbyByIndex(int iLobby)
        {
            SteamAPI.TestIfAvailable();
            return iLobby >= 0 && iLobby < lastList.Count ? lastList[iLobby] : CSteamID.Nil;
        }

        /// <summary>Asks for a lobby's data: LobbyDataUpdate_t follows (m_bSuccess 0 if the lobby does not exist).
        /// False for an invalid id.</summary>
        public static bool RequestLobbyData(CSteamID steamIDLobby)
        {
            SteamAPI.TestIfAvailable();
            if (!steamIDLobby.IsValid()) return false;
            CallbackDispatcher.Post(new LobbyDataUpdate_t
            {
                m_ulSteamIDLobby = steamIDLobby.m_SteamID,
                m_ulSteamIDMember = steamIDLobby.m_SteamID,
                m_bSuccess = (byte)(Find(steamIDLobby) != null ? 1 : 0)
            });
            return true;
        }

        /// <summary>The value under the key, or "" when the lobby or the key is unknown.</summary>
        public static string GetLobbyData(CSteamID steamIDLobby, string pchKey)
        {
            SteamAPI.TestIfAvailable();
            Lobby lobby = Find(steamIDLobby);
            return lobby != null && pchKey != null && lobby.data.TryGetValue(pchKey, out string value) ? value : "";
        }

        /// <summary>Only the owner sets lobby data; a changed value reaches the members as LobbyDataUpdate_t.</summary>
        public static bool SetLobbyData(CSteamID steamIDLobby, string pchKey, string pchValue)
        {
            SteamAPI.TestIfAvailable();
            Lobby lobby = Find(steamIDLobby);
            if (lobby == null || pchKey == null || pchValue == null || lobby.owner != SteamUser.GetSteamID()) return false;
            if (lobby.data.TryGetValue(pchKey, out string old) && old == pchValue) return true;
            lobby.data[pchKey] = pchValue;
            CallbackDispatcher.Post(new LobbyDataUpdate_t { m_ulSteamIDLobby = lobby.id.m_SteamID, m_ulSteamIDMember = lobby.id.m_SteamID, m_bSuccess = 1 });
            return true;
        }

        public static int GetNumLobbyMembers(CSteamID steamIDLobby)
        {
            SteamAPI.TestIfAvailable();
            Lobby lobby = Find(steamIDLobby);
            return lobby != null ? lobby.members.Count : 0;
        }

        /// <summary>A member in join order; only a member of the lobby may ask. Nil otherwise.</summary>
        public static CSteamID GetLobbyMemberByIndex(CSteamID steamIDLobby, int iMember)
        {
            SteamAPI.TestIfAvailable();
            Lobby lobby = Find(steamIDLobby);
            if (lobby == null || !lobby.members.Contains(SteamUser.GetSteamID())) return CSteamID.Nil;
            return iMember >= 0 && iMember < lobby.members.Count ? lobby.members[iMember] : CSteamID.Nil;
        }

        /// <summary>The lobby the user is in (the first one), or Nil.</summary>
        internal static CSteamID LobbyOf(CSteamID user) => lobbies.FirstOrDefault(l => l.members.Contains(user))?.id ?? CSteamID.Nil;

        internal static void ResetStatics()
        {
            lobbies.Clear();
            lastList = new List<CSteamID>();
            nextLobbyAccount = 1;
            nextCall = 1;
        }
    }
}
