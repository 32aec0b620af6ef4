/*
 * Wraps an action on a fixed GameObject as a batch step, so per-object work such as destruction
 * can be queued. The wait type defaults to WaitForFixedUpdate, and a missing action makes Invoke
 * do nothing.
 */
using System;
using UnityEngine;

namespace TerraScape.Optimizations
{
    public class GameObjectBatchTask : BatchTask
    {
        Action<GameObject> task;

        GameObject gameObject;

        BatchOperation.BatchTaskType type = BatchOperation.BatchTaskType.WaitForFixedUpdate;

        public GameObjectBatchTask()
        {

        }

        public GameObjectBatchTask(Action<GameObject> task, GameObject gameObject, BatchOperation.BatchTaskType type = BatchOperation.BatchTaskType.WaitForFixedUpdate)
        {
            this.task = task;
            this.gameObject = gameObject;
            this.type = type;
        }

        public override void Invoke()
        {
            task?.Invoke(gameObject);
        }

        public override BatchOperation.BatchTaskType GetBatchTaskType()
        {
            return type;
        }
    }
}
