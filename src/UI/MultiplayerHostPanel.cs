/*
 * Drives the host side of multiplayer setup, from picking a map to opening a LAN host or a Steam
 * lobby. Initialize must run first: it sets up the lobby manager, stores the start and preset
 * callbacks, forwards seed edits and builds the preset list. LAN hosting first asks for a player
 * name, while online hosting starts at once. Both then hide the hostContent objects, show the
 * lobbyContent objects, leave any Steam lobby and stop the running session before choosing a
 * transport. SelectCancel undoes this through Reset, bringing back the host-setup view.
 */
using DG.Tweening;
using MyBox;
using Steamworks;
using System;
using TerraScape.Configs;
using TerraScape.Gameplay;
using TerraScape.Loca;
using TerraScape.Networking;
using TerraScape.Utilities;
using UnityEngine;
using UnityEngine.UI;
using Terrascape.Steamworks;
using System.Collections.Generic;
using TMPro;

namespace TerraScape.UI
{
    public class MultiplayerHostPanel : TabPanel
    {
        [SerializeField] private MapPresetPanel presetPanel;
        [SerializeField] private TMPLocalization mapLoca;
        [SerializeField] private TMPLocalization mapDescription;
        [SerializeField] private Image mapIcon;
        [SerializeField] private Toggle publicLobbyToggle;
        [SerializeField] private TMP_InputField customSeedInput;
        [SerializeField] private List<RectTransform> hostContent;
        [SerializeField] private List<RectTransform> lobbyContent;
        [SerializeField] private LobbyManager lobbyManager;
        [SerializeField] private DialogPanel dialogPanel;

        [SerializeField] private string hostLanNameHeadingLoca = "ui_multiplayer_host_lan";
        [SerializeField] private string hostLanNameTextLoca = "ui_multiplayer_name";

        private Action onStartSelected;
        /// <summary>
        /// Set by Initialize and fired from OnPresetSelected with the chosen preset's size, shape
        /// and landscape type.
        /// </summary>
        private Action<MapSize, MapShape, LandscapeType> onPresetSelected;

        /// <summary>
        /// These three lists are applied by RefeshSteamComponents: the first is shown and the
        /// second hidden while Steam is offline, and the buttons are disabled.
        /// </summary>
        [Header("Steam Oflline")]
        [SerializeField] private List<GameObject> showWhenSteamOffline = new List<GameObject>();
        [SerializeField] private List<GameObject> hideWhenSteamOffline = new List<GameObject>();
        [SerializeField] private List<Button> disableWhenSteamOffline = new List<Button>();


        private DOTweenAnimation[] animations;


        public void Initialize(Action onStartSelected, Action<TMP_InputField> onSaveSeed, Action<MapSize, MapShape, LandscapeType> onMapPresetSelected)
        {
            lobbyManager.Initialize();

            this.onStartSelected = onStartSelected;
            onPresetSelected = onMapPresetSelected;

            // Each call to Initialize adds one more listener. The typed text is ignored and the
            // whole input field is passed on, so the callback can read or rewrite it.
            customSeedInput.onEndEdit.AddListener((text) =>
            {
                onSaveSeed?.Invoke(customSeedInput);
            });

            presetPanel.CreatePresets(OnPresetSelected, false);
            animations = GetComponentsInChildren<DOTweenAnimation>(true);
        }

        public void RefeshSteamComponents()
        {
            // Counts as offline when either check fails; for example, Steam initialized but
            // IsSteamProject false still gives steamOffline = true.
            bool steamOffline = !SteamManager.Initialized || !SteamManager.IsSteamProject;

            foreach (var obj in showWhenSteamOffline)
            {
                obj.SetActive(steamOffline);
            }
            foreach (var obj in hideWhenSteamOffline)
            {
                obj.SetActive(!steamOffline);
            }
            foreach (var btn in disableWhenSteamOffline)
            {
                btn.interactable = !steamOffline;
            }
        }

