using System;
using System.Collections.Generic;
using UnityEngine;

namespace TerraScape.WFC.Test.Hexagons
{
    /// <summary>
    /// One tile the solver can put into a slot. Its weight sets how often it is picked against the
    /// other modules still possible there.
    /// </summary>
    [Serializable]
    public class Module
    {
        public string name;
        public Biome biome;
        [Min(0f)]
        public float weight = 1f;
    }

    /// <summary>
    /// Every module a slot starts with.
    /// </summary>
    [CreateAssetMenu(fileName = "ModuleInfos", menuName = "WFC/ModuleInfos", order = 1)]
    public class ModuleInfos : ScriptableObject
    {
        [SerializeField]
        private List<Module> modules = new List<Module>();

        /// <summary>
        /// Modules with a weight of 0 are never picked, so they are left out.
        /// </summary>
        public List<Module> GetModules()
        {
            return modules.FindAll(module => module != null && module.weight > 0f);
        }
    }
}
