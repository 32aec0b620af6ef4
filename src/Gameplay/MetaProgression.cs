/*
 * Keeps the player's meta progression as one lazily loaded static MetaProgressionData, read from
 * and written to a binary file under Application.persistentDataPath. Loading happens at startup
 * through RuntimeInitializeOnLoadMethod or on the first access to GetData, whichever comes first.
 * Either way the data's cache is initialized right after loading. The objective queries all
 * delegate to that single instance.
 */
using System;
using System.Collections.Generic;
using TerraScape.Objectives;
using TerraScape.Utilities;
using UnityEngine;

namespace TerraScape.Gameplay
{
    public static class MetaProgression
    {
        private static MetaProgressionData data = null;

        private static string saveName = "MetaData";
        private static string saveAppendix = ".save";

        public static MetaProgressionData GetData
        {
            get
            {
                if (data == null)
                {
                    // Load substitutes a fresh MetaProgressionData when the read returns null, so
                    // this getter never returns null.
                    data = Load();
                    data.InitializeCache();
                }

                return data;
            }
        }

        private static float saveTime = 90f;
        public static float SaveTime => saveTime;

        [RuntimeInitializeOnLoadMethod]
        private static void Initialize()
        {
            if (data == null)
            {
                Debug.Log("Loading Meta Data");
                data = Load();
                data.InitializeCache();
            }
        }

        public static ObjectiveData GetObjectiveData(string uniqueID, bool create = false)
        {
            return GetData.GetObjectiveDataFast(uniqueID, create);
        }

        public static int GetObjectiveAmountByType(ObjectiveType objectiveType)
        {
           return GetData.GetObjectiveAmountByType(objectiveType);
        }

        public static int GetCompletedObjectiveAmountByType(ObjectiveType objectiveType)
        {
            return GetData.GetCompletedObjectiveAmountByType(objectiveType);
        }

        public static List<ObjectiveData> GetAllObjectivesByType(ObjectiveType objectiveType)
        {
            return GetData.GetAllObjectivesByType(objectiveType);
        }

        public static bool IsObjectiveCompleted(string uniqueID)
        {
            var objData = GetObjectiveData(uniqueID);

            // Unknown IDs count as not completed; GetObjectiveData is called with create left
            // false.
            if (objData == null || objData.state != GameEvents.GameEventState.Completed)
                return false;

            return true;
        }

        public static void Save(Action<bool> callback = null)
        {
            Debug.Log("Saving Meta Data To Disk");
            // The running application's version is stamped into the data before each write.
            GetData.version = Application.version;

            Helper.SaveAsBinary(GetData, Helper.FilenameToPath(Application.persistentDataPath, saveName, saveAppendix), false, callback);
        }

        private static MetaProgressionData Load(Action<MetaProgressionData> callbackSuccess = null, Action callbackFailure = null)
        {
            var data = Helper.ReadFromBinary<MetaProgressionData>(Helper.FilenameToPath(Application.persistentDataPath, saveName, saveAppendix), callbackSuccess, callbackFailure);
            return data == null ? new MetaProgressionData() : data;
        }
    }
}
