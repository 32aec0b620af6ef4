/*
 * Names object groups, from none or all props to trees and coast.
 */
namespace TerraScape.Optimizations
{
    public enum OptimizationGroupType
    {
        None,
        AllProps,
        Tree,
        BorderCliff,
        Transitions,
        Foliage,
        Coast,
        Mountains
    }
}
