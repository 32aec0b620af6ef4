using System;
using System.Linq;
using kcp2k;
using Mirror;
using Mirror.FizzySteam;
using Terrascape.Steamworks;
using TerraScape.Configs;
using TerraScape.Gameplay;
using TerraScape.Loca;
using TerraScape.Networking;
using TerraScape.Objectives;
using TerraScape.Settings;
using Steamworks.Functions;
using TerraScape.TickSystem;
using TerraScape.UI;
using TerraScape.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;
using static Host.Build;
using NetworkManager = TerraScape.Networking.NetworkManager;

namespace Host
{
    /// <summary>The scene builders, registered under the names SceneLoader gives the scenes.</summary>
    public static partial class Scenes
    {
        /// <summary>The configuration assets, loaded once per engine start.</summary>
        public static Configurations configs;
        public static GameSettings gameSettings;
        public static Challenges challenges;
        public static GraphicQualities graphicQualities;
        public static UnityEngine.Audio.AudioMixer audioMixer;
        /// <summary>The game's input actions asset: one per run, as a project asset outlives the scenes (with its rebinds).</summary>
        public static InputActionAsset inputActions;

        public static void Register()
        {
            configs = AssetLoader.Load<Configurations>("Configurations.json");
            gameSettings = AssetLoader.Load<GameSettings>("GameSettings.json");
            challenges = AssetLoader.LoadChallenges();
            graphicQualities = AssetLoader.Load<GraphicQualities>("GraphicQualities.json");
            inputActions = new InputActions().asset;
            audioMixer = StandIn.NewAudioMixer("Mixer", new[] { "masterVolume", "musicVolume", "sfxVolume", "uiVolume" }, "Master", "Master/Music", "Master/SFX", "Master/UI");
            GamePrefabs.Assign(configs);
            // The project's script execution order: the game manager before the others, so that on quitting it saves while
            // the network manager still holds the players.
            StandIn.SetExecutionOrder(typeof(GameManager), -100);
            StandIn.RegisterScene(SceneLoader.GetSceneName(SceneLoader.Scene.MainMenuScene), MainMenuScene);
            StandIn.RegisterScene(SceneLoader.GetSceneName(SceneLoader.Scene.GameScene), GameScene);
            StandIn.RegisterScene(MapEditorScene, MapEditor);
            StandIn.RegisterScene(MapEditorWfcScene, MapEditorWfc);
        }

        /// <summary>A text with its localization key, as the panels' labels are.</summary>
        public static TMPLocalization Label(string name, Transform parent, string locaId)
        {
            GameObject go = Ui(name, parent);
            Add<TextMeshProUGUI>(go);
            return Add<TMPLocalization>(go, ("locaId", locaId));
        }

        /// <summary>A button with a label; the click calls method on target, as a listener set in the inspector does.</summary>
        public static Button Button(string name, Transform parent, string locaId, UnityEngine.Object target = null, string method = null, object argument = null)
        {
            GameObject go = Ui(name, parent);
            Add<Image>(go);
            Button button = Add<Button>(go);
            if (locaId != null) Label("Label", go.transform, locaId);
            if (target != null)
            {
                if (argument == null) StandIn.AddPersistentListener(button.onClick, target, method);
                else StandIn.AddPersistentListener(button.onClick, target, method, argument);
            }
            return button;
        }

        /// <summary>A panel component on its own object, with its content under it; a closed panel's content wakes with
        /// the scene and is hidden by the panel's Start, as the panels are set up.</summary>
        public static T Panel<T>(string name, Transform parent, bool contentActive = false) where T : Panel
        {
            GameObject go = Ui(name, parent);
            RectTransform content = Ui("Content", go.transform).GetComponent<RectTransform>();
            return Add<T>(go, ("content", content), ("deactivateContentAtStart", !contentActive));
        }

        public static Transform Content(Panel panel) => ((RectTransform)Get(panel, "content")).transform;

