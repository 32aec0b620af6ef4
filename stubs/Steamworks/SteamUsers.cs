// Stand-in for Steamworks.NET's SteamUser, SteamFriends and SteamUtils (Steam cannot be reached here): one signed-in
// local user with a fixed SteamID and persona name, no friends, Steam's interface in English.
namespace Steamworks
{
    public static class SteamUser
    {
        /// <summary>The local user: an individual account (id 1, desktop instance) in the public universe.</summary>
        internal static readonly CSteamID LocalUser = new CSteamID(1, 1, CSteamID.AccountTypeIndividual);

        internal const string LocalPersonaName = "Player";

        public static CSteamID GetSteamID()
        {
            SteamAPI.TestIfAvailable();
            return LocalUser;
        }
    }

    public static class SteamFriends
    {
        public static string GetPersonaName()
        {
            SteamAPI.TestIfAvailable();
            return SteamUser.LocalPersonaName;
        }

        /// <summary>The local user's name for the local user; "[unknown]" for anyone else, as Steam answers for users it does not know.</summary>
        public static string GetFriendPersonaName(CSteamID steamIDFriend)
        {
            SteamAPI.TestIfAvailable();
            return steamIDFriend == SteamUser.LocalUser ? SteamUser.LocalPersonaName : "[unknown]";
        }

        /// <summary>The friends list is empty.</summary>
        public static int GetFriendCount(EFriendFlags iFriendFlags)
        {
            SteamAPI.TestIfAvailable();
            return 0;
        }

        /// <summary>Nil: there is no friend at any index.</summary>
        public static CSteamID GetFriendByIndex(int iFriend, EFriendFlags iFriendFlags)
        {
            SteamAPI.TestIfAvailable();
            return CSteamID.Nil;
        }

        /// <summary>Only the local user is known to be in the game (with the lobby it is in); false for anyone else.</summary>
        public static bool GetFriendGamePlayed(CSteamID steamIDFriend, out FriendGameInfo_t pFriendGameInfo)
        {
            SteamAPI.TestIfAvailable();
            pFriendGameInfo = default;
            if (steamIDFriend != SteamUser.LocalUser) return false;
            pFriendGameInfo.m_steamIDLobby = SteamMatchmaking.LobbyOf(steamIDFriend);
            return true;
        }
    }

    public static class SteamUtils
    {
        /// <summary>The language of the local user's Steam interface.</summary>
        public static string GetSteamUILanguage()
        {
            SteamAPI.TestIfAvailable();
            return "english";
        }
    }
}
