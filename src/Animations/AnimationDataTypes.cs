/*
 * Declares plain data holders for animation and effects: the DoTween actions that can be chosen,
 * and serializable structs that pair a string id with a GameObject or a VisualEffect, one of them
 * also carrying start and stop chances.
 */
using UnityEngine;
using UnityEngine.VFX;

namespace TerraScape.Animations
{
    //! --------------------- Animation Data Types defined here --------------------- 
    #region DoTween
    public enum DoTweenAction
    {
        Play,
        PlayBackwards,
        Restart,
        Rewind,
    }
    #endregion

    [System.Serializable]
    public struct VfxObject
    {
        public string id;
        public GameObject gameobject;
    }

    [System.Serializable]
    public struct VfxElement
    {
        public string id;
        public VisualEffect effect;
    }


    [System.Serializable]
    public struct PotentialVfxElement
    {
        public string id;
        public VisualEffect effect;
        /// <summary>
        /// The Range attribute limits both chances to sliders from 0 to 1 in the Inspector.
        /// </summary>
        [Range (0,1)] public float startChance;
        [Range (0,1)] public float stopChance;
    }


}
