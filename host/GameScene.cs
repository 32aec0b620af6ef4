using System;
using System.Collections;
using System.Linq;
using Mirror;
using TerraScape.Animations;
using TerraScape.Audio;
using TerraScape.Configs;
using TerraScape.Gameplay;
using TerraScape.Loca;
using TerraScape.Map;
using TerraScape.Map.Editor;
using TerraScape.Networking;
using TerraScape.Objectives;
using TerraScape.Optimizations;
using TerraScape.UI;
using TerraScape.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Host.Build;
using Console = TerraScape.UI.Console;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>The game scene: Game, the hex grid and its camera, the player's input, the game menu and its panels.</summary>
        static void GameScene()
        {
            // What the code sets at run time stays empty, as in the scene file: the local player, a cell's chunk, building,
            // feature and labels (a placeholder cell would bring a chunk without its canvas), a label's building cell.
            LeaveEmpty(typeof(Game), nameof(Game.localPlayer));
            LeaveEmpty(typeof(HexCell), nameof(HexCell.chunk), nameof(HexCell.highlight), nameof(HexCell.pointsLabel), nameof(HexCell.riverDecal),
                nameof(HexCell.placedBuilding), nameof(HexCell.featureObject), nameof(HexCell.builtObject), nameof(HexCell.mountainRidgeObject));
            LeaveEmpty(typeof(PointsRangeLabelAnimated), nameof(PointsRangeLabelAnimated.buildingHexCell));

            Transform canvas = Common(out DialogPanel dialogPanel, out OverlayPanel overlayPanel);

            HexGrid hexGrid = HexGridObject();
            HexMapCamera(hexGrid);

            GameObject input = Go("PlayerInput");
            Add<UnityEngine.InputSystem.PlayerInput>(input, ("m_Actions", new InputActions().asset));
            Add<TerraScape.Gameplay.PlayerInput>(input, ("hexMapcamera", UnityEngine.Object.FindObjectOfType<HexMapCamera>(true)));

            GameObject pool = Go("ObjectPool");
            Add<ObjectPool>(pool);
            Add<Batcher>(pool);
            Add<GameOptimizer>(pool);

            GameObject ambient = Go("AmbientAudioSystem");
            Add<AmbientAudioSystem>(ambient);
            foreach (Type feature in new[] { typeof(AmbientFeatureBiomes), typeof(AmbientFeatureBuildings), typeof(AmbientFeatureRiver),
                typeof(AmbientFeatureTransitions), typeof(AmbientFeatureWaterfall), typeof(AmbientFeatureAnimals) })
                Go(feature.Name, ambient.transform).AddComponent(feature);

            GameObject sun = Go("Sun");
            Add<SunMovement>(sun);

            GameMenu gameMenu = GameMenuObject(canvas, dialogPanel, overlayPanel);
            Add<WorldTooltipSystem>(Go("WorldTooltipSystem"), ("worldTooltipPanel", Get(gameMenu, "worldTooltipPanel")));
            Set(gameMenu, "worldTooltipSystem", UnityEngine.Object.FindObjectOfType<WorldTooltipSystem>(true));

            GameObject networkManager = Prefab("NetworkManager");
            NetworkManagerObject(networkManager);
            GameObject networking = Prefab("GameNetworking");
            Add<NetworkIdentity>(networking);
            Add<GameNetworking>(networking);
            GameObject animation = Prefab("PointsAndReachAnimation");
            Add<MeshFilter>(animation);
            Add<MeshRenderer>(animation).sharedMaterial = new Material(new Shader("Blank")) { name = "PointsAndReach" };
            Add<PointsAndReachAnimation>(animation);
            Placeholders.FillAll(animation);

            Game game = Add<Game>(Go("Game"), ("gameMenu", gameMenu), ("hexGrid", hexGrid), ("buildingsContainer", Go("Buildings").transform),
                ("pointsAndReachAnimation", animation.GetComponent<PointsAndReachAnimation>()),
                ("networkManagerPrefab", networkManager.GetComponent<Mirror.NetworkManager>()), ("gameNetworkingPrefab", networking.GetComponent<GameNetworking>()));

            // The game starts once the game manager has initialized, as the scene's start does.
            GameManager.onInitializationComplete += _ => game.Initialize();
            Activate();
        }

        /// <summary>The map: the grid with its generator and editor, the cell and chunk templates.</summary>
        static HexGrid HexGridObject()
        {
            GameObject grid = Go("Hex Grid");
            HeightmapMapGeneration generation = Add<HeightmapMapGeneration>(Go("MapGeneration", grid.transform), ("noiseSource", NoiseTexture()));
            HexMapEditor editor = Add<HexMapEditor>(Go("HexMapEditor", grid.transform));

            // The cell's runtime references (chunk, highlight, building, feature, …) stay empty, as in the prefab.
            GameObject highlight = Prefab("HexCellHighlight", true);
            Add<HexCellHighlight>(highlight, ("highlight", highlight.GetComponent<RectTransform>()), ("highlightImage", Add<Image>(highlight)));
            GameObject cell = Prefab("HexCell");
            GameObject collider = Go("Collider", cell.transform);
            collider.SetActive(false);
            Add<HexCell>(cell, ("collider", collider), ("highlightPrefab", highlight.GetComponent<HexCellHighlight>()), ("neighbors", new HexCell[6]));
            Placeholders.FillAll(highlight);
            Placeholders.FillAll(cell);

            GameObject chunk = Prefab("HexGridChunk");
            HexMesh Mesh(string name, string layer, bool collider, bool colors, bool uv, bool uv2)
            {
                GameObject go = Go(name, chunk.transform);
                go.layer = LayerMask.NameToLayer(layer);
                Add<MeshFilter>(go);
                Add<MeshRenderer>(go).sharedMaterial = new Material(new Shader("Blank")) { name = name };
                return Add<HexMesh>(go, ("useCollider", collider), ("useColors", colors), ("useUVCoordinates", uv), ("useUV2Coordinates", uv2));
            }
            Add<HexGridChunk>(chunk, ("terrain", Mesh("Terrain", LayerSettings.terrainLayerName, true, true, false, false)),
                ("rivers", Mesh("Rivers", LayerSettings.waterLayerName, false, false, true, false)),
                ("water", Mesh("Water", LayerSettings.waterLayerName, true, true, false, false)),
                ("waterShore", Mesh("WaterShore", LayerSettings.waterLayerName, true, false, true, false)),
                ("estuaries", Mesh("Estuaries", LayerSettings.waterLayerName, false, false, true, true)));
            Add<Canvas>(Ui("Canvas", chunk.transform));
            Placeholders.FillAll(chunk);

            return Add<HexGrid>(grid, ("mapGeneration", generation), ("cellPrefab", cell.GetComponent<HexCell>()),
                ("chunkPrefab", chunk.GetComponent<HexGridChunk>()), ("hexMapEditor", editor));
        }

        /// <summary>The noise the cell corners are perturbed by: a fixed pattern, so the map is the same on every run.</summary>
        static Texture2D NoiseTexture()
        {
            const int size = 64;
            var texture = new Texture2D(size, size) { name = "Noise" };
            var random = new System.Random(1);
            var pixels = new Color[size * size];
            for (int i = 0; i < pixels.Length; i++)
                pixels[i] = new Color((float)random.NextDouble(), (float)random.NextDouble(), (float)random.NextDouble(), (float)random.NextDouble());
            texture.SetPixels(pixels);
            texture.Apply();
            return texture;
        }

        /// <summary>The camera rig: the rig turns, the swivel tilts, the stick zooms, and the main camera sits on the stick.</summary>
        static void HexMapCamera(HexGrid hexGrid)
        {
            GameObject rig = Go("HexMapCamera");
            Transform swivel = Go("Swivel", rig.transform).transform;
            Transform stick = Go("Stick", swivel).transform;
            // The main camera of the common objects, moved onto the stick.
            Camera camera = UnityEngine.Object.FindObjectsOfType<Camera>(true).First(c => c.CompareTag("MainCamera") && c.transform.parent == null && !c.gameObject.activeSelf);
            camera.transform.SetParent(stick, false);
            camera.transform.localPosition = Vector3.zero;
            camera.transform.localRotation = Quaternion.identity;
            Add<TerraScape.Map.HexMapCamera>(rig, ("camera", camera), ("swivel", swivel), ("stick", stick), ("hexGrid", hexGrid),
                ("stickMinZoom", -250f), ("stickMaxZoom", -45f), ("swivelMinTilt", 45f), ("swivelMaxTilt", 90f), ("initialTilt", 60f),
                ("moveSpeedMinZoom", 400f), ("moveSpeedMaxZoom", 100f), ("rotationSpeed", 180f), ("tiltSpeed", 1f));
        }

        /// <summary>The game menu on its own canvas, with every panel it drives.</summary>
        static GameMenu GameMenuObject(Transform canvas, DialogPanel dialogPanel, OverlayPanel overlayPanel)
        {
            GameObject menuObject = Ui("GameMenu", canvas);
            Canvas menuCanvas = Add<Canvas>(menuObject);
            Add<CanvasGroup>(menuObject);
            Transform menu = menuObject.transform;
            GameMenu gameMenu = Add<GameMenu>(menuObject, ("canvas", menuCanvas), ("overlay", overlayPanel));

            // Points: the current and target points, the deck and keep buttons.
            GameObject points = Ui("PointsPanel", menu);
            DeckButtonPanel deckButtonPanel = Add<DeckButtonPanel>(Ui("DeckButtonPanel", points.transform));
            Set(deckButtonPanel, "button", Button("DeckButton", deckButtonPanel.transform, "ui_decks"));
            Set(deckButtonPanel, "currentDeckPoints", Text("CurrentDeckPoints", deckButtonPanel.transform));
            Set(deckButtonPanel, "targetDeckPoints", Text("TargetDeckPoints", deckButtonPanel.transform));
            KeepButtonPanel keepButtonPanel = Add<KeepButtonPanel>(Ui("KeepButtonPanel", points.transform));
            Set(keepButtonPanel, "button", Button("KeepButton", keepButtonPanel.transform, "ui_upgrade_keep"));
            PointsManager pointsManager = Add<PointsManager>(points, ("deckButtonPanel", deckButtonPanel), ("keepButtonPanel", keepButtonPanel),
                ("currentPoints", Text("CurrentPoints", points.transform)), ("targetPoints", Text("TargetPoints", points.transform)));
            Set(gameMenu, "pointsManager", pointsManager);
            Set(gameMenu, "deckButtonPanel", deckButtonPanel);

            // The hand: a card a building or extra card.
            BuildingsPanel buildingsPanel = Panel<BuildingsPanel>("BuildingsPanel", menu, true);
            Transform cards = Ui("Cards", Content(buildingsPanel)).transform;
            Set(buildingsPanel, "cardsContainer", cards.GetComponent<RectTransform>());
            Set(buildingsPanel, "buildingsDummyContainer", Ui("DraggedCards", menu).GetComponent<RectTransform>());
            Set(buildingsPanel, "defaultBuildingButton", CardPrefab<BuildingCardButton>("BuildingCard"));
            Set(buildingsPanel, "defaultExtraCardButtonButton", CardPrefab<ExtraCardButton>("ExtraCard"));
            Set(gameMenu, "buildingsPanel", buildingsPanel);

            DecksPanel decksPanel = Panel<DecksPanel>("DecksPanel", menu);
            Set(decksPanel, "decksContainer", Ui("Decks", Content(decksPanel)).GetComponent<RectTransform>());
            Set(decksPanel, "defaultDeckButton", UiPrefab<DeckButton>("DeckButton", go => { Add<Image>(go); Add<UnityEngine.UI.Button>(go); }));
            Set(gameMenu, "decksPanel", decksPanel);

            DeckProgressPanel deckProgressPanel = Panel<DeckProgressPanel>("DeckProgressPanel", menu, true);
            Set(deckProgressPanel, "deckProgresContainer", Ui("DeckProgresses", Content(deckProgressPanel)).GetComponent<RectTransform>());
            Set(deckProgressPanel, "deckProgresDummyContainer", Ui("MovingDeckProgresses", menu).GetComponent<RectTransform>());
            Set(deckProgressPanel, "deckProgressPrefab", UiPrefab<DeckProgress>("DeckProgress", go => Add<Movable>(go)));
            Set(gameMenu, "deckProgressPanel", deckProgressPanel);

            // The glossary: the merged buildings (a centre and six outer icons) and the hints.
            GlossaryPanel glossaryPanel = Panel<GlossaryPanel>("GlossaryPanel", menu);
            // Hidden in the scene file: the merged buildings read the map and the player whenever they are shown.
            Content(glossaryPanel).gameObject.SetActive(false);
            MergedBuildingsPanel mergedBuildingsPanel = Panel<MergedBuildingsPanel>("MergedBuildingsPanel", Content(glossaryPanel));
            Transform formation = Ui("Formation", Content(mergedBuildingsPanel)).transform;
            Set(mergedBuildingsPanel, "outerBuildingIcons", Enumerable.Range(0, 6).Select(i => Add<BuildingIcon>(Ui("OuterBuilding" + i, formation))).ToArray());
            GlossaryHintsPanel hintsPanel = Panel<GlossaryHintsPanel>("GlossaryHintsPanel", Content(glossaryPanel));
            Set(hintsPanel, "glossaryHints", AssetLoader.Load<GlossaryHints>("GlossaryHints.json"));
            Set(glossaryPanel, "mergedBuildingsPanel", mergedBuildingsPanel);
            Set(glossaryPanel, "hintsPanel", hintsPanel);
            Set(gameMenu, "glossaryPanel", glossaryPanel);

            // Notifications and their history.
            GameObject notifications = Ui("Notifications", menu);
            GameObject unlock = Ui("UnlockDeckAndBuildingNotification", notifications.transform);
            Transform previews = Ui("BuildingPreviews", unlock.transform).transform;
            UnlockDeckAndBuildingNotification unlockNotification = Add<UnlockDeckAndBuildingNotification>(unlock, ("unlockLoca", Label("Text", unlock.transform, "")),
                ("buildingsPreviewContainers", Enumerable.Range(0, 8).Select(i => Ui("Preview" + i, previews).transform).ToArray()),
                ("buildingsPreviewPrefab", UiPrefab<PreviewIcon>("PreviewIcon", go => Add<Image>(go))));
            UpgradeKeepNotification upgradeNotification = Add<UpgradeKeepNotification>(Ui("UpgradeKeepNotification", notifications.transform));
            NotificationHistoryPanel historyPanel = Panel<NotificationHistoryPanel>("NotificationHistoryPanel", notifications.transform);
            Set(historyPanel, "entriesContainer", Ui("Entries", Content(historyPanel)).GetComponent<RectTransform>());
            Set(historyPanel, "entryPrefab", UiPrefab<NotificationEntry>("NotificationEntry", null));
            NotificationHistory history = Add<NotificationHistory>(notifications, ("notificationHistoryPanel", historyPanel),
                ("notificationFiltersCloser", Add<NotificationFilterCloser>(Ui("FiltersCloser", notifications.transform))),
                ("unlockDeckAndBuildigNotification", unlockNotification), ("upgradeKeepNotification", upgradeNotification));
            Set(gameMenu, "notificationHistory", history);
            Set(gameMenu, "unlockDeckAndBuildigNotification", unlockNotification);
            Set(gameMenu, "upgradeKeepNotification", upgradeNotification);

            Set(gameMenu, "mapRatingPanel", MapRatingPanel(menu));

            IngameMultiplayerPanel multiplayerPanel = Panel<IngameMultiplayerPanel>("IngameMultiplayerPanel", menu);
            PlayersPointsPanel playersPoints = Panel<PlayersPointsPanel>("PlayersPointsPanel", Content(multiplayerPanel), true);
            Set(playersPoints, "pointsPrefab", UiPrefab<PlayerPoints>("PlayerPoints", null).gameObject);
            MultiplayerGameOverPanel multiplayerGameOver = Panel<MultiplayerGameOverPanel>("MultiplayerGameOverPanel", Content(multiplayerPanel));
            Set(multiplayerGameOver, "playerEntryPrefab", UiPrefab<MPPlayerRatingEntry>("PlayerRatingEntry", null));
            Set(multiplayerPanel, "playersPointsPanel", playersPoints);
            Set(multiplayerPanel, "gameOverPanel", multiplayerGameOver);
            Set(multiplayerPanel, "nextTurnButton", Button("NextTurnButton", Content(multiplayerPanel), "ui_next_turn", multiplayerPanel, nameof(IngameMultiplayerPanel.OnEndTurnButtonClicked)));
            Set(gameMenu, "ingameMultiplayerPanel", multiplayerPanel);

            CardInfoPanel infoPanel = Panel<CardInfoPanel>("CardInfoPanel", menu);
            Set(infoPanel, "influenceIconPrefab", UiPrefab<InfluenceIcon>("InfluenceIcon", null));
            Set(gameMenu, "infoPanel", infoPanel);
            TooltipPanel tooltipPanel = Panel<TooltipPanel>("TooltipPanel", menu);
            Set(tooltipPanel, "tooltipLoca", Label("Text", Content(tooltipPanel), ""));
            Set(gameMenu, "tooltipPanel", tooltipPanel);
            Set(gameMenu, "worldTooltipPanel", Panel<WorldTooltipPanel>("WorldTooltipPanel", menu));

            ObjectivePanel objectivePanel = Panel<ObjectivePanel>("ObjectivePanel", menu, true);
            foreach (string prefab in new[] { "mapRequirementPrefab", "mapObjectivePrefab", "highscoreObjectivePrefab" })
                Set(objectivePanel, prefab, UiPrefab<UiObjective>(prefab, null).gameObject);
            Set(gameMenu, "objectivePanel", objectivePanel);

            // The labels over the cells, pooled on their own containers.
            GameObject inWorldUi = Ui("InWorldUi", menu);
            Set(gameMenu, "inWorldUiPoolingSystem", Add<InWorldUiPoolingSystem>(inWorldUi, ("gameMenu", menuCanvas),
                ("pointsLabel", UiPrefab<PointsLabel>("PointsLabel", null)), ("pointsLabelAnimated", AnimatedPointsLabel()),
                ("pointsRangeLabelAnimated", UiPrefab<PointsRangeLabelAnimated>("PointsRangeLabelAnimated", null)),
                ("buildingButton", UiPrefab<BuildingButton>("BuildingButton", go => { Add<Image>(go); Add<UnityEngine.UI.Button>(go); })),
                ("pointsLabelContainer", Ui("PointsLabels", inWorldUi.transform).GetComponent<RectTransform>()),
                ("animatedPointsLabelContainer", Ui("AnimatedPointsLabels", inWorldUi.transform).GetComponent<RectTransform>()),
                ("buildingButtonContainer", Ui("BuildingButtons", inWorldUi.transform).GetComponent<RectTransform>())));

            // The pause menu with the settings, and the console.
            EscMenuPanel escMenuPanel = Panel<EscMenuPanel>("EscMenuPanel", menu);
            Transform esc = Content(escMenuPanel);
            Set(escMenuPanel, "escMenuContent", esc.GetComponent<RectTransform>());
            Set(escMenuPanel, "settingsPanel", Settings(menu));
            Set(escMenuPanel, "dialogPanel", dialogPanel);
            GameObject mapInfo = Ui("MapInfo", esc);
            Add<TextMeshProUGUI>(mapInfo);
            Set(escMenuPanel, "mapInfoText", Add<TMPInputLocalization>(mapInfo));
            Button("ContinueButton", esc, "ui_continue", escMenuPanel, nameof(EscMenuPanel.SelectContinue));
            Set(escMenuPanel, "saveButton", Button("SaveButton", esc, "ui_save", escMenuPanel, nameof(EscMenuPanel.SelectSave)));
            Set(escMenuPanel, "retryButton", Button("RetryButton", esc, "ui_retry", escMenuPanel, nameof(EscMenuPanel.SelectRetry)));
            Button("SettingsButton", esc, "ui_settings", escMenuPanel, nameof(EscMenuPanel.SelectSettings));
            Button("MainMenuButton", esc, "ui_main_menu", escMenuPanel, nameof(EscMenuPanel.SelectMainMenu));
            Set(escMenuPanel, "saveAndQuitButton", Button("SaveAndQuitButton", esc, "ui_save_and_quit", escMenuPanel, nameof(EscMenuPanel.SelectSaveQuit)));
            Button("QuitButton", esc, "ui_quit", escMenuPanel, nameof(EscMenuPanel.SelectQuit));
            Set(gameMenu, "escMenuPanel", escMenuPanel);

            ConsolePanel consolePanel = Panel<ConsolePanel>("ConsolePanel", menu);
            // The console shows and hides its own object (ConsolePanel.ToggleView); it starts hidden.
            GameObject consoleObject = Ui("Console", consolePanel.transform);
            consoleObject.SetActive(false);
            GameObject output = Ui("Output", consoleObject.transform);
            Set(consolePanel, "console", Add<Console>(consoleObject, ("inputField", Add<TMP_InputField>(Ui("Input", consoleObject.transform))),
                ("outputText", Text("Text", output.transform)), ("outputContainer", output)));
            Set(gameMenu, "consolePanel", consolePanel);

            Set(gameMenu, "challengeInfoPanel", Panel<ChallengeInfoPanel>("ChallengeInfoPanel", menu));
            Set(gameMenu, "tutorialPanel", Panel<TutorialPanel>("TutorialPanel", menu));
            return gameMenu;
        }

        /// <summary>The end-of-game panel: a rating a ranking of the map (ascending), a condition a game-over state.</summary>
        static MapRatingPanel MapRatingPanel(Transform menu)
        {
            MapRatingPanel panel = Panel<MapRatingPanel>("MapRatingPanel", menu);
            Transform content = Content(panel);
            Set(panel, "currentPointsTextfield", Text("CurrentPoints", content));
            Set(panel, "targetPointsTextfield", Text("TargetPoints", content));
            Set(panel, "bannerLoca", Label("Banner", content, ""));
            Set(panel, "descriptionLoca", Label("Description", content, ""));
            Transform progress = Ui("Progress", content).transform;
            Set(panel, "progressbarContainer", progress.GetComponent<RectTransform>());
            GameObject mapPoints = Ui("MapPoints", progress);
            Add<PointsManager>(mapPoints, ("currentPoints", Text("CurrentPoints", mapPoints.transform)), ("targetPoints", Text("TargetPoints", mapPoints.transform)));
            Set(panel, "mapPointsContainer", mapPoints.GetComponent<RectTransform>());

            var ratings = (IList)Get(panel, "mapRatings");
            Type ratingType = ratings.GetType().GetGenericArguments()[0];
            object Rating(string name, MapRanking ranking)
            {
                object rating = Activator.CreateInstance(ratingType);
                GameObject marker = Ui("Marker" + name, progress);
                Set(rating, "name", name);
                Set(rating, "mapRanking", ranking);
                Set(rating, "markerTransform", marker.GetComponent<RectTransform>());
                Set(rating, "markerImage", Add<Image>(marker));
                Add<TooltipTrigger>(marker);
                return rating;
            }
            foreach (MapRanking ranking in Enum.GetValues(typeof(MapRanking)))
                if (ranking != MapRanking.None) ratings.Add(Rating(ranking.ToString(), ranking));
            Set(panel, "defaultMapRating", Rating("Default", MapRanking.None));
            Set(panel, "multiplayerMapRating", Rating("Multiplayer", MapRanking.None));

            Set(panel, "gameOverConditions", Enum.GetValues(typeof(GameOverState)).Cast<GameOverState>().Select(s => new MapRatingPanel.GameOverCondition { name = s.ToString(), gameOverState = s }).ToArray());
            Set(panel, "nextChallengeButton", Button("NextChallengeButton", content, "ui_next_challenge"));
            return panel;
        }

        /// <summary>The label that counts a building's points up, one step of the count every 0.05 s.</summary>
        static PointsLabelAnimated AnimatedPointsLabel()
        {
            PointsLabelAnimated label = UiPrefab<PointsLabelAnimated>("PointsLabelAnimated", null);
            var steps = (Array)Get(label, "pointAnimationSettings");
            steps = Array.CreateInstance(steps.GetType().GetElementType(), 1);
            object step = Activator.CreateInstance(steps.GetType().GetElementType());
            Set(step, "pointLimit", 1000);
            Set(step, "pointsAnimationStepSec", 0.05f);
            steps.SetValue(step, 0);
            Set(label, "pointAnimationSettings", steps);
            // A frame a points quality, each shown for a second once the count ends.
            var qualities = (IList)Get(label, "qualityRects");
            foreach (PointsQuality quality in Enum.GetValues(typeof(PointsQuality)))
            {
                object rect = Activator.CreateInstance(qualities.GetType().GetGenericArguments()[0]);
                Set(rect, "quality", quality);
                Set(rect, "qualityRect", Ui(quality + "Frame", label.transform).GetComponent<RectTransform>());
                Set(rect, "despawnDelay", 1f);
                Set(rect, "pitch", 1f);
                qualities.Add(rect);
            }
            return label;
        }

        static void LeaveEmpty(Type type, params string[] fields)
        {
            foreach (string field in fields) Placeholders.leftEmpty.Add(type.GetField(field));
        }

        static TextMeshProUGUI Text(string name, Transform parent) => Add<TextMeshProUGUI>(Ui(name, parent));

        /// <summary>A UI prefab with its component T (and what make adds), the rest of its references blank.</summary>
        static T UiPrefab<T>(string name, Action<GameObject> make) where T : Component
        {
            GameObject prefab = Prefab(name, true);
            make?.Invoke(prefab);
            T component = Add<T>(prefab);
            Placeholders.FillAll(prefab);
            return component;
        }

        /// <summary>A card of the hand: a button with its picture, its name (a loca key) and its count.</summary>
        static T CardPrefab<T>(string name) where T : CardButton
        {
            return UiPrefab<T>(name, card =>
            {
                Add<Image>(card);
                UnityEngine.UI.Button button = Add<UnityEngine.UI.Button>(card);
                T cardButton = Add<T>(card, ("cardPreview", Add<Image>(Ui("Picture", card.transform))), ("cardName", Label("Name", card.transform, "")),
                    ("cardCount", Text("Count", card.transform)));
                StandIn.AddPersistentListener(button.onClick, cardButton, nameof(CardButton.SelectCard));
            });
        }
    }
}
