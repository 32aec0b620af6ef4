using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace TerraScape.WFC.Test.Hexagons.Map
{
    /// <summary>
    /// Wave function collapse over the hex slots of WFCHelper's grid. Every slot starts with all
    /// modules; collapsing one picks a single module by weight, and propagation then removes from
    /// the neighbours every module whose biome cannot border any module left in the slot, spreading
    /// until nothing changes. A slot left without modules is a contradiction and ends the run
    /// with null. The async steps run on the calling thread and yield now and then, so the engine
    /// keeps drawing frames while a large map is solved.
    /// </summary>
    public static class WFCFunctions
    {
        /// <summary>
        /// Collapses (or predefined slots) handled between two yields.
        /// </summary>
        private const int slotsPerYield = 64;

        private static int cellCount;
        private static List<Module> modules = new List<Module>();
        private static BiomeInfos biomeInfos;
        private static NeighborCountStyle neighborCountStyle;
        private static bool log;
        private static CancellationTokenSource cancellationTokenSource;
        private static Slot[] slots;

        public static void Initialize(int cellCount, ModuleInfos moduleInfos, BiomeInfos biomeInfos, NeighborCountStyle neighborCountStyle, bool log, CancellationTokenSource cancellationTokenSource = null)
        {
            WFCFunctions.cellCount = cellCount;
            WFCFunctions.modules = moduleInfos != null ? moduleInfos.GetModules() : new List<Module>();
            WFCFunctions.biomeInfos = biomeInfos;
            WFCFunctions.neighborCountStyle = neighborCountStyle;
            WFCFunctions.log = log;
            WFCFunctions.cancellationTokenSource = cancellationTokenSource;
        }

        /// <summary>
        /// A fresh grid of cellCount * cellCount slots, each with every module possible.
        /// </summary>
        public static void InitializeDefaults(int cellCount)
        {
            WFCFunctions.cellCount = cellCount;
            slots = new Slot[cellCount * cellCount];
            for (int i = 0; i < slots.Length; i++)
            {
                slots[i] = new Slot(i, modules);
            }
        }

        /// <summary>
        /// With makeOuterSlotsWater the outer ring may only keep water modules; the restriction is
        /// propagated inward. Without water modules in the set the ring is left open.
        /// </summary>
        public static async Task CreatePredefinedSlotsAsync(bool makeOuterSlotsWater)
        {
            if (!makeOuterSlotsWater || slots == null)
            {
                return;
            }

            if (!modules.Exists(IsWaterModule))
            {
                Debug.LogWarning("## WFC - no water modules, outer slots stay open");
                return;
            }

            int handled = 0;
            for (int i = 0; i < slots.Length; i++)
            {
                if (!WFCHelper.IsOuterSlot(i))
                {
                    continue;
                }

                if (slots[i].Restrict(IsWaterModule) && !Propagate(i))
                {
                    Debug.LogWarning("## WFC - contradiction while setting outer slot " + i);
                    return;
                }

                if (++handled % slotsPerYield == 0)
                {
                    await Task.Yield();
                    if (IsCancelled) return;
                }
            }

            if (log)
            {
                Debug.LogFormat("## WFC - {0} outer slots set to water", handled);
            }
        }

        /// <summary>
        /// Collapses the slots in the given order, then any slot the order left out, and returns
        /// the solved grid; null after a contradiction or a cancel.
        /// </summary>
        public static async Task<Slot[]> CreateSlotsAsync(List<int> slotOrder)
        {
            if (slots == null)
            {
                return null;
            }

            List<int> order = new List<int>(slotOrder);
            HashSet<int> ordered = new HashSet<int>(slotOrder);
            for (int i = 0; i < slots.Length; i++)
            {
                if (!ordered.Contains(i))
                {
                    order.Add(i);
                }
            }

            int collapsed = 0;
            foreach (int index in order)
            {
                Slot slot = slots[index];
                if (slot.IsContradicted)
                {
                    LogContradiction(index);
                    return null;
                }

                if (!slot.IsCollapsed)
                {
                    slot.Collapse(PickModule(slot));
                    if (!Propagate(index))
                    {
                        LogContradiction(index);
                        return null;
                    }
                }

                if (++collapsed % slotsPerYield == 0)
                {
                    await Task.Yield();
                    if (IsCancelled) return null;
                }
            }

            if (log)
            {
                Debug.LogFormat("## WFC - {0} slots collapsed", collapsed);
            }
            return slots;
        }

        private static bool IsCancelled => cancellationTokenSource != null && cancellationTokenSource.IsCancellationRequested;

        private static bool IsWaterModule(Module module)
        {
            return biomeInfos != null && biomeInfos.IsWater(module.biome);
        }

        /// <summary>
        /// Weighted random pick among the slot's modules; see NeighborCountStyle.
        /// </summary>
        private static Module PickModule(Slot slot)
        {
            List<Module> possible = slot.GetPossibleModulesList();
            float[] weights = new float[possible.Count];
            float total = 0f;

            for (int m = 0; m < possible.Count; m++)
            {
                float weight = possible[m].weight;
                if (neighborCountStyle == NeighborCountStyle.Weighted)
                {
                    weight *= 1 + CountCollapsedNeighbors(slot.index, possible[m].biome);
                }
                weights[m] = weight;
                total += weight;
            }

            float pick = Random.value * total;
            for (int m = 0; m < possible.Count; m++)
            {
                pick -= weights[m];
                if (pick < 0f)
                {
                    return possible[m];
                }
            }
            return possible[possible.Count - 1];
        }

        private static int CountCollapsedNeighbors(int index, Biome biome)
        {
            int count = 0;
            for (int d = 0; d < 6; d++)
            {
                int n = WFCHelper.GetNeighborIndex(index, d);
                if (n >= 0 && slots[n].IsCollapsed && slots[n].GetPossibleModulesList()[0].biome == biome)
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Spreads the change of one slot through the grid. Returns false when a slot runs out of
        /// modules.
        /// </summary>
        private static bool Propagate(int startIndex)
        {
            Stack<int> changed = new Stack<int>();
            changed.Push(startIndex);

            while (changed.Count > 0)
            {
                int index = changed.Pop();
                List<Module> sourceModules = slots[index].GetPossibleModulesList();
                if (sourceModules.Count == 0)
                {
                    return false;
                }

                for (int d = 0; d < 6; d++)
                {
                    int n = WFCHelper.GetNeighborIndex(index, d);
                    if (n < 0)
                    {
                        continue;
                    }

                    bool removed = slots[n].Restrict(module => sourceModules.Exists(source => WFCHelper.CanBeNeighbors(source.biome, module.biome)));
                    if (removed)
                    {
                        if (slots[n].IsContradicted)
                        {
                            return false;
                        }
                        changed.Push(n);
                    }
                }
            }
            return true;
        }

        private static void LogContradiction(int index)
        {
            if (log)
            {
                Debug.LogWarningFormat("## WFC - contradiction at slot {0}", index);
            }
        }
    }
}
