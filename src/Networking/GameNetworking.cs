/*
 * Runs turn order for a networked match on the server. The first instance registers itself in
 * Awake. On Start it either sets up the local player at once or waits for the manager's
 * local-player-started event, and both paths end in StartGame, which gives the local player the
 * opening turn. Each later turn goes through StartNextPlayersTurn: it first asks
 * IsMultiplayerGameOver whether the match is finished, and otherwise moves currentTurnPlayerIndex
 * to the next player still in play. Player state is read from the manager's connectedPlayers list,
 * and turn changes reach clients only through RPCs on the players.
 */
using Mirror;
using UnityEngine;

namespace TerraScape.Networking
{
    public class GameNetworking : NetworkBehaviour
    {
        /// <summary>
        /// Holds the first instance to run Awake. Later instances leave it unchanged, so the getter
        /// keeps returning that first one.
        /// </summary>
        private static GameNetworking _networking;
        public static GameNetworking networking
        {
            get
            {
                return _networking;
            }
        }
        // general data
        public int currentTurnPlayerIndex = 0;

        // Network player
        public NetworkPlayer localPlayer => NetworkManager._networkManager.localPlayer;
        /// <summary>
        /// Comes from the base manager's numPlayers, not from connectedPlayers.Count. StartGame and
        /// StartNextPlayersTurn use it for their loops and modulo.
        /// </summary>
        public int connectedPlayersCount => NetworkManager._networkManager.numPlayers;

        void Awake()
        {
            if (_networking == null)
            {
                _networking = this;
            }
        }

        private void Start()
        {
            InitializeNetwork();
        }

        private void OnDestroy()
        {
            // Removes the handler that InitializeNetwork may have added, so the manager no longer
            // calls into this destroyed object.
            NetworkManager._networkManager.onServerLocalPlayerStarted -= OnLocalPlayerStarted;
        }

        public void InitializeNetwork()
        {
            Debug.Log("GAME NETWORKING: InitializeNetwork");
            // If the local player already exists, it is set up and the game starts now. Otherwise
            // the start waits until the manager raises onServerLocalPlayerStarted.
            if (localPlayer != null)
            {
                localPlayer.InitializePlayer();
                StartGame();
            }
            else
            {
                // Removing before adding keeps exactly one subscription, even if InitializeNetwork
                // runs more than once.
                NetworkManager._networkManager.onServerLocalPlayerStarted -= OnLocalPlayerStarted;
                NetworkManager._networkManager.onServerLocalPlayerStarted += OnLocalPlayerStarted;
            }
        }

        void OnLocalPlayerStarted(NetworkPlayer localPlayer)
        {
            Debug.Log("GAME NETWORKING: OnLocalPlayerStarted");
            // Reads the manager's localPlayer field rather than the event argument, so that field
            // must be set before the event fires.
            this.localPlayer.InitializePlayer();
            StartGame();
        }

        /// <summary>
        /// Marked [Server], so Mirror skips the body with a warning when no server is active.
        /// </summary>
        [Server]
        public void StartGame()
        {
            Debug.LogFormat("GAME NETWORKING - SERVER: StartGame (Player count: {0})", connectedPlayersCount);
            // With two or more players, the entry whose id matches the local player gets the turn
            // and its index is stored, and every other entry is told to end its turn. Alone, the
            // player starts its own turn only on a host.
            if (connectedPlayersCount > 1)
            {
                for (int i = 0; i < connectedPlayersCount; i++)
                {
                    if (localPlayer.GetPlayerId().Equals(NetworkManager._networkManager.connectedPlayers[i].GetPlayerId()))
                    {
                        currentTurnPlayerIndex = i;
                        Debug.LogFormat("GAME NETWORKING - SERVER: start player {0} (Player count: {1})", currentTurnPlayerIndex, connectedPlayersCount);
                        NetworkManager._networkManager.connectedPlayers[i].RpcStartNextTurn(); ;
                    }
                    else
                    {
                        NetworkManager._networkManager.connectedPlayers[i].RpcEndCurrentTurn();
                    }
                }
            }
            else
            {
                if (NetworkClient.activeHost)
                {
                    localPlayer.RpcStartNextTurn();
                }
            }
        }

