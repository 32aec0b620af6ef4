/*
 * Holds the full state of a game: mode, game-over state, players, map, placed buildings, merged
 * buildings and extras, newly unlocked buildings and optional challenge data. It saves and loads
 * this state as JSON under the app's persistent data path. A static loadedData instance is the
 * shared current game: Save writes it after rebuilding its players from the network manager, and
 * Load and Set replace it. Each constructor first resets every field through Initialize and then
 * fills in the map, mode or challenge data. Loading checks the stored version string and renumbers
 * player ids for the older format before copying the lists into this instance.
 */
using System;
using System.Collections.Generic;
using TerraScape.Configs;
using TerraScape.Networking;
using TerraScape.Utilities;
using UnityEngine;

namespace TerraScape.Gameplay
{
    [Serializable]
    public class GameData
    {
        /// <summary>
        /// Shared current game, read by Save and isValidSaveGameVersion and replaced by
        /// ApplyLoadedData and Set; it becomes null after a load whose data had no version.
        /// </summary>
        public static GameData loadedData = new GameData();
        /// <summary>
        /// Written into every save and matched in ApplyLoadedData, which only acts on the version
        /// strings it has a case for.
        /// </summary>
        public static string currentSaveGameVersion = "v0002";

        // previous save game versions
        // v0001
        public static string autosaveName = "autosavedata";
        public static string saveName = "playerdata";
        public static string saveAppendix = ".save";

        [SerializeField]
        private string saveGameVersion;
        [SerializeField]
        public GameMode gameMode;
        [SerializeField]
        public GameOverState gameOverState;
        [SerializeField]
        public List<PlayerData> players = new List<PlayerData>();
        [SerializeField]
        public MapData mapData = new MapData();
        [SerializeField]
        public List<BuiltBuilding> builtBuildings = new List<BuiltBuilding>();
        [SerializeField]
        public List<BuiltMergedBuilding> builtMergedBuildings = new List<BuiltMergedBuilding>();
        [SerializeField]
        public List<BuiltExtra> builtExtras = new List<BuiltExtra>();
        [SerializeField]
        public List<BuildingType> newlyUnlockedBuildings = new List<BuildingType>();
        [SerializeField]
        public ChallengeData challengeData;

        /// <summary>
        /// Checks the static loadedData rather than this instance, so it gives the same answer on
        /// every instance.
        /// </summary>
        public bool isValidSaveGameVersion => loadedData != null && !string.IsNullOrEmpty(loadedData.saveGameVersion);

        public GameData()
        {
            Initialize();
        }

        public GameData(MapSize mapSize, MapShape mapShape, LandscapeType landscape, int elevationOffset, Vector2 normalizedCurveOffset, GameMode gameMode = GameMode.Free, string seedString = null)
        {
            Initialize();
            SetCurrentMapData(new MapData(seedString, mapSize, mapShape, landscape, elevationOffset, normalizedCurveOffset));
            this.gameMode = gameMode;
        }
        public GameData(MapData mapData)
        {
            Initialize();
            SetCurrentMapData(mapData);
        }

        /// <summary>
        /// challenge.ChallengeData parses the challenge file afresh, and the copy constructor then
        /// takes its id, timestamp and lists; with a null challenge the game stays in Free mode
        /// with no challenge data.
        /// </summary>
        public GameData(Challenge challenge)
        {
            Initialize();
            if (challenge != null)
            {
                challengeData = new ChallengeData(challenge.ChallengeData);
                SetCurrentMapData(challenge.MapData);
                gameMode = GameMode.Challenge;
            }
        }


        private void Initialize()
        {
            // saveGameVersion starts null and is only set by Save, a successful load or Set.
            saveGameVersion = null;
            gameMode = GameMode.Free;
            gameOverState = GameOverState.running;
            players = new List<PlayerData>();
            mapData = new MapData();
            builtBuildings = new List<BuiltBuilding>();
            builtMergedBuildings = new List<BuiltMergedBuilding>();
            builtExtras = new List<BuiltExtra>();
            newlyUnlockedBuildings = new List<BuildingType>();
            challengeData = null;
        }

        //Setters
        public void SetCurrentMapData(MapData mapData)
        {
            // Stores a new MapData built from the argument rather than the argument itself.
            this.mapData = new MapData(mapData);
        }

        /***************** Getters *****************/
        public string GetCurrentSeedString()
        {
            return mapData.seed;
        }

        public MapSize GetCurrentMapSize()
        {
            return mapData.mapSize;
        }

        public MapShape GetCurrentMapShape()
        {
            return mapData.mapShape;
        }

        public LandscapeType GetCurrentLandscape()
        {
            return mapData.landscape;
        }

        public int GetElevationOffset()
        {
            return mapData.elevationOffset;
        }

