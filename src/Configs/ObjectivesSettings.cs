using System;
using System.Collections.Generic;
using TerraScape.Configs.Objectives;
using TerraScape.GameEvents;
using UnityEngine;

namespace TerraScape.Configs
{
    /// <summary>
    /// One objective (or other game event) the game can create: its prefab, whose GameEvent holds
    /// the unique id the setting is found by.
    /// </summary>
    [Serializable]
    public class GameEventSetting
    {
        public GameObject prefab;

        public GameObject GetPrefab { get { return prefab; } }

        /// <summary>
        /// The name the created object gets: the prefab's.
        /// </summary>
        public string GetName { get { return prefab != null ? prefab.name : string.Empty; } }

        /// <summary>
        /// The unique id of the prefab's GameEvent; empty without one.
        /// </summary>
        public string GetID
        {
            get
            {
                GameEvent gameEvent = prefab != null ? prefab.GetComponent<GameEvent>() : null;
                return gameEvent != null ? gameEvent.GetID : string.Empty;
            }
        }

        /// <summary>
        /// The prefab has a GameEvent and that event agrees to be created.
        /// </summary>
        public bool CanCreate()
        {
            GameEvent gameEvent = prefab != null ? prefab.GetComponent<GameEvent>() : null;
            return gameEvent != null && gameEvent.CanCreateEvent();
        }
    }

    /// <summary>
    /// The objectives of the game and the icons they show.
    /// </summary>
    [Serializable]
    public class ObjectivesSettings
    {
        public List<GameEventSetting> settings = new List<GameEventSetting>();
        public List<ObjectiveIconSetting> objectiveIconSettings = new List<ObjectiveIconSetting>();

        public List<GameEventSetting> GetAllSettings()
        {
            return settings;
        }

        /// <summary>
        /// The setting whose event has that id; null for an empty or unknown id.
        /// </summary>
        public GameEventSetting GetSettingByID(string uniqueID)
        {
            if (string.IsNullOrEmpty(uniqueID)) return null;
            return settings.Find(x => x.GetID == uniqueID);
        }

        /// <summary>
        /// The setting of the icon type; an empty one (no sprite, clear colour) when it has none.
        /// </summary>
        public ObjectiveIconSetting GetObjectiveIconSetting(ObjectiveIconType objectiveIconType)
        {
            for (int i = 0; i < objectiveIconSettings.Count; i++)
            {
                if (objectiveIconSettings[i].objectiveIconType == objectiveIconType) return objectiveIconSettings[i];
            }
            return new ObjectiveIconSetting { objectiveIconType = objectiveIconType };
        }
    }
}
