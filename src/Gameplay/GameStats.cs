/*
 * Defines serializable records for one game. One is a per-player statistics block holding play
 * time, best building points, best medal value and lists of counts. The others record each placed
 * building and each merged building. The placement records are structs, and their constructors
 * give them an id from Helper.GetUniqueId when none is supplied.
 */
using System;
using System.Collections.Generic;
using TerraScape.Configs;
using TerraScape.GameEvents;
using TerraScape.UI;
using TerraScape.Utilities;
using UnityEngine;

namespace TerraScape.Gameplay
{
    [Serializable]
    public struct GameStats
    {
        public float playTime;
        public int highestBuildingPoints;
        public int highestMedalValue;
        public List<BuildingCount> builtBuildings;
        public List<MergedBuildingCount> builtMergedBuildings;
        public List<ExtraCount> builtExtras;
        public List<DeckCount> drawnDecks;
        public List<BuildingQuality> buildingQualities;
        public List<DestroyedFeatureCount> destroyedFeatures;
        public List<DemolishedBuildingCount> demolishedBuildings;

        /// <summary>
        /// default(GameStats) leaves every list null; calling this constructor, whatever the bool,
        /// gives zeroed numbers and empty lists ready for Add.
        /// </summary>
        public GameStats(bool init)
        {
            playTime = 0.0f;
            highestBuildingPoints = 0;
            highestMedalValue = 0;
            builtBuildings = new List<BuildingCount>();
            builtMergedBuildings = new List<MergedBuildingCount>();
            builtExtras = new List<ExtraCount>();
            drawnDecks = new List<DeckCount>();
            buildingQualities = new List<BuildingQuality>();
            destroyedFeatures = new List<DestroyedFeatureCount>();
            demolishedBuildings = new List<DemolishedBuildingCount>();
        }
    }

    [Serializable]
    public struct BuiltBuilding
    {
        /// <summary>
        /// Owner key; GameData.ApplyLoadedData rewrites it when it renumbers the players of an
        /// old-format save.
        /// </summary>
        public string playerId;
        public string buildingId;
        public BuildingType buildingType;
        public int prefabIndex;
        public Rotation rotation;
        public HexCoordinates coordinates;
        public int points;

        public BuiltBuilding(string playerId, string builingId, BuildingType buildingType, int prefabIndex, Rotation rotation, HexCoordinates coordinates, int points)
        {
            this.playerId = playerId;
            // A null or empty id is replaced by a newly generated one, so a caller creating a
            // building can pass null while a caller restoring one passes its stored id.
            this.buildingId = !string.IsNullOrEmpty(builingId) ? builingId : Helper.GetUniqueId();
            this.buildingType = buildingType;
            this.prefabIndex = prefabIndex;
            this.rotation = rotation;
            this.coordinates = coordinates;
            this.points = points;
        }

        /// <summary>
        /// Field-by-field copy that keeps the id as it is, even when empty, unlike the
        /// merged-building copy below.
        /// </summary>
        public BuiltBuilding(BuiltBuilding builtBuilding)
        {
            playerId = builtBuilding.playerId;
            buildingId = builtBuilding.buildingId;
            buildingType = builtBuilding.buildingType;
            prefabIndex = builtBuilding.prefabIndex;
            rotation = builtBuilding.rotation;
            coordinates = builtBuilding.coordinates;
            points = builtBuilding.points;
        }
    }

    [Serializable]
    public struct BuiltMergedBuilding
    {
        public string playerId;
        public string mergedBuildingId;
        public MergedBuildingType buildingType;
        /// <summary>
        /// A merged building's orientation is stored as a hex direction, whereas a single building
        /// uses a Rotation.
        /// </summary>
        public HexDirection directionRotation;
        public HexCoordinates centerCoordinates;

        public BuiltMergedBuilding(string playerId, string mergedBuildingId, MergedBuildingType buildingType, HexDirection directionRotation, HexCoordinates centerCoordinates)
        {
            this.playerId = playerId;
            this.mergedBuildingId = !string.IsNullOrEmpty(mergedBuildingId) ? mergedBuildingId : Helper.GetUniqueId();
            this.buildingType = buildingType;
            this.directionRotation = directionRotation;
            this.centerCoordinates = centerCoordinates;
        }

        public BuiltMergedBuilding(BuiltMergedBuilding builtMergedBuilding)
        {
            playerId = builtMergedBuilding.playerId;
            // Unlike the BuiltBuilding copy, an empty id is filled in here, so copying a record
            // that has no id gives it a new one.
            mergedBuildingId = !string.IsNullOrEmpty(builtMergedBuilding.mergedBuildingId) ? builtMergedBuilding.mergedBuildingId : Helper.GetUniqueId();
            buildingType = builtMergedBuilding.buildingType;
            directionRotation = builtMergedBuilding.directionRotation;
            centerCoordinates = builtMergedBuilding.centerCoordinates;
        }
    }
}
