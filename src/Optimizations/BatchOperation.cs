/*
 * Runs a list of batch steps one at a time over several frames and reports Progress as the
 * fraction of steps done. Start fixes the step count, then runs the steps one of two ways. A
 * coroutine waits a fixed update before each non-Immediate step, or an async chain waits 0.033
 * seconds instead. After the last step, onComplete runs. Batcher reads Started and IsDone to
 * schedule operations, and a running step may insert another step to run next.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using TerraScape.Gameplay;
using TerraScape.Utilities;
using UnityEngine;

namespace TerraScape.Optimizations
{
    [Serializable]
    public class BatchOperation
    {
        public enum BatchOperationExecutionType
        {
            Coroutine,
            Async,
            Induvidual_NOTSUPORTEDYET

        }
        public enum BatchTaskType
        {
            Immediate,
            WaitForUpdate,
            WaitForFixedUpdate
        }

        BatchTaskType type = BatchTaskType.WaitForUpdate;
        public BatchTaskType Type => type;

        public float Progress { get; private set; }

        /// <summary>
        /// True only when Progress is exactly 1, which happens when index equals targetCount; for
        /// example, 2 of 2 steps gives 2f / 2 = 1.
        /// </summary>
        public bool IsDone => Progress == 1;

        public bool Started { get; private set; }

        BatchOperationExecutionType batchOperationExecutionType;

        List<BatchTask> batchTasks;
        Action onComplete;

        int index;
        int targetCount;

        public BatchOperation()
        {

        }

        public BatchOperation(List<BatchTask> batchTasks, Action onComplete = null, BatchOperationExecutionType batchOperationExecutionType = BatchOperationExecutionType.Coroutine)
        {
            this.batchTasks = batchTasks;
            this.onComplete = onComplete;
            this.batchOperationExecutionType = batchOperationExecutionType;
        }

        /// <summary>
        /// The new step runs next. targetCount is set in Start and grows with each step inserted
        /// after Start.
        /// </summary>
        public void InsertNewAtCurrentIndex(BatchTask batchTask)
        {
            batchTasks.Insert(index, batchTask);
            if (Started)
                targetCount++;
        }

        public void Start()
        {
            index = 0;
            targetCount = batchTasks.Count;

            Started = true;
            if (batchOperationExecutionType == BatchOperationExecutionType.Coroutine)
            {
                StartBatchRoutine();
                return;
            }

            if (batchOperationExecutionType == BatchOperationExecutionType.Async)
            {
                StartAsync();
            }
        }

        /// <summary>
        /// Rewinds only the step index, so a started operation repeats from its first step; returns
        /// false if Start has not run.
        /// </summary>
        public bool TryRestart()
        {
            if(Started)
            { 
                index = 0; 
                return true;
            }
            return false;
        }

        #region AsyncVersion

        private void StartAsync()
        {
            TaskHelper.WaitOrCancel(OptimizeAsync());
        }

        private async Task OptimizeAsync()
        {
            if(batchTasks[index].GetBatchTaskType() != BatchTaskType.Immediate)
                await TaskHelper.WaitOrCancel(TaskHelper.DelayTask(0.033f));

            batchTasks[index].Invoke();
            index++;

            // With 4 steps, Progress goes 0.25, 0.5, 0.75, then 1.
            Progress = (float)index / targetCount;
            if (index < targetCount)
            {
                OptimizeAsync();
            }
            else
            {
                onComplete?.Invoke();
                Progress = 1;
            }
        }
        #endregion

        #region Routine
        private void StartBatchRoutine()
        {
            // The coroutine is hosted by Game.currentGame, not by Batcher, so Batcher's
            // StopAllCoroutines does not stop it.
            Game.currentGame.StartCoroutine(BatchRoutine());
        }

        IEnumerator BatchRoutine()
        {
            while (Progress < 1)
            {
                if (batchTasks[index].GetBatchTaskType() != BatchTaskType.Immediate)
                    yield return new WaitForFixedUpdate();

                // index advances before the step runs, so a step that calls
                // InsertNewAtCurrentIndex places the new step right after itself, where the next
                // pass of the loop picks it up.
                index++;
                batchTasks[index - 1].Invoke();

                Progress = (float)index / targetCount;
            }
            onComplete?.Invoke();
        }
        #endregion
    }
}