        private void OnPresetSelected(Configs.Map mapConfig)
        {
            // The callback fires before the map name, description and icon are updated.
            onPresetSelected?.Invoke(mapConfig.mapSize, mapConfig.mapShape, mapConfig.landscapeType);

            mapLoca.SetLoca(mapConfig.loca);
            mapDescription.SetLoca(mapConfig.descriptionLoca);
            mapIcon.sprite = mapConfig.mapIcon;
        }

        public void SelectHostServerLAN()
        {
            // The input dialog is filled with the saved player name. Only a Positive answer saves
            // the entered name and starts the host; any other option leaves the panel as it was.
            dialogPanel.ShowDialog(DialogType.Input, hostLanNameHeadingLoca, hostLanNameTextLoca,
                (option, name) =>
                {
                    if (option == DialogOption.Positive)
                    {
                        NetworkPlayer.SetPlayerNameFromPlayerPrefs(name);
                        StartHostLAN();
                    }
                }, true, NetworkPlayer.GetPlayerNameFromPlayerPrefs());
        }

        private void StartHostLAN()
        {
            Debug.Log("START HOST LAN...");

            // Swaps the setup controls for the lobby view; Reset does the reverse.
            foreach (var item in hostContent)
            {
                item.gameObject.SetActive(false);
            }
            foreach (var item in lobbyContent)
            {
                item.gameObject.SetActive(true);
            }

            RebuildLayout();

            // A Steam lobby is left only when Steam is usable. The network manager is stopped in
            // either case before the transport flag changes.
            if (SteamManager.Initialized && SteamManager.IsSteamProject)
            {
                SteamLobby._steamLobby.LeaveLobby();
            }
            NetworkManager._networkManager.Stop();
            // The flag is cleared between Stop and StartHost, so the new host runs on the
            // non-Steam transport.
            NetworkManager._networkManager.UseSteamworksTransport = false;
            NetworkManager._networkManager.StartHost();
        }

        public void SelectHostServerOnline()
        {
            StartHostOnline();
        }

        /// <summary>
        /// Unlike StartHostLAN, this never calls StartHost itself. With Steam offline, the view
        /// still switches to the lobby and the session is stopped, but no lobby is created.
        /// </summary>
        private void StartHostOnline()
        {
            Debug.Log("START HOST ONLINE...");

            foreach (var item in hostContent)
            {
                item.gameObject.SetActive(false);
            }
            foreach (var item in lobbyContent)
            {
                item.gameObject.SetActive(true);
            }

            RebuildLayout();

            if (SteamManager.Initialized && SteamManager.IsSteamProject)
            {
                SteamLobby._steamLobby.LeaveLobby();
            }
            NetworkManager._networkManager.Stop();
            NetworkManager._networkManager.UseSteamworksTransport = true;


            if (SteamManager.Initialized && SteamManager.IsSteamProject)
            {
                // Passes the inverse of the public toggle, so a toggle left off gives true.
                SteamLobby._steamLobby.HostLobby(!publicLobbyToggle.isOn);
            }
        }

        public void SelectCreateRandomSeed()
        {
            string seed = Helper.GenerateRandomSeed();
            customSeedInput.text = seed;
        }
        public void SelectStartGame()
        {
            onStartSelected?.Invoke();
        }

        /// <summary>
        /// Order: deactivate content, leave any Steam lobby, restore the setup view and clear
        /// inputs, then stop networking.
        /// </summary>
        public void SelectCancel()
        {
            ActivateContent(false);

            if (SteamManager.Initialized && SteamManager.IsSteamProject)
            {
                SteamLobby._steamLobby.LeaveLobby();
            }
            Reset();
            NetworkManager._networkManager.Stop();
        }

        /// <summary>
        /// Returns the panel to its setup state: public toggle off, seed empty, dialog hidden, host
        /// controls shown and lobby controls hidden.
        /// </summary>
        private void Reset()
        {
            publicLobbyToggle.isOn = false;
            customSeedInput.text = "";

            dialogPanel.SetContentActive(false);
            foreach (var item in hostContent)
            {
                item.gameObject.SetActive(true);
            }
            foreach (var item in lobbyContent)
            {
                item.gameObject.SetActive(false);
            }
        }
    }
}
