/*
 * Describes a generated map by seed, size, shape, landscape, elevation offset and a two-part curve
 * offset, plus a list of modified cells. It saves and loads this as JSON under
 * projectDirectoryPath. New instances get a timestamp and an id taken from the current time's
 * hash, and a random seed when none is given. The copy constructors put the cells into a new list,
 * so adding or removing cells in a copy does not change the source's list. Load overwrites this
 * instance's fields from the file but keeps its timestamp.
 */
using System;
using System.Collections.Generic;
using TerraScape.Configs;
using TerraScape.Utilities;
using UnityEngine;

namespace TerraScape.Gameplay
{
    [Serializable]
    public class MapData
    {
        public static string saveAppendix = ".mapsave.json";

        public static string savePrefix = "";

        /// <summary>
        /// Relative folder inside the project assets; both Save and Load build their path from it,
        /// not from Application.persistentDataPath.
        /// </summary>
        public static string projectDirectoryPath = "Assets/ScriptableObjects/Maps/";

        [SerializeField]
        public Timestamp timestamp;
        [SerializeField]
        public string mapId = "";

        /// <summary>
        /// The Header attribute applies to the seed field below, so this text appears above seed in
        /// the Inspector.
        /// </summary>
        [Header("NOTICE: modifiedCellDatas are hidden for performance - use the Inspector's debug mode to see them")]

        [SerializeField]
        public string seed = "";

        [SerializeField]
        public MapSize mapSize = MapSize.Medium;

        [SerializeField]
        public LandscapeType landscape = LandscapeType.MixedLandscape;

        [SerializeField]
        public MapShape mapShape;

        /// <summary>
        /// Min(0) only clamps values edited in the Inspector; the constructors store whatever value
        /// they are given.
        /// </summary>
        [SerializeField]
        [Min(0)]
        public int elevationOffset = 0;

        [SerializeField]
        [Range(-1, 1)]
        public float normalizedCurveOffsetX = 0;

        [SerializeField]
        [Range(-1, 1)]
        public float normalizedCurveOffsetY = 0;

        /// <summary>
        /// Combines the two serialized floats; the constructors split a passed Vector2 back into
        /// these separate fields.
        /// </summary>
        public Vector2 normalizedCurveOffset
        {
            get
            {
                return new Vector2(normalizedCurveOffsetX, normalizedCurveOffsetY);
            }
        }

        [SerializeField]
        [HideInInspector]
        public List<HexCellData> modifiedCellDatas = new List<HexCellData>();

        public MapData()
        {
            timestamp = new Timestamp(DateTime.Now);
            // The id is the hash of the current DateTime as text, so two maps built at the same
            // DateTime value get the same id.
            mapId = DateTime.Now.GetHashCode().ToString();
            mapSize = MapSize.Medium;
            mapShape = MapShape.HEXAGONAL;
            landscape = LandscapeType.MixedLandscape;
            elevationOffset = 0;
            normalizedCurveOffsetX = 0;
            normalizedCurveOffsetY = 0;
            SetRandomSeed();
            modifiedCellDatas = new List<HexCellData>();
        }

        public MapData(string seed, MapSize mapSize, MapShape mapShape, LandscapeType landscape, int elevationOffset, Vector2 normalizedCurveOffset)
        {
            this.timestamp = new Timestamp(DateTime.Now);
            this.mapId = DateTime.Now.GetHashCode().ToString();
            this.mapSize = mapSize;
            this.mapShape = mapShape;
            this.landscape = landscape;
            this.elevationOffset = elevationOffset;
            this.normalizedCurveOffsetX = normalizedCurveOffset.x;
            this.normalizedCurveOffsetY = normalizedCurveOffset.y;
            // A null or empty seed triggers SetRandomSeed instead of being stored.
            if (String.IsNullOrEmpty(seed))
                SetRandomSeed();
            else
                this.seed = seed;
            modifiedCellDatas = new List<HexCellData>();
        }

        public MapData(MapData mapData)
        {
            // With a null source every field keeps its declared initializer: mapId and seed empty,
            // mapSize Medium, an empty cell list, and no timestamp or random seed assigned.
            if (mapData != null)
            {
                this.timestamp = mapData.timestamp;
                this.mapId = mapData.mapId;
                this.seed = mapData.seed;
                this.mapSize = mapData.mapSize;
                this.mapShape = mapData.mapShape;
                this.landscape = mapData.landscape;
                this.elevationOffset = mapData.elevationOffset;
                this.normalizedCurveOffsetX = mapData.normalizedCurveOffsetX;
                this.normalizedCurveOffsetY = mapData.normalizedCurveOffsetY;
                this.modifiedCellDatas = new List<HexCellData>(mapData.modifiedCellDatas);
            }
        }

        public MapData(Timestamp timestamp, string mapId, string seed, MapSize mapSize, MapShape mapShape, LandscapeType landscape, int elevationOffset, Vector2 normalizedCurveOffset, List<HexCellData> modifiedCellDatas)
        {
            this.timestamp = timestamp;
            this.mapId = mapId;
            this.seed = seed;
            this.mapSize = mapSize;
            this.mapShape = mapShape;
            this.landscape = landscape;
            this.elevationOffset = elevationOffset;
            this.normalizedCurveOffsetX = normalizedCurveOffset.x;
            this.normalizedCurveOffsetY = normalizedCurveOffset.y;
            // modifiedCellDatas must not be null, since the List copy constructor throws
            // ArgumentNullException on null.
            this.modifiedCellDatas = new List<HexCellData>(modifiedCellDatas);
        }

        public void SetRandomSeed()
        {
            seed = Helper.GenerateRandomSeed();
        }

        /// <summary>
        /// createNewId gives the map a new time-based mapId; the timestamp is refreshed on every
        /// save. The lambda passes the success flag to callback unchanged.
        /// </summary>
        public void Save(string filename, System.Action<bool> callback = null, bool createNewId = false)
        {
            if (createNewId)
                mapId = DateTime.Now.GetHashCode().ToString();
            timestamp = new Timestamp(DateTime.Now);
            string path = Helper.FilenameToPath(projectDirectoryPath, filename, saveAppendix);
            Helper.SaveAsJson(this, path, false, success =>
            {
                callback?.Invoke(success);
            });
        }

        public MapData Load(string filename, Action<MapData> callbackSuccess = null, Action callbackFailure = null)
        {
            // loadedData is null when nothing was read; in that case this instance is returned
            // unchanged.
            MapData loadedData = Helper.ReadFromJson<MapData>(Helper.FilenameToPath(projectDirectoryPath, filename, saveAppendix), callbackSuccess, callbackFailure);
            if (loadedData != null)
            {
                // timestamp is not copied from the file, so this instance keeps its own value.
                this.mapId = loadedData.mapId;
                this.seed = loadedData.seed;
                this.mapSize = loadedData.mapSize;
                this.mapShape = loadedData.mapShape;
                this.landscape = loadedData.landscape;
                this.elevationOffset = loadedData.elevationOffset;
                this.normalizedCurveOffsetX = loadedData.normalizedCurveOffsetX;
                this.normalizedCurveOffsetY = loadedData.normalizedCurveOffsetY;
                this.modifiedCellDatas = new List<HexCellData>(loadedData.modifiedCellDatas);
            }
            return this;
        }
    }
}
