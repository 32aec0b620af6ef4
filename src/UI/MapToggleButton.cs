/*
 * A base for map buttons built on a Toggle. It shows a name, an icon, ranking marks and a
 * highscore, and every setter rebuilds the listed layouts at once and, when the object is active,
 * again at the end of the frame. Initialize must run first, because it fetches the toggle and
 * records the background colour that unlocked buttons restore.
 */
using System.Collections;
using System.Collections.Generic;
using TerraScape.Loca;
using TerraScape.Utilities;
using UnityEngine;
using UnityEngine.UI;

namespace TerraScape.UI
{
    [RequireComponent(typeof(Toggle))]
    public class MapToggleButton : MonoBehaviour
    {
        [Header("UI references & co")]
        [SerializeField] protected TMPLocalization nameLoca;
        [SerializeField] protected Image mapIcon;
        [SerializeField] protected RectTransform lockedRect;
        [SerializeField] protected TMPLocalization highscoreLoca;
        [SerializeField] protected string highscoreLocaId = "ui_map_highscore";
        [SerializeField, Tooltip("make sure to serialize them in the correct order 1->3")]
        protected Transform[] mapRankingTransforms;
        [SerializeField] protected Image backgroundImage;
        [SerializeField] protected Color lockedBackgroundColor;
        protected Color defaultBackgroundColor;

        [Header("Layout")]
        [SerializeField, Tooltip("Will be rebuild in this exact order!")]
        private List<RectTransform> forcedRebuildTransforms = new List<RectTransform>();

        /// <summary>
        /// Set by Initialize; it is null until Initialize runs.
        /// </summary>
        public Toggle toggle;

        protected bool isUnlocked;
        protected Configs.MapRanking mapRanking;

        protected void Initialize()
        {
            toggle = GetComponent<Toggle>();
            if (toggle != null)
                toggle.onValueChanged.AddListener(OnToggleValueChange);

            // Captured before any tint is applied, so it holds the prefab's own colour.
            defaultBackgroundColor = backgroundImage.color;
            RebuildLayout();
            // Coroutines cannot start on an inactive object, so an inactive button gets only the
            // immediate rebuild.
            if (isActiveAndEnabled) StartCoroutine(RebuildLayoutAtEndOfFrame());
        }

        public virtual void SetUnlocked(bool unlocked = true)
        {
            toggle.interactable = unlocked;

            isUnlocked = unlocked;
            RebuildLayout();
            if (isActiveAndEnabled) StartCoroutine(RebuildLayoutAtEndOfFrame());
        }

        public void SetRanking(Configs.MapRanking mapRanking)
        {
            this.mapRanking = mapRanking;
            for (int i = 0; i < mapRankingTransforms.Length; i++)
            {
                // The ranking's integer value is the number of marks shown: a value of 2 activates
                // the first two transforms and hides the rest.
                mapRankingTransforms[i].gameObject.SetActive(i < (int)this.mapRanking);
            }

            RebuildLayout();
            if (isActiveAndEnabled) StartCoroutine(RebuildLayoutAtEndOfFrame());
        }

        public void SetHighscore(int highscore)
        {
            if (highscore > 0)
            {
                // The key and the score are passed as one string separated by a space; a highscore
                // of zero or less hides the label instead.
                highscoreLoca.SetLoca($"{highscoreLocaId} {highscore}");
                highscoreLoca.gameObject.SetActive(true);
            }
            else
            {
                highscoreLoca.gameObject.SetActive(false);
            }
            RebuildLayout();
            if (isActiveAndEnabled) StartCoroutine(RebuildLayoutAtEndOfFrame());
        }

        protected virtual void OnToggleValueChange(bool toggled)
        {
        }

        protected IEnumerator RebuildLayoutAtEndOfFrame()
        {
            // A second pass after the frame ends picks up layout changes made later in the same
            // frame.
            yield return new WaitForEndOfFrame();
            RebuildLayout();
        }

        protected void RebuildLayout()
        {
            Helper.ForceRebuildLayouts(forcedRebuildTransforms);
        }
    }
}