        public Vector2 GetCurrentNormalizedOffset()
        {
            // The offset is kept as two separate numbers in the map data and is joined into a
            // Vector2 on each call.
            return new Vector2(mapData.normalizedCurveOffsetX, mapData.normalizedCurveOffsetY);
        }

        public GameMode GetCurrentGameMode()
        {
            return gameMode;
        }

        /***************** Built Buildings *****************/
        public List<BuiltBuilding> GetBuiltBuildings()
        {
            // The built lists are returned as they are, not copied, so changes made by callers
            // change the game state directly.
            return builtBuildings;
        }

        public List<BuiltMergedBuilding> GetBuiltMergedBuildings()
        {
            return builtMergedBuildings;
        }

        public void AddBuiltBuilding(BuiltBuilding building)
        {
            builtBuildings.Add(building);
        }

        public void RemoveBuiltBuilding(BuiltBuilding building)
        {
            builtBuildings.Remove(building);
        }

        public void AddBuiltMergedBuilding(BuiltMergedBuilding mergedBuilding)
        {
            builtMergedBuildings.Add(mergedBuilding);
        }

        /***************** Built Extras *****************/
        public List<BuiltExtra> GetBuiltExtras()
        {
            return builtExtras;
        }

        public void AddBuiltExtra(BuiltExtra extra)
        {
            builtExtras.Add(extra);
        }

        public void RemoveBuiltExtra(BuiltExtra extra)
        {
            builtExtras.Remove(extra);
        }

        /***************** Newly Unlocked Buildings *****************/
        public List<BuildingType> GetNewlyUnlockedBuildings()
        {
            return newlyUnlockedBuildings;
        }

        public void AddNewlyUnlockedBuildings(List<BuildingType> newlyUnlockedBuildings)
        {
            // Appends without checking for duplicates, so a type already in the list is added
            // again.
            this.newlyUnlockedBuildings.AddRange(newlyUnlockedBuildings);
        }

        public void SetGameOverState(GameOverState gameOver)
        {
            gameOverState = gameOver;
        }

        /* Save & Load */
        public void Save(Action<bool> callback = null, bool autosave = false)
        {
            // Works on the static loadedData, not on this instance: it stamps the current version
            // on it and rebuilds its player list from scratch, one PlayerData per entry of
            // connectedPlayers in that list's order.
            loadedData.saveGameVersion = currentSaveGameVersion;
            GameData data = loadedData;
            data.players = new List<PlayerData>();
            foreach (var player in NetworkManager._networkManager.connectedPlayers)
            {
                data.players.Add(new PlayerData(
                    player.GetPlayerId(),
                    player.GetCurrentPoints(),
                    player.GetPreviousDeckThreshhold(),
                    player.GetCurrentMinimumPoints(),
                    player.GetCurrentLevel(),
                    player.GetCurrentKeepLevel(),
                    player.GetPreviousKeepLevel(),
                    player.GetCurrentSelectableBuildings(),
                    player.GetCurrentSelectableExtraCards(),
                    player.GetCurrentSelectableDeckTypes(),
                    player.GetGameOverState(),
                    player.GetDeckLevels(),
                    player.GetNewlyUnlockedBuildings(),
                    player.GetNewlyUnlockedDecks(),
                    player.GetGameStats(),
                    player.GetNotificationEntryData(),
                    player.GetDeckDeterministics(),
                    player.GetBuildingDeterministics(),
                    player.GetObjectives()
                ));
            }

            // Autosaves and normal saves go to separate files, so one never overwrites the other.
            string saveFilename  = autosave ? autosaveName : saveName;

            Helper.SaveAsJson<GameData>(data, Helper.FilenameToPath(Application.persistentDataPath, saveFilename, saveAppendix), false, callback);
        }

