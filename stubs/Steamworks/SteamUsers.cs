// Stand-in for Steamworks.NET's SteamUser, SteamFriends and SteamUtils (Steam cannot be reached here): each player of this
// process (StandIn.Player) is a signed-in user with a fixed SteamID and persona name, no friends, Steam's interface in English.
using System.Collections.Generic;
using UnityEngine;

namespace Steamworks
{
    public static class SteamUser
    {
        /// <summary>The users of the players who used Steam here.</summary>
        internal static readonly HashSet<CSteamID> users = new HashSet<CSteamID>();

        /// <summary>The local user of the player at work: an individual account (id = the player's number, desktop instance)
        /// in the public universe.</summary>
        internal static CSteamID LocalUser => new CSteamID((uint)StandIn.Player, 1, CSteamID.AccountTypeIndividual);

        /// <summary>"Player" for the first player, "Player N" for the N-th.</summary>
        internal static string PersonaNameOf(CSteamID user) => user.AccountId == 1 ? "Player" : "Player " + user.AccountId;

        public static CSteamID GetSteamID()
        {
            SteamAPI.TestIfAvailable();
            users.Add(LocalUser);
            return LocalUser;
        }
    }

    public static class SteamFriends
    {
        public static string GetPersonaName()
        {
            SteamAPI.TestIfAvailable();
            return SteamUser.PersonaNameOf(SteamUser.LocalUser);
        }

        /// <summary>The name of a user of this process; "[unknown]" for anyone else, as Steam answers for users it does not know.</summary>
        public static string GetFriendPersonaName(CSteamID steamIDFriend)
        {
            SteamAPI.TestIfAvailable();
            return steamIDFriend == SteamUser.LocalUser || SteamUser.users.Contains(steamIDFriend) ? SteamUser.PersonaNameOf(steamIDFriend) : "[unknown]";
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

        /// <summary>Only the users of this process are known to be in the game (with the lobby they are in); false for anyone else.</summary>
        public static bool GetFriendGamePlayed(CSteamID steamIDFriend, out FriendGameInfo_t pFriendGameInfo)
        {
            SteamAPI.TestIfAvailable();
            pFriendGameInfo = default;
            if (steamIDFriend != SteamUser.LocalUser && !SteamUser.users.Contains(steamIDFriend)) return false;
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
