/*
 * Queues batch operations and runs them from one coroutine on a scene-wide instance. It keeps at
 * most parallelBatchOperations started at the front of the queue and drops each one once it
 * reports done. AddBatchOperation starts the loop when it is idle, and the loop ends when the
 * queue empties. DestroyGameobject uses this queue to defer destruction over fixed updates.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TerraScape.Optimizations
{
    public class Batcher : MonoBehaviour
    {
        [SerializeField]
        int parallelBatchOperations = 3;

        List<BatchOperation> batchOperations = new List<BatchOperation>();

        private static Batcher instance;
        public static Batcher Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = FindObjectOfType<Batcher>();
                }
                return instance;
            }
        }

        private bool isBatching;
        public bool IsRunning => isBatching;

        private void Awake()
        {
            instance = this;
        }

        private void OnDestroy()
        {
            StopAllCoroutines();
        }

        public static void AddBatchOperation(BatchOperation batchOperation)
        {
            if (Instance == null)
            {
                Debug.LogWarning("Could not add Batch operation - batcher instance does not exist");
                return;
            }

            Instance.batchOperations.Add(batchOperation);

            if (!Instance.isBatching)
                Instance.StartCoroutine(Instance.BatchRoutine());

        }

        private IEnumerator BatchRoutine()
        {
            isBatching = true;
            while (batchOperations.Count > 0)
            {
                // Only the first executeCount entries are touched; with 3 slots and 5 queued, for
                // example, the fourth starts only after one of the first three is removed.
                int executeCount = batchOperations.Count > parallelBatchOperations ? parallelBatchOperations : batchOperations.Count;

                for (int i = 0; i < executeCount; i++)
                {
                    if (!batchOperations[i].Started)
                    {
                        batchOperations[i].Start();
                    }
                }

                // Walks backward so RemoveAt does not shift entries the loop has yet to check.
                for (int i = executeCount - 1; i >= 0; i--)
                {
                    if (batchOperations[i].IsDone)
                    {
                        batchOperations.RemoveAt(i);
                    }
                }
                yield return null;
            }
            isBatching = false;
        }

        /// <summary>
        /// Hides and unparents the object at once, then destroys it through the queue. The empty
        /// spacer and the destroy step each wait a fixed update first, so Destroy runs after two of
        /// them.
        /// </summary>
        public static void DestroyGameobject(GameObject gameObject)
        {
            gameObject.SetActive(false);
            gameObject.transform.parent = null;

            List<BatchTask> batchTasks = new List<BatchTask>();

            batchTasks.Add(new WaitForFixedUpdateBatchTask());
            batchTasks.Add(new GameObjectBatchTask(Destroy, gameObject, BatchOperation.BatchTaskType.WaitForFixedUpdate));

            AddBatchOperation(new BatchOperation(batchTasks, null, BatchOperation.BatchOperationExecutionType.Coroutine));

        }
    }
}
