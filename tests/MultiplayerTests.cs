using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Mirror;
using TerraScape.Configs;
using TerraScape.Gameplay;
using TerraScape.Networking;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>Multiplayer: two players' games as processes of their own, from the main menu's lobby to the match's end, and the
    /// game's data on the wire.</summary>
    public class MultiplayerTests : EngineTest
    {
        const string HostTab = "Canvas/MultiplayerHostPanel/Content/", JoinTab = "Canvas/MultiplayerJoinPanel/Content/", Dialog = "Canvas/DialogPanel/Content/";

        /// <summary>Writes the value with the writer registered for its type and reads it back with the registered reader.</summary>
        static T RoundTrip<T>(T value)
        {
            var writer = new NetworkWriter();
            writer.Write(value);
            var reader = new NetworkReader(writer.ToArray());
            T read = reader.Read<T>();
            Assert.Equal(0, reader.Remaining);
            return read;
        }

        /// <summary>Builds the card's building on the map's cell (X, Z).</summary>
        static string[] Build(string card, string cell) => new[] { "click Canvas/GameMenu/BuildingsPanel/Content/Cards/" + card, "point " + cell, "key Build", "wait 2" };

        /// <summary>The first player opens the host tab, picks the second map preset (and types the seed, if given) and hosts on LAN as Alice.</summary>
        static void HostOnLan(HostProcess alice, string seed) => alice.Play(new[] { "click Canvas/DisclaimerPanel/Content/AcceptButton", "click Canvas/MainMenu/MultiplayerButton",
            "click Canvas/MultiplayerPanel/Content/HostButton", "click " + HostTab + "Presets/Content/Row(Clone)/MapPreset(Clone)#2" }
            .Concat(seed != null ? new[] { $"type {HostTab}Setup/SeedInput {seed}" } : new string[0])
            .Concat(new[] { $"click {HostTab}Setup/HostLanButton", $"type {Dialog}Input/InputField Alice", $"click {Dialog}positiveButton" }).ToArray());

        /// <summary>The other player, in the join tab, joins by address as Bob (a Leave first goes back to the tabs).</summary>
        static string[] JoinByAddress(string address) => new[] { "click Canvas/MultiplayerPanel/Content/JoinButton", $"click {JoinTab}Join/ConnectLanButton",
            $"type {Dialog}Input/InputField Bob", $"click {Dialog}positiveButton", $"type {Dialog}Input/InputField {address}", $"click {Dialog}positiveButton" };

        /// <summary>The host starts once Bob is in its lobby; what both printed until both are in the game.</summary>
        static (string host, string guest) StartMatch(HostProcess alice, HostProcess bob) =>
            (alice.Play("until LobbyPlayerEntry Bob 1/Name: Bob", $"click {HostTab}Lobby/StartButton"), bob.Play("until OtherPlayersTurnOverlay: Another player's turn"));

        static string NewStore() => Path.Combine(Path.GetTempPath(), "tests-" + System.Guid.NewGuid().ToString("N"));

        [Fact]
        public void TwoPlayersInProcessesOfTheirOwnPlayALanMatchFromTheLobbyToItsEnd()
        {
            string store = NewStore();
            using var alice = new HostProcess(store);
            using var bob = new HostProcess(store);
            HostOnLan(alice, "abc");

            // An address that is not this machine's is a disconnect at once: the joiner's lobby lists no one, and it leaves.
            string screen = bob.Play(new[] { "click Canvas/DisclaimerPanel/Content/AcceptButton", "click Canvas/MainMenu/MultiplayerButton" }
                .Concat(JoinByAddress("10.255.255.1")).Append("wait 1").Append("screen").ToArray());
            Assert.Contains("NETWORK MANAGER: OnClientDisconnect", screen);
            Assert.DoesNotContain("LobbyPlayerEntry", screen);
            screen = bob.Play(new[] { $"click {JoinTab}Lobby/LeaveButton" }.Concat(JoinByAddress("localhost"))
                .Concat(new[] { "until LobbyPlayerEntry Alice 0/Name: Alice", "until LobbyPlayerEntry Bob 1/Name: Bob", "screen" }).ToArray());
            // The joiner sees the host's map and seed, and both lobbies list both players by their typed names.
            Assert.Contains(JoinTab + "Lobby/MapName: Island", screen);
            Assert.Contains(JoinTab + "Lobby/SeedInput/Text: abc", screen);

            // The host starts, places its keep and ends its turn; both build the same map from the same seed.
            (string hostLog, string guestLog) = StartMatch(alice, bob);
            string host = alice.Play(new[] { "until Your turn" }.Concat(Build("Keep", "6 5")).Concat(new[] { "click Canvas/GameMenu/IngameMultiplayerPanel/Content/NextTurnButton", "until Another player's turn" }).ToArray());
            string guest = bob.Play(new[] { "until Your turn" }.Concat(Build("Keep", "3 4"))
                .Concat(new[] { "click Canvas/GameMenu/IngameMultiplayerPanel/Content/NextTurnButton", "until Another player's turn", "screen" }).ToArray());
            string seed = Regex.Match(hostLog + host, "MAP SEED HASH: -?[0-9]+").Value;
            Assert.NotEqual("", seed);
            Assert.Contains(seed, guestLog + guest);
            // Each sees the other's keep placed on its map.
            Assert.Contains("RpcOnPlayerBuiltBuilding Keep at (6, -11, 5)", guest);
            Assert.Matches(@"PlayerPoints\(Clone\)/playerNameText#2: Alice\n[^\n]*currentPoints#2: [1-9]", guest);

            // The host sees the guest's keep, reaches the goal and ends its turn: the match is over, with one ranking on both sides.
            host = alice.Play(new[] { "until Your turn", "console points add 100", "console exit" }.Concat(Build("House", "5 4"))
                .Concat(new[] { "console level set 2", "console exit" }).Concat(Build("Field", "4 5"))
                .Concat(new[] { "click Canvas/GameMenu/IngameMultiplayerPanel/Content/NextTurnButton", "until 2nd", "screen" }).ToArray());
            guest = bob.Play("until 2nd", "screen");
            Assert.Contains("RpcOnPlayerBuiltBuilding Keep at (3, -7, 4)", host);
            // Each ranking row shows its player's points, as the host's points panel has them.
            Match points = Regex.Match(host, @"playerNameText: Alice\n[^\n]*currentPoints: (\d+)\n[^\n]*playerNameText#2: Bob\n[^\n]*currentPoints#2: (\d+)\n");
            Assert.True(points.Success);
            foreach (string output in new[] { host, guest })
            {
                Assert.DoesNotContain("not seen", output);
                Assert.Matches($@"PlayerRatingEntry\(Clone\)/rankingText: 1st\n[^\n]*playerNameText: Alice\n[^\n]*pointsText: Score: {points.Groups[1]}\n"
                    + $@"[^\n]*rankingText#2: 2nd\n[^\n]*playerNameText#2: Bob\n[^\n]*pointsText#2: Score: {points.Groups[2]}\n", output);
            }
        }

        /// <summary>The first player hosts a public Steam lobby, until its lobby lists it.</summary>
        static void HostSteamLobby(HostProcess alice) => alice.Play("click Canvas/DisclaimerPanel/Content/AcceptButton", "click Canvas/MainMenu/MultiplayerButton",
            "click Canvas/MultiplayerPanel/Content/HostButton", $"click {HostTab}Setup/PublicLobbyToggle", $"click {HostTab}Setup/HostOnlineButton", "until LobbyPlayerEntry Alice 0/Name: Alice");

        [Fact]
        public void APlayerFindsTheSteamLobbyOfAnotherProcessInItsListAndJoinsIt()
        {
            string store = NewStore();
            using var alice = new HostProcess(store, "Alice");
            using var bob = new HostProcess(store, "Bob");
            HostSteamLobby(alice);

            // Bob has no friends, so the friends-only list is empty; the public list shows Alice's lobby with its one player.
            string screen = bob.Play("click Canvas/DisclaimerPanel/Content/AcceptButton", "click Canvas/MainMenu/MultiplayerButton", "click Canvas/MultiplayerPanel/Content/JoinButton",
                $"click {JoinTab}Join/FriendsOnlyToggle", "screen");
            Assert.DoesNotContain("SteamServerEntry", screen);
            screen = bob.Play($"click {JoinTab}Join/FriendsOnlyToggle", "screen");
            Assert.Contains(JoinTab + "Join/Servers/SteamServerEntry(Clone)/Name: Alice's TerraScape Lobby", screen);
            Assert.Contains(JoinTab + "Join/Servers/SteamServerEntry(Clone)/PlayerCount: 1/4", screen);

            // Joined from the row, both lobbies list both players by their Steam names.
            screen = bob.Play($"click {JoinTab}Join/Servers/SteamServerEntry(Clone)/JoinButton", "until LobbyPlayerEntry Bob 1/Name: Bob", "screen");
            string hostScreen = alice.Play("until LobbyPlayerEntry Bob 1/Name: Bob", "screen");
            foreach (var (shown, tab) in new[] { (screen, JoinTab), (hostScreen, HostTab) })
                foreach (string row in new[] { "LobbyPlayerEntry Alice 0/Name: Alice", "LobbyPlayerEntry Bob 1/Name: Bob" })
                    Assert.Contains(tab + "Lobby/Players/" + row, shown);
        }

        [Fact]
        public void APlayerStartedWithConnectLobbyJoinsItOnceAndTheStartedMatchKeepsAnInvitedThirdOut()
        {
            string store = NewStore();
            using var alice = new HostProcess(store, "Alice");
            HostSteamLobby(alice);
            // The lobby's id, as Steam gives it to a friend's launch command.
            string lobby = Path.GetFileNameWithoutExtension(Directory.GetFiles(store, "lobby-*").Single()).Substring("lobby-".Length);

            using var bob = new HostProcess(store, "Bob", "+connect_lobby", lobby);
            string guest = bob.Play("click Canvas/DisclaimerPanel/Content/AcceptButton", "until LobbyPlayerEntry Alice 0/Name: Alice", "until LobbyPlayerEntry Bob 1/Name: Bob");
            Assert.Single(Regex.Matches(guest, "STEAM: JoinLobby"));
            Assert.DoesNotContain("not seen", guest);
            alice.Play("until LobbyPlayerEntry Bob 1/Name: Bob", $"click {HostTab}Lobby/StartButton", "until Your turn");
            Assert.DoesNotContain("not seen", bob.Play("until Another player's turn"));

            // The match closed the lobby: a third player who accepts an invitation to it in Steam's overlay does not get in.
            using var carol = new HostProcess(store, "Carol");
            string third = carol.Play("click Canvas/DisclaimerPanel/Content/AcceptButton", "steam-invite " + lobby, "wait 2");
            Assert.Contains("STEAM: OnLobbyJoinRequested", third);
            Assert.DoesNotContain("OnClientConnect", third);
        }

        [Fact]
        public void WithoutATypedSeedBothPlayersBuildTheMapOfTheSeedTheHostSentAndAGuestWhoLeavesIsDropped()
        {
            string store = NewStore();
            using var alice = new HostProcess(store);
            using var bob = new HostProcess(store);
            HostOnLan(alice, null);
            bob.Play(new[] { "click Canvas/DisclaimerPanel/Content/AcceptButton", "click Canvas/MainMenu/MultiplayerButton" }.Concat(JoinByAddress("localhost")).ToArray());
            (string host, string guest) = StartMatch(alice, bob);
            host += alice.Play("until Your turn");
            guest += bob.Play("wait 3");
            string seed = Regex.Match(host, "MAP SEED HASH: -?[0-9]+").Value;
            Assert.NotEqual("", seed);
            Assert.Contains(seed, guest);

            // The guest goes back to the main menu: the host removes it from the match.
            bob.Play("key Cancel", "click Canvas/GameMenu/EscMenuPanel/Content/MainMenuButton", $"click {Dialog}positiveButton", "wait 3");
            Assert.Contains("NETWORK MANAGER: remove player name Bob", alice.Play("wait 1"));
        }

        [Fact]
        public void GameDataPlayersAndBuildsRoundTripThroughTheGeneratedWritersAndReaders()
        {
            // The match's game data as the host sends it, with a player's saved state and the builds of both players.
            var gameData = new GameData(MapSize.Medium, MapShape.Island, LandscapeType.MixedLandscape, 2, new Vector2(0.25f, -0.5f), GameMode.Multiplayer, "seed 42");
            var player = new PlayerData
            {
                playerId = "1", currentPoints = 57, currentDeckThreshhold = 80, currentLevel = 3, currentKeepLevel = 1,
                currentSelectableBuildings = new List<DeckBuilding> { new DeckBuilding(BuildingType.House, 2), new DeckBuilding(BuildingType.Field, 1) },
                currentSelectableExtraCards = new List<CardStack> { new CardStack(ExtraCardType.DestroyBuilding, 1) },
                currentSelectableDecks = new List<DeckType> { DeckType.Settlement },
                deckLevels = new List<DeckLevel> { new DeckLevel(DeckType.Settlement, 4) },
                gameOverState = GameOverState.MPWon
            };
            gameData.players.Add(player);
            var house = new BuiltBuilding("0", "b-1", BuildingType.House, 1, Rotation.R2, new HexCoordinates(3, -4), 12);
            gameData.builtBuildings.Add(house);
            gameData.builtBuildings.Add(new BuiltBuilding("1", "b-2", BuildingType.Keep, 0, Rotation.R0, new HexCoordinates(-2, 5), 30));
            gameData.builtMergedBuildings.Add(new BuiltMergedBuilding("1", "m-1", MergedBuildingType.LumberYard, HexDirection.SE, new HexCoordinates(1, 1)));
            gameData.newlyUnlockedBuildings.Add(BuildingType.Woodcutter);
            // A match has no challenge; a null one is read back as null (JSON would show a fresh one each time).
            Assert.Null(RoundTrip(gameData).challengeData);
            gameData.challengeData = new ChallengeData();

            GameData read = RoundTrip(gameData);
            Assert.Equal(JsonUtility.ToJson(gameData), JsonUtility.ToJson(read));
            Assert.Equal("seed 42", read.mapData.seed);
            Assert.Equal(JsonUtility.ToJson(player), JsonUtility.ToJson(RoundTrip(player)));
            Assert.Equal(JsonUtility.ToJson(house), JsonUtility.ToJson(RoundTrip(house)));

            var playerData = new NetworkPlayer.NetworkPlayerData { playerId = "1", playerName = "Guest", steamId = 76561198000000002, points = 41, isHost = false, playerColor = Color.red };
            Assert.Equal(JsonUtility.ToJson(playerData), JsonUtility.ToJson(RoundTrip(playerData)));
            // A null list travels as null, an empty one as empty.
            Assert.Null(RoundTrip<List<BuiltBuilding>>(null));
            Assert.Empty(RoundTrip(new List<BuiltBuilding>()));
        }
    }
}
