// Stand-in-only entry point (see UnityEngine.StandIn): what the player does in Steam's own overlay, which the game
// cannot see.
using Steamworks;

namespace UnityEngine
{
    public static partial class StandIn
    {
        /// <summary>The player accepts an invitation to the lobby in Steam's overlay: the game gets GameLobbyJoinRequested_t
        /// at its next RunCallbacks.</summary>
        public static void AcceptSteamInvite(ulong lobby) => CallbackDispatcher.Post(new GameLobbyJoinRequested_t { m_steamIDLobby = new CSteamID(lobby) });
    }
}
