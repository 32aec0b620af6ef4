/*
 * Sets the entry's localized text, then forces layout rebuilds on the listed transforms in list
 * order so their sizes follow the new text at once.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using TerraScape.Loca;

namespace TerraScape.UI
{
    public class UnlockObjectiveEntry : MonoBehaviour
    {
        [SerializeField] protected TMPLocalization locaText;
        [SerializeField] private Image image;

        [SerializeField, Tooltip("Will be rebuild in this exact order!")] protected List<RectTransform> forcedRebuildTransforms = new List<RectTransform>();

        public void SetLoca(string locaId)
        {
            locaText.SetLoca(locaId);
            Utilities.Helper.ForceRebuildLayouts(forcedRebuildTransforms);
        }
    }
}
