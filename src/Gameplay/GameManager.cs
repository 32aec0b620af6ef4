/*
 * A scene MonoBehaviour that on Start stores itself in the static _gameManager field, initializes
 * static configs and game settings, loads highscores, finds the OverlayPanel and then raises
 * onInitializationComplete. After that, static methods work through those statics: challenge
 * queries go to the serialized Challenges asset, point and medal helpers write to highscores, and
 * scene transitions (new game, retry, next challenge, main menu) fade in the overlay when one
 * exists, save highscores, and in the save callback replace GameData.loadedData and load the
 * scene. Update adds play time for the local player while unpaused and drives a periodic autosave
 * that also runs on quit. The static methods dereference _gameManager and highscores, so
 * Initialize must have run before any of them is called.
 */
using System;
using System.Collections.Generic;
using TerraScape.Utilities;
using TerraScape.Gameplay;
using DG.Tweening;
using TerraScape.Configs;
using TerraScape.Settings;
using TerraScape.UI;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace TerraScape.Gameplay
{
    public class GameManager : MonoBehaviour
    {
        /// <summary>
        /// configs and gameSettings are pushed into static holders during Initialize, while the
        /// remaining serialized fields are read by static methods through _gameManager.
        /// </summary>
        [Header("Information")]
        [SerializeField] public Configurations configs;
        [SerializeField] public GameSettings gameSettings;
        [SerializeField] private Challenges challenges;
        [SerializeField] private LoadingScreen loadingScreen;
        /// <summary>
        /// Passed as the second argument of GameData.Save only by AutoSave; Save and SaveQuit do
        /// not pass it.
        /// </summary>
        [SerializeField] private bool createSeparateAutosave = false;
        
        /// <summary>
        /// Assigned in Initialize; static members that read serialized fields (loadingScreen,
        /// challenges, createSeparateAutosave) dereference it, so calling them before Start hits a
        /// null reference.
        /// </summary>
        public static GameManager _gameManager;
        public static OverlayPanel overlayPanel;
        public static HighscoreData highscores;
        /// <summary>
        /// Raised once at the end of Initialize with this instance, so subscribers must register
        /// before Start; OnDestroy clears it so handlers do not outlive the scene.
        /// </summary>
        public static Action<GameManager> onInitializationComplete;

        /// <summary>
        /// Seconds compared against the timer fed by Time.deltaTime, so it follows the time scale;
        /// 300 means roughly one autosave every five minutes while autosave is enabled.
        /// </summary>
        [SerializeField] private float autoSaveTime = 300;
        private float autoSaveTimer = 0;

        /// <summary>
        /// AutoSave returns early unless autosave is enabled and a free-mode game is running, so
        /// quitting from menus or challenges saves nothing here.
        /// </summary>
        private void OnApplicationQuit() {
            AutoSave();
            TaskHelper.CancelAllTokenSources();
        }

        private void OnApplicationFocus(bool focus) {
            // The flag is the inverse of focus, so true is passed when the window loses focus.
            GraphicSettings.ApplyTargetFpsStatic(!focus);
        }

        private void Update() {
            // Play stats only accumulate while not paused and while a game with a local player
            // exists.
            if (!CurrentSettings.isPaused && Game.currentGame != null && Game.currentGame.localPlayer != null) {
                Game.currentGame.localPlayer.AddGameStats(Time.deltaTime);
            }

            // Outside the pause check, so autosave time keeps accumulating while the game is
            // paused.
            AutoSaveTimer();
        }

        private void Start() {
            Initialize();
        }

        private void OnDestroy() {
            onInitializationComplete = null;
            // Kills every DOTween tween, since tweens started from this scene would otherwise keep
            // running after the manager is gone.
            DOTween.Clear();
        }

        #region Initialization
        
        public void Initialize()
        {
            // Preallocates DOTween room for 500 tweeners and 100 sequences before anything starts
            // tweening.
            DOTween.SetTweensCapacity(500, 100);
            
            _gameManager = this;
            configs.InitStaticConfigs();
            gameSettings.InitStaticGameSettings();
            
            highscores = new HighscoreData();
            // highscores only exists from here on, so the point, medal and transition helpers fail
            // if called earlier.
            highscores.Load();

            // May stay null when the scene has no OverlayPanel; every transition then runs its
            // load step immediately instead of after a fade.
            overlayPanel = FindObjectOfType<OverlayPanel>();
            
            // Raised last so subscribers see configs, settings, highscores and overlayPanel
            // already set.
            onInitializationComplete?.Invoke(this);
        }
        
        #endregion

        #region Game-Functionality

        private void AutoSaveTimer() {
            // While autosave is disabled the timer neither advances nor resets, so it resumes from
            // its stored value when re-enabled.
            if (!CurrentSettings.ReadCurrentAutosaveEnabledAsBoolean()) return;
            
            autoSaveTimer += Time.deltaTime;
            if (autoSaveTimer >= autoSaveTime) {
                // Reset to zero rather than reduced by autoSaveTime, so any overshoot is dropped;
                // a timer at 300.02 restarts at 0.
                autoSaveTimer = 0;
                AutoSave();
            }
        }

        /// <summary>
        /// Creates a new instance on every call and does nothing when no loading screen prefab is
        /// assigned.
        /// </summary>
        public static void TryShowLoadingScreen() {
            if (_gameManager.loadingScreen != null) {
                Instantiate(_gameManager.loadingScreen);
            }
        }

        #region Challenges

        /// <summary>
        /// These three lookups delegate to the Challenges asset and depend on _gameManager being
        /// set.
        /// </summary>
        public static List<Challenge> GetChallenges() {
            return _gameManager.challenges.GetChallenges();
        }
        
        public static Challenge GetChallengeById(string id) {
            return _gameManager.challenges.GetChallengeById(id);
        }

        public static Challenge GetChallengeAfterId(string id) {
            return _gameManager.challenges.GetChallengeAfterId(id);
        }


        /// <summary>
        /// True only when a challenge follows id and the highscore entry for id exists with a
        /// nonzero ranking; an entry with ranking 0 or no entry gives false even if a next
        /// challenge exists.
        /// </summary>
        public static bool HasNextUnlockedChallenge(string id) {
            if (GetChallengeAfterId(id) != null) {
                ChallengeEntryData challengeHighscoreEntry = highscores.GetHighscoreDataChallenge(id);
                if (challengeHighscoreEntry == null) return false;
                return challengeHighscoreEntry.ranking != 0;
            }
            return false;
        }

        /// <summary>
        /// Only checks that a following challenge exists and ignores highscores.
        /// </summary>
        public static bool HasNextChallenge(string id) {
            if (GetChallengeAfterId(id) == null) return false;
            return true;
        }

        #endregion

        #region Points / Medals

        /// <summary>
        /// Records without writing to storage; callers must save highscores themselves.
        /// </summary>
        public static void AddCurrentHighscore() {
            highscores.AddCurrentHighscoreData();
        }
        
        public static void AddCurrentHighscoreAndSave() {
            highscores.AddCurrentHighscoreData();
            highscores.Save();
        }

        public static void AddNewPoints(int points) {
            highscores.AddNewPoints(points);
        }

        public static void AddNewPointsAndSave(int points) {
            highscores.AddNewPoints(points);
            highscores.Save();
        }

        public static void AddNewMedals(int medals) {
            highscores.AddNewMedals(medals);
        }

        public static void AddNewMedalsAndSave(int medals) {
            highscores.AddNewMedals(medals);
            highscores.Save();
        }

        #endregion
        
        #region Menu /  In-Game Menu Buttons

        /// <summary>
        /// Continue playing a running game.
        /// </summary>
        public static void Continue() {
            SetPaused(false);
        }

        /// <summary>
        /// Pause or continue a running game.
        /// </summary>
        public static void TogglePause() {
            SetPaused(!CurrentSettings.isPaused);
        }
        
        /// <summary>
        /// With adjustUI false only the global flag changes and the game menu is not told.
        /// </summary>
        public static void SetPaused(bool paused, bool adjustUI = true) {
            CurrentSettings.isPaused = paused;
            if (Game.currentGame != null && adjustUI) {
                Game.currentGame.gameMenu.SetPaused(paused);
            }
        }

        /// <summary>
        /// Runs the save-method for the local loaded GameData in the GameData-Class.
        /// </summary>
        public static void Save(Action<bool> callback = null) {
            // The game data save is skipped when nothing is loaded, but highscores are still
            // recorded and saved; the callback only reaches GameData.Save, so it never fires when
            // loadedData is null.
            if (GameData.loadedData != null) {
                GameData.loadedData.Save(callback);
            }

            AddCurrentHighscoreAndSave();
        }
        
        /// <summary>
        /// Opens the Mainmenu Scene and DOES NOT save the running Game!
        /// </summary>
        public static void OpenMainMenu() {
            // Does nothing when the main menu scene is already active.
            if (!SceneManager.GetActiveScene().name.Equals(SceneLoader.GetSceneName(SceneLoader.Scene.MainMenuScene))) {
                
                // A local function so it can either be handed to StartFadeIn as the callback or
                // run directly.
                void Load() {
                    LoadingScreen.Create(SceneLoader.Scene.MainMenuScene, "MainMenu");
                    
                    // The current highscore is recorded and the pause flag cleared, but the
                    // running game data itself is not saved.
                    AddCurrentHighscore();
                    
                    SetPaused(false);
                    
                    // The scene load waits for the highscore save callback and runs whatever its
                    // success value is.
                    highscores.Save(success => {
                        SceneLoader.LoadAddressableSceneStatic(SceneLoader.Scene.MainMenuScene);
                    });
                };

                if (overlayPanel != null) {
                    overlayPanel.StartFadeIn(Load);
                }
                else {
                    Load();
                }
            }
        }
        
        #endregion

        #region Perform Button transitions
        
        public static void StartNewGame() {
            void Load() {
                TryShowLoadingScreen();
                
                AddCurrentHighscore();
                highscores.Save(success => {
                    // Defaults used when nothing is loaded; otherwise the new game reuses map
                    // size, shape, landscape, elevation offset and normalized offset from the
                    // loaded game.
                    var cachedMapSize = MapSize.Medium;
                    var cachedMapShape = MapShape.HEXAGONAL;
                    var cachedLandscapeType = LandscapeType.MixedLandscape;
                    var cachedElevationOffset = 0;
                    var cachedNormalizedOffset = Vector2.zero;

                    if (GameData.loadedData != null) {
                        cachedMapSize = GameData.loadedData.GetCurrentMapSize();
                        cachedMapShape = GameData.loadedData.GetCurrentMapShape();
                        cachedLandscapeType = GameData.loadedData.GetCurrentLandscape();
                        cachedElevationOffset = GameData.loadedData.GetElevationOffset();
                        cachedNormalizedOffset = GameData.loadedData.GetCurrentNormalizedOffset();
                    }

                    Debug.Log("START NEW GAME");
                    GameData.loadedData = new GameData(
                        cachedMapSize,
                        cachedMapShape,
                        cachedLandscapeType,
                        cachedElevationOffset,
                        cachedNormalizedOffset
                    );
                    
                    // Cleared before the scene loads so the new game does not start in a finished
                    // state.
                    CurrentSettings.isOver = false;
                    SceneLoader.LoadAddressableSceneStatic(SceneLoader.Scene.GameScene);
                });
            };
            
            if (overlayPanel != null) {
                overlayPanel.StartFadeIn(Load);
            }
            else {
                Load();
            }
        }

        public static void Retry() {
            void Load() {
                TryShowLoadingScreen();
                
                AddCurrentHighscore();
                // Challenges are rebuilt from the challenge definition found by id; other modes
                // build a new GameData from a MapData made from the current map data. If nothing
                // is loaded, the scene loads with loadedData still null.
                highscores.Save(success => {
                    if (GameData.loadedData != null) {
                        if (GameData.loadedData.gameMode == GameMode.Challenge && GameData.loadedData.challengeData != null) {
                            var challenge = GetChallengeById(GameData.loadedData.challengeData.challengeId);
                            Debug.Log("RETRY CHALLENGE: " + challenge.ChallengeData.challengeId);
                            GameData.loadedData = new GameData(challenge);
                        }
                        else {
                            var mapData = new MapData(GameData.loadedData.mapData);
                            Debug.Log("RETRY GAME: " + mapData.seed);
                            GameData.loadedData = new GameData(mapData);
                        }
                    }

                    CurrentSettings.isOver = false;
                    SceneLoader.LoadAddressableSceneStatic(SceneLoader.Scene.GameScene);
                });
            };
            
            if (overlayPanel != null) {
                overlayPanel.StartFadeIn(Load);
            }
            else {
                Load();
            }

        }
        
        public static void NextChallenge() {
            // Records the highscore before the fade, while the other transitions record it inside
            // Load.
            AddCurrentHighscore();
            
            void Load() {
                TryShowLoadingScreen();

                highscores.Save(success => {
                    // Any case without a next challenge falls back to OpenMainMenu, which starts
                    // its own fade and highscore save.
                    if (GameData.loadedData != null) {
                        if (GameData.loadedData.gameMode == GameMode.Challenge && GameData.loadedData.challengeData != null) {
                            var nextChallenge = GetChallengeAfterId(GameData.loadedData.challengeData.challengeId);
                            if (nextChallenge != null) {
                                Debug.Log("NEXT CHALLENGE: " + nextChallenge.ChallengeData.challengeId);
                                GameData.loadedData = new GameData(nextChallenge);
                                    
                                CurrentSettings.isOver = false;
                                SceneLoader.LoadAddressableSceneStatic(SceneLoader.Scene.GameScene);
                            }
                            else {
                                OpenMainMenu();
                            }
                        }
                        else {
                            OpenMainMenu();
                        }
                    }
                    else {
                        OpenMainMenu();
                    }
                });
            };
            
            if (overlayPanel != null) {
                overlayPanel.StartFadeIn(Load);
            }
            else {
                Load();
            }
        }
        
        public static void AutoSave() {
            if (!CurrentSettings.ReadCurrentAutosaveEnabledAsBoolean()) return;
            // Relies on GameData.loadedData being set whenever a current game exists; the null
            // check on currentGame short-circuits first.
            if (Game.currentGame == null || GameData.loadedData.gameMode != GameMode.Free) return;
            AddCurrentHighscore();
            // Highscores are only written when the game data save reports success.
            GameData.loadedData.Save(success => {
                if (success) {
                    highscores.Save();
                }
            }, _gameManager.createSeparateAutosave);
        }

        
        /// <summary>
        /// Runs the save-method in GameData and performs the quit method afterwards if this is callback successfull == true.
        /// So The game will only close if saving was successfull.
        /// </summary>
        public static void SaveQuit() {
            // The app quits only after the game data save succeeds and the highscore save calls
            // back; on failure nothing quits and no highscores are written. loadedData must not be
            // null.
            AddCurrentHighscore();
            GameData.loadedData.Save(success => {
                if (success) {
                    highscores.Save(a => {
                        Quit();
                    });
                }
            });
        }

        
        /// <summary>
        /// Quit the game (just the app, not the data)
        /// </summary>
        public static void Quit() {
            Application.Quit();
        }
        #endregion

#endregion
    }
}
