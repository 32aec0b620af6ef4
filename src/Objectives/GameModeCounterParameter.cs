using System;
using TerraScape.Gameplay;
using UnityEngine;
using static TerraScape.Objectives.GameModeCounterParameter;

namespace TerraScape.Objectives
{
    /// <summary>
    /// Counter settings that limit an objective to certain game modes through CanCreate.
    /// </summary>
    [Serializable]
    public class GameModeCounterParameter : CounterParameter
    {
        public enum GameModeType
        {
            Any,
            ScapeMode,
            ChallengeMode,
            MultiplayerMode,
            AnySingleplayerMode,
        }

        [SerializeField]
        private GameModeType gameMode;

        /// <summary>
        /// True when the loaded game mode fits the chosen type; Free is the mode shown as Scape.
        /// Without a running game nothing is created.
        /// </summary>
        public override bool CanCreate()
        {
            if (Game.currentGame == null)
                return false;

            if (gameMode == GameModeType.Any)
                return true;

            // Singleplayer here means Free or Challenge; Multiplayer does not count.
            if (gameMode == GameModeType.AnySingleplayerMode && (GameData.loadedData.gameMode == GameMode.Free || GameData.loadedData.gameMode == GameMode.Challenge))
                return true;

            if (gameMode == GameModeType.ScapeMode && GameData.loadedData.gameMode == GameMode.Free)
                return true;

            if (gameMode == GameModeType.ChallengeMode && GameData.loadedData.gameMode == GameMode.Challenge)
                return true;

            if (gameMode == GameModeType.MultiplayerMode && GameData.loadedData.gameMode == GameMode.Multiplayer)
                return true;

            return false;
        }
    }
}
