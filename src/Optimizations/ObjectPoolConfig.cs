/*
 * Holds one prefab's idle instances. minMaxRange.x is the level below which Get asks for a refill,
 * and minMaxRange.y caps how many returned instances are kept. Refills and the destruction of
 * surplus instances go through Batcher as coroutine operations, so that work happens after fixed
 * updates and not during the call. Put either keeps an instance hidden under the pool container or
 * destroys it.
 */
using MyBox;
using System.Collections.Generic;
using TerraScape.Buildings;
using UnityEngine;

namespace TerraScape.Optimizations
{
    [System.Serializable]
    public class ObjectPoolConfig
    {
        public GameObject prefab;
        [ReadOnly]
        public string name = string.Empty;
        public Vector2Int minMaxRange = new Vector2Int(1, 10);

        public bool destroyAndCreateNew;

        public bool refill = true;

        private List<GameObject> pool;

        public ObjectPoolConfig()
        {

        }
        public ObjectPoolConfig(GameObject prefab, Vector2Int minMaxRange)
        {
            this.prefab = prefab;
            this.minMaxRange = minMaxRange;
        }

        public void Initialize()
        {
            // Capacity is reserved for the maximum so the list need not grow.
            pool = new List<GameObject>(minMaxRange.y);
            for (int i = 0; i < minMaxRange.x; i++)
            {
                AddNewInstance();
            }
        }

        public void UpdateValues()
        {
            // Builds the inspector label; a prefab named Tree with range (1, 10) gives "Tree| Min:
            // 1 Max: 10".
            if (prefab != null)
                name = prefab.name + "| Min: " + minMaxRange.x.ToString() + " Max: " + minMaxRange.y.ToString();
        }

        public GameObject Get()
        {
            // An empty pool instantiates right away, so Get always has an instance to return.
            if (pool.Count == 0)
            {
                AddNewInstance();
            }

            GameObject gameObject = pool[0];
            pool.RemoveAt(0);

            if (pool.Count < minMaxRange.x)
            {
                //Not refill is used for shared pools that may retrieve a lot of instances.
                if (refill)
                    CreateNewInstanceAsBatch();
            }
            gameObject.SetActive(true);
            return gameObject;
        }
        public void Put(GameObject gameObject)
        {
            // destroyAndCreateNew never reuses returned objects: each one is destroyed and, with
            // refill, a replacement is queued when the pool is under its minimum.
            if (destroyAndCreateNew)
            {
                DestroyInstanceAsBatch(gameObject);
                if (refill)
                {
                    if (pool.Count < minMaxRange.x)
                        CreateNewInstanceAsBatch();
                }
                return;
            }

            // With range (1, 10), for example, ten idle instances are kept and an eleventh
            // returned one is destroyed.
            if (pool.Count >= minMaxRange.y)
            {
                DestroyInstanceAsBatch(gameObject);
                return;
            }

            pool.Add(gameObject);

            gameObject.transform.parent = ObjectPool.GetContainer();
            gameObject.SetActive(false);
        }

        private void AddNewInstance()
        {
            // Instantiates only when the pool is empty, so a queued refill adds nothing if an
            // instance was returned in the meantime.
            if (pool.Count > 0)
                return;

            pool.Add(MonoBehaviour.Instantiate(prefab, ObjectPool.GetContainer()));
            pool[pool.Count - 1].SetActive(false);
        }

        private void DestroyInstance(GameObject gameObject)
        {
            MonoBehaviour.Destroy(gameObject);
        }

        private void CreateNewInstanceAsBatch()
        {
            List<BatchTask> batchTasks = new List<BatchTask>();

            batchTasks.Add(new WaitForFixedUpdateBatchTask());
            batchTasks.Add(new BatchBasicTask(AddNewInstance, BatchOperation.BatchTaskType.WaitForFixedUpdate));

            Batcher.AddBatchOperation(new BatchOperation(batchTasks, null, BatchOperation.BatchOperationExecutionType.Coroutine));

        }
        private void DestroyInstanceAsBatch(GameObject gameObject)
        {
            // The object is hidden and moved out from under its parent at once, before the
            // deferred Destroy runs.
            gameObject.SetActive(false);
            gameObject.transform.parent = null;

            List<BatchTask> batchTasks = new List<BatchTask>();

            batchTasks.Add(new WaitForFixedUpdateBatchTask());
            batchTasks.Add(new GameObjectBatchTask(DestroyInstance, gameObject, BatchOperation.BatchTaskType.WaitForFixedUpdate));

            Batcher.AddBatchOperation(new BatchOperation(batchTasks, null, BatchOperation.BatchOperationExecutionType.Coroutine));
        }
    }
}
