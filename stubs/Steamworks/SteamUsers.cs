// Stand-in for Steamworks.NET's SteamUser, SteamFriends and SteamUtils (Steam cannot be reached here): the process is one
// signed-in user, its SteamID and persona name from the environment, with no friends and Steam's interface in English;
// the other users' names come from the Steam store.
using System;
using UnityEngine;

namespace Steamworks
{
    public static class SteamUser
    {
        /// <summary>The local user: the SteamID in STEAM_USER_ID, else an individual account (id = the process id, desktop
        /// instance) in the public universe.</summary>
        internal static CSteamID LocalUser => ulong.TryParse(Environment.GetEnvironmentVariable("STEAM_USER_ID"), out ulong id)
            ? new CSteamID(id) : new CSteamID((uint)Environment.ProcessId, 1, CSteamID.AccountTypeIndividual);

        /// <summary>The persona name in STEAM_PERSONA_NAME, else "Player".</summary>
        internal static string PersonaName => Environment.GetEnvironmentVariable("STEAM_PERSONA_NAME") is string name && name.Length > 0 ? name : "Player";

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
            return SteamUser.PersonaName;
        }

        /// <summary>The name the user started the API with, from the Steam store; "[unknown]" for a user the store does not
        /// know, as Steam answers for users it does not know.</summary>
        public static string GetFriendPersonaName(CSteamID steamIDFriend)
        {
            SteamAPI.TestIfAvailable();
            return steamIDFriend == SteamUser.LocalUser ? SteamUser.PersonaName : SteamStore.ReadUser(steamIDFriend)?.name ?? "[unknown]";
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
