/*
 * Shows or hides a configured set of GameObjects, makes Selectables interactable or not, tints
 * texts and images while hidden, and restores their saved colors when shown. Start saves the
 * starting colors. ShowAndEnableContent, which subclasses drive, applies one state to everything
 * at once, and inverted flips that state.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TerraScape.UI
{
    public abstract class InputDependentContent : MonoBehaviour
    {
        [SerializeField]
        List<GameObject> gameObjects = new List<GameObject>();
        [SerializeField]
        List<UnityEngine.UI.Selectable> selectables = new List<UnityEngine.UI.Selectable>();
        [SerializeField]
        List<TMPro.TextMeshProUGUI> tintableTmpTexts = new List<TMPro.TextMeshProUGUI>();
        [SerializeField]
        List<Image> tintableImages = new List<Image>();
        [SerializeField]
        Color tintTmpColor;
        [SerializeField]
        Color tintImageColor;
        [SerializeField]
        bool inverted = false;

        /// <summary>
        /// These lists line up index for index with tintableTmpTexts and tintableImages: restoring
        /// reads previousTmpTextColors[i] for text i, so they must be filled before content is
        /// shown and must keep the same order.
        /// </summary>
        List<Color> previousTmpTextColors = new List<Color>();
        List<Color> previousImageColors = new List<Color>();

        protected virtual void Awake()
        {
        }

        protected virtual void Start()
        {
            // Colors are saved only while the list is empty, so the original colors are captured
            // once. Insert at index i on a list of i entries appends.
            if (previousTmpTextColors.Count == 0)
            {
                for (int i = 0; i < tintableTmpTexts.Count; i++)
                {
                    previousTmpTextColors.Insert(i, tintableTmpTexts[i].color);
                }
            }

            if (previousImageColors.Count == 0)
            {
                for (int i = 0; i < tintableImages.Count; i++)
                {
                    previousImageColors.Insert(i, tintableImages[i].color);
                }
            }
        }

        protected virtual void ShowAndEnableContent(bool show = true)
        {
            // Applied before anything else, so with inverted set, ShowAndEnableContent(true) hides
            // and tints.
            if (inverted) show = !show;
            foreach (GameObject obj in gameObjects)
            {
                obj.SetActive(show);
            }
            foreach (UnityEngine.UI.Selectable sel in selectables)
            {
                // Null selectables are skipped.
                if (sel != null)
                    sel.interactable = show;
            }

            for (int i = 0; i < tintableTmpTexts.Count; i++)
            {
                TMPro.TextMeshProUGUI tmp = tintableTmpTexts[i];

                if (show)
                {
                    tmp.color = previousTmpTextColors[i];
                }
                else
                {
                    tmp.color = tintTmpColor;
                }
            }

            for (int i = 0; i < tintableImages.Count; i++)
            {
                Image image = tintableImages[i];

                if (show)
                {
                    image.color = previousImageColors[i];
                }
                else
                {
                    image.color = tintImageColor;
                }
            }
        }
    }
}
