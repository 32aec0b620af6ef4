/*
 * Keeps the player's objective records across games in a serializable list, with a dictionary
 * keyed by uniqueID built on demand for fast lookup. InitializeCache builds that dictionary and
 * sets each record's objective type from the objective settings in the configurations. When the
 * configurations are not ready yet, it waits for GameManager's initialization event instead.
 * Lookups use the dictionary when it exists and a linear scan otherwise, and new records are added
 * to both.
 */
using System;
using System.Collections.Generic;
using TerraScape.Configs;
using TerraScape.Objectives;
using UnityEngine;

namespace TerraScape.Gameplay
{
    [Serializable]
    public class MetaProgressionData
    {
        public List<ObjectiveData> objectives = new List<ObjectiveData>();
        public string version = string.Empty;

        /// <summary>
        /// Not serialized, so it is null on a new or deserialized instance until InitializeCache
        /// runs; while it is null, lookups fall back to scanning the list.
        /// </summary>
        private Dictionary<string, ObjectiveData> objectivesDictionary;

        public void InitializeCache()
        {
            Debug.Log("Caching Meta Data");
            // The dictionary is built only once; later calls skip this step but still refresh the
            // objective types.
            if (objectivesDictionary == null)
            {
                objectivesDictionary = new Dictionary<string, ObjectiveData>();
                AddObjectivesToDictionary(ref objectives);
            }
            
            if (Configurations._configs == null)
            {
                // The handler removes itself after its first call, so the types are filled in once
                // when initialization completes.
                GameManager.onInitializationComplete += InitializeObjectiveTypesLate;
            }
            else
            {
                InitializeObjectiveTypes(Configurations._configs);
            }
        }

        private void InitializeObjectiveTypesLate(GameManager gameManager)
        {
            InitializeObjectiveTypes(gameManager.configs);
            GameManager.onInitializationComplete -= InitializeObjectiveTypesLate;
        }

        private void InitializeObjectiveTypes(Configurations configurations)
        {
            for (int i = 0; i < objectives.Count; i++)
            {
                // Objectives with no matching setting keep their current ObjectiveType, which the
                // type counts below read.
                GameEventSetting setting = configurations.objectives.GetSettingByID(objectives[i].uniqueID);
                if (setting != null)
                {
                    objectives[i].ObjectiveType = setting.GetPrefab.GetComponent<BaseObjective>().Type;
                }
            }
        }

        public ObjectiveData AddObjectiveData(ObjectiveData objectiveData)
        {
            objectives.Add(objectiveData);
            // Needs InitializeCache to have run first. Dictionary.Add throws on an id that is
            // already present, and by then the record has already been added to the list.
            objectivesDictionary.Add(objectiveData.uniqueID, objectiveData);
            return objectiveData;
        }

        /// <summary>
        /// The count relies on ObjectiveType having been set by InitializeObjectiveTypes.
        /// </summary>
        public int GetObjectiveAmountByType(ObjectiveType objectiveType)
        {
            int amount = 0;
            for (int i = 0; i < objectives.Count; i++)
            {
                if (objectives[i].ObjectiveType == objectiveType)
                {
                    amount++;
                }
            }
            return amount;
        }

        public int GetCompletedObjectiveAmountByType(ObjectiveType objectiveType)
        {
            int amount = 0;
            for (int i = 0; i < objectives.Count; i++)
            {
                if (objectives[i].ObjectiveType == objectiveType && objectives[i].state == GameEvents.GameEventState.Completed)
                {
                    amount++;
                }
            }
            return amount;
        }

        public List<ObjectiveData> GetAllObjectivesByType(ObjectiveType objectiveType)
        {
            List<ObjectiveData> objectives = new List<ObjectiveData>();
            for (int i = 0; i < this.objectives.Count; i++)
            {
                if (this.objectives[i].ObjectiveType == objectiveType)
                {
                    objectives.Add(this.objectives[i]);
                }
            }
            return objectives;
        }

        public ObjectiveData GetObjectiveDataFast(string uniqueID, bool create = false)
        {
            if (objectivesDictionary == null)
            {
                // Without the cache, a missing id with create set is added to the list only; the
                // dictionary is built from the list whenever InitializeCache runs later.
                return GetObjectiveData(ref objectives, uniqueID, create);    
            }
            else
            {
                ObjectiveData objectiveData = GetObjectiveData(uniqueID);
                if (create && objectiveData == null)
                {
                    // AddNewData puts the new record in both the list and the dictionary so the
                    // two stay in step.
                    return AddNewData(ref objectives, uniqueID);
                }
                else
                {
                    return objectiveData;
                }
            }
        }

        /// <summary>
        /// Linear search returning the first record with this id; with create set, a new record is
        /// appended and returned, otherwise null is returned.
        /// </summary>
        public ObjectiveData GetObjectiveData(ref List<ObjectiveData> objectiveDatas, string uniqueID, bool create)
        {
            for (int i = 0; i < objectiveDatas.Count; i++)
            {
                if (objectiveDatas[i].uniqueID == uniqueID)
                {
                    return objectiveDatas[i];
                }
            }

            if (create)
            {
                objectiveDatas.Add(new ObjectiveData(uniqueID));
                return objectiveDatas[objectiveDatas.Count - 1];
            }
            return null;
        }

        private ObjectiveData GetObjectiveData(string uniqueID)
        {
            ObjectiveData data;
            if (objectivesDictionary.TryGetValue(uniqueID, out data))
            {
                return data;
            }
            else
            {
                return null;
            }
        }

        private ObjectiveData AddNewData(ref List<ObjectiveData> objectiveDatas, string uniqueID)
        {
            ObjectiveData data = new ObjectiveData(uniqueID);
            objectiveDatas.Add(data);
            if (objectivesDictionary != null)
            {
                objectivesDictionary.Add(data.uniqueID, data);
            }
            return data;
        }

        private void AddObjectivesToDictionary(ref List<ObjectiveData> objectiveDatas)
        {
            for (int i = 0; i < objectiveDatas.Count; i++)
            {
                // When ids repeat in the list, the dictionary keeps the first record with that id.
                if (!objectivesDictionary.ContainsKey(objectiveDatas[i].uniqueID))
                {
                    objectivesDictionary.Add(objectiveDatas[i].uniqueID, objectiveDatas[i]);
                }
            }
        }

        public override string ToString()
        {
            // Builds one line per objective from its ToString.
            string logString = string.Empty;
            for (int i = 0; i < objectives.Count; i++)
            {
                logString += objectives[i].ToString() + "\n";
            }
            return logString;
        }
    }
}
