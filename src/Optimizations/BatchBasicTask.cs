/*
 * Wraps a plain Action as a batch step with a chosen wait type, which defaults to
 * WaitForFixedUpdate; with no action set, Invoke does nothing.
 */
using System;
using UnityEngine;

namespace TerraScape.Optimizations
{
    public class BatchBasicTask : BatchTask
    {
        Action task;

        BatchOperation.BatchTaskType type = BatchOperation.BatchTaskType.WaitForFixedUpdate;

        public BatchBasicTask()
        {

        }

        /// <summary>
        /// The type tells the runner whether to wait a fixed update before invoking.
        /// </summary>
        public BatchBasicTask(Action task, BatchOperation.BatchTaskType type = BatchOperation.BatchTaskType.WaitForFixedUpdate)
        {
            this.task = task;
            this.type = type;
        }

        public override void Invoke()
        {
            task?.Invoke();
        }

        public override BatchOperation.BatchTaskType GetBatchTaskType()
        {
            return type;
        }
    }
}
