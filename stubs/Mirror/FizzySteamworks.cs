// Stand-in for FizzySteamworks, Mirror's Steam transport (the library cannot be had here): a server listens on a free
// loopback port and records it under the local Steam user in the Steam stand-in's shared store; a client finds the
// host's port there by the SteamID it is given as address.
using System;
using Steamworks;
using UnityEngine;

namespace Mirror.FizzySteam
{
    public class FizzySteamworks : Transport
    {
        public const string Scheme = "steam";

        /// <summary>Needs the Steam API: without it the server listens nowhere and cannot be reached.</summary>
        public override void ServerStart()
        {
            if (!SteamAPI.initialized)
            {
                Debug.LogError("SteamWorks not initialized. Server could not be started.");
                return;
            }
            SteamStore.SetPort(SteamUser.GetSteamID(), Loopback.Listen(0));
        }

        internal override int ClientPort(string address)
        {
            if (!SteamAPI.initialized)
            {
                Debug.LogError("SteamWorks not initialized. Client could not be started.");
                return -1;
            }
            return ulong.TryParse(address, out ulong steamId) ? SteamStore.GetPort(new CSteamID(steamId)) : -1;
        }

        internal override int ClientPort(Uri uri)
        {
            if (uri.Scheme != Scheme) throw new ArgumentException($"Invalid url {uri}, use {Scheme}://SteamID instead", nameof(uri));
            return ClientPort(uri.Host);
        }
    }
}
