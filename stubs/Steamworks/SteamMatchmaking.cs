// Stand-in for Steamworks.NET's SteamMatchmaking (Steam cannot be reached here): lobbies and their data live in the Steam
// store that the processes of this machine share, so a lobby made in one process is listed, joined and left from
// another. Results arrive as callbacks; RunCallbacks raises, for the lobbies the local user is in, the data changed.
using System.Collections.Generic;
using System.Linq;

namespace Steamworks
{
    public static class SteamMatchmaking
    {
        /// <summary>Lobby searches return at most this many lobbies, as Steam does by default.</summary>
        const int MaxListResults = 50;
        const int MaxLobbyMembers = 250;

        /// <summary>The data of each lobby the local user is in, as last raised.</summary>
        static readonly Dictionary<ulong, Dictionary<string, string>> seen = new Dictionary<ulong, Dictionary<string, string>>();
        /// <summary>The lobbies whose data this user may read: those it is in, was listed or asked the data of.</summary>
        static readonly HashSet<ulong> known = new HashSet<ulong>();
        static List<CSteamID> lastList = new List<CSteamID>();
        static ulong nextCall = 1;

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
            SteamStore.Lobby lobby = SteamStore.CreateLobby(eLobbyType, cMaxMembers, SteamUser.GetSteamID());
            seen[lobby.id] = lobby.data;
            known.Add(lobby.id);
            CallbackDispatcher.Post(new LobbyCreated_t { m_eResult = EResult.k_EResultOK, m_ulSteamIDLobby = lobby.id });
            CallbackDispatcher.Post(new LobbyEnter_t { m_ulSteamIDLobby = lobby.id, m_EChatRoomEnterResponse = (uint)EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess });
            return NextCall();
        }

        /// <summary>Enters the lobby if it exists, is joinable and has room: LobbyEnter_t tells the outcome.</summary>
        public static SteamAPICall_t JoinLobby(CSteamID steamIDLobby)
        {
            SteamAPI.TestIfAvailable();
            ulong user = SteamUser.GetSteamID().m_SteamID;
            EChatRoomEnterResponse response = SteamStore.ChangeLobby(steamIDLobby, lobby =>
            {
                if (lobby == null) return EChatRoomEnterResponse.k_EChatRoomEnterResponseDoesntExist;
                if (!lobby.members.Contains(user))
                {
                    if (!lobby.joinable) return EChatRoomEnterResponse.k_EChatRoomEnterResponseNotAllowed;
                    if (lobby.members.Count >= lobby.maxMembers) return EChatRoomEnterResponse.k_EChatRoomEnterResponseFull;
                    lobby.members.Add(user);
                }
                seen[lobby.id] = lobby.data;
                known.Add(lobby.id);
                return EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess;
            });
            CallbackDispatcher.Post(new LobbyEnter_t { m_ulSteamIDLobby = steamIDLobby.m_SteamID, m_EChatRoomEnterResponse = (uint)response });
            return NextCall();
        }

        /// <summary>The local user leaves; an empty lobby is gone, and a lobby whose owner left passes to the next member.</summary>
        public static void LeaveLobby(CSteamID steamIDLobby)
        {
            SteamAPI.TestIfAvailable();
            ulong user = SteamUser.GetSteamID().m_SteamID;
            seen.Remove(steamIDLobby.m_SteamID);
            SteamStore.ChangeLobby(steamIDLobby, lobby =>
            {
                if (lobby == null || !lobby.members.Remove(user)) return false;
                if (lobby.owner == user && lobby.members.Count > 0) lobby.owner = lobby.members[0];
                return true;
            });
        }

        /// <summary>The local user leaves every lobby.</summary>
        internal static void LeaveAllLobbies()
        {
            foreach (ulong lobby in LobbiesOf(SteamUser.LocalUser)) LeaveLobby(new CSteamID(lobby));
        }

        static IEnumerable<ulong> LobbiesOf(CSteamID user) => SteamStore.Lobbies().Where(l => l.members.Contains(user.m_SteamID)).Select(l => l.id);

        /// <summary>Only the owner may open or close a lobby; a closed lobby is neither joined nor listed.</summary>
        public static bool SetLobbyJoinable(CSteamID steamIDLobby, bool bLobbyJoinable)
        {
            SteamAPI.TestIfAvailable();
            ulong user = SteamUser.GetSteamID().m_SteamID;
            return SteamStore.ChangeLobby(steamIDLobby, lobby =>
            {
                if (lobby == null || lobby.owner != user) return false;
                lobby.joinable = bLobbyJoinable;
                return true;
            });
        }

