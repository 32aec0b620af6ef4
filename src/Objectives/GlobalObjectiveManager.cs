/*
 * Singleton MonoBehaviour that creates the objective GameObjects, keeps the list of them, and
 * answers static queries about map goals, objective save data and map-goal requirements. Awake
 * stores the instance and Start calls OnInitialize, which runs LateStart at once when there is no
 * current game and otherwise waits for the game's late-start event. LateStart instantiates each
 * configured setting that passes its CanCreate check, calls Initialize on every created objective,
 * then starts a periodic meta-progression save. The static methods read the single instance, so
 * Awake must have run before they are used.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TerraScape.Configs;
using TerraScape.Gameplay;
using TerraScape.GameEvents;
using UnityEngine;

namespace TerraScape.Objectives
{
    public class GlobalObjectiveManager : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake; a later manager's Awake overwrites it.
        /// </summary>
        private static GlobalObjectiveManager instance;
        public static GlobalObjectiveManager Instance => instance;

        /// <summary>
        /// Every created objective in configuration order. Counters iterate over these entries and
        /// cast them to BaseObjective.
        /// </summary>
        List<GameEvents.GameEvent> objectives = new List<GameEvents.GameEvent>();
        /// <summary>
        /// Filled only through AddMapGoalRequirement and emptied only through
        /// RemoveMapGoalRequirement; LateStart does not touch it.
        /// </summary>
        List<MapGoalRequirementObjective> mapGoalRequirements = new List<MapGoalRequirementObjective>();

        Configs.ObjectivesSettings objectivesDB;

        private void Awake() {
            instance = this;
        }

        void Start() {
            OnInitialize();
        }

        /// <summary>
        /// Saving here persists meta progress reached since the last timed save; stopping
        /// coroutines ends the save loop.
        /// </summary>
        private void OnDestroy() {
            MetaProgression.Save();
            StopAllCoroutines();
        }

        /// <summary>
        /// Returns the live list, not a copy, so any change a caller makes alters the manager's own
        /// list.
        /// </summary>
        public static List<GameEvents.GameEvent> GetAllObjectives() {
            return Instance.objectives;
        }

        /// <summary>
        /// Returns all map goals regardless of their state
        /// </summary>
        public static List<BaseObjective> GetAllMapGoals() {
            List<BaseObjective> mapGoals = new List<BaseObjective>();

            List<GameEvent> objectives = Instance.objectives;

            for (int i = 0; i < objectives.Count; i++) {
                BaseObjective baseObjective = (BaseObjective)objectives[i];
                if (baseObjective.Type == ObjectiveType.MapGoal)
                    mapGoals.Add(baseObjective);
            }

            return mapGoals;
        }

        /// <summary>
        /// Applies the same filter as GetAllMapGoals and also requires the Completed state.
        /// </summary>
        public static List<BaseObjective> GetAllCompletedMapGoals() {
            List<BaseObjective> mapGoals = new List<BaseObjective>();

            List<GameEvent> objectives = Instance.objectives;

            for (int i = 0; i < objectives.Count; i++) {
                BaseObjective baseObjective = (BaseObjective)objectives[i];
                if (baseObjective.Type == ObjectiveType.MapGoal && baseObjective.GameEventState == GameEventState.Completed)
                    mapGoals.Add(baseObjective);
            }

            return mapGoals;
        }

        public static ObjectiveData GetObjectiveData(string id, ObjectiveType objectiveType) {
            // Map goals and requirements read the local player's per-game objective list by unique
            // ID. Achievements, unlocks and quests read meta progression. Other types, and map IDs
            // not found by Find, return null.
            if (objectiveType == ObjectiveType.MapGoal || objectiveType == ObjectiveType.MapRequirement)
                return Game.currentGame.localPlayer.GetObjectives().Find(x => x.uniqueID == id);
            else if (objectiveType == ObjectiveType.Achievement || objectiveType == ObjectiveType.Unlock || objectiveType == ObjectiveType.Quest)
                return MetaProgression.GetObjectiveData(id, true);

            return null;
        }

        public static void SetObjectiveData(ObjectiveData objectiveData, ObjectiveType objectiveType) {
            // Only map goal and requirement data are written back to the local player; other types
            // are not stored by this method.
            if (objectiveType == ObjectiveType.MapGoal || objectiveType == ObjectiveType.MapRequirement)
                Game.currentGame.localPlayer.SetObjective(objectiveData);
        }

        /// <summary>
        /// Linear search that must match both ID and type, so the same ID can exist under different
        /// types. Returns null when nothing matches.
        /// </summary>
        public static BaseObjective GetObjective(string id, ObjectiveType objectiveType) {
            List<GameEvent> objectives = Instance.objectives;

            for (int i = 0; i < objectives.Count; i++) {
                BaseObjective baseObjective = (BaseObjective)objectives[i];
                if (baseObjective.GetID.Equals(id) && baseObjective.Type == objectiveType)
                    return baseObjective;
            }

            return null;
        }

        public static void TryOpenMapRating() {
            // Without a current game this does nothing.
            if (Game.currentGame != null)
                Game.currentGame.gameMenu.TryUpdateAndOpenMapRatingPanel();
        }

        #region MapGoalRequirements

        public static void AddMapGoalRequirement(MapGoalRequirementObjective mapGoalRequirement) {
            instance.mapGoalRequirements.Add(mapGoalRequirement);
        }

        public static void RemoveMapGoalRequirement(MapGoalRequirementObjective mapGoalRequirement) {
            instance.mapGoalRequirements.Remove(mapGoalRequirement);
        }

        /// <summary>
        /// True only when a Win requirement registered here has a matching entry in the local
        /// player's saved objective data that is still Active. A null or empty data list gives
        /// false before any requirement is checked.
        /// </summary>
        public static bool HasActiveWinMapRequirementsData() {
            List<ObjectiveData> objectiveDatas = Game.currentGame.localPlayer.GetObjectives();

            if (objectiveDatas == null || objectiveDatas.Count == 0)
                return false;

            for (int i = 0; i < instance.mapGoalRequirements.Count; i++)
            {
                if(instance.mapGoalRequirements[i].MapGoalRequirementType == MapGoalRequirementType.Win)
                {
                    ObjectiveData objective = objectiveDatas.Find(x => x.uniqueID == instance.mapGoalRequirements[i].GetID);
                    if (objective != null && objective.state == GameEventState.Active)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Checks the live state of the registered requirement objects, whereas
        /// HasActiveWinMapRequirementsData reads saved data.
        /// </summary>
        public static bool HasRequirement(MapGoalRequirementType mapGoalRequirementType, GameEventState gameEventState) {
            for (int i = 0; i < instance.mapGoalRequirements.Count; i++)
            {
                if(instance.mapGoalRequirements[i].MapGoalRequirementType == mapGoalRequirementType && instance.mapGoalRequirements[i].GameEventState == gameEventState)
                {
                    return true;
                }
            }

            return false;
        }

        public static bool HasActiveWinningRequirement() {
            return HasRequirement(MapGoalRequirementType.Win, GameEventState.Active);
        }

        public static bool HasCompletedLoseRequirement()
        {
            return HasRequirement(MapGoalRequirementType.Lose, GameEventState.Failed);
        }

        /// <summary>
        /// Returns false only when saved data for this ID is Completed or Failed and the objective
        /// panel is set to destroy that objective type on completion. Missing data, other states
        /// and other types allow creation. For example, a completed MapGoal with
        /// destroy-on-completion enabled returns false.
        /// </summary>
        public static bool CanCreateMapObjective(string uniqueID, ObjectiveType objectiveType)
        {
            List<ObjectiveData> objectiveDatas = Game.currentGame.localPlayer.GetObjectives();

            if (objectiveDatas == null)
                return true;

            for (int i = 0; i < objectiveDatas.Count; i++)
            {
                if(objectiveDatas[i].uniqueID == uniqueID)
                {
                    if(objectiveDatas[i].state == GameEventState.Completed || objectiveDatas[i].state == GameEventState.Failed)
                    {
                        if(objectiveType == ObjectiveType.MapGoal)
                        {
                            return !Game.currentGame.gameMenu.GetObjectivePanel().IsMapObjectiveDestroyOnCompletion();
                        }
                        else if(objectiveType == ObjectiveType.MapRequirement)
                        {
                            return !Game.currentGame.gameMenu.GetObjectivePanel().IsMapRequirementDestroyOnCompletion();
                        }
                    }
                }
            }

            return true;
        }

        #endregion

        public void OnInitialize()
        {
            // Both branches load the objectives config. With no current game the objectives are
            // built immediately; otherwise building waits until the local game raises its
            // late-start event.
            if (Game.currentGame == null)
            {
                objectivesDB = Configurations._configs.objectives;
                LateStart();
                return;
            }

            objectivesDB = Configurations._configs.objectives;
            Game.currentGame.onLateStartLocalGame += LateStart;
        }

        private void LateStart()
        {
            objectivesDB.GetAllSettings();

            // Settings are tried in configuration order, and each one that passes CanCreate is
            // instantiated.
            for (int i = 0; i < objectivesDB.GetAllSettings().Count; i++)
                TryCreateObjective(objectivesDB.GetAllSettings()[i]);

            // Initialize runs only after all objectives exist, so a counter that reads the
            // manager's list during Initialize, such as the map-goal total, sees every created
            // objective.
            objectives.ForEach(x => x.Initialize());
            // Saves every MetaProgression.SaveTime seconds until OnDestroy stops the coroutine.
            StartCoroutine(SaveRoutine());
        }

        void TryCreateObjective(GameEventSetting setting) {
            if (setting.CanCreate()) {
                CreateObjective(setting);
            }
        }
         
        void CreateObjective(GameEventSetting setting) {
            // The instance is named after its setting and parented under the manager. The prefab's
            // GameEvent component is what gets added to the objectives list.
            GameObject go = Instantiate(setting.GetPrefab);
            go.name = setting.GetName;
            go.transform.parent = transform;

            GameEvents.GameEvent gameEvent = go.GetComponent<GameEvents.GameEvent>();
            objectives.Add(gameEvent);
        }

        IEnumerator SaveRoutine() {
            // Loops without end; only stopping the coroutine or destroying the manager ends it.
            while (true) {
                yield return new WaitForSeconds(MetaProgression.SaveTime);
                MetaProgression.Save();
            }
        }
    }
}
