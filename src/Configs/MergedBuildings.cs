using System;
using System.Collections.Generic;
using UnityEngine;

namespace TerraScape.Configs
{
    /// <summary>
    /// Merged buildings: big buildings that appear when buildings stand in a given formation.
    /// </summary>
    public enum MergedBuildingType
    {
        None = 0,
        LumberYard
    }

    /// <summary>
    /// A centre building and the six buildings around it, outerBuildings[d] standing in
    /// HexDirection d of the centre. None in a slot means the slot is free; a centre of None
    /// matches any building. rotation is the direction the formation was turned by.
    /// </summary>
    [Serializable]
    public class MergedBuildingFormation
    {
        public BuildingType centerBuilding;
        public BuildingType[] outerBuildings = new BuildingType[6];
        public HexDirection rotation;

        /// <summary>
        /// The formation turned clockwise by direction: the building of slot i moves to slot
        /// i + direction. Turning by E moves the NE building to SE.
        /// </summary>
        public MergedBuildingFormation Rotate(HexDirection direction)
        {
            MergedBuildingFormation rotated = new MergedBuildingFormation();
            rotated.centerBuilding = centerBuilding;
            for (int i = 0; i < 6; i++)
            {
                rotated.outerBuildings[(i + (int)direction) % 6] = outerBuildings[i];
            }
            rotated.rotation = (HexDirection)(((int)rotation + (int)direction) % 6);
            return rotated;
        }

        /// <summary>
        /// The formation seen in a mirror: slot i swaps with slot 5 - i.
        /// </summary>
        public MergedBuildingFormation Mirror()
        {
            MergedBuildingFormation mirrored = new MergedBuildingFormation();
            mirrored.centerBuilding = centerBuilding;
            for (int i = 0; i < 6; i++)
            {
                mirrored.outerBuildings[5 - i] = outerBuildings[i];
            }
            mirrored.rotation = rotation;
            return mirrored;
        }

        /// <summary>
        /// Same centre and the same building in every slot; the rotation is not compared.
        /// </summary>
        public bool IsEqualTo(MergedBuildingFormation other)
        {
            if (other == null || centerBuilding != other.centerBuilding) return false;
            for (int i = 0; i < 6; i++)
            {
                if (outerBuildings[i] != other.outerBuildings[i]) return false;
            }
            return true;
        }

        /// <summary>
        /// Equal once one of them is turned by some direction, and with checkMirrored also once
        /// it is mirrored.
        /// </summary>
        public bool IsSimilarTo(MergedBuildingFormation other, bool checkMirrored = false)
        {
            if (other == null) return false;
            for (int d = 0; d < 6; d++)
            {
                MergedBuildingFormation rotated = Rotate((HexDirection)d);
                if (rotated.IsEqualTo(other)) return true;
                if (checkMirrored && rotated.Mirror().IsEqualTo(other)) return true;
            }
            return false;
        }
    }

    /// <summary>
    /// A merged building: its formation, how it is shown, what it changes on the map and what
    /// merging it rewards.
    /// </summary>
    [Serializable]
    public class MergedBuilding
    {
        public MergedBuildingType mergedBuildingType;
        public string mergedBuildingLoca;
        public string tooltipLoca;
        public Sprite image;
        /// <summary>
        /// The meta objective that makes the merged building known when the glossary shows only
        /// discovered ones.
        /// </summary>
        public string unlockID;

        [Header("Formation")]
        public MergedBuildingFormation formation = new MergedBuildingFormation();
        public bool canBeMirrored;

        [Header("Placement")]
        public GameObject prefab;
        public HexCellBiome changedMapBiome;
        public HexCellTransition terraceTransitionTye;

        [Header("Rewards")]
        public int pointsReward;
        public List<CardStack> extraCardReward = new List<CardStack>();
        public List<DeckBuilding> buildingReward = new List<DeckBuilding>();

        /// <summary>
        /// The formation turned by direction (see MergedBuildingFormation.Rotate).
        /// </summary>
        public MergedBuildingFormation GetRotatedFormation(HexDirection direction)
        {
            return formation.Rotate(direction);
        }

        /// <summary>
        /// The formation turned by each of the six directions, NE (unturned) first.
        /// </summary>
        public List<MergedBuildingFormation> GetRotatedFormations()
        {
            List<MergedBuildingFormation> formations = new List<MergedBuildingFormation>();
            for (int d = 0; d < 6; d++)
            {
                formations.Add(formation.Rotate((HexDirection)d));
            }
            return formations;
        }

        /// <summary>
        /// The building stands in the centre or in a slot of the formation.
        /// </summary>
        public bool ContainsBuildingType(BuildingType buildingType)
        {
            if (formation.centerBuilding == buildingType) return true;
            for (int i = 0; i < formation.outerBuildings.Length; i++)
            {
                if (formation.outerBuildings[i] == buildingType) return true;
            }
            return false;
        }
    }

    /// <summary>
    /// All merged buildings and what they share: the merge sound, the notification and the colour
    /// of their labels.
    /// </summary>
    [Serializable]
    public class MergedBuildings
    {
        public List<MergedBuilding> mergedBuildings = new List<MergedBuilding>();
        public Color defaultColor = Color.white;
        public string mergeNotificationLocaID;
        public AudioClip mergeSfx;
        public float mergeSfxVolumeScale = 1f;

        public string GetMergeNotificationLocaID { get { return mergeNotificationLocaID; } }

        /// <summary>
        /// Null for a type without a merged building.
        /// </summary>
        public MergedBuilding GetMergedBuildingByType(MergedBuildingType mergedBuildingType)
        {
            return mergedBuildings.Find(x => x.mergedBuildingType == mergedBuildingType);
        }

        public List<MergedBuilding> GetAllMergedBuildings()
        {
            return mergedBuildings;
        }

        /// <summary>
        /// The merged buildings whose formation holds the building.
        /// </summary>
        public List<MergedBuilding> GetMergedBuildingsWithBuilding(BuildingType buildingType)
        {
            return mergedBuildings.FindAll(x => x.ContainsBuildingType(buildingType));
        }

        public AudioClip GetMergeSfx()
        {
            return mergeSfx;
        }

        public float GetMergeSfxVolumeScale()
        {
            return mergeSfxVolumeScale;
        }
    }
}