        public GameData Load(Action<GameData> callbackSuccess = null, Action callbackFailure = null, bool autosave = false)
        {
            string saveFilename = autosave ? autosaveName : saveName;
            // The success callback runs after ApplyLoadedData and receives loadedData. That is
            // this instance for a known version, null when the file had no version, and unchanged
            // for any other version string.
            Helper.ReadFromJson<GameData>(Helper.FilenameToPath(Application.persistentDataPath, saveFilename, saveAppendix), (gameData) =>
            {
                ApplyLoadedData(gameData);
                callbackSuccess?.Invoke(loadedData);
            },
            callbackFailure);

            // The command data is loaded whatever the outcome of the read, and this instance is
            // returned as it stands at that point.
            PlayerCommandData.loadedCommands.Load();
            return this;
        }
        private void ApplyLoadedData(GameData gameData)
        {
            // A null or versionless result clears loadedData; a version string with no case below
            // leaves both this instance and loadedData untouched.
            if (gameData != null && !string.IsNullOrEmpty(gameData.saveGameVersion))
            {
                switch (gameData.saveGameVersion)
                {
                    // Player ids are renumbered to their list index, and the owner of every
                    // building, merged building and extra is remapped through sortedPlayers. For
                    // example, stored players "7" and "12" become "0" and "1", and a building
                    // owned by "12" becomes owned by "1". An owner not found in the player list
                    // keeps its old id.
                    case "v0001": // backward compatibility to handle GameData format prior to multiplayer extension
                        gameMode = gameData.gameMode;
                        gameOverState = gameData.gameOverState;
                        players = new List<PlayerData>();
                        List<string> sortedPlayers = new List<string>();
                        for (int i = 0; i < gameData.players.Count; i++)
                        {
                            PlayerData player = gameData.players[i];
                            sortedPlayers.Add(player.playerId); // keep track of original order of player ids
                            player.playerId = i.ToString();     // convert multiple client player ids to 0, 1
                            players.Add(player);
                        }
                        builtBuildings = new List<BuiltBuilding>();
                        foreach (var building in gameData.builtBuildings) // update player references of buildings to previously set ids
                        {
                            // The inner loop checks every old id; when an id appears twice in the
                            // player list, the last match wins.
                            BuiltBuilding data = new BuiltBuilding(building);
                            for (int i = 0; i < gameData.players.Count; i++)
                            {
                                if (building.playerId == sortedPlayers[i])
                                {
                                    data.playerId = i.ToString();
                                }
                            }
                            builtBuildings.Add(data);
                        }
                        builtMergedBuildings = new List<BuiltMergedBuilding>();
                        foreach (var mergedBuilding in gameData.builtMergedBuildings)   // same for merged buildings
                        {
                            BuiltMergedBuilding data = new BuiltMergedBuilding(mergedBuilding);
                            for (int i = 0; i < gameData.players.Count; i++)
                            {
                                if (mergedBuilding.playerId == sortedPlayers[i])
                                {
                                    data.playerId = i.ToString();
                                }
                            }
                            builtMergedBuildings.Add(data);
                        }
                        builtExtras = new List<BuiltExtra>();
                        foreach (var extra in gameData.builtExtras) // and extras
                        {
                            BuiltExtra data = new BuiltExtra(extra);
                            for (int i = 0; i < gameData.players.Count; i++)
                            {
                                if (extra.playerId == sortedPlayers[i])
                                {
                                    data.playerId = i.ToString();
                                }
                            }
                            builtExtras.Add(data);
                        }
                        mapData = new MapData(gameData.mapData);
                        newlyUnlockedBuildings = new List<BuildingType>(gameData.newlyUnlockedBuildings);
                        // Going through the ChallengeData copy constructor gives a fresh timestamp
                        // and id when the saved game had no challenge data.
                        challengeData = new ChallengeData(gameData.challengeData);

                        // The data is upgraded in memory to the current version, so the next Save
                        // writes the current format.
                        saveGameVersion = currentSaveGameVersion;
                        loadedData = this;
                        break;
                    case "v0002": // current data format
                        gameMode = gameData.gameMode;
                        gameOverState = gameData.gameOverState;
                        // Lists are copied into new lists so the loaded object and this instance
                        // do not share them.
                        players = new List<PlayerData>(gameData.players);
                        mapData = new MapData(gameData.mapData);
                        builtBuildings = new List<BuiltBuilding>(gameData.builtBuildings);
                        builtMergedBuildings = new List<BuiltMergedBuilding>(gameData.builtMergedBuildings);
                        builtExtras = new List<BuiltExtra>(gameData.builtExtras);
                        newlyUnlockedBuildings = new List<BuildingType>(gameData.newlyUnlockedBuildings);
                        challengeData = new ChallengeData(gameData.challengeData);

                        saveGameVersion = currentSaveGameVersion;
                        loadedData = this;
                        break;
                }
            }
            else
            {
                loadedData = null;
            }
        }

        public void Set(GameData gameData)
        {
            saveGameVersion = string.IsNullOrEmpty(gameData.saveGameVersion) ? gameData.saveGameVersion : currentSaveGameVersion;
            gameMode = gameData.gameMode;
            gameOverState = gameData.gameOverState;

            // As in the v0002 load, every list is copied into a new one, but loadedData is set to
            // the argument and not to this instance.
            players = new List<PlayerData>(gameData.players);
            mapData = new MapData(gameData.mapData);
            builtBuildings = new List<BuiltBuilding>(gameData.builtBuildings);
            builtMergedBuildings = new List<BuiltMergedBuilding>(gameData.builtMergedBuildings);
            builtExtras = new List<BuiltExtra>(gameData.builtExtras);
            newlyUnlockedBuildings = new List<BuildingType>(gameData.newlyUnlockedBuildings);
            challengeData = new ChallengeData(gameData.challengeData);

            loadedData = gameData;

            // Player commands are reloaded whenever a game is set, as Load also does.
            PlayerCommandData.loadedCommands.Load();
        }
    }
}
