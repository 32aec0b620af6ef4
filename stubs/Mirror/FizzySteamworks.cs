// Stand-in for FizzySteamworks, Mirror's Steam transport (the library cannot be had here): a server listens in this
// process under the local Steam user's SteamID, and a client reaches it under that SteamID as its address.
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
            InProcessTransport.Listen(this, Key(SteamUser.GetSteamID().m_SteamID));
        }

        internal override string ClientKey(string address)
        {
            if (!SteamAPI.initialized)
            {
                Debug.LogError("SteamWorks not initialized. Client could not be started.");
                return null;
            }
            return ulong.TryParse(address, out ulong steamId) ? Key(steamId) : null;
        }

        internal override string ClientKey(Uri uri)
        {
            if (uri.Scheme != Scheme) throw new ArgumentException($"Invalid url {uri}, use {Scheme}://SteamID instead", nameof(uri));
            return ClientKey(uri.Host);
        }

        static string Key(ulong steamId) => Scheme + ":" + steamId;
    }
}
