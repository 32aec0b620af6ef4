/*
 * Holds one player's networked game state on top of Mirror and relays that player's moves to the
 * other players. Client-side methods change local fields and the shared GameData.loadedData, then
 * call a [Mirror.Command]. On the server the command loops over
 * NetworkManager._networkManager.connectedPlayers and sends a [Mirror.ClientRpc] through the other
 * players' objects, and each Rpc acts only on the receiving client's own local player. Identity
 * data lives in the playerData SyncVar: client setters push changes through
 * CmdOnPlayerDataChanged, which merges them on the server, and the SyncVar hook then informs
 * listeners. Deck and building draws use per-type counters, so options not yet drawn in the
 * current cycle are picked first.
 */
using MyBox;
using System.Collections.Generic;
using System.Linq;
using TerraScape.Audio;
using TerraScape.Configs;
using TerraScape.Gameplay;
using TerraScape.Utilities;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace TerraScape.Networking
{
    /// <summary>
    /// One instance exists per connected player, and every client holds a copy of each. Most
    /// members are guarded client methods. Commands and Rpcs decide by isLocalPlayer and player ids
    /// which copy acts.
    /// </summary>
    [System.Serializable]
    public class NetworkPlayer : Mirror.NetworkBehaviour
    {
        /// <summary>
        /// The player's hand of building cards, one entry per building type with a count.
        /// AddBuildings merges into it, and AddBuiltBuilding takes one card out per placed
        /// building.
        /// </summary>
        [SerializeField] private List<DeckBuilding> currentSelectableBuildings = new List<DeckBuilding>();
        /// <summary>
        /// The hand of extra cards, kept like the building hand: AddExtraCards merges by card type,
        /// and AddBuiltExtra removes one card per placed extra.
        /// </summary>
        [SerializeField] private List<CardStack> currentSelectableExtraCards = new List<CardStack>();
        /// <summary>
        /// The decks offered in the current selection. GetRandomSelectableDecks replaces this list,
        /// and ResetCurrentSelectableDecks swaps in an empty one.
        /// </summary>
        [SerializeField] private List<DeckType> currentSelectableDecks = new List<DeckType>();
        /// <summary>
        /// Sparse per-deck levels. A deck with no entry counts as its configured startDeckLevel,
        /// both when it is read in GetCurrentDeckLevel and when IncreaseDeckLevel first creates the
        /// entry.
        /// </summary>
        [SerializeField] private List<DeckLevel> deckLevels = new List<DeckLevel>();
        /// <summary>
        /// The Add methods skip types already present, so the lists stay free of duplicates when
        /// they are filled only through those methods.
        /// </summary>
        [SerializeField] private List<BuildingType> newlyUnlockedBuildings = new List<BuildingType>();
        [SerializeField] private List<DeckType> newlyUnlockedDecks = new List<DeckType>();
        /// <summary>
        /// Filled by RpcAddNotificationEntryData: a repeated entry moves to the front and a new one
        /// goes to the back.
        /// </summary>
        [SerializeField] private List<TerraScape.Gameplay.NotificationEntryData> notificationEntryDatas = new List<TerraScape.Gameplay.NotificationEntryData>();
        /// <summary>
        /// Draw counters keyed by the deck enum cast to int. A count of 0 marks a deck not yet
        /// offered in the current cycle. Initialize resets both counter lists to empty.
        /// </summary>
        [SerializeField] private List<Deterministics> deckDeterministics = new List<Deterministics>();
        /// <summary>
        /// The same kind of counters for buildings, used by GetRandomDeckBuildings. They are reset
        /// per deck, only for the buildings that deck has unlocked.
        /// </summary>
        [SerializeField] private List<Deterministics> buildingDeterministics = new List<Deterministics>();
        [SerializeField] private List<Objectives.ObjectiveData> objectives = new List<Objectives.ObjectiveData>();
        /// <summary>
        /// Read in Awake. Leaving it true keeps the player object and all of its state alive across
        /// scene loads.
        /// </summary>
        [SerializeField] private bool dontDestroyOnLoad = true;

        /// <summary>
        /// PlayerPrefs key under which the local player's chosen name is stored between sessions.
        /// </summary>
        private static string playerPrefString_playerName = "playerName";

        /// <summary>
        /// Written only on the server, by CmdOnPlayerDataChanged. Mirror then syncs it to the
        /// clients and calls PlayerDataChanged there.
        /// </summary>
        [Mirror.SyncVar(hook = nameof(PlayerDataChanged))]
        public NetworkPlayerData playerData;

        [Header("Game")]
        [SerializeField] private int currentPoints;
        /// <summary>
        /// Lower edge of the current level's point range. SetCurrentLevel moves the old upper edge
        /// into this field before it computes the new one.
        /// </summary>
        [SerializeField] private int previousDeckThreshhold;
        /// <summary>
        /// Points needed before the next deck selection. HasReachedMinDeckPoints compares
        /// currentPoints against this value.
        /// </summary>
        [SerializeField] private int currentDeckThreshhold;
        /// <summary>
        /// Never negative, because SetCurrentLevel clamps with Mathf.Max. Together with
        /// currentKeepLevel it picks the decks that can be unlocked.
        /// </summary>
        [SerializeField] private int currentLevel = 0;
        /// <summary>
        /// Passed with currentLevel to GetAllUnlockedDeckTypes when the deck choices are built.
        /// SetCurrentKeepLevel moves the old value into previousKeepLevel.
        /// </summary>
        [SerializeField] private int currentKeepLevel;
        [SerializeField] private int previousKeepLevel;

        /// <summary>
        /// The single source for the four multiplayer result properties below. It is changed
        /// locally by SetGameOverState and on every copy by RpcSetGameOverState and RpcSetGameOver.
        /// </summary>
        [SerializeField] private GameOverState gameOverState;

        [SerializeField] private GameStats gameStats;


        /// <summary>
        /// Counts RpcStartNextTurn calls on this copy. RpcEndCurrentTurn compares it with
        /// GameOver.multiplayerMaxTurn to end the game.
        /// </summary>
        public int turn { get; private set; }
        /// <summary>
        /// Set by RpcStartNextTurn and cleared by RpcEndCurrentTurn. RpcSetGameOverState reads it
        /// to decide whether a losing local player must pass the turn.
        /// </summary>
        public bool hasTurn = false;

        /// <summary>
        /// All four properties compare the same gameOverState field with a different value, so at
        /// most one of them is true at a time.
        /// </summary>
        public bool hasLostMultiplayer
        {
            get { return gameOverState == GameOverState.MPCannotBuild; }
        }

        public bool hasWonMultiplayer
        {
            get { return gameOverState == GameOverState.MPWon; }
        }

        public bool hasBuiltMapFullMultiplayer
        {
            get { return gameOverState == GameOverState.MPMapFull; }
        }

        public bool isGameOverMultiplayer
        {
            get { return gameOverState == GameOverState.MPGameOver; }
        }

        /// <summary>
        /// Listener events. InitializePlayer subscribes Game.currentGame to onPlayerListChanged and
        /// onPointsChanged, and OnDestroy drops four of the six.
        /// </summary>
        public System.Action<NetworkPlayer> onLocalPlayerStarted;
        public System.Action<NetworkPlayer> onClientStarted;
        public System.Action<NetworkPlayer> onClientStopped;
        /// <summary>
        /// Invoked by RpcUpdatePlayersList with the server's list of connected players.
        /// </summary>
        public System.Action<List<NetworkPlayer>> onPlayerListChanged;
        /// <summary>
        /// The arguments are the player whose points changed, its points, its previous threshold
        /// and its current threshold, in that order.
        /// </summary>
        public System.Action<NetworkPlayer, int, int, int> onPointsChanged;
        public System.Action<NetworkPlayerData> onPlayerDataChanged;

        /// <summary>
        /// When no name has been saved, the result is empty, and OnStartLocalPlayer then tries the
        /// Steam persona name instead.
        /// </summary>
        public static string GetPlayerNameFromPlayerPrefs()
        {
            return PlayerPrefs.GetString(playerPrefString_playerName);
        }

        public static void SetPlayerNameFromPlayerPrefs(string name)
        {
            PlayerPrefs.SetString(playerPrefString_playerName, name);
        }

        /// <summary>
        /// Unless disabled in the inspector, the object survives scene loads, so the player and its
        /// state stay across the scene changes driven by RpcLoadScene.
        /// </summary>
        private void Awake()
        {
            if (dontDestroyOnLoad)
            {
                DontDestroyOnLoad(gameObject);
            }
        }

        /// <summary>
        /// Drops the listeners of four events so that destroyed UI or game objects are no longer
        /// called through them. onClientStarted and onPlayerListChanged keep their subscribers.
        /// </summary>
        private void OnDestroy()
        {
            onPlayerDataChanged = null;
            onPointsChanged = null;
            onLocalPlayerStarted = null;
            onClientStopped = null;
        }

        /// <summary>
        /// Copies one saved PlayerData into this player. Like every guarded [Mirror.Client] method
        /// here, it logs a warning and returns early, or returns the type's default, when no client
        /// is active. The lists are assigned by reference, so this object and the PlayerData share
        /// them afterwards.
        /// </summary>
        [Mirror.Client]
        public void Initialize(PlayerData player)
        {
            if (!Mirror.NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void TerraScape.Networking.NetworkPlayer::Initialize(TerraScape.Gameplay.PlayerData)' called when client was not active");
                return;
            }
            Debug.LogFormat("NETWORK PLAYER: Initialize (points: {0}, level: {1})", player.currentPoints, player.currentLevel);
            currentPoints = player.currentPoints;
            previousDeckThreshhold = player.previousDeckThreshhold;
            currentDeckThreshhold = player.currentDeckThreshhold;
            currentLevel = player.currentLevel;
            currentKeepLevel = player.currentKeepLevel;
            previousKeepLevel = player.previousKeepLevel;
            currentSelectableBuildings = player.currentSelectableBuildings;
            currentSelectableExtraCards = player.currentSelectableExtraCards;
            currentSelectableDecks = player.currentSelectableDecks;
            gameOverState = player.gameOverState;
            deckLevels = player.deckLevels;
            newlyUnlockedBuildings = player.newlyUnlockedBuildings;
            newlyUnlockedDecks = player.newlyUnlockedDecks;
            gameStats = player.gameStats;
            notificationEntryDatas = player.notificationEntryDatas;
            objectives = player.objectives;
            // Draw counters are not restored from the save: a loaded player starts a fresh draw
            // cycle for decks and buildings.
            buildingDeterministics = new List<Deterministics>();
            deckDeterministics = new List<Deterministics>();
        }

        /// <summary>
        /// Must run after playerData.playerId and GameData.loadedData are set, because the matching
        /// in Initialize uses both. The local player hands itself to Game, and a remote player only
        /// pushes its points. Each call adds the Game handlers again, so a second call would make
        /// Game receive every event twice.
        /// </summary>
        public void InitializePlayer()
        {
            Debug.LogFormat("NETWORK PLAYER: InitializePlayer [displayName = {0}, playerId = {1}]", playerData.displayName, playerData.playerId);
            // Marks the Mirror client connection as ready before the saved state is applied and
            // Game is told about this player.
            Mirror.NetworkClient.ready = true;
            Initialize(GameData.loadedData.players);
            if (isLocalPlayer)
            {
                Game.currentGame.InitializeLocalPlayer(this);
            }
            else
            {
                Game.currentGame.OnPlayerPointsChanged(this, GetCurrentPoints(), GetPreviousDeckThreshhold(), GetCurrentMinimumPoints());
            }
            onPlayerListChanged += Game.currentGame.OnPlayersListChanged;
            onPointsChanged += Game.currentGame.OnPlayerPointsChanged;
            // Asks the server to broadcast the connected players, so every client's
            // onPlayerListChanged fires with the new list.
            UpdatePlayersList();
        }

        /// <summary>
        /// Picks this player's entry from the saved player list by id. A null or empty list gives a
        /// default PlayerData. When no entry matches, nothing is changed, and when several match,
        /// the last one wins.
        /// </summary>
        [Mirror.Client]
        public void Initialize(List<PlayerData> players)
        {
            if (!Mirror.NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void TerraScape.Networking.NetworkPlayer::Initialize(System.Collections.Generic.List`1<TerraScape.Gameplay.PlayerData>)' called when client was not active");
                return;
            }
            if (players == null || players.Count == 0)
            {
                Initialize(new PlayerData());
                return;
            }
            foreach (PlayerData player in players)
            {
                // Calls Equals on this player's id, so playerData.playerId must not be null here.
                if (GetPlayerId().Equals(player.playerId))
                {
                    Initialize(player);
                }
            }
        }

        [Mirror.Client]
        public GameOverState GetGameOverState()
        {
            if (!Mirror.NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'TerraScape.Gameplay.GameOverState TerraScape.Networking.NetworkPlayer::GetGameOverState()' called when client was not active");
                return default;
            }
            return gameOverState;
        }

        [Mirror.Client]
        public List<DeckLevel> GetDeckLevels()
        {
            if (!Mirror.NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Collections.Generic.List`1<TerraScape.Configs.DeckLevel> TerraScape.Networking.NetworkPlayer::GetDeckLevels()' called when client was not active");
                return default;
            }
            return deckLevels;
        }

        [Mirror.Client]
        public int GetCurrentLevel()
        {
            if (!Mirror.NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Int32 TerraScape.Networking.NetworkPlayer::GetCurrentLevel()' called when client was not active");
                return default;
            }
            return currentLevel;
        }

        /// <summary>
        /// Moves the player to a level and recomputes the thresholds, then broadcasts them. For
        /// example, SetCurrentLevel(-2) stores level 0. The previous threshold always becomes the
        /// old current one, even when the level jumps by several steps or goes down.
        /// </summary>
        [Mirror.Client]
        public int SetCurrentLevel(int level)
        {
            if (!Mirror.NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Int32 TerraScape.Networking.NetworkPlayer::SetCurrentLevel(System.Int32)' called when client was not active");
                return default;
            }
            previousDeckThreshhold = currentDeckThreshhold;
            currentLevel = Mathf.Max(level, 0);
            currentDeckThreshhold = GameHelper.GetDeckThreshholdForLevel(currentLevel);
            // Sends the new thresholds to local listeners and to the server, even though the
            // points themselves are unchanged.
            UpdatePoints(currentPoints, previousDeckThreshhold, currentDeckThreshhold);
            Debug.LogFormat("NETWORK PLAYER: SetCurrentLevel {0}", currentLevel);
            return currentLevel;
        }

        /// <summary>
        /// Relative form of SetCurrentLevel. A negative step lowers the level, and the clamp in
        /// SetCurrentLevel stops it at 0, so level 1 with step -3 gives 0.
        /// </summary>
        [Mirror.Client]
        public int AddToCurrentLevel(int step = 1)
        {
            if (!Mirror.NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Int32 TerraScape.Networking.NetworkPlayer::AddToCurrentLevel(System.Int32)' called when client was not active");
                return default;
            }
            return SetCurrentLevel(currentLevel + step);
        }

        /// <summary>
        /// Has no client-active check, so it also answers on a server-only instance.
        /// InitializePlayer relies on it for remote players.
        /// </summary>
        public int GetCurrentPoints()
        {
            return currentPoints;
        }

        /// <summary>
        /// Replaces the points, then UpdatePoints raises onPointsChanged and sends the values
        /// through CmdUpdatePoints.
        /// </summary>
        [Mirror.Client]
        public void SetPoints(int points)
        {
            if (!Mirror.NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void TerraScape.Networking.NetworkPlayer::SetPoints(System.Int32)' called when client was not active");
                return;
            }
            currentPoints = points;
            UpdatePoints(currentPoints, previousDeckThreshhold, currentDeckThreshhold);
        }

        /// <summary>
        /// Adds a signed amount through SetPoints. For example, 120 points plus -20 leaves 100.
        /// Nothing stops the total from going below zero.
        /// </summary>
        [Mirror.Client]
        public void AddPoints(int points)
        {
            if (!Mirror.NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void TerraScape.Networking.NetworkPlayer::AddPoints(System.Int32)' called when client was not active");
                return;
            }
            SetPoints(currentPoints + points);
            UpdatePoints(currentPoints, previousDeckThreshhold, currentDeckThreshhold);
        }

        /// <summary>
        /// Returns the current deck threshold, the same value HasReachedMinDeckPoints compares
        /// currentPoints against.
        /// </summary>
        [Mirror.Client]
        public int GetCurrentMinimumPoints()
        {
            if (!Mirror.NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Int32 TerraScape.Networking.NetworkPlayer::GetCurrentMinimumPoints()' called when client was not active");
                return default;
            }
            return currentDeckThreshhold;
        }

        [Mirror.Client]
        public int GetPreviousDeckThreshhold()
        {
            if (!Mirror.NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Int32 TerraScape.Networking.NetworkPlayer::GetPreviousDeckThreshhold()' called when client was not active");
                return default;
            }
            return previousDeckThreshhold;
        }

        /// <summary>
        /// Width of the current level's point range. With a previous threshold of 100 and a current
        /// one of 250, it returns 150.
        /// </summary>
        [Mirror.Client]
        public int GetCurrentMinimumPointsRange()
        {
            if (!Mirror.NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Int32 TerraScape.Networking.NetworkPlayer::GetCurrentMinimumPointsRange()' called when client was not active");
                return default;
            }
            return currentDeckThreshhold - previousDeckThreshhold;
        }

        /// <summary>
        /// Returns the first entry for the deck, or null when the deck has no entry yet.
        /// GetCurrentDeckLevel handles that case.
        /// </summary>
        [Mirror.Client]
        public DeckLevel GetCurrentDeckDeckLevel(DeckType deckType)
        {
            if (!Mirror.NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'TerraScape.Configs.DeckLevel TerraScape.Networking.NetworkPlayer::GetCurrentDeckDeckLevel(TerraScape.Configs.DeckType)' called when client was not active");
                return default;
            }
            return deckLevels.FirstOrDefault(x => x.deckType == deckType);
        }

        /// <summary>
        /// Returns the stored level, or falls back to the deck's configured startDeckLevel when no
        /// entry exists, so an untouched deck already reports a level.
        /// </summary>
        [Mirror.Client]
        public int GetCurrentDeckLevel(DeckType deckType)
        {
            if (!Mirror.NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Int32 TerraScape.Networking.NetworkPlayer::GetCurrentDeckLevel(TerraScape.Configs.DeckType)' called when client was not active");
                return default;
            }
            DeckLevel deckLevel = GetCurrentDeckDeckLevel(deckType);
            if (deckLevel != null)
            {
                return deckLevel.level;
            }
            else
            {
                return Configurations._configs.decks.GetDeckByType(deckType).startDeckLevel;
            }
        }

        /// <summary>
        /// Raises the level of the building's main deck, not of a deck chosen by the caller. An
        /// existing entry is replaced by a new DeckLevel object in the same slot. A missing one is
        /// created from the start level, so a start level of 1 plus 2 points stores 3. Negative
        /// points are not clamped.
        /// </summary>
        [Mirror.Client]
        public DeckLevel IncreaseDeckLevel(Building building, int points)
        {
            if (!Mirror.NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'TerraScape.Configs.DeckLevel TerraScape.Networking.NetworkPlayer::IncreaseDeckLevel(TerraScape.Configs.Building,System.Int32)' called when client was not active");
                return default;
            }
            DeckType deckType = building.mainBuildingInDeck;
            int index = -1;
            for (int i = 0; i < deckLevels.Count; i++)
            {
                if (deckLevels[i].deckType == deckType)
                {
                    index = i;
                    break;
                }
            }
            if (index > -1)
            {
                DeckLevel deckLevel = deckLevels[index];
                int newLevel = deckLevel.level + points;
                DeckLevel newDeckLevel = new DeckLevel(deckLevel.deckType, newLevel);
                deckLevels[index] = newDeckLevel;
                return newDeckLevel;
            }
            else
            {
                int startLevel = Configurations._configs.decks.GetDeckByType(deckType).startDeckLevel;
                DeckLevel newDeckLevel = new DeckLevel(deckType, startLevel + points);
                deckLevels.Add(newDeckLevel);
                return newDeckLevel;
            }
        }

        [Mirror.Client]
        public int GetCurrentKeepLevel()
        {
            if (!Mirror.NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Int32 TerraScape.Networking.NetworkPlayer::GetCurrentKeepLevel()' called when client was not active");
                return default;
            }
            return currentKeepLevel;
        }

        /// <summary>
        /// The old keep level moves into previousKeepLevel before the new one is stored, so a
        /// single call keeps both values in step.
        /// </summary>
        [Mirror.Client]
        public void SetCurrentKeepLevel(int level)
        {
            if (!Mirror.NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void TerraScape.Networking.NetworkPlayer::SetCurrentKeepLevel(System.Int32)' called when client was not active");
                return;
            }
            previousKeepLevel = currentKeepLevel;
            currentKeepLevel = level;
        }

        [Mirror.Client]
        public int GetPreviousKeepLevel()
        {
            if (!Mirror.NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Int32 TerraScape.Networking.NetworkPlayer::GetPreviousKeepLevel()' called when client was not active");
                return default;
            }
            return previousKeepLevel;
        }

        /// <summary>
        /// Overwrites only the previous value, for example to mark a keep level change as already
        /// handled, without touching currentKeepLevel.
        /// </summary>
        [Mirror.Client]
        public void SetPreviousKeepLevel(int level)
        {
            if (!Mirror.NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void TerraScape.Networking.NetworkPlayer::SetPreviousKeepLevel(System.Int32)' called when client was not active");
                return;
            }
            previousKeepLevel = level;
        }

        [Mirror.Client]
        public List<BuildingType> GetNewlyUnlockedBuildings()
        {
            if (!Mirror.NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Collections.Generic.List`1<TerraScape.Configs.BuildingType> TerraScape.Networking.NetworkPlayer::GetNewlyUnlockedBuildings()' called when client was not active");
                return default;
            }
            return newlyUnlockedBuildings;
        }

        /// <summary>
        /// The parameter hides the field, so this. selects the stored list. Types already present
        /// are skipped, and the stored list itself is returned, not a copy.
        /// </summary>
        [Mirror.Client]
        public List<BuildingType> AddNewlyUnlockedBuildings(List<BuildingType> newlyUnlockedBuildings)
        {
            if (!Mirror.NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Collections.Generic.List`1<TerraScape.Configs.BuildingType> TerraScape.Networking.NetworkPlayer::AddNewlyUnlockedBuildings(System.Collections.Generic.List`1<TerraScape.Configs.BuildingType>)' called when client was not active");
                return default;
            }
            foreach (BuildingType newlyUnlockedBuilding in newlyUnlockedBuildings)
            {
                if (!this.newlyUnlockedBuildings.Contains(newlyUnlockedBuilding))
                {
                    this.newlyUnlockedBuildings.Add(newlyUnlockedBuilding);
                }
            }
            return this.newlyUnlockedBuildings;
        }

        /// <summary>
        /// Removes the single occurrence that the duplicate-free Add method allows. A building that
        /// is not in the list is ignored.
        /// </summary>
        [Mirror.Client]
        public void RemoveNewlyUnlockedBuilding(BuildingType building)
        {
            if (!Mirror.NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void TerraScape.Networking.NetworkPlayer::RemoveNewlyUnlockedBuilding(TerraScape.Configs.BuildingType)' called when client was not active");
                return;
            }
            if (newlyUnlockedBuildings.Contains(building))
            {
                newlyUnlockedBuildings.Remove(building);
            }
        }

        [Mirror.Client]
        public void RemoveNewlyUnlockedBuildings(List<BuildingType> buildings)
        {
            if (!Mirror.NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void TerraScape.Networking.NetworkPlayer::RemoveNewlyUnlockedBuildings(System.Collections.Generic.List`1<TerraScape.Configs.BuildingType>)' called when client was not active");
                return;
            }
            foreach (BuildingType building in buildings)
            {
                RemoveNewlyUnlockedBuilding(building);
            }
        }

        [Mirror.Client]
        public void ResetNewlyUnlockedBuildings()
        {
            if (!Mirror.NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void TerraScape.Networking.NetworkPlayer::ResetNewlyUnlockedBuildings()' called when client was not active");
                return;
            }
            newlyUnlockedBuildings.Clear();
        }

        [Mirror.Client]
        public List<DeckType> GetNewlyUnlockedDecks()
        {
            if (!Mirror.NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Collections.Generic.List`1<TerraScape.Configs.DeckType> TerraScape.Networking.NetworkPlayer::GetNewlyUnlockedDecks()' called when client was not active");
                return default;
            }
            return newlyUnlockedDecks;
        }

        [Mirror.Client]
        public List<DeckType> AddNewlyUnlockedDecks(List<DeckType> newlyUnlockedDecks)
        {
            if (!Mirror.NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Collections.Generic.List`1<TerraScape.Configs.DeckType> TerraScape.Networking.NetworkPlayer::AddNewlyUnlockedDecks(System.Collections.Generic.List`1<TerraScape.Configs.DeckType>)' called when client was not active");
                return default;
            }
            foreach (DeckType newlyUnlockedDeck in newlyUnlockedDecks)
            {
                if (!this.newlyUnlockedDecks.Contains(newlyUnlockedDeck))
                {
                    this.newlyUnlockedDecks.Add(newlyUnlockedDeck);
                }
            }
            return this.newlyUnlockedDecks;
        }

        /// <summary>
        /// Despite its name, the parameter is a DeckType. Removes that deck from the newly unlocked
        /// decks if present.
        /// </summary>
        [Mirror.Client]
        public void RemoveNewlyUnlockedDeck(DeckType building)
        {
            if (!Mirror.NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void TerraScape.Networking.NetworkPlayer::RemoveNewlyUnlockedDeck(TerraScape.Configs.DeckType)' called when client was not active");
                return;
            }
            if (newlyUnlockedDecks.Contains(building))
            {
                newlyUnlockedDecks.Remove(building);
            }
        }

        [Mirror.Client]
        public void RemoveNewlyUnlockedDecks(List<DeckType> decks)
        {
            if (!Mirror.NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void TerraScape.Networking.NetworkPlayer::RemoveNewlyUnlockedDecks(System.Collections.Generic.List`1<TerraScape.Configs.DeckType>)' called when client was not active");
                return;
            }
            // List.Remove does nothing for absent entries, so decks that are not in the list are
            // simply skipped.
            foreach (DeckType deck in decks)
            {
                newlyUnlockedDecks.Remove(deck);
            }
        }

        [Mirror.Client]
        public void ResetNewlyUnlockedDecks()
        {
            if (!Mirror.NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void TerraScape.Networking.NetworkPlayer::ResetNewlyUnlockedDecks()' called when client was not active");
                return;
            }
            newlyUnlockedDecks.Clear();
        }

        /// <summary>
        /// Maps each newly unlocked building to its main deck through the building config. The
        /// result holds each deck once, in order of first appearance. The local list hides the
        /// field, so newlyUnlockedDecks itself is left untouched.
        /// </summary>
        [Mirror.Client]
        public List<DeckType> GetNewlyUnlockedBuildingDecks()
        {
            if (!Mirror.NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Collections.Generic.List`1<TerraScape.Configs.DeckType> TerraScape.Networking.NetworkPlayer::GetNewlyUnlockedBuildingDecks()' called when client was not active");
                return default;
            }
            List<DeckType> newlyUnlockedDecks = new List<DeckType>();
            foreach (BuildingType newlyUnlockedBuilding in newlyUnlockedBuildings)
            {
                DeckType deckType = Configurations._configs.buildings.GetBuildingByType(newlyUnlockedBuilding).mainBuildingInDeck;
                if (!newlyUnlockedDecks.Contains(deckType))
                {
                    newlyUnlockedDecks.Add(deckType);
                }
            }
            return newlyUnlockedDecks;
        }

        [Mirror.Client]
        public bool HasReachedMinDeckPoints()
        {
            if (!Mirror.NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Boolean TerraScape.Networking.NetworkPlayer::HasReachedMinDeckPoints()' called when client was not active");
                return default;
            }
            return currentPoints >= currentDeckThreshhold;
        }

        /// <summary>
        /// Returns the live hand list. AddBuildings and AddBuiltBuilding change it in place before
        /// they store it back.
        /// </summary>
        [Mirror.Client]
        public List<DeckBuilding> GetCurrentSelectableBuildings()
        {
            if (!Mirror.NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Collections.Generic.List`1<TerraScape.Configs.DeckBuilding> TerraScape.Networking.NetworkPlayer::GetCurrentSelectableBuildings()' called when client was not active");
                return default;
            }
            return currentSelectableBuildings;
        }

        [Mirror.Client]
        public void SetCurrentSelectableBuildings(List<DeckBuilding> currentSelectableBuildings)
        {
            if (!Mirror.NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void TerraScape.Networking.NetworkPlayer::SetCurrentSelectableBuildings(System.Collections.Generic.List`1<TerraScape.Configs.DeckBuilding>)' called when client was not active");
                return;
            }
            this.currentSelectableBuildings = currentSelectableBuildings;
        }

        [Mirror.Client]
        public List<CardStack> GetCurrentSelectableExtraCards()
        {
            if (!Mirror.NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Collections.Generic.List`1<TerraScape.Configs.CardStack> TerraScape.Networking.NetworkPlayer::GetCurrentSelectableExtraCards()' called when client was not active");
                return default;
            }
            return currentSelectableExtraCards;
        }

        /// <summary>
        /// Looks up the stack for one card type. When the hand has none, a new zero-count CardStack
        /// is returned, and it is not added to the hand.
        /// </summary>
        [Mirror.Client]
        public CardStack GetCurrentSelectableExtraCards(ExtraCardType type)
        {
            if (!Mirror.NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'TerraScape.Configs.CardStack TerraScape.Networking.NetworkPlayer::GetCurrentSelectableExtraCards(TerraScape.Configs.ExtraCardType)' called when client was not active");
                return default;
            }
            int index = currentSelectableExtraCards.FindIndex(x => x.cardType == type);
            if (index > -1)
            {
                return currentSelectableExtraCards[index];
            }
            return new CardStack(type, 0);
        }

        [Mirror.Client]
        public void SetCurrentSelectableExtraCards(List<CardStack> currentSelectableExtraCards)
        {
            if (!Mirror.NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void TerraScape.Networking.NetworkPlayer::SetCurrentSelectableExtraCards(System.Collections.Generic.List`1<TerraScape.Configs.CardStack>)' called when client was not active");
                return;
            }
            this.currentSelectableExtraCards = currentSelectableExtraCards;
        }

        /// <summary>
        /// Counts how many deck selections the points pay for beyond the current level. If the
        /// thresholds for levels 2, 3 and 4 are 100, 200 and 350, and the player is at level 2 with
        /// 220 points, the loop stops at 4 and returns 2. The thresholds must rise above any
        /// points, or the loop never ends.
        /// </summary>
        [Mirror.Client]
        public int GetNumberOfLeftDeckSelections(int? points = null)
        {
            if (!Mirror.NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Int32 TerraScape.Networking.NetworkPlayer::GetNumberOfLeftDeckSelections(System.Nullable`1<System.Int32>)' called when client was not active");
                return default;
            }
            var currentLevel = this.currentLevel;
            var currentPoints = this.currentPoints;
            // With explicit points, the scan starts from the level those points imply, but the
            // difference at the end is still taken against the stored level.
            if (points != null)
            {
                currentLevel = GameHelper.GetLevelFromPoints(points.Value);
                currentPoints = points.Value;
            }
            int newLevel = currentLevel;
            while (currentPoints >= GameHelper.GetDeckThreshholdForLevel(newLevel))
            {
                newLevel++;
            }
            return newLevel - this.currentLevel;
        }

        [Mirror.Client]
        public List<DeckType> GetCurrentSelectableDeckTypes()
        {
            if (!Mirror.NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Collections.Generic.List`1<TerraScape.Configs.DeckType> TerraScape.Networking.NetworkPlayer::GetCurrentSelectableDeckTypes()' called when client was not active");
                return default;
            }
            return currentSelectableDecks;
        }

        /// <summary>
        /// Builds the decks offered for selection: guaranteed decks first, then random picks from
        /// the unlocked decks up to maxDeckCount. Guaranteed decks are never trimmed, so the result
        /// can be longer than maxDeckCount. With maxDeckCount 3 and guaranteed deck A among
        /// unlocked A, B, C and D, A is taken and two picks are drawn from B, C and D.
        /// </summary>
        [Mirror.Client]
        public List<DeckType> GetRandomSelectableDecks(List<DeckType> guaranteedDecks = null, List<BuildingType> guaranteedBuildings = null, int maxDeckCount = 1)
        {
            if (!Mirror.NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Collections.Generic.List`1<TerraScape.Configs.DeckType> TerraScape.Networking.NetworkPlayer::GetRandomSelectableDecks(System.Collections.Generic.List`1<TerraScape.Configs.DeckType>,System.Collections.Generic.List`1<TerraScape.Configs.BuildingType>,System.Int32)' called when client was not active");
                return default;
            }
            if (guaranteedDecks == null)
            {
                guaranteedDecks = new List<DeckType>();
            }
            if (guaranteedBuildings == null)
            {
                guaranteedBuildings = new List<BuildingType>();
            }
            List<DeckType> deckTypes = new List<DeckType>();
            // The pool of decks available for random picks, based on the current map, level and
            // keep level. Chosen decks are removed from it, so no deck is picked twice in one
            // call.
            List<DeckType> unlockedDecks = Configurations._configs.decks.GetAllUnlockedDeckTypes(Game.currentGame.currentMapInfo, currentLevel, currentKeepLevel, true);
            // When no counter is at 0, every deck has been offered in this cycle, so all counters
            // are reset and a new cycle begins.
            var noCountDeterministics = deckDeterministics.Where(x => x.count == 0).ToList();
            if (noCountDeterministics.Count == 0)
            {
                deckDeterministics.SetCountToAll(0);
            }
            foreach (DeckType deckType in unlockedDecks)
            {
                // Each unlocked deck gets a counter entry through TryAddWithCount with a start
                // count of 0, so the random step below can find it.
                deckDeterministics.TryAddWithCount((int)deckType, 0);
            }
            // DeckType.None entries are skipped. A guaranteed deck is added once, its counter is
            // raised, and it leaves the pool so that the random step cannot pick it again.
            foreach (var guaranteedDeck in guaranteedDecks)
            {
                if (guaranteedDeck != DeckType.None)
                {
                    if (!deckTypes.Contains(guaranteedDeck))
                    {
                        deckTypes.Add(guaranteedDeck);
                        deckDeterministics.AddCount((int)guaranteedDeck, 1);
                    }
                    if (unlockedDecks.Contains(guaranteedDeck))
                    {
                        unlockedDecks.Remove(guaranteedDeck);
                    }
                }
            }
            // A guaranteed building brings in its main deck, handled the same way as a guaranteed
            // deck. Two buildings from the same deck add that deck only once.
            foreach (var guaranteedBuilding in guaranteedBuildings)
            {
                if (guaranteedBuilding != BuildingType.None)
                {
                    DeckType deckType = Configurations._configs.buildings.GetBuildingByType(guaranteedBuilding).mainBuildingInDeck;
                    if (!deckTypes.Contains(deckType))
                    {
                        deckTypes.Add(deckType);
                        deckDeterministics.AddCount((int)deckType, 1);
                    }
                    if (unlockedDecks.Contains(deckType))
                    {
                        unlockedDecks.Remove(deckType);
                    }
                }
            }
            // Random picks only fill the gap up to maxDeckCount, and they stop early when the pool
            // runs dry.
            if (deckTypes.Count < maxDeckCount)
            {
                if (unlockedDecks.Count > 0)
                {
                    int moreThanUnlocked = maxDeckCount - deckTypes.Count;
                    for (int i = 0; i < moreThanUnlocked; i++)
                    {
                        if (unlockedDecks.Count > 0)
                        {
                            noCountDeterministics = deckDeterministics.Where(x => x.count == 0).ToList();
                            // When the cycle is used up in the middle of filling, counters reset
                            // to 0, but decks already chosen in this call are set back to 1 so
                            // they stay marked as offered.
                            if (noCountDeterministics.Count == 0)
                            {
                                deckDeterministics.SetCountToAll(0);
                                foreach (var deck in deckTypes)
                                {
                                    deckDeterministics.SetCount((int)deck, 1);
                                }
                            }
                            // Candidates must both be unoffered in this cycle and still in the
                            // pool. This leaves out decks that are not unlocked and decks already
                            // chosen in this call.
                            noCountDeterministics = deckDeterministics.Where(x => x.count == 0 && unlockedDecks.Contains((DeckType)x.enumValue)).ToList();
                            int random = Helper.RandomRange(0, noCountDeterministics.Count);
                            Deterministics randomDeterministic = noCountDeterministics[random];
                            DeckType deckType = (DeckType)randomDeterministic.enumValue;
                            deckDeterministics.AddCount((int)deckType, 1);
                            deckTypes.Add(deckType);
                            unlockedDecks.Remove(deckType);
                        }
                    }
                }
            }
            // A copy of the chosen decks is stored as the selection, and that stored list is what
            // the caller receives.
            currentSelectableDecks = new List<DeckType>(deckTypes);
            return currentSelectableDecks;
        }

        /// <summary>
        /// Draws the deck's cards into the hand: buildingsPerDraw picks among the buildings the
        /// player's level in that deck unlocks, weighted, each building once before any repeats
        /// (kept in buildingDeterministics, as the deck choice keeps deckDeterministics).
        /// </summary>
        [Mirror.Client]
        public List<DeckBuilding> GetRandomDeckBuildings(DeckType deckType, out bool isNewlyUnlockedDeck, out List<BuildingType> newlyUnlockedBuildingsInDeck)
        {
            // Out parameters are assigned before the guard because C# requires them on every
            // return path, including the early return when no client is active.
            isNewlyUnlockedDeck = false;
            newlyUnlockedBuildingsInDeck = new List<BuildingType>();
            if (!Mirror.NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'GetRandomDeckBuildings' called when client was not active");
                return default;
            }
            // True only when the deck is still in the newly unlocked list, which the caller can
            // use to show a deck as new.
            isNewlyUnlockedDeck = newlyUnlockedDecks.Contains(deckType);
            Deck deck = Configurations._configs.decks.GetDeckByType(deckType);
            int deckLevel = GetCurrentDeckLevel(deckType);
            // Only buildings whose unlockLevel is at most the player's level in this deck can be
            // drawn. When none qualify, the loop below never runs and an empty list is returned.
            List<WeightedBuilding> unlocked = deck.deckBuildings.FindAll(x => x.unlockLevel <= deckLevel);
            foreach (WeightedBuilding weightedBuilding in unlocked)
            {
                buildingDeterministics.TryAddWithCount((int)weightedBuilding.buildingType, 0);
            }
            List<DeckBuilding> drawn = new List<DeckBuilding>();
            for (int i = 0; i < deck.buildingsPerDraw && unlocked.Count > 0; i++)
            {
                // Prefers buildings of this deck that have not been drawn in the current cycle.
                // When all of them have, only this deck's counters are reset to 0, so other decks
                // keep their cycles.
                List<WeightedBuilding> candidates = unlocked.FindAll(x => buildingDeterministics.Exists(d => d.enumValue == (int)x.buildingType && d.count == 0));
                if (candidates.Count == 0)
                {
                    foreach (WeightedBuilding weightedBuilding in unlocked)
                    {
                        buildingDeterministics.SetCount((int)weightedBuilding.buildingType, 0);
                    }
                    candidates = unlocked;
                }
                // Weighted pick. With weights 1 and 3 the roll lies between 0 and 4. A roll of 2.5
                // drops to 1.5 after the first weight and to -1.5 after the second, so the second
                // building is picked. picked starts at the last candidate so that rounding at the
                // top end still selects something.
                float roll = Helper.RandomRange(0f, candidates.Sum(x => x.weight));
                WeightedBuilding picked = candidates[candidates.Count - 1];
                foreach (WeightedBuilding candidate in candidates)
                {
                    roll -= candidate.weight;
                    if (roll <= 0f)
                    {
                        picked = candidate;
                        break;
                    }
                }
                // Marks the building as drawn in this cycle, so the next draw within the same call
                // prefers the others.
                buildingDeterministics.AddCount((int)picked.buildingType, 1);
                // Repeated picks of one building raise the count of its existing entry instead of
                // adding a second entry.
                int index = drawn.FindIndex(x => x.buildingType == picked.buildingType);
                if (index > -1)
                {
                    drawn[index].count++;
                }
                else
                {
                    drawn.Add(new DeckBuilding(picked.buildingType, 1));
                }
            }
            // Reports which of the drawn buildings are still flagged as newly unlocked. The drawn
            // cards are then merged into the hand.
            newlyUnlockedBuildingsInDeck = drawn.Select(x => x.buildingType).Where(newlyUnlockedBuildings.Contains).ToList();
            AddBuildings(drawn);
            return drawn;
        }

        /// <summary>
        /// Swaps in a new empty list instead of clearing the old one, so a list returned earlier by
        /// GetRandomSelectableDecks keeps its content.
        /// </summary>
        [Mirror.Client]
        public void ResetCurrentSelectableDecks()
        {
            if (!Mirror.NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void TerraScape.Networking.NetworkPlayer::ResetCurrentSelectableDecks()' called when client was not active");
                return;
            }
            currentSelectableDecks = new List<DeckType>();
        }

        /// <summary>
        /// Has no client-active check, unlike most members around it.
        /// </summary>
        public bool HasSelectableDecks()
        {
            if (currentSelectableDecks.Count > 0)
            {
                return true;
            }
            return false;
        }

        [Mirror.Client]
        public void AddDeckBuilding(DeckBuilding building)
        {
            if (!Mirror.NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void TerraScape.Networking.NetworkPlayer::AddDeckBuilding(TerraScape.Configs.DeckBuilding)' called when client was not active");
                return;
            }
            List<DeckBuilding> buildings = new List<DeckBuilding>() { building };
            AddBuildings(buildings);
        }

        /// <summary>
        /// Merges cards into the hand by building type. A negative count takes cards away, and the
        /// sum is clamped at 0 while the entry stays in the hand. New types are appended as given,
        /// without the clamp. For example, a hand of House 2 plus House -3 and Farm 1 becomes House
        /// 0 and Farm 1.
        /// </summary>
        [Mirror.Client]
        public void AddBuildings(List<DeckBuilding> buildings)
        {
            if (!Mirror.NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void TerraScape.Networking.NetworkPlayer::AddBuildings(System.Collections.Generic.List`1<TerraScape.Configs.DeckBuilding>)' called when client was not active");
                return;
            }
            var currentBuildings = GetCurrentSelectableBuildings();
            var newBuildings = new List<DeckBuilding>();
            foreach (DeckBuilding building in buildings)
            {
                bool exists = false;

                for (int i = 0; i < currentBuildings.Count; i++)
                {
                    if (building.buildingType == currentBuildings[i].buildingType)
                    {
                        currentBuildings[i] = new DeckBuilding(building.buildingType, Mathf.Max(0, currentBuildings[i].count + building.count));
                        exists = true;
                    }
                }
                // newBuildings is not searched, so a new type that appears twice in the input ends
                // up as two separate entries.
                if (!exists)
                {
                    newBuildings.Add(building);
                }
            }
            currentBuildings.AddRange(newBuildings);
            SetCurrentSelectableBuildings(currentBuildings);
        }

        /// <summary>
        /// Same merge rules as AddBuildings, for extra cards. New stacks are copied into fresh
        /// CardStack objects instead of storing the caller's objects.
        /// </summary>
        [Mirror.Client]
        public void AddExtraCards(List<CardStack> extraCards)
        {
            if (!Mirror.NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void TerraScape.Networking.NetworkPlayer::AddExtraCards(System.Collections.Generic.List`1<TerraScape.Configs.CardStack>)' called when client was not active");
                return;
            }
            var currentExtraCards = GetCurrentSelectableExtraCards();
            var newExtraCards = new List<CardStack>();
            foreach (CardStack extra in extraCards)
            {
                bool exists = false;
                for (int i = 0; i < currentExtraCards.Count; i++)
                {
                    if (extra.cardType == currentExtraCards[i].cardType)
                    {
                        currentExtraCards[i] = new CardStack(extra.cardType, Mathf.Max(0, currentExtraCards[i].count + extra.count));
                        exists = true;
                    }
                }
                if (!exists)
                {
                    newExtraCards.Add(new CardStack(extra.cardType, extra.count));
                }
            }
            currentExtraCards.AddRange(newExtraCards);
            SetCurrentSelectableExtraCards(currentExtraCards);
        }

        /// <summary>
        /// A merged building takes no card from the hand. It only counts in the stats and is then
        /// recorded and sent to the other players.
        /// </summary>
        [Mirror.Client]
        public void AddBuiltMergedBuilding(BuiltMergedBuilding builtMergedBuilding)
        {
            if (!Mirror.NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void TerraScape.Networking.NetworkPlayer::AddBuiltMergedBuilding(TerraScape.Gameplay.BuiltMergedBuilding)' called when client was not active");
                return;
            }
            AddGameStats(builtMergedBuilding.buildingType);
            OnPlayerBuiltMergedBuilding(builtMergedBuilding);
        }

        /// <summary>
        /// Takes one card of the extra's type out of the hand, records it in the stats, then stores
        /// it and sends it to the other players.
        /// </summary>
        [Mirror.Client]
        public void AddBuiltExtra(BuiltExtra builtExtra)
        {
            if (!Mirror.NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void TerraScape.Networking.NetworkPlayer::AddBuiltExtra(TerraScape.Gameplay.BuiltExtra)' called when client was not active");
                return;
            }
            var currentCards = GetCurrentSelectableExtraCards();
            currentCards.AddOrRemoveExtra(builtExtra.extraType, -1);
            SetCurrentSelectableExtraCards(currentCards);
            AddGameStats(builtExtra.extraType);
            OnPlayerBuiltExtra(builtExtra);
        }
        /// <summary>
        /// Returns the shared list in GameData.loadedData, which holds every player's buildings,
        /// not just this player's.
        /// </summary>
        [Mirror.Client]
        public List<BuiltBuilding> GetBuiltBuildings()
        {
            if (!Mirror.NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Collections.Generic.List`1<TerraScape.Gameplay.BuiltBuilding> TerraScape.Networking.NetworkPlayer::GetBuiltBuildings()' called when client was not active");
                return default;
            }
            return GameData.loadedData.builtBuildings;
        }

        /// <summary>
        /// Builds a new list with only the entries whose playerId matches this player.
        /// </summary>
        [Mirror.Client]
        public List<BuiltBuilding> GetOwnBuiltBuildings()
        {
            if (!Mirror.NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Collections.Generic.List`1<TerraScape.Gameplay.BuiltBuilding> TerraScape.Networking.NetworkPlayer::GetOwnBuiltBuildings()' called when client was not active");
                return default;
            }
            return GameData.loadedData.builtBuildings.Where(x => x.playerId == GetPlayerId()).ToList();
        }

        [Mirror.Client]
        public List<BuiltExtra> GetBuiltExtras()
        {
            if (!Mirror.NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Collections.Generic.List`1<TerraScape.Gameplay.BuiltExtra> TerraScape.Networking.NetworkPlayer::GetBuiltExtras()' called when client was not active");
                return default;
            }
            return GameData.loadedData.builtExtras;
        }

        [Mirror.Client]
        public List<BuiltMergedBuilding> GetBuiltMergedBuildings()
        {
            if (!Mirror.NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Collections.Generic.List`1<TerraScape.Gameplay.BuiltMergedBuilding> TerraScape.Networking.NetworkPlayer::GetBuiltMergedBuildings()' called when client was not active");
                return default;
            }
            return GameData.loadedData.builtMergedBuildings;
        }

        [Mirror.Client]
        public GameStats GetGameStats()
        {
            if (!Mirror.NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'TerraScape.Gameplay.GameStats TerraScape.Networking.NetworkPlayer::GetGameStats()' called when client was not active");
                return default;
            }
            return gameStats;
        }

        /// <summary>
        /// Records a built or replacing building: its per-type count, total and best points, its
        /// quality bucket, the overall best score and its deck's point total. A first build worth
        /// 12 gives count 1, total 12, best 12. A second build worth 8 gives count 2, total 20,
        /// best 12. Each element is copied out, changed and stored back, which keeps the change
        /// when the element is a value type.
        /// </summary>
        [Mirror.Client]
        public void AddGameStats(BuildingType buildingType, int points)
        {
            if (!Mirror.NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void TerraScape.Networking.NetworkPlayer::AddGameStats(TerraScape.Configs.BuildingType,System.Int32)' called when client was not active");
                return;
            }
            var building = Configurations._configs.buildings.GetBuildingByType(buildingType);
            int index = gameStats.builtBuildings.FindIndex(buildingStats => buildingStats.buildingType == buildingType);
            if (index > -1)
            {
                BuildingCount buildingStats = gameStats.builtBuildings[index];
                buildingStats.count++;
                buildingStats.overallPoints += points;
                if (points > buildingStats.highestPoints)
                {
                    buildingStats.highestPoints = points;
                }
                gameStats.builtBuildings[index] = buildingStats;
            }
            else
            {
                gameStats.builtBuildings.Add(new BuildingCount { buildingType = buildingType, count = 1, highestPoints = points, overallPoints = points });
            }
            var qualityPoints = building.qualityPoints;
            // The quality bucket comes from the points measured against this building's own
            // qualityPoints, so equal points can land in different buckets for different
            // buildings.
            var quality = Configurations._configs.buildings.GetPointsQuality(points, qualityPoints);
            int qualityIndex = gameStats.buildingQualities.FindIndex(qualityStats => qualityStats.quality == quality);
            if (qualityIndex > -1)
            {
                BuildingQuality buildingQuality = gameStats.buildingQualities[qualityIndex];
                buildingQuality.count++;
                gameStats.buildingQualities[qualityIndex] = buildingQuality;
            }
            else
            {
                gameStats.buildingQualities.Add(new BuildingQuality { quality = quality, count = 1 });
            }
            if (points > gameStats.highestBuildingPoints)
            {
                gameStats.highestBuildingPoints = points;
            }
            // Only the deck's point total grows here. A deck entry created in this step keeps the
            // default count, because draws are counted by AddGameStats(DeckType).
            int deckIndex = gameStats.drawnDecks.FindIndex(deckStats => deckStats.deckType == building.mainBuildingInDeck);
            if (deckIndex == -1)
            {
                DeckCount newDeckCount = new DeckCount();
                newDeckCount.deckType = building.mainBuildingInDeck;
                gameStats.drawnDecks.Add(newDeckCount);
                deckIndex = gameStats.drawnDecks.Count - 1;
            }
            var deckCount = gameStats.drawnDecks[deckIndex];
            deckCount.overallPoints += points;
            gameStats.drawnDecks[deckIndex] = deckCount;
        }

        [Mirror.Client]
        public void AddGameStats(MergedBuildingType mergedBuildingType)
        {
            if (!Mirror.NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void TerraScape.Networking.NetworkPlayer::AddGameStats(TerraScape.Configs.MergedBuildingType)' called when client was not active");
                return;
            }
            int index = gameStats.builtMergedBuildings.FindIndex(mergedBuildingStats => mergedBuildingStats.buildingType == mergedBuildingType);
            if (index > -1)
            {
                MergedBuildingCount mergedBuilding = gameStats.builtMergedBuildings[index];
                mergedBuilding.count++;
                gameStats.builtMergedBuildings[index] = mergedBuilding;
            }
            else
            {
                gameStats.builtMergedBuildings.Add(new MergedBuildingCount { buildingType = mergedBuildingType, count = 1 });
            }
        }

        [Mirror.Client]
        public void AddGameStats(ExtraCardType extraType)
        {
            if (!Mirror.NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void TerraScape.Networking.NetworkPlayer::AddGameStats(TerraScape.Configs.ExtraCardType)' called when client was not active");
                return;
            }
            int index = gameStats.builtExtras.FindIndex(extraStats => extraStats.extraType == extraType);
            if (index > -1)
            {
                ExtraCount extra = gameStats.builtExtras[index];
                extra.count++;
                gameStats.builtExtras[index] = extra;
            }
            else
            {
                gameStats.builtExtras.Add(new ExtraCount { extraType = extraType, count = 1 });
            }
        }

        [Mirror.Client]
        public void AddGameStats(DeckType drawnDeck)
        {
            if (!Mirror.NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void TerraScape.Networking.NetworkPlayer::AddGameStats(TerraScape.Configs.DeckType)' called when client was not active");
                return;
            }
            int index = gameStats.drawnDecks.FindIndex(deckStats => deckStats.deckType == drawnDeck);
            if (index > -1)
            {
                DeckCount deckCount = gameStats.drawnDecks[index];
                deckCount.count++;
                gameStats.drawnDecks[index] = deckCount;
            }
            else
            {
                gameStats.drawnDecks.Add(new DeckCount { deckType = drawnDeck, count = 1 });
            }
        }

        /// <summary>
        /// Adds the given duration to the running play time and does no other checks.
        /// </summary>
        [Mirror.Client]
        public void AddGameStats(float additionalTime)
        {
            if (!Mirror.NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void TerraScape.Networking.NetworkPlayer::AddGameStats(System.Single)' called when client was not active");
                return;
            }
            gameStats.playTime += additionalTime;
        }

        [Mirror.Client]
        public void AddGameStats(HexCellFeature destroyedHexCellFeature)
        {
            if (!Mirror.NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void TerraScape.Networking.NetworkPlayer::AddGameStats(TerraScape.Configs.HexCellFeature)' called when client was not active");
                return;
            }
            int index = gameStats.destroyedFeatures.FindIndex(feature => feature.featureType == destroyedHexCellFeature);
            if (index > -1)
            {
                DestroyedFeatureCount destroyedFeature = gameStats.destroyedFeatures[index];
                destroyedFeature.count++;
                gameStats.destroyedFeatures[index] = destroyedFeature;
            }
            else
            {
                gameStats.destroyedFeatures.Add(new DestroyedFeatureCount { featureType = destroyedHexCellFeature, count = 1 });
            }
        }

        /// <summary>
        /// Counts a demolished building. The one-argument BuildingType overload is for demolitions,
        /// and the two-argument form is for builds, so the argument count decides which stats
        /// change.
        /// </summary>
        [Mirror.Client]
        public void AddGameStats(BuildingType demolishedBuildingType)
        {
            if (!Mirror.NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void TerraScape.Networking.NetworkPlayer::AddGameStats(TerraScape.Configs.BuildingType)' called when client was not active");
                return;
            }
            int index = gameStats.demolishedBuildings.FindIndex(building => building.buildingType == demolishedBuildingType);
            if (index > -1)
            {
                DemolishedBuildingCount demolishedBuilding = gameStats.demolishedBuildings[index];
                demolishedBuilding.count++;
                gameStats.demolishedBuildings[index] = demolishedBuilding;
            }
            else
            {
                gameStats.demolishedBuildings.Add(new DemolishedBuildingCount { buildingType = demolishedBuildingType, count = 1 });
            }
        }

        /// <summary>
        /// Keeps only the highest medal value seen. Lower values leave it unchanged.
        /// </summary>
        [Mirror.Client]
        public void AddGameStatsHighestMedal(int value)
        {
            if (!Mirror.NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void TerraScape.Networking.NetworkPlayer::AddGameStatsHighestMedal(System.Int32)' called when client was not active");
                return;
            }
            if (value > gameStats.highestMedalValue)
            {
                gameStats.highestMedalValue = value;
            }
        }

        /// <summary>
        /// A ClientRpc runs on each client's copy of this object, but only the copy the client owns
        /// raises onGameDataUpdated. Reaching a given client therefore takes a call on that
        /// client's own player object.
        /// </summary>
        [Mirror.ClientRpc]
        public void RpcUpdateGameData(MapSize mapSize, MapShape mapShape, LandscapeType landshape, string seed)
        {
            if (isLocalPlayer)
            {
                Debug.LogFormat("NETWORK PLAYER: RpcUpdateGameData: {0} {1} {2} {3}", mapSize, mapShape, landshape, seed);
                NetworkManager._networkManager.onGameDataUpdated.Invoke(mapSize, mapShape, landshape, seed);
            }
        }

        /// <summary>
        /// On the owning client, copies the received game data into GameData.loadedData and raises
        /// the event before telling the server. This way the server is only informed once the data
        /// is in place.
        /// </summary>
        [Mirror.ClientRpc]
        public void RpcSetLoadedGameData(GameData gameData)
        {
            if (isLocalPlayer)
            {
                Debug.LogFormat("NETWORK PLAYER: RpcSetLoadedGameData: {0}", JsonUtility.ToJson(gameData));
                GameData.loadedData.Set(gameData);
                NetworkManager._networkManager.onLoadedGameDataSet.Invoke(gameData);
                CmdOnClientLoadedGameDataSet(this);
            }
        }

        /// <summary>
        /// Runs on the server and passes the reporting player to the manager's event, so the server
        /// can track which clients have their data.
        /// </summary>
        [Mirror.Command]
        public void CmdOnClientLoadedGameDataSet(NetworkPlayer player)
        {
            Debug.LogFormat("NETWORK PLAYER: CmdOnClientLoadedGameDataSet: displayName = {0}, playerId = {1}", playerData.displayName, playerData.playerId);
            NetworkManager._networkManager.onClientLoadedGameDataSet.Invoke(player);
        }

        /// <summary>
        /// Runs on every copy, since there is no isLocalPlayer check. Only GameScene and Overview
        /// are loaded, and only when that scene is not already active. Overview shows the loading
        /// screen first. The load waits for the overlay fade when an overlay panel exists and
        /// otherwise starts at once.
        /// </summary>
        [Mirror.ClientRpc]
        public void RpcLoadScene(SceneLoader.Scene scene)
        {
            var currentScene = SceneManager.GetActiveScene();
            if ((scene == SceneLoader.Scene.GameScene || scene == SceneLoader.Scene.Overview) && !currentScene.name.Equals(SceneLoader.GetSceneName(scene)))
            {
                System.Action loadScene = () =>
                {
                    if (scene == SceneLoader.Scene.Overview)
                    {
                        GameManager.TryShowLoadingScreen();
                    }
                    SceneLoader.LoadAddressableSceneStatic(scene);
                };
                if (GameManager.overlayPanel != null)
                {
                    GameManager.overlayPanel.StartFadeIn(loadScene);
                }
                else
                {
                    loadScene?.Invoke();
                }
            }
        }

        /// <summary>
        /// The order matters: one card leaves the hand, the stats record the building's points, and
        /// then the building is stored locally and sent on through OnPlayerBuiltBuilding.
        /// </summary>
        [Mirror.Client]
        public void AddBuiltBuilding(BuiltBuilding builtBuilding)
        {
            if (!Mirror.NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void TerraScape.Networking.NetworkPlayer::AddBuiltBuilding(TerraScape.Gameplay.BuiltBuilding)' called when client was not active");
                return;
            }
            List<DeckBuilding> currentBuildings = GetCurrentSelectableBuildings();
            currentBuildings.AddOrRemoveBuilding(builtBuilding.buildingType, -1);
            SetCurrentSelectableBuildings(currentBuildings);
            AddGameStats(builtBuilding.buildingType, builtBuilding.points);
            OnPlayerBuiltBuilding(builtBuilding);
        }

        /// <summary>
        /// Stores the building in the local game data before the command is sent. The builder's id
        /// goes along so the server can leave the builder out.
        /// </summary>
        [Mirror.Client]
        public void OnPlayerBuiltBuilding(BuiltBuilding builtBuilding)
        {
            if (!Mirror.NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void TerraScape.Networking.NetworkPlayer::OnPlayerBuiltBuilding(TerraScape.Gameplay.BuiltBuilding)' called when client was not active");
                return;
            }
            Debug.LogFormat("NETWORK PLAYER: OnBuiltBuilding {0} [playerName={1}, playerId={2}]", builtBuilding.buildingType, playerData.displayName, playerData.playerId);
            GameData.loadedData.AddBuiltBuilding(builtBuilding);
            CmdOnPlayerBuiltBuilding(playerData.playerId, builtBuilding);
        }

        /// <summary>
        /// Runs on the server. Each player other than the builder gets the Rpc on its own object. A
        /// null or empty id reaches nobody.
        /// </summary>
        [Mirror.Command]
        public void CmdOnPlayerBuiltBuilding(string playerId, BuiltBuilding builtBuilding)
        {
            Debug.LogFormat("NETWORK PLAYER: CmdOnPlayerBuiltBuilding {0} at {1} [playerId = {2}]", builtBuilding.buildingType, builtBuilding.coordinates, playerId);
            foreach (var player in NetworkManager._networkManager.connectedPlayers)
            {
                if (!string.IsNullOrEmpty(playerId) && !playerId.Equals(player.GetPlayerId()))
                {
                    player.RpcOnPlayerBuiltBuilding(playerId, builtBuilding);
                }
            }
        }

        /// <summary>
        /// Only the client that owns the receiving object applies the building, and never for its
        /// own id. Each other client therefore stores and places the building once, while the
        /// builder's client skips it because it already has it.
        /// </summary>
        [Mirror.ClientRpc]
        public void RpcOnPlayerBuiltBuilding(string builtPlayerId, BuiltBuilding builtBuilding)
        {
            if (isLocalPlayer && !playerData.playerId.Equals(builtPlayerId))
            {
                Debug.LogFormat("NETWORK PLAYER: RpcOnPlayerBuiltBuilding {0} at {1} [playerId = {2}]", builtBuilding.buildingType, builtBuilding.coordinates, builtPlayerId);
                GameData.loadedData.AddBuiltBuilding(builtBuilding);
                Game.currentGame.PlaceBuilding(builtBuilding);
            }
        }

        /// <summary>
        /// Removal does not touch the hand or the stats. It only updates the shared data and
        /// informs the other players.
        /// </summary>
        [Mirror.Client]
        public void RemoveBuiltBuilding(BuiltBuilding builtBuilding)
        {
            if (!Mirror.NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void TerraScape.Networking.NetworkPlayer::RemoveBuiltBuilding(TerraScape.Gameplay.BuiltBuilding)' called when client was not active");
                return;
            }
            OnPlayerRemovedBuilding(builtBuilding);
        }

        [Mirror.Client]
        public void OnPlayerRemovedBuilding(BuiltBuilding builtBuilding)
        {
            if (!Mirror.NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void TerraScape.Networking.NetworkPlayer::OnPlayerRemovedBuilding(TerraScape.Gameplay.BuiltBuilding)' called when client was not active");
                return;
            }
            Debug.LogFormat("NETWORK PLAYER: OnPlayerRemovedBuilding {0} [displayName = {1}, playerId = {2}]", builtBuilding.buildingType, playerData.displayName, playerData.playerId);
            // The local data is updated first, then the server relays the removal to the other
            // players, as with building.
            GameData.loadedData.RemoveBuiltBuilding(builtBuilding);
            CmdOnPlayerRemovedBuilding(playerData.playerId, builtBuilding);
        }

        [Mirror.Command]
        public void CmdOnPlayerRemovedBuilding(string playerId, BuiltBuilding builtBuilding)
        {
            Debug.LogFormat("NETWORK PLAYER: CmdOnPlayerRemovedBuilding {0} at {1} [playerId = {2}]", builtBuilding.buildingType, builtBuilding.coordinates, playerId);
            foreach (var player in NetworkManager._networkManager.connectedPlayers)
            {
                if (!string.IsNullOrEmpty(playerId) && !playerId.Equals(player.GetPlayerId()))
                {
                    player.RpcOnPlayerRemovedBuilding(playerId, builtBuilding);
                }
            }
        }

        [Mirror.ClientRpc]
        public void RpcOnPlayerRemovedBuilding(string builtPlayerId, BuiltBuilding builtBuilding)
        {
            if (isLocalPlayer && !playerData.playerId.Equals(builtPlayerId))
            {
                Debug.LogFormat("NETWORK PLAYER: RpcOnPlayerRemovedBuilding {0} at {1} [playerId = {2}]", builtBuilding.buildingType, builtBuilding.coordinates, builtPlayerId);
                GameData.loadedData.RemoveBuiltBuilding(builtBuilding);
                Game.currentGame.RemoveBuiltBuilding(builtBuilding);
            }
        }

        /// <summary>
        /// Only the new building counts in the stats, and no card is taken from the hand. The old
        /// building leaves the data before the new one is stored.
        /// </summary>
        [Mirror.Client]
        public void ReplaceBuilding(BuiltBuilding oldBuilding, BuiltBuilding newBuilding)
        {
            if (!Mirror.NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void TerraScape.Networking.NetworkPlayer::ReplaceBuilding(TerraScape.Gameplay.BuiltBuilding,TerraScape.Gameplay.BuiltBuilding)' called when client was not active");
                return;
            }
            AddGameStats(newBuilding.buildingType, newBuilding.points);
            OnPlayerReplacedBuilding(oldBuilding, newBuilding);
        }

        [Mirror.Client]
        public void OnPlayerReplacedBuilding(BuiltBuilding oldBuilding, BuiltBuilding newBuilding)
        {
            if (!Mirror.NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void TerraScape.Networking.NetworkPlayer::OnPlayerReplacedBuilding(TerraScape.Gameplay.BuiltBuilding,TerraScape.Gameplay.BuiltBuilding)' called when client was not active");
                return;
            }
            Debug.LogFormat("NETWORK PLAYER: OnPlayerReplacedBuilding {0} -> {1} [playerName={2}, playerId={3}]", oldBuilding.buildingType, newBuilding.buildingType, playerData.displayName, playerData.playerId);
            GameData.loadedData.RemoveBuiltBuilding(oldBuilding);
            GameData.loadedData.AddBuiltBuilding(newBuilding);
            CmdOnPlayerReplacedBuilding(playerData.playerId, oldBuilding, newBuilding);
        }

        [Mirror.Command]
        public void CmdOnPlayerReplacedBuilding(string playerId, BuiltBuilding oldBuilding, BuiltBuilding newBuilding)
        {
            Debug.LogFormat("NETWORK PLAYER: CmdOnPlayerReplacedBuilding {0} -> {1} at {2} [playerId = {3}]", oldBuilding.buildingType, newBuilding.buildingType, newBuilding.coordinates, playerId);
            foreach (var player in NetworkManager._networkManager.connectedPlayers)
            {
                if (!string.IsNullOrEmpty(playerId) && !playerId.Equals(player.GetPlayerId()))
                {
                    player.RpcOnPlayerReplacedBuilding(playerId, oldBuilding, newBuilding);
                }
            }
        }

        /// <summary>
        /// On other clients, the old building is taken out of the data and the scene before the new
        /// one is added and placed, the same order as on the sender.
        /// </summary>
        [Mirror.ClientRpc]
        public void RpcOnPlayerReplacedBuilding(string builtPlayerId, BuiltBuilding oldBuilding, BuiltBuilding newBuilding)
        {
            if (isLocalPlayer && !playerData.playerId.Equals(builtPlayerId))
            {
                Debug.LogFormat("NETWORK PLAYER: RpcOnPlayerBuiltBuilding {0} -> {1} at {2} [playerId = {3}]", oldBuilding.buildingType, newBuilding.buildingType, newBuilding.coordinates, builtPlayerId);
                GameData.loadedData.RemoveBuiltBuilding(oldBuilding);
                GameData.loadedData.AddBuiltBuilding(newBuilding);
                Game.currentGame.RemoveBuiltBuilding(oldBuilding);
                Game.currentGame.PlaceBuilding(newBuilding);
            }
        }

        /// <summary>
        /// Stores the merged building locally and sends it through the server, which relays it to
        /// the other players.
        /// </summary>
        [Mirror.Client]
        public void OnPlayerBuiltMergedBuilding(BuiltMergedBuilding builtMergedBuilding)
        {
            if (!Mirror.NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void TerraScape.Networking.NetworkPlayer::OnPlayerBuiltMergedBuilding(TerraScape.Gameplay.BuiltMergedBuilding)' called when client was not active");
                return;
            }
            Debug.LogFormat("NETWORK PLAYER: OnPlayerBuiltMergedBuilding {0} [displayName = {1}, playerId = {2}]", builtMergedBuilding.buildingType, playerData.displayName, playerData.playerId);
            GameData.loadedData.AddBuiltMergedBuilding(builtMergedBuilding);
            CmdOnPlayerBuiltMergedBuilding(playerData.playerId, builtMergedBuilding);
        }

        [Mirror.Command]
        public void CmdOnPlayerBuiltMergedBuilding(string playerId, BuiltMergedBuilding builtMergedBuilding)
        {
            // Merged buildings are logged by their center coordinates, since they span more than
            // one cell.
            Debug.LogFormat("NETWORK PLAYER: CmdOnPlayerBuiltMergedBuilding {0} at {1} [playerId = {2}]", builtMergedBuilding.buildingType, builtMergedBuilding.centerCoordinates, playerId);
            foreach (var player in NetworkManager._networkManager.connectedPlayers)
            {
                if (!string.IsNullOrEmpty(playerId) && !playerId.Equals(player.GetPlayerId()))
                {
                    player.RpcOnPlayerBuiltMergedBuilding(playerId, builtMergedBuilding);
                }
            }
        }


        [Mirror.ClientRpc]
        public void RpcOnPlayerBuiltMergedBuilding(string builtPlayerId, BuiltMergedBuilding builtMergedBuilding)
        {
            if (isLocalPlayer && !playerData.playerId.Equals(builtPlayerId))
            {
                Debug.LogFormat("NETWORK PLAYER: RpcOnPlayerBuiltMergedBuilding {0} at {1} [playerId = {2}]", builtMergedBuilding.buildingType, builtMergedBuilding.centerCoordinates, builtPlayerId);
                GameData.loadedData.AddBuiltMergedBuilding(builtMergedBuilding);
                Game.currentGame.PlaceMergedBuilding(builtMergedBuilding);
            }
        }

        /// <summary>
        /// Stores the placed extra locally and sends it through the server, which relays it to the
        /// other players.
        /// </summary>
        [Mirror.Client]
        public void OnPlayerBuiltExtra(BuiltExtra builtExtra)
        {
            if (!Mirror.NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void TerraScape.Networking.NetworkPlayer::OnPlayerBuiltExtra(TerraScape.Gameplay.BuiltExtra)' called when client was not active");
                return;
            }
            Debug.LogFormat("NETWORK PLAYER: OnPlayerBuiltExtra {0} at {1} [displayName = {2}, playerId = {3}]", builtExtra.extraType, builtExtra.coordinates, playerData.displayName, playerData.playerId);
            GameData.loadedData.AddBuiltExtra(builtExtra);
            CmdOnPlayerBuiltExtra(playerData.playerId, builtExtra);
        }

        [Mirror.Command]
        public void CmdOnPlayerBuiltExtra(string playerId, BuiltExtra builtExtra)
        {
            Debug.LogFormat("NETWORK PLAYER: CmdOnPlayerBuiltExtra {0} at {1} [playerId = {2}]", builtExtra.extraType, builtExtra.coordinates, playerId);
            foreach (var player in NetworkManager._networkManager.connectedPlayers)
            {
                if (!string.IsNullOrEmpty(playerId) && !playerId.Equals(player.GetPlayerId()))
                {
                    player.RpcOnPlayerBuiltExtra(playerId, builtExtra);
                }
            }
        }

        [Mirror.ClientRpc]
        public void RpcOnPlayerBuiltExtra(string builtPlayerId, BuiltExtra builtExtra)
        {
            if (isLocalPlayer && !playerData.playerId.Equals(builtPlayerId))
            {
                Debug.LogFormat("NETWORK PLAYER: RpcOnPlayerBuiltExtra {0} at {1} [playerId = {2}]", builtExtra.extraType, builtExtra.coordinates, builtPlayerId);
                GameData.loadedData.AddBuiltExtra(builtExtra);
                Game.currentGame.PlaceExtra(builtExtra);
            }
        }

        /// <summary>
        /// Removal of an extra does not give the card back to the hand. It only updates the shared
        /// data and the other players.
        /// </summary>
        [Mirror.Client]
        public void RemoveBuiltExtra(BuiltExtra builtExtra)
        {
            if (!Mirror.NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void TerraScape.Networking.NetworkPlayer::RemoveBuiltExtra(TerraScape.Gameplay.BuiltExtra)' called when client was not active");
                return;
            }
            OnPlayerRemovedExtra(builtExtra);
        }

        [Mirror.Client]
        public void OnPlayerRemovedExtra(BuiltExtra builtExtra)
        {
            if (!Mirror.NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void TerraScape.Networking.NetworkPlayer::OnPlayerRemovedExtra(TerraScape.Gameplay.BuiltExtra)' called when client was not active");
                return;
            }
            Debug.LogFormat("NETWORK PLAYER: OnPlayerRemovedExtra {0} [displayName = {1}, playerId = {2}]", builtExtra.extraType, playerData.displayName, playerData.playerId);
            GameData.loadedData.RemoveBuiltExtra(builtExtra);
            CmdOnPlayerRemovedExtra(playerData.playerId, builtExtra);
        }

        [Mirror.Command]
        public void CmdOnPlayerRemovedExtra(string playerId, BuiltExtra builtExtra)
        {
            Debug.LogFormat("NETWORK PLAYER: CmdOnPlayerRemovedExtra {0} at {1} [playerId = {2}]", builtExtra.extraType, builtExtra.coordinates, playerId);
            foreach (var player in NetworkManager._networkManager.connectedPlayers)
            {
                if (!string.IsNullOrEmpty(playerId) && !playerId.Equals(player.GetPlayerId()))
                {
                    player.RpcOnPlayerRemovedExtra(playerId, builtExtra);
                }
            }
        }

        [Mirror.ClientRpc]
        public void RpcOnPlayerRemovedExtra(string builtPlayerId, BuiltExtra builtExtra)
        {
            // The log comes before the check, so it appears on every copy that receives the Rpc,
            // not only on the one that applies it.
            Debug.LogFormat("NETWORK PLAYER: RpcOnPlayerRemovedExtra {0} at {1} [playerId = {2}]", builtExtra.extraType, builtExtra.coordinates, builtPlayerId);
            if (isLocalPlayer && !playerData.playerId.Equals(builtPlayerId))
            {
                GameData.loadedData.RemoveBuiltExtra(builtExtra);
                Game.currentGame.RemoveBuiltExtra(builtExtra);
            }
        }

        /// <summary>
        /// A player who has won disables the multiplayer components before the turn is handed on.
        /// In every case, the server is then asked to start the next player's turn.
        /// </summary>
        [Mirror.Client]
        public void EndCurrentTurn()
        {
            if (!Mirror.NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void TerraScape.Networking.NetworkPlayer::EndCurrentTurn()' called when client was not active");
                return;
            }
            Debug.LogFormat("NETWORK PLAYER: EndCurrentTurn [displayName = {0}, playerId = {1}]", playerData.displayName, playerData.playerId);
            if (hasWonMultiplayer)
            {
                Game.currentGame.DisableMultiplayerComponents();
            }
            CmdEndCurrentTurn();
        }

        [Mirror.Command]
        public void CmdEndCurrentTurn()
        {
            Debug.LogFormat("NETWORK PLAYER: CmdEndCurrentTurn [displayName = {0}, playerId = {1}]", playerData.displayName, playerData.playerId);
            // Runs on the server. The turn order itself is handled by
            // GameNetworking.StartNextPlayersTurn.
            GameNetworking.networking.StartNextPlayersTurn();
        }

        /// <summary>
        /// Only the owning client acts. hasTurn is cleared first, so by the time the
        /// RpcSetGameOverState caused here comes back, hasTurn is false (unless a new turn has
        /// begun) and the turn is not ended twice. A non-winner who has reached the turn limit is
        /// set to MPGameOver.
        /// </summary>
        [Mirror.ClientRpc]
        public void RpcEndCurrentTurn()
        {
            Debug.LogFormat("NETWORK PLAYER: RpcEndCurrentTurn [displayName = {0}, playerId = {1}]", playerData.displayName, playerData.playerId);
            if (isLocalPlayer)
            {
                Debug.LogFormat("NETWORK PLAYER: DEActivateGameMenuContent [displayName = {0}, playerId = {1}]", playerData.displayName, playerData.playerId);
                hasTurn = false;
                if (!hasWonMultiplayer && turn >= GameOver.multiplayerMaxTurn)
                {
                    SetGameOverState(GameOverState.MPGameOver);
                }
                Game.currentGame.EndLocalPlayerNextTurn();
            }
        }

        [Mirror.Client]
        public void StartNextTurn()
        {
            if (!Mirror.NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void TerraScape.Networking.NetworkPlayer::StartNextTurn()' called when client was not active");
                return;
            }
            Debug.LogFormat("NETWORK PLAYER: StartNextTurn {0} [displayName = {1}, playerId = {2}]", turn, playerData.displayName, playerData.playerId);
        }

        /// <summary>
        /// Every client raises turn and hasTurn on its copy of this player, so each client tracks
        /// each player's turn count. Only the owner starts its turn in the game.
        /// </summary>
        [Mirror.ClientRpc]
        public void RpcStartNextTurn()
        {
            Debug.LogFormat("NETWORK PLAYER: RpcStartNextTurn [displayName = {0}, playerId = {1}]", playerData.displayName, playerData.playerId);
            turn++;
            hasTurn = true;
            if (isLocalPlayer)
            {
                Debug.LogFormat("NETWORK PLAYER: RpcStartNextTurn local [displayName = {0}, playerId = {1}]", playerData.displayName, playerData.playerId);
                Game.currentGame.StartLocalPlayerNextTurn();
            }
        }


        /// <summary>
        /// Runs on each copy and marks the given player as the one whose turn it is in the game
        /// menu.
        /// </summary>
        [Mirror.ClientRpc]
        public void RpcSetCurrentPlayersTurn(NetworkPlayer player)
        {
            Debug.LogFormat("NETWORK PLAYER: RpcSetCurrentPlayersTurn [displayName = {0}, playerId = {1}]", player.playerData.displayName, player.playerData.playerId);
            Game.currentGame.gameMenu.SetPlayersTurn(player.playerData.playerId);
        }

        /// <summary>
        /// Can only lower the shared static turn limit. With a limit of 20, a value of 15 sets it
        /// to 15, and a later 25 leaves it at 15.
        /// </summary>
        [Mirror.ClientRpc]
        public void RpcSetMaxTurn(int maxTurn)
        {
            Debug.LogFormat("NETWORK PLAYER: RpcSetMaxTurn: {0} [displayName = {1}, playerId = {2}]", maxTurn, playerData.displayName, playerData.playerId);
            if (maxTurn < GameOver.multiplayerMaxTurn)
            {
                GameOver.multiplayerMaxTurn = maxTurn;
            }
        }
        /// <summary>
        /// Does nothing when the state is unchanged. Otherwise it updates this object, the saved
        /// data and the game, and in multiplayer mode it also sends the state through the server to
        /// the other clients.
        /// </summary>
        [Mirror.Client]
        public void SetGameOverState(GameOverState gameOver)
        {
            if (!Mirror.NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void TerraScape.Networking.NetworkPlayer::SetGameOverState(TerraScape.Gameplay.GameOverState)' called when client was not active");
                return;
            }
            Debug.LogFormat("NETWORK PLAYER: SetGameOverState {0} [displayName = {1}, playerId = {2}]", gameOver, playerData.displayName, playerData.playerId);
            if (this.gameOverState != gameOver)
            {
                this.gameOverState = gameOver;
                GameData.loadedData.SetGameOverState(gameOver);
                Game.currentGame.SetLocalPlayerGameOverState(gameOver);
                if (GameData.loadedData.GetCurrentGameMode() == GameMode.Multiplayer)
                {
                    CmdSetGameOverState(playerData.playerId, gameOver);
                }
            }
        }

        /// <summary>
        /// Unlike the build relays, this one targets the player whose id matches. The Rpc on that
        /// object then reaches every client's copy of it.
        /// </summary>
        [Mirror.Command]
        public void CmdSetGameOverState(string playerId, GameOverState gameOver)
        {
            Debug.LogFormat("NETWORK PLAYER: CmdSetGameOverState {0} [displayName = {1}, playerId = {2}]", gameOver, playerData.displayName, playerData.playerId);
            foreach (var player in NetworkManager._networkManager.connectedPlayers)
            {
                if (!string.IsNullOrEmpty(playerId) && playerId.Equals(player.GetPlayerId()))
                {
                    player.RpcSetGameOverState(gameOver);
                }
            }
        }

        /// <summary>
        /// Every client updates its copy and the menu's lost flag for this player. When the owner
        /// can no longer build or the game is over while it holds the turn, the turn is passed on
        /// so the other players can continue.
        /// </summary>
        [Mirror.ClientRpc]
        public void RpcSetGameOverState(GameOverState gameOver)
        {
            Debug.LogFormat("NETWORK PLAYER: RpcSetGameOverState {0} [displayName = {1}, playerId = {2}]", gameOver, playerData.displayName, playerData.playerId);
            this.gameOverState = gameOver;
            Game.currentGame.gameMenu.SetPlayerHasLost(playerData.playerId, hasLostMultiplayer);
            if (gameOver == GameOverState.MPCannotBuild || gameOver == GameOverState.MPGameOver)
            {
                if (isLocalPlayer && hasTurn)
                {
                    EndCurrentTurn();
                }
            }
        }

        /// <summary>
        /// Every copy switches to MPGameOver, and the owning client ends the game with the given
        /// player list, which decides the final results.
        /// </summary>
        [Mirror.ClientRpc]
        public void RpcSetGameOver(List<NetworkPlayer> players)
        {
            Debug.LogFormat("NETWORK PLAYER: RpcSetGameOver [playerId = {0}]", playerData.playerId);
            this.gameOverState = GameOverState.MPGameOver;
            if (isLocalPlayer)
            {
                Game.currentGame.EndMultiplayerGame(players);
            }
        }

        /// <summary>
        /// Stores the values, informs local listeners at once, and then sends the values to the
        /// server for the other clients.
        /// </summary>
        [Mirror.Client]
        public void UpdatePoints(int currentPoints, int previousDeckThreshhold, int currentDeckThreshhold)
        {
            if (!Mirror.NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void TerraScape.Networking.NetworkPlayer::UpdatePoints(System.Int32,System.Int32,System.Int32)' called when client was not active");
                return;
            }
            Debug.LogFormat("NETWORK PLAYER: UpdatePoints [displayName = {0}, playerId = {1}]", playerData.displayName, playerData.playerId);
            this.currentPoints = currentPoints;
            this.previousDeckThreshhold = previousDeckThreshhold;
            this.currentDeckThreshhold = currentDeckThreshhold;
            onPointsChanged?.Invoke(this, currentPoints, previousDeckThreshhold, currentDeckThreshhold);
            CmdUpdatePoints(this, currentPoints, previousDeckThreshhold, currentDeckThreshhold);
        }

        /// <summary>
        /// Runs on the server. Other players' objects get RpcUpdatePoints so their listeners hear
        /// of this player's points. The owner's own object gets RpcSetPlayerPoints, which moves the
        /// points into the synced playerData. A null or empty id sends nothing.
        /// </summary>
        [Mirror.Command]
        public void CmdUpdatePoints(NetworkPlayer player, int currentPoints, int previousDeckThreshhold, int currentDeckThreshhold)
        {
            Debug.LogFormat("NETWORK PLAYER: CmdUpdatePoints {0} [displayName = {1}, playerId = {2}]", currentPoints, player.playerData.displayName, player.playerData.playerId);
            foreach (var networkPlayer in NetworkManager._networkManager.connectedPlayers)
            {
                if (!string.IsNullOrEmpty(player.playerData.playerId))
                {
                    if (!player.playerData.playerId.Equals(networkPlayer.GetPlayerId()))
                    {
                        networkPlayer.RpcUpdatePoints(player, currentPoints, previousDeckThreshhold, currentDeckThreshhold);
                    }
                    else
                    {
                        networkPlayer.RpcSetPlayerPoints(player, currentPoints);
                    }
                }
            }
        }

        /// <summary>
        /// Passes the sending player, not this object, to the listeners, so a handler can tell
        /// whose points changed.
        /// </summary>
        [Mirror.ClientRpc]
        public void RpcUpdatePoints(NetworkPlayer player, int currentPoints, int previousDeckThreshhold, int currentDeckThreshhold)
        {
            Debug.LogFormat("NETWORK PLAYER: RpcUpdatePoints [displayName = {0}, playerId = {1}]", player.playerData.displayName, player.playerData.playerId);
            onPointsChanged?.Invoke(player, currentPoints, previousDeckThreshhold, currentDeckThreshhold);
        }

        /// <summary>
        /// Runs on each copy of the owner's object and writes the points into playerData through
        /// SetPlayerPoints, which also sends them to the server.
        /// </summary>
        [Mirror.ClientRpc]
        public void RpcSetPlayerPoints(NetworkPlayer player, int currentPoints)
        {
            Debug.LogFormat("NETWORK PLAYER: RpcSetPlayerPoints: {0} [displayName = {1}, playerId = {2}]", currentPoints, playerData.displayName, playerData.playerId);
            SetPlayerPoints(currentPoints);
        }

        [Mirror.Client]
        public List<Deterministics> GetDeckDeterministics()
        {
            if (!Mirror.NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Collections.Generic.List`1<TerraScape.Gameplay.Deterministics> TerraScape.Networking.NetworkPlayer::GetDeckDeterministics()' called when client was not active");
                return default;
            }
            return deckDeterministics;
        }

        [Mirror.Client]
        public List<Deterministics> GetBuildingDeterministics()
        {
            if (!Mirror.NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Collections.Generic.List`1<TerraScape.Gameplay.Deterministics> TerraScape.Networking.NetworkPlayer::GetBuildingDeterministics()' called when client was not active");
                return default;
            }
            return buildingDeterministics;
        }

        /// <summary>
        /// Contains and Remove use the entry type's equality. A repeated notification moves to the
        /// front, while a new one is added at the back.
        /// </summary>
        [Mirror.ClientRpc]
        public void RpcAddNotificationEntryData(TerraScape.Gameplay.NotificationEntryData notificationEntryData)
        {
            if (notificationEntryDatas.Contains(notificationEntryData))
            {
                notificationEntryDatas.Remove(notificationEntryData);
                notificationEntryDatas.Insert(0, notificationEntryData);
            }
            else
            {
                notificationEntryDatas.Add(notificationEntryData);
            }
        }

        /// <summary>
        /// A Command despite its name. On the server it finds this player among the connected
        /// players and sends the Rpc through its object, which reaches every client's copy.
        /// </summary>
        [Mirror.Command]
        public void AddNotificationEntryData(TerraScape.Gameplay.NotificationEntryData notificationEntryData)
        {
            foreach (var player in NetworkManager._networkManager.connectedPlayers)
            {
                if (player == this)
                {
                    player.RpcAddNotificationEntryData(notificationEntryData);
                }
            }
        }

        [Mirror.Client]
        public List<TerraScape.Gameplay.NotificationEntryData> GetNotificationEntryData()
        {
            if (!Mirror.NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Collections.Generic.List`1<TerraScape.Gameplay.NotificationEntryData> TerraScape.Networking.NetworkPlayer::GetNotificationEntryData()' called when client was not active");
                return default;
            }
            return notificationEntryDatas;
        }

        [Mirror.Client]

        public List<Objectives.ObjectiveData> GetObjectives()
        {
            if (!Mirror.NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Collections.Generic.List`1<TerraScape.Objectives.ObjectiveData> TerraScape.Networking.NetworkPlayer::GetObjectives()' called when client was not active");
                return default;
            }
            return objectives;
        }

        /// <summary>
        /// A Command despite its name. It sends the objective to every client's copy of this player
        /// through RpcUpdateObjective.
        /// </summary>
        [Mirror.Command]
        public void SetObjective(Objectives.ObjectiveData objective)
        {
            foreach (var player in NetworkManager._networkManager.connectedPlayers)
            {
                if (player == this)
                {
                    player.RpcUpdateObjective(objective);
                }
            }
        }

        /// <summary>
        /// Matches by uniqueID. A known objective only takes the received state and progress, while
        /// an unknown one is appended as received.
        /// </summary>
        [Mirror.ClientRpc]
        public void RpcUpdateObjective(Objectives.ObjectiveData objective)
        {
            for (int i = 0; i < objectives.Count; i++)
            {
                if (objectives[i].uniqueID == objective.uniqueID)
                {
                    objectives[i].state = objective.state;
                    objectives[i].progress = objective.progress;
                    return;
                }
            }
            objectives.Add(objective);
        }

        /// <summary>
        /// SyncVar hook, called on clients when the server's value arrives. It passes the field's
        /// current value on to the manager and the listeners.
        /// </summary>
        private void PlayerDataChanged(NetworkPlayerData oldPlayerData, NetworkPlayerData newPlayerData)
        {
            Debug.LogFormat("NETWORK PLAYER: PlayerDataChanged displayName = {0}, steamId = {1} playerId = {2} [displayName = {3}, steamId = {4}, playerId = {5}]\n{6}",
                newPlayerData.playerName, newPlayerData.steamId, newPlayerData.playerId, this.playerData.playerName, this.playerData.steamId, this.playerData.playerId, JsonUtility.ToJson(newPlayerData));
            NetworkManager._networkManager.OnClientPlayerDataChanged(this.playerData);
            onPlayerDataChanged?.Invoke(this.playerData);
        }

        /// <summary>
        /// Listeners hear about a change twice: once right away here, and again when the server's
        /// merged value returns through PlayerDataChanged.
        /// </summary>
        public void OnPlayerDataChanged(NetworkPlayerData playerData)
        {
            Debug.LogFormat("NETWORK PLAYER: OnPlayerDataChanged displayName = {0}, steamId = {1} playerId = {2} [displayName = {3}, steamId = {4}, playerId = {5}]\n{6}",
                playerData.playerName, playerData.steamId, playerData.playerId, this.playerData.playerName, this.playerData.steamId, this.playerData.playerId, JsonUtility.ToJson(playerData));
            NetworkManager._networkManager.OnClientPlayerDataChanged(playerData);
            onPlayerDataChanged?.Invoke(playerData);
            CmdOnPlayerDataChanged(playerData);
        }

        /// <summary>
        /// Runs on the server and merges the sent data into a copy of the current value. Name and
        /// id are only replaced when not null or empty, and steamId only when not 0. Points are
        /// always taken, and color and isHost are never taken from the argument. Assigning the
        /// SyncVar sends the result to every client.
        /// </summary>
        [Mirror.Command]
        public void CmdOnPlayerDataChanged(NetworkPlayerData playerData)
        {
            NetworkPlayerData currentPlayerData = new NetworkPlayerData(this.playerData);
            if (!string.IsNullOrEmpty(playerData.playerName))
            {
                currentPlayerData.playerName = playerData.playerName;
            }
            if (!string.IsNullOrEmpty(playerData.playerId))
            {
                currentPlayerData.playerId = playerData.playerId;
            }
            if (playerData.steamId != 0)
            {
                currentPlayerData.steamId = playerData.steamId;
            }
            currentPlayerData.points = playerData.points;
            Debug.LogFormat("NETWORK PLAYER: CmdOnPlayerDataChanged displayName = {0}, steamId = {1} playerId = {2} [displayName = {3}, steamId = {4}, playerId = {5}]\n{6}",
                currentPlayerData.playerName, currentPlayerData.steamId, currentPlayerData.playerId, this.playerData.playerName, this.playerData.steamId, this.playerData.playerId, JsonUtility.ToJson(currentPlayerData));
            this.playerData = currentPlayerData;
        }

        /// <summary>
        /// Ignores a null or empty id and an unchanged one. Otherwise it changes the local field
        /// and sends the whole data to the server.
        /// </summary>
        public void SetPlayerId(string playerId)
        {
            if (!string.IsNullOrEmpty(playerId) && !playerId.Equals(playerData.playerId))
            {
                Debug.LogFormat("NETWORK PLAYER: SetPlayerId {0} -> {1} [playerName = {2}, steamId = {3}]", playerData.playerId, playerId, playerData.playerName, playerData.steamId);
                playerData.playerId = playerId;
                OnPlayerDataChanged(playerData);
            }
        }

        public string GetPlayerId()
        {
            return playerData.playerId;
        }

        /// <summary>
        /// A steamId of 0 is ignored, which matches the merge on the server that also skips 0.
        /// </summary>
        public void SetPlayerSteamId(ulong steamId)
        {
            if (steamId != 0 && !steamId.Equals(playerData.steamId))
            {
                Debug.LogFormat("NETWORK PLAYER: SetPlayerSteamId {0} -> {1} [playerName = {2}, playerId = {3}]", playerData.steamId, steamId, playerData.playerName, playerData.playerId);
                playerData.steamId = steamId;
                OnPlayerDataChanged(playerData);
            }
        }

        public ulong GetPlayerSteamId()
        {
            return playerData.steamId;
        }

        /// <summary>
        /// A null or empty name, or an unchanged one, is ignored, so an empty PlayerPrefs name
        /// cannot clear an existing name.
        /// </summary>
        public void SetPlayerName(string playerName)
        {
            if (!string.IsNullOrEmpty(playerName) && !playerName.Equals(playerData.playerName))
            {
                Debug.LogFormat("NETWORK PLAYER: playerName {0} -> {1} [steamId = {2}, playerId = {3}]", playerData.playerName, playerName, playerData.steamId, playerData.playerId);
                playerData.playerName = playerName;
                OnPlayerDataChanged(playerData);
            }
        }

        public string GetPlayerName()
        {
            return playerData.playerName;
        }

        public string GetPlayerDisplayName()
        {
            return playerData.displayName;
        }

        /// <summary>
        /// Always notifies, even when the value is unchanged. The server merge does not copy
        /// isHost, so only this client's copy holds the new value.
        /// </summary>
        public void SetPlayerIsHost(bool isHost)
        {
            Debug.LogFormat("NETWORK PLAYER: playerName {0} is host: {1} [steamId = {2}, playerId = {3}]", playerData.playerName, isHost, playerData.steamId, playerData.playerId);
            playerData.isHost = isHost;
            OnPlayerDataChanged(playerData);
        }

        public bool GetPlayerIsHost()
        {
            return playerData.isHost;
        }

        /// <summary>
        /// Always notifies. The points do reach the server, because CmdOnPlayerDataChanged always
        /// copies points.
        /// </summary>
        public void SetPlayerPoints(int points)
        {
            Debug.LogFormat("NETWORK PLAYER: playerName {0} points: {1} [steamId = {2}, playerId = {3}]", playerData.playerName, points, playerData.steamId, playerData.playerId);
            playerData.points = points;
            OnPlayerDataChanged(playerData);
        }

        public int GetPlayerPoints()
        {
            return playerData.points;
        }

        /// <summary>
        /// Sends a request to the server, which sends the connected players back to the clients
        /// through RpcUpdatePlayersList.
        /// </summary>
        [Mirror.Client]
        public void UpdatePlayersList()
        {
            if (!Mirror.NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void TerraScape.Networking.NetworkPlayer::UpdatePlayersList()' called when client was not active");
                return;
            }
            Debug.LogFormat("NETWORK PLAYER: UpdatePlayersList");
            CmdUpdatePlayersList();
        }

        [Mirror.Command]
        public void CmdUpdatePlayersList()
        {
            Debug.LogFormat("NETWORK PLAYER: CmdUpdatePlayersList");
            foreach (var player in NetworkManager._networkManager.connectedPlayers)
            {
                RpcUpdatePlayersList(NetworkManager._networkManager.connectedPlayers);
            }
        }

        /// <summary>
        /// Raises onPlayerListChanged with the list received from the server, so subscribers such
        /// as Game refresh their player lists.
        /// </summary>
        [Mirror.ClientRpc]
        public void RpcUpdatePlayersList(List<NetworkPlayer> players)
        {
            Debug.LogFormat("NETWORK PLAYER: RpcUpdatePlayersList");
            onPlayerListChanged?.Invoke(players);
        }

        /// <summary>
        /// Raises onClientStarted on every copy, local or remote, after Mirror's own start-up step.
        /// </summary>
        public override void OnStartClient()
        {
            Debug.LogFormat("NETWORK PLAYER: OnStartClient [displayName = {0}, playerId = {1}]", playerData.displayName, playerData.playerId);
            base.OnStartClient();
            onClientStarted?.Invoke(this);
        }

        /// <summary>
        /// Registers the owned object as the manager's local player, and also as host player when
        /// this client runs inside the host. The name comes from PlayerPrefs, or from the Steam
        /// persona name when Steam runs and no name is saved. The placeholder [unknown] is
        /// rejected. The data then goes to the server before onLocalPlayerStarted fires.
        /// </summary>
        public override void OnStartLocalPlayer()
        {
            NetworkManager._networkManager.localPlayer = this;
            if (Mirror.NetworkClient.activeHost)
            {
                NetworkManager._networkManager.hostPlayer = this;
            }
            string playerName = GetPlayerNameFromPlayerPrefs();
            if (Terrascape.Steamworks.SteamManager.Initialized && Terrascape.Steamworks.SteamManager.IsSteamProject && string.IsNullOrEmpty(playerName))
            {
                var steamPlayerName = Steamworks.SteamFriends.GetPersonaName();
                if (!string.IsNullOrEmpty(steamPlayerName) && !steamPlayerName.Equals("[unknown]"))
                {
                    SetPlayerNameFromPlayerPrefs(steamPlayerName);
                    playerName = steamPlayerName;
                }
            }
            playerData.playerName = playerName;
            Debug.LogFormat("NETWORK PLAYER: OnStartLocalPlayer [displayName = {0}, playerName = {1} playerId = {2}]", playerData.displayName, playerData.playerName, playerData.playerId);
            OnPlayerDataChanged(playerData);
            CmdOnPlayerDataChanged(playerData);
            base.OnStartLocalPlayer();
            onLocalPlayerStarted?.Invoke(this);
        }

        /// <summary>
        /// Schedules UpdateData on the server every second, starting one second after the server
        /// starts.
        /// </summary>
        public override void OnStartServer()
        {
            Debug.LogFormat("NETWORK PLAYER: OnStartServer [displayName = {0}, playerId = {1}]", playerData.displayName, playerData.playerId);
            base.OnStartServer();
            InvokeRepeating(nameof(UpdateData), 1f, 1f);
        }

        /// <summary>
        /// Removes this player from the manager's list by id, so relays no longer target the
        /// object.
        /// </summary>
        public override void OnStopServer()
        {
            Debug.LogFormat("NETWORK PLAYER: OnStopServer [displayName = {0}, playerId = {1}]", playerData.displayName, playerData.playerId);
            NetworkManager._networkManager.RemovePlayerById(playerData.playerId);
            base.OnStopServer();
        }

        /// <summary>
        /// Listeners hear about the stop before the manager processes it.
        /// </summary>
        public override void OnStopClient()
        {
            Debug.LogFormat("NETWORK PLAYER: OnStopClient [displayName = {0}, playerId = {1}]", playerData.playerName, playerData.playerId);
            onClientStopped?.Invoke(this);
            NetworkManager._networkManager.OnClientStopped(this);
            base.OnStopClient();
        }

        [Mirror.ServerCallback]
        private void UpdateData()
        {
            if (!Mirror.NetworkServer.active)
                return;
        }

        /// <summary>
        /// Value type: assignments copy it. CmdOnPlayerDataChanged relies on this to build a fresh
        /// value for the SyncVar.
        /// </summary>
        [System.Serializable]
        public struct NetworkPlayerData
        {
            public string playerId;
            public string playerName;
            public ulong steamId;
            public Color playerColor;
            public int points;
            public bool isHost;

            /// <summary>
            /// Copies all six fields, so fields left out of a merge keep the server's values.
            /// </summary>
            public NetworkPlayerData(NetworkPlayerData playerData)
            {
                playerId = playerData.playerId;
                playerName = playerData.playerName;
                steamId = playerData.steamId;
                playerColor = playerData.playerColor;
                points = playerData.points;
                isHost = playerData.isHost;
            }

            /// <summary>
            /// Prefers the Steam friend name for the stored steamId when Steam is initialized, the
            /// project uses Steam and steamId is not 0. If the Steam call throws, or Steam is not
            /// used, it falls back to playerName.
            /// </summary>
            public string displayName
            {
                get
                {
                    if (Terrascape.Steamworks.SteamManager.Initialized && Terrascape.Steamworks.SteamManager.IsSteamProject && steamId != 0)
                    {
                        try
                        {
                            return Steamworks.SteamFriends.GetFriendPersonaName(new Steamworks.CSteamID(steamId));
                        }
                        catch (System.Exception)
                        {
                        }
                    }
                    return playerName;
                }
            }
        }
    }
}
