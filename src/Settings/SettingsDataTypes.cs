/*
 * Declares settings data: the supported localization languages and one serializable graphics
 * quality entry.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;

namespace TerraScape.Settings
{
    //! --------------------- Settings Data Types defined here --------------------- 

    /// <summary>
    /// Different languages supported, extend with 
    /// </summary>
    public enum LocaLanguage
    {
        /// <summary>
        /// Each language's integer value comes from its position in this list, so inserting an
        /// entry shifts the values of all later ones.
        /// </summary>
        english,
        german,
        french,
        italian,
        spanishspain,
        portuguesebrazil,
        dutch,
        polish,
        russian,
        japanese,
        korean,
        chinesesimple
    }

    [System.Serializable]
    public struct GraphicQuality
    {
        public string qualityLoca;
        /// <summary>
        /// Pairs a localization key for the label with a quality level number and a rendering
        /// VolumeProfile.
        /// </summary>
        public int qualityLevel;
        public VolumeProfile ppVolume;
    }
}
