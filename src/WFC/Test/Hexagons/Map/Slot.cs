using System.Collections.Generic;

namespace TerraScape.WFC.Test.Hexagons.Map
{
    /// <summary>
    /// One cell of the solver grid with the modules it can still take. It is collapsed once a
    /// single module is left and contradicted when none is.
    /// </summary>
    public class Slot
    {
        public int index { get; private set; }

        private List<Module> possibleModules;

        public Slot(int index, List<Module> modules)
        {
            this.index = index;
            possibleModules = new List<Module>(modules);
        }

        public bool IsCollapsed => possibleModules.Count == 1;

        public bool IsContradicted => possibleModules.Count == 0;

        /// <summary>
        /// The live list, not a copy.
        /// </summary>
        public List<Module> GetPossibleModulesList()
        {
            return possibleModules;
        }

        /// <summary>
        /// Keeps only the given module.
        /// </summary>
        public void Collapse(Module module)
        {
            possibleModules.Clear();
            possibleModules.Add(module);
        }

        /// <summary>
        /// Removes every module the predicate rejects and reports whether anything was removed.
        /// </summary>
        public bool Restrict(System.Predicate<Module> keep)
        {
            return possibleModules.RemoveAll(module => !keep(module)) > 0;
        }
    }
}
