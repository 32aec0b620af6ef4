/*
 * Base for batch steps: an action plus a wait-type hint for runners.
 */
namespace TerraScape.Optimizations
{
    public abstract class BatchTask : object
    {
        public abstract void Invoke();
        public abstract BatchOperation.BatchTaskType GetBatchTaskType();
    }
}