        [Server]
        public bool IsMultiplayerGameOver()
        {
            // Each player is counted under its first matching state only. A full map stops the
            // scan at once; after that the order is game over, lost, won. Despite its name,
            // maxWonPlayerTurn ends as the smallest turn among winners.
            bool mapIsFull = false;
            int gameOverPlayers = 0;
            int lostPlayers = 0;
            int wonPlayers = 0;
            int maxWonPlayerTurn = int.MaxValue;
            foreach (NetworkPlayer player in NetworkManager._networkManager.connectedPlayers)
            {
                if (player.hasBuiltMapFullMultiplayer)
                {
                    mapIsFull = true;
                    break;
                }
                else if (player.isGameOverMultiplayer)
                {
                    gameOverPlayers++;
                }
                else if (player.hasLostMultiplayer)
                {
                    lostPlayers++;
                }
                else if (player.hasWonMultiplayer)
                {
                    wonPlayers++;
                    maxWonPlayerTurn = Mathf.Min(maxWonPlayerTurn, player.turn);
                }
            }
            Debug.LogFormat("GAME NETWORKING: IsMultiplayerGameOver - mapIsFull: {0}, gameOverPlayers: {1}, lostPlayers: {2}, wonPlayers: {3}, maxWonPlayerTurn: {4}, connectedPlayers: {5}", mapIsFull, gameOverPlayers, lostPlayers, wonPlayers, maxWonPlayerTurn, NetworkManager._networkManager.connectedPlayers.Count);
            // With 3 players, one loss and one win give 2 >= 2, so the match ends. With 4 players,
            // a single winner gives 1 >= 3, which is false, so the winner branch below decides.
            // With one player the threshold is 0, so any loss or win ends it.
            if (mapIsFull || gameOverPlayers >= connectedPlayersCount || (lostPlayers > 0 && lostPlayers >= connectedPlayersCount - 1) || (lostPlayers + wonPlayers > 0 && lostPlayers + wonPlayers >= connectedPlayersCount - 1))
            {
                foreach (NetworkPlayer player in NetworkManager._networkManager.connectedPlayers)
                {
                    player.RpcSetGameOver(NetworkManager._networkManager.connectedPlayers);
                }
                return true;
            }
            else
            {
                // Winners cap the match. Every player is sent the cap, and the match ends only
                // when each player's turn has reached it; for example, a winner at turn 7 leaves
                // the others playing until they reach turn 7.
                if (wonPlayers > 0)
                {
                    bool everyoneIsInTheLastTurn = true;
                    foreach (NetworkPlayer player in NetworkManager._networkManager.connectedPlayers)
                    {
                        player.RpcSetMaxTurn(maxWonPlayerTurn);
                        everyoneIsInTheLastTurn &= player.turn >= maxWonPlayerTurn;
                    }
                    if (everyoneIsInTheLastTurn)
                    {
                        foreach (NetworkPlayer player in NetworkManager._networkManager.connectedPlayers)
                        {
                            player.RpcSetGameOver(NetworkManager._networkManager.connectedPlayers);
                        }
                        return true;
                    }
                }
                return false;
            }
        }

        [Server]
        public void StartNextPlayersTurn()
        {
            Debug.LogFormat("GAME NETWORKING - SERVER: StartNextPlayersTurn: {0}", currentTurnPlayerIndex);
            if (!IsMultiplayerGameOver())
            {
                if (connectedPlayersCount > 1)
                {
                    // Brings a stored index that may now be out of range back into range before
                    // that player's turn is ended.
                    currentTurnPlayerIndex %= connectedPlayersCount;
                    NetworkManager._networkManager.connectedPlayers[currentTurnPlayerIndex].RpcEndCurrentTurn();
                    // Walks once around the list, starting after the current player, and picks the
                    // first player who has not lost, won, filled the map or reached game over.
                    // Example: 3 players with current index 2 checks 0, then 1. If nobody
                    // qualifies, the index stays put and the same player starts again.
                    for (int i = (currentTurnPlayerIndex + 1) % connectedPlayersCount; i != currentTurnPlayerIndex; i = (i + 1) % connectedPlayersCount)
                    {
                        NetworkPlayer player = NetworkManager._networkManager.connectedPlayers[i];
                        if (!player.hasLostMultiplayer && !player.hasWonMultiplayer && !player.hasBuiltMapFullMultiplayer && !player.isGameOverMultiplayer)
                        {
                            currentTurnPlayerIndex = i;
                            break;
                        }
                    }
                    NetworkManager._networkManager.connectedPlayers[currentTurnPlayerIndex].RpcStartNextTurn();
                    foreach(NetworkPlayer player in NetworkManager._networkManager.connectedPlayers)
                    {
                        // Every player learns whose turn it is now. StartPlayersTurn does not send
                        // this.
                        player.RpcSetCurrentPlayersTurn(NetworkManager._networkManager.connectedPlayers[currentTurnPlayerIndex]);
                    }
                }
                else
                {
                    localPlayer.RpcEndCurrentTurn();
                    localPlayer.RpcStartNextTurn();
                }
            }
        }

        [Server]
        public void StartPlayersTurn(int index)
        {
            // Wraps any index into range; for example, 5 with 3 players gives 2. The list must not
            // be empty, since modulo by zero throws. No other player's turn is ended here.
            currentTurnPlayerIndex = index % NetworkManager._networkManager.connectedPlayers.Count;
            Debug.LogFormat("GAME NETWORKING - SERVER: StartNextPlayersTurn: {0}", currentTurnPlayerIndex);
            NetworkManager._networkManager.connectedPlayers[currentTurnPlayerIndex].RpcStartNextTurn();
        }
    }
}
