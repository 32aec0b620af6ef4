using System.Collections.Generic;
using System.Linq;
using Mirror;
using TerraScape.Configs;
using TerraScape.Gameplay;
using TerraScape.Map;
using TerraScape.Networking;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>Multiplayer: hosting and joining from the main menu, the lobby, the match, and the game's data on the wire.</summary>
    public class MultiplayerTests : EngineTest
    {
        const string HostTab = "Canvas/MultiplayerHostPanel/Content/", JoinTab = "Canvas/MultiplayerJoinPanel/Content/", Dialog = "Canvas/DialogPanel/Content/";

        static TerraScape.Networking.NetworkManager Manager => TerraScape.Networking.NetworkManager._networkManager;

        /// <summary>The first player opens the host tab, picks the second map preset and a seed, and hosts on LAN or through Steam.</summary>
        static void HostLobby(string how, string seed)
        {
            Host.Program.Start();
            Play("click Canvas/DisclaimerPanel/Content/AcceptButton", "click Canvas/MainMenu/MultiplayerButton", "click Canvas/MultiplayerPanel/Content/HostButton",
                "click " + HostTab + "Presets/Content/Row(Clone)/MapPreset(Clone)#2", $"type {HostTab}Setup/SeedInput {seed}");
            if (how == "LAN") Play($"click {HostTab}Setup/HostLanButton", $"type {Dialog}Input/InputField Alice", $"click {Dialog}positiveButton");
            else Play($"click {HostTab}Setup/PublicLobbyToggle", $"click {HostTab}Setup/HostOnlineButton", "frames 5");
        }

        /// <summary>The second player of this process opens the join tab and joins by address through the two dialogs.</summary>
        static string JoinByAddress(string address) => Play("player 2", "click Canvas/MultiplayerPanel/Content/JoinButton", $"click {JoinTab}Join/ConnectLanButton",
            $"type {Dialog}Input/InputField Bob", $"click {Dialog}positiveButton", $"type {Dialog}Input/InputField {address}", $"click {Dialog}positiveButton", "screen");

        /// <summary>The player ids of the lobby rows shown in the panel.</summary>
        static List<string> LobbyRows(string panel) => Object.FindObjectsOfType<TerraScape.UI.LobbyPlayerEntry>().Where(e => Host.Program.PathOf(e.transform).StartsWith(panel)).Select(e => e.playerId).OrderBy(id => id).ToList();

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

        [Fact]
        public void ASecondPlayerJoinsTheLanHostByAddressSeesItsMapAndSeedAndTheMatchStartsWithTheHostsTurn()
        {
            HostLobby("LAN", "abc");
            Assert.Equal(new[] { "0" }, LobbyRows(HostTab));

            // A typed text that is no address does nothing; an address where no host of this process listens is a disconnect.
            string screen = JoinByAddress("no address");
            Assert.Contains(JoinTab + "Join/ConnectLanButton", screen);
            Assert.False(NetworkClient.active);
            JoinByAddress("10.255.255.1");
            Assert.False(NetworkClient.active);
            Assert.Single(Manager.connectedPlayers);
            Play($"click {JoinTab}Lobby/LeaveButton");

            screen = JoinByAddress("localhost");
            // The second player is a client of the host, not a host: it sees the host's map and seed and both players' rows.
            Assert.True(NetworkClient.isConnected && !NetworkClient.activeHost && !NetworkServer.active);
            Assert.Contains(JoinTab + "Lobby/MapName: Island", screen);
            Assert.Contains(JoinTab + "Lobby/SeedInput/Text: abc", screen);
            Assert.Equal(new[] { "0", "1" }, LobbyRows(JoinTab));
            Assert.Equal(new[] { "0", "1" }, LobbyRows(HostTab));

            // The host starts: the game data goes to both players, and the scene changes once both have it.
            screen = Play("player 1", $"click {HostTab}Lobby/StartButton", "wait 8", "screen");
            Assert.Equal(GameMode.Multiplayer, GameData.loadedData.gameMode);
            Assert.Equal("abc", GameData.loadedData.mapData.seed);
            NetworkPlayer host = Manager.connectedPlayers[0], guest = Manager.connectedPlayers[1];
            Assert.Same(host, Game.currentGame.localPlayer);
            Assert.True(host.hasTurn && host.playerData.isHost);
            Assert.False(guest.hasTurn || guest.playerData.isHost);
            Assert.Equal(2, System.Text.RegularExpressions.Regex.Matches(screen, @"PlayersPointsPanel/Content/PlayerPoints\(Clone\)/currentPoints(#\d)?: 0").Count);

            // The host places its keep and ends its turn: the turn goes to the second player, the host sees the others' turn.
            Building keep = Configurations._configs.buildings.GetBuildingByType(BuildingType.Keep);
            HexCell cell = Game.currentGame.hexGrid.cells.First(c => !c.IsGhostCell && Game.currentGame.CheckBuildable(keep, c) && c.neighbors.Where(n => n != null).Append(c).All(n => n.CurrentFeatureType == HexCellFeature.None));
            screen = Play("click Canvas/GameMenu/BuildingsPanel/Content/Cards/Keep", $"point {cell.Coordinates.X} {cell.Coordinates.Z}", "key Build", "wait 2", "screen");
            Assert.Contains("IngameMultiplayerPanel/Content/OwnTurnOverlay: Your turn", screen);
            Assert.Matches(@"PlayerPoints\(Clone\)/playerNameText: Alice\n[^\n]*currentPoints: [1-9]", screen);
            screen = Play("click Canvas/GameMenu/IngameMultiplayerPanel/Content/NextTurnButton", "wait 1", "screen");
            Assert.True(guest.hasTurn);
            Assert.False(host.hasTurn);
            Assert.Contains("IngameMultiplayerPanel/Content/OtherPlayersTurnOverlay: Another player's turn", screen);
            Assert.DoesNotContain("OwnTurnOverlay", screen);
            Play("quit");
            Assert.Empty(StandIn.Errors);
        }

        [Fact]
        public void ASecondPlayerJoinsTheHostsSteamLobbyFromTheLobbyListAndTheHostCanKickIt()
        {
            HostLobby("Steam", "xyz");
            Assert.Equal(new[] { "0" }, LobbyRows(HostTab));

            // The friends-only list is empty (no friends here); the public list shows the host's lobby with its member count.
            string screen = Play("player 2", "click Canvas/MultiplayerPanel/Content/JoinButton", $"click {JoinTab}Join/FriendsOnlyToggle", "screen");
            Assert.DoesNotContain(JoinTab + "Join/Servers/SteamServerEntry", screen);
            screen = Play($"click {JoinTab}Join/FriendsOnlyToggle", "screen");
            Assert.Matches(@"Join/Servers/SteamServerEntry\(Clone\)/Name: Player's \w+ Lobby", screen);
            Assert.Contains("Join/Servers/SteamServerEntry(Clone)/PlayerCount: 1/4", screen);

            screen = Play($"click {JoinTab}Join/Servers/SteamServerEntry(Clone)/JoinButton", "frames 10", "screen");
            Assert.True(NetworkClient.isConnected && !NetworkClient.activeHost);
            Assert.Contains(JoinTab + "Lobby/SeedInput/Text: xyz", screen);
            Assert.Equal(new[] { "0", "1" }, LobbyRows(HostTab));
            // Each row shows the player's Steam name.
            Assert.Contains(HostTab + "Lobby/Players/LobbyPlayerEntry Player 2 1/Name: Player 2", screen);
            Assert.Contains(HostTab + "Lobby/Players/LobbyPlayerEntry Player 0/Name: Player", screen);

            // The host kicks the second player from its row.
            Play("player 1", $"click {HostTab}Lobby/Players/LobbyPlayerEntry Player 2 1/KickButton");
            Assert.Equal(new[] { "0" }, LobbyRows(HostTab));
            Assert.Single(Manager.connectedPlayers);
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
