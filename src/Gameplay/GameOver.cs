/*
 * Decides win and lose outcomes for the local player. CheckWinLoseCondition runs the checks in a
 * fixed priority, lose requirements first and then per mode map-full, won and cannot-build
 * (challenges: cannot-build then won), and returns the first result that differs from the player's
 * stored state. HandleGameOverState then stores a changed state on the player, shows the game-over
 * panel once per change, and sets CurrentSettings.isOver. Point thresholds come from the current
 * map info outside challenge mode and from the challenge data in it. Every check reads
 * Game.currentGame and GameData.loadedData, so a game must be running.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TerraScape.Configs;
using TerraScape.Gameplay;
using TerraScape.Networking;
using TerraScape.Objectives;
using TerraScape.Settings;
using UnityEngine;

namespace TerraScape.Gameplay
{
    
    public static class GameOver
    {
        /// <summary>
        /// States that count as a win when the game-over panel is shown; filled once by the static
        /// constructor through a local list of the same name.
        /// </summary>
        private static List<GameOverState> winningStates;

        static GameOver() {
            var winningStates = new List<GameOverState>();
            winningStates.Add(GameOverState.SPWon);
            winningStates.Add(GameOverState.SPCannotBuildWon);
            winningStates.Add(GameOverState.SPMapFullWon);
            winningStates.Add(GameOverState.MPWon);
            winningStates.Add(GameOverState.ChallengeCannotBuildWon);
            winningStates.Add(GameOverState.ChallengeWon);
            GameOver.winningStates = winningStates; 
            multiplayerMaxTurn = Int32.MaxValue;
        }
        
        /// <summary>
        /// Outside challenge mode this comes from the map info; in challenges it is the challenge's
        /// three-star ranking value. HandleGameOverState passes it to the panel in every mode.
        /// </summary>
        public static int threeStarMapRankingPoints {
            get {
                if (GameData.loadedData.gameMode != GameMode.Challenge) {
                    return Game.currentGame.currentMapInfo.threeStarMapPoints;
                }

                return GameData.loadedData.challengeData.GetChallengeRankingValue(MapRanking.ranking3Star);
            }
        }
        
        /// <summary>
        /// Challenge wins need only this one-star threshold, not the three-star one.
        /// </summary>
        public static int oneStarMapRankingPoints {
            get {
                if (GameData.loadedData.gameMode != GameMode.Challenge) {
                    return Game.currentGame.currentMapInfo.oneStarMapPoints;
                }

                return GameData.loadedData.challengeData.GetChallengeRankingValue(MapRanking.ranking1Star);
            }
        }

        public static int multiplayerMapGoal {
            get {
                return Game.currentGame.currentMapInfo.multiplayerMapGoal;
            }
        }
        
        public static int multiplayerMaxTurn;

        /// <summary>
        /// Handles the GameOverState.
        /// If it's an actual GameOverState the state gets saved in the Network-Player and Game-Panels are being shown
        /// </summary>
        /// <param name="gameOverState"></param>
        public static void HandleGameOverState(GameOverState gameOverState) {
            var game = Game.currentGame;
            var localPlayer = game.localPlayer;
            
            // A running state skips storing and the panel, and only the isOver logic below
            // applies.
            if (gameOverState != GameOverState.running) {
                
                if (localPlayer.GetGameOverState() != gameOverState) {
                    // Only when the GameOverState is new, because this method is called various times in the game        
                    localPlayer.SetGameOverState(gameOverState);
                    Debug.LogFormat("## GAME OVER STATE {0}", gameOverState);
                    // The panel gets the three-star target and whether the new state is one of
                    // winningStates.
                    game.gameMenu.ShowGameOverPanel(threeStarMapRankingPoints, winningStates.Contains(gameOverState));
                }

                if (gameOverState == GameOverState.MPCannotBuild) {
                    // Logged on every call with this state, not only when it changes.
                    Debug.LogFormat("## GAME OVER STATE (MULTIPLAYER) {0}", gameOverState);
                }
            }

            // Plain and challenge wins keep isOver false so play can go on after winning; every
            // other non-running state ends the game.
            if (gameOverState == GameOverState.MPWon || gameOverState == GameOverState.SPWon) {
                // After a plain win play goes on, because isOver stays false.
                CurrentSettings.isOver = false;
            } else if (gameOverState == GameOverState.ChallengeWon) {
                CurrentSettings.isOver = false;
            } else if (gameOverState == GameOverState.ChallengeLost || gameOverState == GameOverState.ChallengeCannotBuildWon) {
                // ChallengeCannotBuildWon ends the game even though it appears in winningStates,
                // because a cannot-build result leaves no move to continue with.
                CurrentSettings.isOver = true;
            } else if (gameOverState != GameOverState.running) {
                CurrentSettings.isOver = true;
            }
        }
        
        /// <summary>
        /// Chceks if the user won the map with three stars or lost the map
        /// Further, the game gets handled differently for single- and multiplayer.
        /// </summary>
        /// <param name="points"></param>
        /// <returns></returns>
        public static GameOverState CheckWinLoseCondition(int points) {
            // Each check returns the stored state when nothing new applies, so a differing return
            // value signals a new outcome; the assignment inside each condition keeps the value to
            // return.
            var currentGameOverState = Game.currentGame.localPlayer.GetGameOverState();
            var overState = GameOverState.running;
            
            // requirements are the most prio of win-/lose conditions
            if (currentGameOverState != (overState = GameOverRequirement())) {
                return overState;
            }
            
            if (GameData.loadedData.gameMode is GameMode.Free or GameMode.Multiplayer) {
                // Map-full wins over a points win, so reaching three stars on the move that fills
                // the map gives SPMapFullWon rather than SPWon.
                if (currentGameOverState != (overState = GameOverMapFull(points))) {
                    return overState;
                }
            
                if (currentGameOverState != (overState = GameOverWon(points))) {
                    return overState;
                }
            
                if (currentGameOverState != (overState = GameOverCannotBuild(points))) {
                    return overState;
                }
            } else if (GameData.loadedData.gameMode == GameMode.Challenge) {
                // Challenges check cannot-build before won and never run the map-full check.
                if (currentGameOverState != (overState = GameOverCannotBuild(points))) {
                    return overState;
                }
                
                if (currentGameOverState != (overState = GameOverWon(points))) {
                    return overState;
                }
            }

            // Nothing new applies, so the stored state comes back unchanged, which may already be
            // a non-running state.
            return currentGameOverState;
        }

        /// <summary>
        /// Checks if the map is full, considering the current decks/hand-cards
        /// </summary>
        /// <param name="points"></param>
        /// <returns></returns>
        public static GameOverState GameOverMapFull(int points) {
            var game = Game.currentGame;
            var localPlayer = game.localPlayer;
            var builtBuildings = localPlayer.GetBuiltBuildings();
            // A DestroyBuilding extra card could free a cell, so while one is selectable the map
            // is not full.
            var hasDestroySelectable = localPlayer.GetCurrentSelectableExtraCards(ExtraCardType.DestroyBuilding).count > 0;
            
            // Check if the map is fully built
            var mapIsFull = builtBuildings.Count == game.BuildableCells && !hasDestroySelectable;

            if (!mapIsFull) {
                int buildableCells;
                int waterBuildableCells;
                int landBuildableCells;
                int freeCells;
                int waterFreeCells;
                int landFreeCells;
                int blockedCells;
                int featuredCells;
                int currentlyFeaturedCells;
                
                // Only the free-cell counts are used below; the out arguments are matched by name,
                // not by declaration order.
                Game.currentGame.hexGrid.GetCellCount(out buildableCells, out landBuildableCells, out waterBuildableCells, out freeCells, out waterFreeCells, out landFreeCells, out blockedCells, out featuredCells, out currentlyFeaturedCells);

                var currentSelectableBuildings = localPlayer.GetCurrentSelectableBuildings();
                
                // With no free cells left, the map counts as full here.
                if (freeCells == 0) {
                    // With no free cells left the map counts as full even if a destroy card is
                    // available.
                    mapIsFull = true;
                }
                else {
                    // Check if there are selectable buildings for the remaining buildable cells first
                    if (landFreeCells == 0 || waterFreeCells == 0) {
                        // Only runs when one ground type has no free cells; with free cells of
                        // both types mapIsFull stays false. Example: 0 free land cells, 3 free
                        // water cells, only land buildings in hand, no selectable decks and no
                        // destroy card gives mapIsFull true.
                        bool hasCurrentLandDeck = currentSelectableBuildings.Any(x => Configurations._configs.buildings.GetBuildingByType(x.buildingType).groundType == GroundType.Land);
                        bool hasCurrentWaterDeck = currentSelectableBuildings.Any(x => Configurations._configs.buildings.GetBuildingByType(x.buildingType).groundType == GroundType.Water);
                        
                        bool hasSelectableDeck = (hasCurrentLandDeck && landFreeCells > 0) || (hasCurrentWaterDeck && waterFreeCells > 0) || hasDestroySelectable;
                        mapIsFull = !localPlayer.HasSelectableDecks() && !hasSelectableDeck;
                    }
                }
            }
            
            // Lose / win state logic
            if (mapIsFull) {
                // CheckWinLoseCondition only calls this in Free and Multiplayer mode, so the
                // Challenge branch is reached only by other callers.
                if (GameData.loadedData.gameMode == GameMode.Free || GameData.loadedData.gameMode == GameMode.Challenge) {
                    var mapPoints = localPlayer.GetCurrentPoints();
                    // Picks the last ranking in list order whose points are reached (>=); a chosen
                    // entry with 0 points counts as a loss.
                    var mapRankingPoints = game.currentMapInfo.mapRankings.LastOrDefault(x => mapPoints >= x.points);
                    
                    if (mapRankingPoints.points == 0) {
                        Debug.Log("!!!!!!!! MAP IS BUILT-UP AND LOST");
                        return GameOverState.SPMapFullLost;
                    }

                    Debug.Log("!!!!!!!! YOU WON WITH:" + mapRankingPoints.mapRanking);
                    return GameOverState.SPMapFullWon;
                }

                if (GameData.loadedData.gameMode == GameMode.Multiplayer) {
                    Debug.Log("!!!!!!!! MAP IS BUILT-UP");
                    return GameOverState.MPMapFull;
                }
            }
            
            // When the map is not full the stored state is returned unchanged.
            return localPlayer.GetGameOverState();
        }

        /// <summary>
        /// Checks if the user won the map with three stars.
        /// Including checks for single and multiplayer conditions.
        /// </summary>
        /// <param name="points"></param>
        /// <returns></returns>
        public static GameOverState GameOverWon(int points) {
            var game = Game.currentGame;
            var currentGameOverState = game.localPlayer.GetGameOverState();
            
            // While an objective keeps a winning requirement active, reaching a points threshold
            // cannot win.
            if (GlobalObjectiveManager.HasActiveWinningRequirement()) {
                return currentGameOverState;
            }
            
            if (GameData.loadedData.gameMode == GameMode.Free) {
                // A free-mode points win fires once: it needs a running state and an unshown
                // panel, and marks the panel shown so continuing past the threshold does not
                // trigger again.
                if (currentGameOverState == GameOverState.running && points >= threeStarMapRankingPoints && !game.gameMenu.ShownGameOverPanel()) {
                    Debug.LogFormat("!!!!!!!! YOU REACHED {0} POINTS - YOU WON =)", threeStarMapRankingPoints);
                    game.gameMenu.SetShownGameOverPanel(true);
                    return GameOverState.SPWon;
                }
            } else if (GameData.loadedData.gameMode == GameMode.Challenge) {
                // Challenges win at the one-star threshold, and the shown flag is set.
                if (currentGameOverState == GameOverState.running && points >= oneStarMapRankingPoints) {
                    Debug.LogFormat("!!!!!!!! YOU REACHED {0} POINTS - YOU WON =)", threeStarMapRankingPoints);
                    game.gameMenu.SetShownGameOverPanel(true);
                    return GameOverState.ChallengeWon;
                }
            } else if (GameData.loadedData.gameMode == GameMode.Multiplayer) {
                // Multiplayer wins at the map's multiplayer goal instead of star thresholds.
                if (currentGameOverState == GameOverState.running && points >= multiplayerMapGoal) {
                    Debug.LogFormat("!!!!!!!! YOU REACHED {0} POINTS - YOU WON IN MULTIPLAYER =)", multiplayerMapGoal);
                    game.gameMenu.SetShownGameOverPanel(true);
                    return GameOverState.MPWon;
                }
            }

            return currentGameOverState;
        }
        
        /// <summary>
        /// Checks if the user lost because the requirements where not fulfilled
        /// </summary>
        /// <returns></returns>
        private static GameOverState GameOverRequirement() {
            var currentGameOverState = Game.currentGame.localPlayer.GetGameOverState();
            
            // A requirement loss is only taken from the running state.
            if (currentGameOverState == GameOverState.running && GlobalObjectiveManager.HasCompletedLoseRequirement()) {
                if (GameData.loadedData.gameMode == GameMode.Free) {
                    return GameOverState.SPLost;
                }
                
                if (GameData.loadedData.gameMode == GameMode.Multiplayer) {
                    return GameOverState.MPGameOver;
                }
            }

            return currentGameOverState;
        }

        /// <summary>
        /// Checks if the user lost, because she cannot place new buildings on the map.
        /// Including checks for single and multiplayer conditions.
        /// </summary>
        /// <param name="points"></param>
        /// <returns></returns>
        public static GameOverState GameOverCannotBuild(int points) {
            var game = Game.currentGame;
            var localPlayer = game.localPlayer;
            var buildings = localPlayer.GetBuiltBuildings();
            var currentGameOverState = localPlayer.GetGameOverState();
            var buildLand = buildings.GetBuiltBuildingsByGroundType(GroundType.Land);
            var buildWater = buildings.GetBuiltBuildingsByGroundType(GroundType.Water);
            // Compares built buildings per ground type with the game's buildable land and water
            // cell counts.
            var hasBuildableLand = buildLand.Count < game.BuildableLandCells;
            var hasBuildableWater = buildWater.Count < game.BuildableWaterCells;
            var currentSelectable = localPlayer.GetCurrentSelectableBuildings();
            var currentSelectableLand = currentSelectable.GetDeckBuildingsByGroundType(GroundType.Land);
            var currentSelectableWater = currentSelectable.GetDeckBuildingsByGroundType(GroundType.Water);
            // Besides the destroy card, any selectable deck also counts as a way to keep playing.
            var hasDestroySelectable = localPlayer.HasSelectableDecks() || localPlayer.GetCurrentSelectableExtraCards(ExtraCardType.DestroyBuilding).count > 0;
            // Example: land fully built, only land buildings in hand, no selectable decks and no
            // destroy card gives hasSelectable false.
            var hasSelectable = (hasBuildableLand && currentSelectableLand.Count > 0) || (hasBuildableWater && currentSelectableWater.Count > 0) || hasDestroySelectable;
            
            if (!hasSelectable) {
                if (GameData.loadedData.gameMode == GameMode.Free) {
                    if (currentGameOverState == GameOverState.running) {
                        var mapPoints = localPlayer.GetCurrentPoints();
                        // Uses strict >, so points equal to a ranking's threshold do not reach
                        // that ranking here, unlike the >= in the map-full check.
                        var mapRankingPoints = game.currentMapInfo.mapRankings.LastOrDefault(x => mapPoints > x.points);
                        
                        if (mapRankingPoints.points == 0) {
                            Debug.Log("!!!!!!!! YOU CANNOT BUILD ANYTHING NEW");
                            return GameOverState.SPCannotBuildLost;
                        }

                        Debug.Log("!!!!!!!! YOU WON WITH:" + mapRankingPoints.mapRanking);
                        return GameOverState.SPCannotBuildWon;
                    }
                } else if (GameData.loadedData.gameMode == GameMode.Multiplayer) {
                    if (currentGameOverState == GameOverState.running) {
                        Debug.Log("!!!!!!!! YOU CANNOT BUILD ANYTHING NEW");
                        return GameOverState.MPCannotBuild;
                    }
                }
                else if (GameData.loadedData.gameMode == GameMode.Challenge) {
                    // Also re-evaluated after ChallengeWon, so a won challenge that runs out of
                    // moves ends as ChallengeCannotBuildWon, or as ChallengeLost when no ranking
                    // is passed.
                    if (currentGameOverState is GameOverState.running or GameOverState.ChallengeWon) {
                        Debug.Log("Cannot build check");
                        var localPlayerPoints = localPlayer.GetCurrentPoints();
                        // Ranks by the points argument with strict >; a None ranking or an entry
                        // with 0 points counts as lost.
                        var mapRankingPoints = GameData.loadedData.challengeData.GetChallengeRankings().LastOrDefault(x => points > x.points);
                        
                        if (mapRankingPoints.mapRanking == MapRanking.None || mapRankingPoints.points == 0) {
                            Debug.Log("!!!!!!!! YOU CANNOT BUILD ANYTHING NEW");
                            return GameOverState.ChallengeLost;
                        }

                        Debug.Log("!!!!!!!! YOU WON WITH:" + mapRankingPoints.mapRanking);
                        return GameOverState.ChallengeCannotBuildWon;
                    }
                }
            }
            
            // When a move remains, or the mode's branch does not apply, the stored state is
            // returned unchanged.
            return currentGameOverState;
        }
    }
}
