using System;
using System.Collections.Generic;
using UnityEngine;

namespace TerraScape.Configs
{
    /// <summary>
    /// One hint of the glossary: its title and its text, both loca ids.
    /// </summary>
    [Serializable]
    public struct GlossaryHint
    {
        public string hintTitleLoca;
        public string hintTextLoca;
    }

    /// <summary>
    /// The hints the glossary lists, in order.
    /// </summary>
    [CreateAssetMenu(fileName = "GlossaryHints", menuName = "Configs/Glossary Hints")]
    public class GlossaryHints : ScriptableObject
    {
        [SerializeField]
        private List<GlossaryHint> glossaryHints = new List<GlossaryHint>();

        public List<GlossaryHint> GetGlossaryHints()
        {
            return glossaryHints;
        }

        /// <summary>
        /// The hint with that title; null when there is none.
        /// </summary>
        public GlossaryHint? GetGlossaryHintByTitleLoca(string hintTitleLoca)
        {
            for (int i = 0; i < glossaryHints.Count; i++)
            {
                if (glossaryHints[i].hintTitleLoca == hintTitleLoca) return glossaryHints[i];
            }
            return null;
        }
    }
}
