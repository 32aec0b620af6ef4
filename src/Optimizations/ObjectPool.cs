/*
 * Keeps a scene-wide registry of object pools keyed by prefab and routes spawning and despawning
 * through it. In the editor, OnValidate refreshes pool labels, turns objects dropped into
 * toAddGameObjects into new pools and sorts pools by name on request. At runtime, Awake builds the
 * prefab-to-pool dictionary. Spawn takes an instance from the matching pool or, when isDynamic,
 * creates a pool for an unknown prefab. The despawn calls return an instance to its pool, or
 * destroy it when no pool matches. Idle instances sit under this component's transform.
 */
using MyBox;
using System;
using System.Collections.Generic;
using TerraScape.Buildings;
using TerraScape.Configs;
using TerraScape.Utilities;
using UnityEngine;

namespace TerraScape.Optimizations
{
    public class ObjectPool : MonoBehaviour
    {
        [Header("Base Settings")]
        [SerializeField]
        bool isDynamic = true;

        [Header("Pool")]
        [SerializeField]
        private List<ObjectPoolConfig> objectPoolConfigs = new List<ObjectPoolConfig>();

        /// <summary>
        /// sortByName acts as a one-shot editor button: OnValidate sorts once and clears it.
        /// </summary>
        [Header("Helper")]
        [SerializeField]
        private bool sortByName = false;
        [SerializeField]
        private List<GameObject> toAddGameObjects = new List<GameObject>();

        private Dictionary<GameObject, ObjectPoolConfig> pools = new Dictionary<GameObject, ObjectPoolConfig>();

        private GameOptimizer gameOptimizer;

        private static ObjectPool instance;
        public static ObjectPool Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = FindObjectOfType<ObjectPool>();
                }
                return instance;
            }
        }

        private void Awake()
        {
            instance = this;

            //Initialize optimizer
            gameOptimizer = GetComponent<GameOptimizer>();

            Initialize();
        }

        #region InEditor
        private void OnValidate()
        {
            //Update pool values
            for (int i = 0; i < objectPoolConfigs.Count; i++)
            {
                objectPoolConfigs[i].UpdateValues();
            }

            //Add to pool
            if (toAddGameObjects.Count > 0)
            {
                for (int i = 0; i < toAddGameObjects.Count; i++)
                {
                    // Each dropped object is checked against existing pool prefabs, so a duplicate
                    // only logs a warning; new pools start with minMaxRange (1, 1).
                    bool contains = false;
                    for (int j = 0; j < objectPoolConfigs.Count; j++)
                    {
                        if (objectPoolConfigs[j].prefab == toAddGameObjects[i])
                        {
                            Debug.LogWarning("Pool already exists for this object:" + toAddGameObjects[i].name);
                            contains = true;
                            break;
                        }
                    }
                    if (!contains)
                    {
                        objectPoolConfigs.Add(new ObjectPoolConfig(toAddGameObjects[i], new Vector2Int(1, 1)));
                    }
                }

                // Cleared so the same objects are not added again on the next validation.
                toAddGameObjects.Clear();
            }

            if (sortByName)
            {
                sortByName = false;
                objectPoolConfigs.Sort(delegate (ObjectPoolConfig x, ObjectPoolConfig y)
                {
                    return string.Compare(x.name, y.name);
                });
            }
        }
        #endregion

        private void Initialize()
        {
            for (int i = 0; i < objectPoolConfigs.Count; i++)
            {
                objectPoolConfigs[i].Initialize();

                // Dictionary.Add throws on a repeated key, so each prefab may appear in only one
                // config.
                pools.Add(objectPoolConfigs[i].prefab, objectPoolConfigs[i]);
            }
        }

        public static ObjectPoolConfig GetPool(GameObject prefab)
        {
            if (Instance.pools.TryGetValue(prefab, out var found))
            {
                return found;
            }
            return null;
        }

        public static GameObject Spawn(GameObject prefab)
        {
            if (Instance.pools.TryGetValue(prefab, out var found))
            {
                return found.Get();
            }
            else
            {
                // An auto-created pool has a minimum and a maximum of one idle instance.
                if (instance.isDynamic)
                {
                    var newPool = new ObjectPoolConfig(prefab, new Vector2Int(1, 1));
                    newPool.Initialize();
                    instance.pools.Add(prefab, newPool);

                    return newPool.Get();
                }
                else
                {
                    return null;
                }
            }
        }

        public static GameObject Spawn(GameObject prefab, Vector3 position, Quaternion rotation, Transform parent)
        {
            GameObject gameObject = Spawn(prefab);

            gameObject.transform.position = position;
            gameObject.transform.rotation = rotation;
            // Position and rotation are set before parenting; assigning Transform.parent keeps the
            // world placement, so they stay as given.
            gameObject.transform.parent = parent;

            return gameObject;
        }

        /// <summary>
        /// The pool is found through the building config's prefab, so the caller need not know
        /// which prefab made the instance. A type of None or a prefab without a pool leads to
        /// destruction instead.
        /// </summary>
        public static void DespawnBuildingByType(GameObject despawnedBuilding, BuildingType buildingType)
        {
            if (buildingType != BuildingType.None)
            {
                var building = Configurations._configs.buildings.GetBuildingByType(buildingType);
                if (Instance.pools.TryGetValue(building.prefab, out var found))
                {
                    found.Put(despawnedBuilding);
                    return;
                }
            }

            Destroy(despawnedBuilding);
        }

        public static void Despawn(GameObject prefab, GameObject despawnObject)
        {
            if (Instance.pools.TryGetValue(prefab, out var found))
            {
                found.Put(despawnObject);
            }
            else
            {
                Destroy(despawnObject);
            }
        }

        /// <summary>
        /// Scans pools in dictionary order and puts the object into the first one whose prefab name
        /// matches exactly; with no match the object is destroyed.
        /// </summary>
        public static void DespawnByName(string prefabName, GameObject despawnObject)
        {
            foreach (var pool in instance.pools)
            {
                if (pool.Value.prefab.name == prefabName)
                {
                    pool.Value.Put(despawnObject);
                    return;
                }
            }

            Destroy(despawnObject);
        }

        public static Transform GetContainer()
        {
            return Instance.transform;
        }
    }
}
