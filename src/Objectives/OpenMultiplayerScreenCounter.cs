/*
 * Objective counter that counts how often the main menu's multiplayer panel is opened. It can be
 * created only while the main menu scene is active.
 */
using System;
using TerraScape.Gameplay;
using TerraScape.TickSystem;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace TerraScape.Objectives
{
    public class OpenMultiplayerScreenCounter : ObjectiveCounter
    {
        private UI.MainMenu mainMenu = null;
        /// <summary>
        /// Remembers that the current opening was already counted, so a panel kept open counts
        /// once.
        /// </summary>
        private bool increasedCount = false;

        public override bool CanCreate()
        {
            string currentScene = SceneManager.GetActiveScene().name;
            string menuScene = Utilities.SceneLoader.GetSceneName(Utilities.SceneLoader.Scene.MainMenuScene);
            if (currentScene == menuScene)
            {
                return true;
            }

            return false;
        }

        public override ObjectiveCounter Initialize()
        {
            mainMenu = FindObjectOfType<UI.MainMenu>();
            return base.Initialize();
        }

        protected override int GetCurrentValue()
        {
            // If no main menu was found at Initialize, progress stays unchanged.
            if(mainMenu == null)
            {
                return Progress;
            }

            // Keeps LastValue from lagging behind Progress.
            if (Progress > LastValue)
            {
                LastValue = Progress;
            }

            // Adds one only on the call where the panel is first seen active. For example, with
            // Progress 2 an opening returns 3, and calls while it stays open return Progress; the
            // panel must close and reopen to count again.
            if (mainMenu.GetMultiplayerPanel().isActive && increasedCount == false)
            {
                increasedCount = true;
                return Progress + 1;
            }
            else if (!mainMenu.GetMultiplayerPanel().isActive && increasedCount == true)
            {
                increasedCount = false;
            }
            return Progress;
        }
    }
}
