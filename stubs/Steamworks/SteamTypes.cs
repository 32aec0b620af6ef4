// Stand-in for Steamworks.NET's ids, enums and callback structs (Steam cannot be reached here): the members the game names.
using System;

namespace Steamworks
{
    /// <summary>
    /// A Steam id: account id (bits 0-31), instance (32-51), account type (52-55) and universe (56-63).
    /// </summary>
    [Serializable]
    public struct CSteamID : IEquatable<CSteamID>
    {
        public static readonly CSteamID Nil = new CSteamID();

        internal const byte AccountTypeIndividual = 1;
        internal const byte AccountTypeChat = 7;
        const byte AccountTypeMax = 11;
        const byte UniversePublic = 1;
        const byte UniverseMax = 5;
        const uint UserWebInstance = 4;

        public ulong m_SteamID;

        public CSteamID(ulong ulSteamID) { m_SteamID = ulSteamID; }

        internal CSteamID(uint accountId, uint instance, byte accountType)
        {
            m_SteamID = ((ulong)UniversePublic << 56) | ((ulong)accountType << 52) | ((ulong)(instance & 0xFFFFF) << 32) | accountId;
        }

        internal uint AccountId => (uint)(m_SteamID & 0xFFFFFFFF);
        uint Instance => (uint)((m_SteamID >> 32) & 0xFFFFF);
        byte AccountType => (byte)((m_SteamID >> 52) & 0xF);
        byte Universe => (byte)(m_SteamID >> 56);

        /// <summary>Names an account type and universe, an account, and (for a user) a user instance.</summary>
        public bool IsValid()
        {
            if (AccountType == 0 || AccountType >= AccountTypeMax) return false;
            if (Universe == 0 || Universe >= UniverseMax) return false;
            if (AccountId == 0) return false;
            if (AccountType == AccountTypeIndividual && Instance > UserWebInstance) return false;
            return true;
        }

        public static bool operator ==(CSteamID x, CSteamID y) => x.m_SteamID == y.m_SteamID;
        public static bool operator !=(CSteamID x, CSteamID y) => !(x == y);
        public bool Equals(CSteamID other) => m_SteamID == other.m_SteamID;
        public override bool Equals(object other) => other is CSteamID id && Equals(id);
        public override int GetHashCode() => m_SteamID.GetHashCode();
        public override string ToString() => m_SteamID.ToString();
    }

    public enum EResult
    {
        k_EResultOK = 1,
        k_EResultFail = 2
    }

    public enum ELobbyType
    {
        k_ELobbyTypeFriendsOnly = 1,
        k_ELobbyTypePublic = 2
    }

    [Flags]
    public enum EFriendFlags
    {
        k_EFriendFlagImmediate = 0x04
    }

    /// <summary>The outcome of entering a lobby, in LobbyEnter_t.m_EChatRoomEnterResponse.</summary>
    public enum EChatRoomEnterResponse
    {
        k_EChatRoomEnterResponseSuccess = 1,
        k_EChatRoomEnterResponseDoesntExist = 2,
        k_EChatRoomEnterResponseNotAllowed = 3,
        k_EChatRoomEnterResponseFull = 4
    }

    /// <summary>What a friend plays; m_steamIDLobby is the lobby they are in.</summary>
    public struct FriendGameInfo_t
    {
        public CSteamID m_steamIDLobby;
    }

    /// <summary>The result of CreateLobby.</summary>
    public struct LobbyCreated_t
    {
        public EResult m_eResult;
        public ulong m_ulSteamIDLobby;
    }

    /// <summary>The local user entered (or failed to enter) a lobby.</summary>
    public struct LobbyEnter_t
    {
        public ulong m_ulSteamIDLobby;
        public uint m_EChatRoomEnterResponse;
    }

    /// <summary>The result of RequestLobbyList: GetLobbyByIndex reads the lobbies.</summary>
    public struct LobbyMatchList_t
    {
        public uint m_nLobbiesMatching;
    }

    /// <summary>The data of a lobby (or of a member, when m_ulSteamIDMember is that member) changed or arrived.</summary>
    public struct LobbyDataUpdate_t
    {
        public ulong m_ulSteamIDLobby;
        public ulong m_ulSteamIDMember;
        public byte m_bSuccess;
    }

    /// <summary>The user asked, in Steam's own interface, to join a lobby: here the host's action steam-invite.</summary>
    public struct GameLobbyJoinRequested_t
    {
        public CSteamID m_steamIDLobby;
    }

    /// <summary>A friend invited the user to a lobby. The local user has no friends here, so nothing raises it.</summary>
    public struct LobbyInvite_t
    {
        public ulong m_ulSteamIDLobby;
    }

    /// <summary>Steam's overlay opened (m_bActive 1) or closed. There is no overlay here, so nothing raises it.</summary>
    public struct GameOverlayActivated_t
    {
        public byte m_bActive;
    }
}
