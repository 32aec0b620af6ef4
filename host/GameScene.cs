using System;
using System.Collections;
using System.Linq;
using Mirror;
using TerraScape.Animations;
using TerraScape.Audio;
using TerraScape.Configs;
using TerraScape.Gameplay;
using TerraScape.HintSystem;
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
            Add<UnityEngine.InputSystem.PlayerInput>(input, ("m_Actions", inputActions));
            Add<TerraScape.Gameplay.PlayerInput>(input, ("hexMapcamera", UnityEngine.Object.FindObjectOfType<HexMapCamera>(true)));

            // A pool a building prefab (one made ahead, up to ten kept), so a destroyed building is handed out again; the
            // optimizer on, combining the props per cell (trees, biome props), the border cliffs and the transitions.
            GameObject pool = Go("ObjectPool");
            Add<ObjectPool>(pool, ("objectPoolConfigs", configs.buildings.GetAllBuildings().SelectMany(b => b.WeightedPrefabs)
                .Select(p => new ObjectPoolConfig(p.prefab, new Vector2Int(1, 10))).ToList()));
            Add<Batcher>(pool);
            OptimizationGroup Group(OptimizationGroup group)
            {
                group.IsActive = true;
                return group;
            }
            Add<GameOptimizer>(pool, ("optimize", true), ("optimizationGroupHexcells", new System.Collections.Generic.List<OptimizationGroupHexcell> {
                    (OptimizationGroupHexcell)Group(new OptimizationGroupHexcell(OptimizationGroupType.Tree)), (OptimizationGroupHexcell)Group(new OptimizationGroupHexcell(OptimizationGroupType.AllProps)) }),
                ("optimizationGroupBorderCliffs", Group(new OptimizationGroupBorderCliff(OptimizationGroupType.BorderCliff))),
                ("optimizationGroupTransitions", Group(new OptimizationGroupTransitions(OptimizationGroupType.Transitions))));

            // The ambient layers by the camera's height (close below 100, medium below 200, far above), the features on
            // the layers they sound on, the sampled cells hit on the terrain.
            GameObject ambient = Go("AmbientAudioSystem");
            AmbientLayer Layer(AmbientLayerType type, int height, int sampleRange)
            {
                var layer = new AmbientLayer();
                Set(layer, "name", type.ToString());
                Set(layer, "ambientLayerType", type);
                Set(layer, "heightThreshhold", height);
                Set(layer, "audioclip", AudioClip.Create("Ambient" + type, 44100 * 10, 1, 44100, false));
                Set(layer, "sampleRange", sampleRange);
                return layer;
            }
            Add<AmbientAudioSystem>(ambient, ("layerMask", (LayerMask)(1 << LayerMask.NameToLayer(LayerSettings.terrainLayerName))),
                ("ambientLayers", new[] { Layer(AmbientLayerType.Close, 100, 2), Layer(AmbientLayerType.Medium, 200, 3), Layer(AmbientLayerType.Far, 100000, 4) }));
            foreach (Type feature in new[] { typeof(AmbientFeatureBiomes), typeof(AmbientFeatureBuildings), typeof(AmbientFeatureRiver),
                typeof(AmbientFeatureTransitions), typeof(AmbientFeatureWaterfall), typeof(AmbientFeatureAnimals) })
                Set(Go(feature.Name, ambient.transform).AddComponent(feature), "ambientLayerTypes", new System.Collections.Generic.List<AmbientLayerType> { AmbientLayerType.Close });
            foreach (AmbientFeature feature in new AmbientFeature[] { ambient.GetComponentInChildren<AmbientFeatureBiomes>(true), ambient.GetComponentInChildren<AmbientFeatureRiver>(true) })
                Set(feature, "ambientLayerTypes", new System.Collections.Generic.List<AmbientLayerType> { AmbientLayerType.Close, AmbientLayerType.Medium });

            // The sun turns a degree a second.
            GameObject sun = Go("Sun");
            Add<SunMovement>(sun, ("sunMovement", true));

            GameMenu gameMenu = GameMenuObject(canvas, dialogPanel, overlayPanel);
            Add<WorldTooltipSystem>(Go("WorldTooltipSystem"), ("worldTooltipPanel", Get(gameMenu, "worldTooltipPanel")));
            Set(gameMenu, "worldTooltipSystem", UnityEngine.Object.FindObjectOfType<WorldTooltipSystem>(true));

            // The tutorial hint: once a building other than the keep is on the hand, the tutorial panel tells how buildings score.
            GameObject hint = Go("TutorialHint");
            Add<TutorialHint>(hint, ("uniqueID", "hint_points"), ("tutorialPanel", Get(gameMenu, "tutorialPanel")));
            Add<AnyBuildingOnHandHintCondition>(hint);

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
            // A ghost cell's own collider (the terrain mesh leaves it out): a flat hexagon on the terrain layer.
            collider.layer = LayerMask.NameToLayer(LayerSettings.terrainLayerName);
            Add<MeshCollider>(collider).sharedMesh = new Mesh { name = "HexCollider",
                vertices = new[] { Vector3.zero }.Concat(Enumerable.Range(0, 6).Select(d => HexMetrics.GetFirstCorner((HexDirection)d))).ToArray(),
                triangles = Enumerable.Range(0, 6).SelectMany(d => new[] { 0, d + 1, (d + 1) % 6 + 1 }).ToArray() };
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
                ("chunkPrefab", chunk.GetComponent<HexGridChunk>()), ("hexMapEditor", editor),
                ("spawnCliffAssets", true), ("spawnBorder", true));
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
            Set(deckButtonPanel, "button", Button("DeckButton", deckButtonPanel.transform, "ui_decks", deckButtonPanel, nameof(DeckButtonPanel.SelectButton)));
            Set(deckButtonPanel, "currentDeckPoints", Text("CurrentDeckPoints", deckButtonPanel.transform));
            Set(deckButtonPanel, "targetDeckPoints", Text("TargetDeckPoints", deckButtonPanel.transform));
            KeepButtonPanel keepButtonPanel = Add<KeepButtonPanel>(Ui("KeepButtonPanel", points.transform));
            Set(keepButtonPanel, "button", Button("KeepButton", keepButtonPanel.transform, "ui_upgrade_keep", keepButtonPanel, nameof(KeepButtonPanel.SelectButton)));
            Transform focus = Ui("Focus", keepButtonPanel.transform).transform;
            Set(keepButtonPanel, "focusContainer", focus.GetComponent<RectTransform>());
            Button("FocusButton", focus, "ui_focus_keep", keepButtonPanel, nameof(KeepButtonPanel.SelectFocus));
            // Hidden in the scene file: the focus shows once a keep stands (KeepButtonPanel.SetCount).
            focus.gameObject.SetActive(false);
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
            // A deck card: its click picks the deck (DeckButton.SelectDeck), as the prefab's listener does; it flips in.
            Set(decksPanel, "defaultDeckButton", UiPrefab<DeckButton>("DeckButton", go =>
            {
                Add<Image>(go);
                UnityEngine.UI.Button button = Add<UnityEngine.UI.Button>(go);
                DeckButton deckButton = Add<DeckButton>(go, ("button", button), ("deckName", Label("Name", go.transform, "")),
                    ("playAnimation", true), ("flipAnimation", Add<TerraScape.Animations.FlipAnimation>(go)), ("showCardInfo", true));
                StandIn.AddPersistentListener(button.onClick, deckButton, nameof(DeckButton.SelectDeck));
            }));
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
            // Its heading, each tab's list of buttons (a tab bar) beside the text the chosen button shows, and the two tabs.
            Set(glossaryPanel, "glossaryHeading", Label("Heading", Content(glossaryPanel), ""));
            Set(mergedBuildingsPanel, "headingLocaId", "ui_glossary_hint_merged_buildings");
            Set(mergedBuildingsPanel, "pointsRewardLocaId", "ui_merged_building_reward_points");
            Set(mergedBuildingsPanel, "buildingNameLoca", Label("Name", Content(mergedBuildingsPanel), ""));
            Set(mergedBuildingsPanel, "mergedBuildingListContainer", GlossaryList(Content(mergedBuildingsPanel)));
            GameObject listButtonPrefab = Prefab("ListButton", true);
            Add<Image>(listButtonPrefab);
            Add<UnityEngine.UI.Button>(listButtonPrefab);
            Add<TabButton>(listButtonPrefab);
            LocaTextButton listButton = Add<LocaTextButton>(listButtonPrefab, ("loca", Label("Label", listButtonPrefab.transform, "")));
            Set(mergedBuildingsPanel, "mergedBuildingButtonPrefab", listButton);
            Set(hintsPanel, "hintButtonPrefab", listButton);
            Set(hintsPanel, "hintListContainer", GlossaryList(Content(hintsPanel)));
            Set(hintsPanel, "hintTitleLoca", Label("Title", Content(hintsPanel), ""));
            Set(hintsPanel, "hintTextLoca", Label("Text", Content(hintsPanel), ""));
            TabButton mergedTab = Add<TabButton>(Button("MergedBuildingsButton", Content(glossaryPanel), "ui_glossary_hint_merged_buildings").gameObject, ("tabPanel", mergedBuildingsPanel));
            TabButton hintsTab = Add<TabButton>(Button("HintsButton", Content(glossaryPanel), "ui_glossray_hints").gameObject, ("tabPanel", hintsPanel));
            Add<TabBar>(Content(glossaryPanel).gameObject, ("tabButtons", new System.Collections.Generic.List<TabButton> { mergedTab, hintsTab }));
            // The menu bar's glossary button opens and closes it (a tab of its own bar, showing no tab panel).
            LeaveEmpty(typeof(TabButton), "tabPanel");
            TabButton glossaryTab = Add<TabButton>(Button("GlossaryButton", menu, "ui_glossary").gameObject, ("additionalPanel", glossaryPanel));
            Add<TabBar>(glossaryTab.gameObject, ("tabButtons", new System.Collections.Generic.List<TabButton> { glossaryTab }), ("autoActivateFirst", false), ("togglePanels", true));

            // Notifications and their history.
            NotificationHistory history = InfoPanels.Notifications(menu);
            Set(gameMenu, "notificationHistory", history);
            Set(gameMenu, "unlockDeckAndBuildigNotification", Get(history, "unlockDeckAndBuildigNotification"));
            Set(gameMenu, "upgradeKeepNotification", Get(history, "upgradeKeepNotification"));

            Set(gameMenu, "mapRatingPanel", MapRatingPanel(menu, pointsManager));

            IngameMultiplayerPanel multiplayerPanel = Panel<IngameMultiplayerPanel>("IngameMultiplayerPanel", menu);
            PlayersPointsPanel playersPoints = Panel<PlayersPointsPanel>("PlayersPointsPanel", Content(multiplayerPanel), true);
            Set(playersPoints, "pointsPrefab", UiPrefab<PlayerPoints>("PlayerPoints", null).gameObject);
            MultiplayerGameOverPanel multiplayerGameOver = Panel<MultiplayerGameOverPanel>("MultiplayerGameOverPanel", Content(multiplayerPanel));
            Set(multiplayerGameOver, "playerEntryPrefab", UiPrefab<MPPlayerRatingEntry>("PlayerRatingEntry", null));
            Set(multiplayerPanel, "playersPointsPanel", playersPoints);
            Set(multiplayerPanel, "gameOverPanel", multiplayerGameOver);
            Set(multiplayerPanel, "nextTurnButton", Button("NextTurnButton", Content(multiplayerPanel), "ui_next_turn", multiplayerPanel, nameof(IngameMultiplayerPanel.OnEndTurnButtonClicked)));
            // The turn overlays: the own turn, or another player's turn.
            Set(multiplayerPanel, "ownTurnOverlay", Label("OwnTurnOverlay", Content(multiplayerPanel), "ui_multiplayer_own_turn").GetComponent<RectTransform>());
            Set(multiplayerPanel, "otherPlayersTurnOverlay", Label("OtherPlayersTurnOverlay", Content(multiplayerPanel), "ui_multiplayer_others_turn").GetComponent<RectTransform>());
            Set(gameMenu, "ingameMultiplayerPanel", multiplayerPanel);

            CardInfoPanel infoPanel = Panel<CardInfoPanel>("CardInfoPanel", menu);
            Set(infoPanel, "influenceIconPrefab", UiPrefab<InfluenceIcon>("InfluenceIcon", null));
            Set(gameMenu, "infoPanel", infoPanel);
            TooltipPanel tooltipPanel = Panel<TooltipPanel>("TooltipPanel", menu);
            Set(tooltipPanel, "tooltipLoca", Label("Text", Content(tooltipPanel), ""));
            Set(gameMenu, "tooltipPanel", tooltipPanel);
            Set(gameMenu, "worldTooltipPanel", InfoPanels.WorldTooltipPanel(menu));

            ObjectivePanel objectivePanel = Panel<ObjectivePanel>("ObjectivePanel", menu, true);
            foreach (string prefab in new[] { "mapRequirementPrefab", "mapObjectivePrefab", "highscoreObjectivePrefab" })
                Set(objectivePanel, prefab, ObjectivePrefabs.UiObjectivePrefab(prefab));
            Set(gameMenu, "objectivePanel", objectivePanel);

            // The labels over the cells, pooled on their own containers.
            GameObject inWorldUi = Ui("InWorldUi", menu);
            Set(gameMenu, "inWorldUiPoolingSystem", Add<InWorldUiPoolingSystem>(inWorldUi, ("gameMenu", menuCanvas),
                ("pointsLabel", UiPrefab<PointsLabel>("PointsLabel", PointsLabelRows<PointsLabel>)), ("pointsLabelAnimated", AnimatedPointsLabel()),
                ("pointsRangeLabelAnimated", UiPrefab<PointsRangeLabelAnimated>("PointsRangeLabelAnimated", PointsLabelRows<PointsRangeLabelAnimated>)),
                ("buildingButton", UiPrefab<BuildingButton>("BuildingButton", go =>
                {
                    // The button over the keep: its click is the upgrade (BuildingButton.Start listens to its own button).
                    Add<Image>(go);
                    Transform text = Ui("TextContainer", go.transform).transform;
                    Add<BuildingButton>(go, ("button", Add<UnityEngine.UI.Button>(go)), ("textContainer", text), ("locaText", Label("Text", text, "")));
                })),
                ("pointsLabelContainer", Ui("PointsLabels", inWorldUi.transform).GetComponent<RectTransform>()),
                ("animatedPointsLabelContainer", Ui("AnimatedPointsLabels", inWorldUi.transform).GetComponent<RectTransform>()),
                ("buildingButtonContainer", Ui("BuildingButtons", inWorldUi.transform).GetComponent<RectTransform>())));

            // The pause menu with the settings, and the console.
            EscMenuPanel escMenuPanel = Panel<EscMenuPanel>("EscMenuPanel", menu);
            Transform esc = Content(escMenuPanel);
            Set(escMenuPanel, "escMenuContent", esc.GetComponent<RectTransform>());
            Set(escMenuPanel, "settingsPanel", Settings(menu));
            Set(escMenuPanel, "dialogPanel", dialogPanel);
            // The map's shape, size and seed, in a read-only field a player can copy the seed from.
            GameObject mapInfo = Ui("MapInfo", esc);
            Add<TMP_InputField>(mapInfo, ("m_TextComponent", Add<TextMeshProUGUI>(Ui("Text", mapInfo.transform))), ("m_ReadOnly", true));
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
            // The tutorial panel: the hint's heading and text, and its button that hides it again.
            TutorialPanel tutorialPanel = Panel<TutorialPanel>("TutorialPanel", menu);
            Label("Heading", Content(tutorialPanel), "ui_glossary_hint_points");
            Label("Text", Content(tutorialPanel), "ui_glossary_hint_points_text");
            Button("OkButton", Content(tutorialPanel), "ui_ok", tutorialPanel, nameof(TutorialPanel.ShowTutorial), false);
            Set(gameMenu, "tutorialPanel", tutorialPanel);
            return gameMenu;
        }

        /// <summary>The end-of-game panel: a rating a ranking of the map (ascending), a condition a game-over state with its
        /// buttons, the statistics; it follows the points of the points panel (its map points container).</summary>
        static MapRatingPanel MapRatingPanel(Transform menu, PointsManager pointsManager)
        {
            MapRatingPanel panel = Panel<MapRatingPanel>("MapRatingPanel", menu);
            Transform content = Content(panel);
            // Its fade-in: the panel takes no open or close request while it runs.
            Add<CanvasGroup>(content.gameObject);
            Set(panel, "dOTweenAnimations", new System.Collections.Generic.List<DG.Tweening.DOTweenAnimation> { Add<DG.Tweening.DOTweenAnimation>(content.gameObject,
                ("animationType", DG.Tweening.Core.DOTweenAnimationType.Fade), ("endValueFloat", 1f), ("duration", 0.5f), ("autoPlay", false)) });
            Set(panel, "currentPointsTextfield", Text("CurrentPoints", content));
            Set(panel, "targetPointsTextfield", Text("TargetPoints", content));
            TMPLocalization banner = Label("Banner", content, "");
            Set(panel, "bannerLoca", banner);
            Set(panel, "bannerTextfield", banner.GetComponent<TextMeshProUGUI>());
            Set(panel, "descriptionLoca", Label("Description", content, ""));
            Transform progress = Ui("Progress", content).transform;
            Set(panel, "progressbarContainer", progress.GetComponent<RectTransform>());
            Set(panel, "mapPointsContainer", pointsManager.GetComponent<RectTransform>());

            var ratings = (IList)Get(panel, "mapRatings");
            Type ratingType = ratings.GetType().GetGenericArguments()[0];
            object Rating(string name, MapRanking ranking)
            {
                object rating = Activator.CreateInstance(ratingType);
                GameObject marker = Ui("Marker" + name, progress);
                Set(rating, "name", name);
                Set(rating, "mapRanking", ranking);
                Set(rating, "bannerLocaId", ranking.ToLocaId());
                Set(rating, "ratingShownInMode", TerraScape.UI.MapRatingPanel.ActiveInGameMode.All);
                Set(rating, "markerTransform", marker.GetComponent<RectTransform>());
                Set(rating, "markerImage", Add<Image>(marker));
                Add<TooltipTrigger>(marker);
                return rating;
            }
            foreach (MapRanking ranking in Enum.GetValues(typeof(MapRanking)))
                if (ranking != MapRanking.None) ratings.Add(Rating(ranking.ToString(), ranking));
            Set(panel, "defaultMapRating", Rating("Default", MapRanking.None));
            // A match has no tiers but the gold one, which a win shows.
            Set(panel, "multiplayerMapRating", Rating("Multiplayer", MapRanking.ranking3Star));

            // The game-over buttons; a condition shows those its state allows (a won game that goes on can be continued).
            GameObject continueButton = Button("ContinueButton", content, "ui_continue", panel, nameof(TerraScape.UI.MapRatingPanel.Continue)).gameObject;
            GameObject retryButton = Button("RetryButton", content, "ui_retry", panel, nameof(TerraScape.UI.MapRatingPanel.Retry)).gameObject;
            GameObject mainMenuButton = Button("MainMenuButton", content, "ui_main_menu", panel, nameof(TerraScape.UI.MapRatingPanel.MainMenu)).gameObject;
            UnityEngine.UI.Button nextChallengeButton = Button("NextChallengeButton", content, "ui_next_challenge", panel, nameof(TerraScape.UI.MapRatingPanel.NextChallenge));
            Set(panel, "nextChallengeButton", nextChallengeButton);
            Set(panel, "allGameOverButtons", new System.Collections.Generic.List<GameObject> { continueButton, retryButton, mainMenuButton, nextChallengeButton.gameObject });
            Set(panel, "gameOverConditions", Enum.GetValues(typeof(GameOverState)).Cast<GameOverState>().Select(s => new MapRatingPanel.GameOverCondition
            {
                name = s.ToString(), gameOverState = s, locaID = s.ToLocaId(),
                activatedElements = s == GameOverState.running ? new System.Collections.Generic.List<GameObject>()
                    : s == GameOverState.SPWon || s == GameOverState.ChallengeWon || s == GameOverState.MPWon
                    ? new System.Collections.Generic.List<GameObject> { continueButton, retryButton, mainMenuButton }
                    : new System.Collections.Generic.List<GameObject> { retryButton, mainMenuButton }
            }).ToArray());

            // The statistics, shown and hidden whole by their toggle.
            Button("StatisticsButton", content, "ui_statistics", panel, nameof(TerraScape.UI.MapRatingPanel.ToggleStatistics));
            GameObject statistics = Ui("Statistics", content);
            statistics.SetActive(false);
            Set(panel, "statisticsPanel", statistics);
            Set(panel, "statisticsMode", TerraScape.UI.MapRatingPanel.StatisticsMode.ToggleFull);
            Set(panel, "statisticsContainers", new System.Collections.Generic.List<MapRatingPanel.StatisticsContainer> { new MapRatingPanel.StatisticsContainer
            {
                isMainContent = true, container = Ui("Stats", statistics.transform).GetComponent<RectTransform>(), styleTags = new LocaTagStyle[0],
                entryPrefab = UiPrefab<StatisticEntry>("StatisticEntry", go => Add<StatisticEntry>(go, ("nameLoca", Label("Name", go.transform, "")), ("valueText", Text("Value", go.transform)))).gameObject,
                gameStats = new System.Collections.Generic.List<TerraScape.UI.MapRatingPanel.StatisticsContainer.GameStatType> { TerraScape.UI.MapRatingPanel.StatisticsContainer.GameStatType.GameDuration,
                    TerraScape.UI.MapRatingPanel.StatisticsContainer.GameStatType.BuildingCount, TerraScape.UI.MapRatingPanel.StatisticsContainer.GameStatType.MostPointsBuilding,
                    TerraScape.UI.MapRatingPanel.StatisticsContainer.GameStatType.AreaCoverage }
            } });
            return panel;
        }

        /// <summary>The label that counts a building's points up, one step of the count every 0.05 s.</summary>
        static PointsLabelAnimated AnimatedPointsLabel()
        {
            // The count inside its total part; once the count has ended the label goes back to the pool.
            PointsLabelAnimated label = UiPrefab<PointsLabelAnimated>("PointsLabelAnimated", go =>
            {
                PointsLabelAnimated animated = Add<PointsLabelAnimated>(go);
                Transform total = Ui("pointsTotal", go.transform).transform;
                Set(animated, "pointsTotal", total.GetComponent<RectTransform>());
                Set(animated, "pointsTotalText", Text("pointsTotalText", total));
                Set(animated, "mergedBuildingPointsText", Text("mergedBuildingPointsText", total));
                animated.onPointsAnimationFinished = new UnityEngine.Events.UnityEvent();
                StandIn.AddPersistentListener(animated.onPointsAnimationFinished, animated, nameof(PointsLabelAnimated.HidePooledObject));
            });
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

        /// <summary>
        /// The rows of a points label: each text and picture inside its row, the rows inside the total or the range part,
        /// so hiding a row or a part hides what it shows.
        /// </summary>
        static void PointsLabelRows<T>(GameObject label) where T : PooledUiElement
        {
            T points = Add<T>(label);
            void Row(Transform parent, string rect, string text, string image)
            {
                Transform row = Ui(rect, parent).transform;
                Set(points, rect, row.GetComponent<RectTransform>());
                Set(points, text, Text(text, row));
                Set(points, image, Add<Image>(Ui(image, row)));
            }
            Transform range = Ui("pointsRange", label.transform).transform;
            Set(points, "pointsRange", range.GetComponent<RectTransform>());
            foreach (string part in new[] { "feature", "blocker", "building", "mergedBuilding" })
                Row(range, part + "Rect", "pointsRange" + char.ToUpper(part[0]) + part.Substring(1) + "Text", part + "Image");
            if (points is PointsRangeLabelAnimated)
            {
                // Its rows rise and fade once the count reaches them, then it goes back to the pool.
                Add<CanvasGroup>(label);
                DG.Tweening.DOTweenAnimation fade = Add<DG.Tweening.DOTweenAnimation>(label, ("animationType", DG.Tweening.Core.DOTweenAnimationType.Fade),
                    ("endValueFloat", 0f), ("duration", 1f), ("autoPlay", false), ("autoKill", false));
                StandIn.AddPersistentListener(fade.onComplete, points, nameof(PointsRangeLabelAnimated.HidePooledObject));
                Set(points, "animationTrigger", Add<DoTweenAnimationTrigger>(label, ("animations", new System.Collections.Generic.List<DG.Tweening.DOTweenAnimation> { fade })));
            }
            if (points is PointsLabel)
            {
                Transform total = Ui("pointsTotal", label.transform).transform;
                Set(points, "pointsTotal", total.GetComponent<RectTransform>());
                Set(points, "pointsTotalText", Text("pointsTotalText", total));
                Row(total, "biomeRect", "pointsBiomeText", "biomeImage");
            }
        }

        static void LeaveEmpty(Type type, params string[] fields)
        {
            foreach (string field in fields) Placeholders.leftEmpty.Add(type.GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic));
        }

        /// <summary>A glossary tab's list: its buttons (a button with its label, made from the tab's button prefab) are tabs of its tab bar.</summary>
        static RectTransform GlossaryList(Transform tab)
        {
            GameObject list = Ui("List", tab);
            Add<TabBar>(list, ("tabButtons", new System.Collections.Generic.List<TabButton>()), ("autoActivateFirst", false));
            return list.GetComponent<RectTransform>();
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