        /// <summary>Sent when the local user is in the lobby and the invitee is a user; the friends list is empty, so no
        /// one receives it.</summary>
        public static bool InviteUserToLobby(CSteamID steamIDLobby, CSteamID steamIDInvitee)
        {
            SteamAPI.TestIfAvailable();
            SteamStore.Lobby lobby = SteamStore.ReadLobby(steamIDLobby);
            return lobby != null && lobby.members.Contains(SteamUser.GetSteamID().m_SteamID) && steamIDInvitee.IsValid();
        }

        /// <summary>Finds the public, joinable lobbies of the store (at most 50, oldest first): LobbyMatchList_t gives the
        /// count and GetLobbyByIndex each lobby.</summary>
        public static SteamAPICall_t RequestLobbyList()
        {
            SteamAPI.TestIfAvailable();
            lastList = SteamStore.Lobbies().Where(l => l.type == ELobbyType.k_ELobbyTypePublic && l.joinable).Take(MaxListResults).Select(l => new CSteamID(l.id)).ToList();
            known.UnionWith(lastList.Select(id => id.m_SteamID));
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
            bool exists = SteamStore.ReadLobby(steamIDLobby) != null;
            if (exists) known.Add(steamIDLobby.m_SteamID);
            CallbackDispatcher.Post(new LobbyDataUpdate_t { m_ulSteamIDLobby = steamIDLobby.m_SteamID, m_ulSteamIDMember = steamIDLobby.m_SteamID, m_bSuccess = (byte)(exists ? 1 : 0) });
            return true;
        }

        /// <summary>The value under the key, or "" when the lobby or the key is unknown (a lobby this user is not in, was not
        /// listed and did not ask the data of is unknown).</summary>
        public static string GetLobbyData(CSteamID steamIDLobby, string pchKey)
        {
            SteamAPI.TestIfAvailable();
            SteamStore.Lobby lobby = known.Contains(steamIDLobby.m_SteamID) ? SteamStore.ReadLobby(steamIDLobby) : null;
            return lobby != null && pchKey != null && lobby.data.TryGetValue(pchKey, out string value) ? value : "";
        }

        /// <summary>Only the owner sets lobby data; the members (the owner too) get a LobbyDataUpdate_t at their next
        /// RunCallbacks.</summary>
        public static bool SetLobbyData(CSteamID steamIDLobby, string pchKey, string pchValue)
        {
            SteamAPI.TestIfAvailable();
            ulong user = SteamUser.GetSteamID().m_SteamID;
            if (pchKey == null || pchValue == null) return false;
            return SteamStore.ChangeLobby(steamIDLobby, lobby =>
            {
                if (lobby == null || lobby.owner != user) return false;
                lobby.data[pchKey] = pchValue;
                return true;
            });
        }

        /// <summary>Raises LobbyDataUpdate_t for each lobby of the local user whose data changed in the store since it was
        /// last raised; a lobby that is gone, or that the user is no longer in, is forgotten.</summary>
        internal static void RaiseChanges()
        {
            foreach (ulong id in seen.Keys.ToList())
            {
                SteamStore.Lobby lobby = SteamStore.ReadLobby(new CSteamID(id));
                if (lobby == null || !lobby.members.Contains(SteamUser.LocalUser.m_SteamID)) seen.Remove(id);
                else if (lobby.data.Count != seen[id].Count || lobby.data.Except(seen[id]).Any())
                {
                    seen[id] = lobby.data;
                    CallbackDispatcher.Post(new LobbyDataUpdate_t { m_ulSteamIDLobby = id, m_ulSteamIDMember = id, m_bSuccess = 1 });
                }
            }
        }

        public static int GetNumLobbyMembers(CSteamID steamIDLobby)
        {
            SteamAPI.TestIfAvailable();
            return SteamStore.ReadLobby(steamIDLobby)?.members.Count ?? 0;
        }

        /// <summary>A member in join order; only a member of the lobby may ask. Nil otherwise.</summary>
        public static CSteamID GetLobbyMemberByIndex(CSteamID steamIDLobby, int iMember)
        {
            SteamAPI.TestIfAvailable();
            SteamStore.Lobby lobby = SteamStore.ReadLobby(steamIDLobby);
            if (lobby == null || !lobby.members.Contains(SteamUser.GetSteamID().m_SteamID)) return CSteamID.Nil;
            return iMember >= 0 && iMember < lobby.members.Count ? new CSteamID(lobby.members[iMember]) : CSteamID.Nil;
        }

        /// <summary>The lobby the user is in (the first one), or Nil.</summary>
        internal static CSteamID LobbyOf(CSteamID user) => new CSteamID(LobbiesOf(user).FirstOrDefault());

        internal static void ResetStatics()
        {
            seen.Clear();
            known.Clear();
            lastList = new List<CSteamID>();
            nextCall = 1;
        }
    }
}
