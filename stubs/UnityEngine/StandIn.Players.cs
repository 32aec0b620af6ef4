// Stand-in-only entry points for the players of this process (the engine cannot be had here): one process holds every
// player's networking client and Steam user, the screen and the keys belong to one player at a time, and what reaches a
// player's machine (a network message, a Steam callback) runs as that player.
using System;

namespace UnityEngine
{
    public static partial class StandIn
    {
        /// <summary>The player whose machine the screen, the keys and the networking and Steam calls belong to (1: the first).</summary>
        public static int Player { get; private set; } = 1;

        /// <summary>Hands the screen and the keys to the player (the host's player action).</summary>
        public static void SetPlayer(int player)
        {
            if (player < 1) throw new ArgumentOutOfRangeException(nameof(player), "players count from 1");
            Player = player;
        }

        /// <summary>Runs the action on the player's machine, then goes back to the player before.</summary>
        public static void AsPlayer(int player, Action action)
        {
            int before = Player;
            Player = player;
            try
            {
                action();
            }
            finally
            {
                Player = before;
            }
        }
    }
}
