// Stand-in for what Steam's servers keep (Steam cannot be reached here): a folder that the processes of this machine
// share, named by STEAM_STANDIN_DIR, else one under the temporary folder. A file a user (persona name, the port its
// FizzySteam server listens on) and a file a lobby, read and written under the folder's file lock.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;

namespace Steamworks
{
    internal static class SteamStore
    {
        internal sealed class User
        {
            public string name;
            public int port = -1;
        }

        internal sealed class Lobby
        {
            public ulong id;
            public ELobbyType type;
            public int maxMembers;
            public bool joinable = true;
            public ulong owner;
            public List<ulong> members = new List<ulong>();
            public Dictionary<string, string> data = new Dictionary<string, string>();
        }

        static string Folder
        {
            get
            {
                string folder = Environment.GetEnvironmentVariable("STEAM_STANDIN_DIR");
                if (string.IsNullOrEmpty(folder)) folder = Path.Combine(Path.GetTempPath(), "steam-standin");
                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        static string FileOf(string kind, ulong id) => Path.Combine(Folder, kind + "-" + id + ".json");

        /// <summary>Runs the work while this process holds the store's lock, so that no other process reads or writes the
        /// store meanwhile.</summary>
        static T Locked<T>(Func<T> work)
        {
            FileStream held = null;
            while (held == null)
            {
                try { held = new FileStream(Path.Combine(Folder, "store.lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None); }
                catch (IOException) { Thread.Sleep(1); }
            }
            using (held) return work();
        }

        static T Read<T>(string kind, ulong id) where T : class
        {
            string file = FileOf(kind, id);
            return File.Exists(file) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(file)) : null;
        }

        /// <summary>The user's record, or null when that user never started the API here.</summary>
        internal static User ReadUser(CSteamID user) => Locked(() => Read<User>("user", user.m_SteamID));

        /// <summary>Writes the user's name (at the API's start) or its server's port (when FizzySteam listens).</summary>
        internal static void WriteUser(CSteamID user, string name = null, int? port = null) => Locked(() =>
        {
            User record = Read<User>("user", user.m_SteamID) ?? new User();
            record.name = name ?? record.name;
            record.port = port ?? record.port;
            File.WriteAllText(FileOf("user", user.m_SteamID), JsonConvert.SerializeObject(record));
            return record;
        });

        internal static void SetPort(CSteamID user, int port) => WriteUser(user, port: port);

        /// <summary>The user's server port, or -1 when it has none.</summary>
        internal static int GetPort(CSteamID user) => ReadUser(user)?.port ?? -1;

        /// <summary>A new lobby with the owner as its only member, under the next lobby id of the store.</summary>
        internal static Lobby CreateLobby(ELobbyType type, int maxMembers, CSteamID owner) => Locked(() =>
        {
            string counter = Path.Combine(Folder, "lobby.next");
            uint account = File.Exists(counter) ? uint.Parse(File.ReadAllText(counter)) : 1;
            File.WriteAllText(counter, (account + 1).ToString());
            var lobby = new Lobby { id = new CSteamID(account, 0x40000, CSteamID.AccountTypeChat).m_SteamID, type = type, maxMembers = maxMembers, owner = owner.m_SteamID };
            lobby.members.Add(owner.m_SteamID);
            File.WriteAllText(FileOf("lobby", lobby.id), JsonConvert.SerializeObject(lobby));
            return lobby;
        });

        /// <summary>The lobby as it is now, or null when it does not exist.</summary>
        internal static Lobby ReadLobby(CSteamID id) => Locked(() => Read<Lobby>("lobby", id.m_SteamID));

        /// <summary>Every lobby, oldest first.</summary>
        internal static List<Lobby> Lobbies() => Locked(() => Directory.GetFiles(Folder, "lobby-*.json")
            .Select(file => JsonConvert.DeserializeObject<Lobby>(File.ReadAllText(file))).OrderBy(l => l.id).ToList());

        /// <summary>Runs the change on the lobby (null when it does not exist) and writes what it left; a lobby without
        /// members is gone.</summary>
        internal static T ChangeLobby<T>(CSteamID id, Func<Lobby, T> change) => Locked(() =>
        {
            Lobby lobby = Read<Lobby>("lobby", id.m_SteamID);
            T result = change(lobby);
            if (lobby == null) return result;
            if (lobby.members.Count == 0) File.Delete(FileOf("lobby", lobby.id));
            else File.WriteAllText(FileOf("lobby", lobby.id), JsonConvert.SerializeObject(lobby));
            return result;
        });
    }
}
