/*
 * Keeps a newest-first history of entered command strings, capped at commandCount, and saves it as
 * JSON under the persistent data path. A static loadedCommands instance holds the shared history.
 * AddToCommandHistory skips a command equal to the latest one and saves after each change. Save
 * always writes loadedCommands, which need not be the instance it is called on.
 */
using System;
using System.Collections.Generic;
using TerraScape.Configs;
using TerraScape.Utilities;
using UnityEngine;

namespace TerraScape.Gameplay
{
    [Serializable]
    public class PlayerCommandData
    {
        [SerializeField]
        [HideInInspector]
        private List<string> commandHistoy = new List<string>();

        private static int commandCount = 100;
        public static PlayerCommandData loadedCommands = new PlayerCommandData();

        public static string saveName = "playercommands";

        public static string saveAppendix = ".save";

        public List<string> GetCommandHistory()
        {
            return commandHistoy;
        }

        public void AddToCommandHistory(string command)
        {
            // Only the newest entry is checked: with history ["b","a"], adding "b" changes
            // nothing, while adding "a" gives ["a","b","a"]. Once there are more than 100 entries,
            // the oldest ones are cut off.
            if((commandHistoy.Count > 0 && !commandHistoy[0].Equals(command)) || commandHistoy.Count == 0)
            {
                commandHistoy.Insert(0, command);
                if (commandHistoy.Count > commandCount)
                    commandHistoy = commandHistoy.GetRange(0, commandCount);
                Save();
            }
        }

        public void Save(Action<bool> callback = null)
        {
            Helper.SaveAsJson(loadedCommands, Helper.FilenameToPath(Application.persistentDataPath, saveName, saveAppendix), false, callback);
        }

        public PlayerCommandData Load(Action<PlayerCommandData> callbackSuccess = null, Action callbackFailure = null)
        {
            PlayerCommandData loadedData = Helper.ReadFromJson<PlayerCommandData>(Helper.FilenameToPath(Application.persistentDataPath, saveName, saveAppendix), (commandData) =>
            {
                // The read history is trimmed to its newest commandCount entries and this instance
                // becomes loadedCommands; callbackSuccess receives loadedCommands even when
                // commandData is null.
                if(commandData != null)
                {
                    if (commandData.commandHistoy.Count > commandCount)
                        this.commandHistoy = new List<string>(commandData.commandHistoy.GetRange(0, commandCount));
                    else
                        this.commandHistoy = new List<string>(commandData.commandHistoy);
                    loadedCommands = this;
                }
                callbackSuccess?.Invoke(loadedCommands);
            }, callbackFailure);
            return this;
        }
    }
}
