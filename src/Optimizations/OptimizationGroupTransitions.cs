/*
 * Property-block optimization group that, when active, waits for the game's
 * initialization-complete event. It then only initializes, and optionally optimizes, the clusters
 * already registered with it, without scanning the map itself.
 */
using TerraScape.Gameplay;

namespace TerraScape.Optimizations
{
    [System.Serializable]
    public class OptimizationGroupTransitions : OptimizationGroupPropertyBlocks
    {
        public OptimizationGroupTransitions() { }

        public OptimizationGroupTransitions(OptimizationGroupType optimizationGroupType)
        {
            this.optimizationGroupType = optimizationGroupType;
        }

        public override void Initialize(GameOptimizer gameOptimizer)
        {
            if (!isActive)
            {
                return;
            }

            base.Initialize(gameOptimizer);

            Game.currentGame.onGameInitializationComplete += GatherData;
        }

        public override void GatherData()
        {
            InitializeAndOptimizeCluster();
        }
    }
}