        /// <summary>What both scenes hold: the game manager and its assets, the overlay, dialogs, localization, graphics,
        /// camera, event system, ticks, objectives, Steam and the network manager.</summary>
        static Transform Common(out DialogPanel dialogPanel, out OverlayPanel overlayPanel)
        {
            // The Localizer starts before the game manager, so the saved language is read before the panels that the
            // manager's start fills (the settings' language dropdown) look at it.
            Add<Localizer>(Go("Localizer"));
            Add<GameManager>(Go("GameManager"), ("configs", configs), ("gameSettings", gameSettings), ("challenges", challenges),
                ("loadingScreen", LoadingScreenPrefab()), ("createSeparateAutosave", true));
            Add<GraphicSettings>(Go("GraphicSettings"), ("qualitySettings", graphicQualities));
            Add<TimeTickSystem>(Go("TimeTickSystem"));
            // The sound sources: the world and ambient sounds on the mixer's SFX group, menu, UI and points sounds on its UI group.
            Add<TerraScape.Audio.AudioSystem>(Go("AudioSystem"), ("channelSettings", new System.Collections.Generic.List<TerraScape.Audio.AudioSystem.ChannelSetting>(
                ((TerraScape.Audio.AudioChannel[])Enum.GetValues(typeof(TerraScape.Audio.AudioChannel))).Select(c => new TerraScape.Audio.AudioSystem.ChannelSetting { channel = c,
                    mixerGroup = audioMixer.FindMatchingGroups(c <= TerraScape.Audio.AudioChannel.AmbientIndoorOneShot ? "Master/SFX" : "Master/UI")[0] }))));
            Add<GlobalObjectiveManager>(Go("GlobalObjectiveManager"));

            GameObject steam = Go("Steam");
            Add<SteamManager>(steam);
            Add<SteamLobby>(steam);
            Add<SteamOverlay>(steam);
            Add<SteamAchievementManager>(steam);
            Add<SteamLanguage>(steam);
            Add<SteamFunctionsManager>(steam);

            GameObject cameraObject = Go("Main Camera");
            cameraObject.tag = "MainCamera";
            Add<Camera>(cameraObject);

            GameObject eventSystem = Go("EventSystem");
            Add<EventSystem>(eventSystem);
            Add<InputSystemUIInputModule>(eventSystem);

            NetworkManagerObject(Go("NetworkManager"));

            GameObject canvas = Go("Canvas", null, true);
            Add<Canvas>(canvas);
            overlayPanel = Add<OverlayPanel>(Ui("OverlayPanel", canvas.transform));
            Set(overlayPanel, "fadeInImage", Add<Image>(Ui("FadeIn", overlayPanel.transform)));
            Set(overlayPanel, "fadeOutImage", Add<Image>(Ui("FadeOut", overlayPanel.transform)));

            dialogPanel = Panel<DialogPanel>("DialogPanel", canvas.transform);
            Transform dialog = Content(dialogPanel);
            Set(dialogPanel, "heading", Label("Heading", dialog, ""));
            Set(dialogPanel, "text", Label("Text", dialog, ""));
            GameObject input = Ui("Input", dialog);
            Set(dialogPanel, "inputContainer", input.transform);
            Set(dialogPanel, "inputField", Add<TMP_InputField>(Ui("InputField", input.transform)));
            foreach (string option in new[] { "negative", "positive", "okay" })
            {
                Button button = Button(option + "Button", dialog, null);
                Set(dialogPanel, option == "okay" ? "okButton" : option + "Button", button);
                Set(dialogPanel, option, Label("Label", button.transform, ""));
            }
            return canvas.transform;
        }

        /// <summary>The game's network manager with both transports on its object and the player prefab.</summary>
        public static NetworkManager NetworkManagerObject(GameObject go)
        {
            KcpTransport kcp = Add<KcpTransport>(go);
            FizzySteamworks fizzy = Add<FizzySteamworks>(go);
            GameObject player = Prefab("NetworkPlayer");
            Add<NetworkIdentity>(player);
            Add<NetworkPlayer>(player);
            NetworkManager manager = Add<NetworkManager>(go, ("steamworksTransport", fizzy), ("defaultTransport", kcp));
            manager.playerPrefab = player;
            manager.maxConnections = 4;
            return manager;
        }

        static LoadingScreen LoadingScreenPrefab()
        {
            GameObject go = Prefab("LoadingScreen", true);
            Add<Canvas>(go);
            var screen = Add<LoadingScreen>(go, ("progressLoca", Label("Progress", go.transform, "")), ("descriptionLoca", Label("Description", go.transform, "")),
                ("background", Add<Image>(Ui("Background", go.transform))));
            Placeholders.FillAll(go);
            return screen;
        }
    }
}
