/*
 * Displays one objective line: text, an optional progress field, an optional icon and any number
 * of reward entries, all colored by state. SetState maps the event state to colors. Awake and
 * Active get normal colors, while Completed and Failed get their own colors and may start a timed
 * fade-out that destroys the entry. Each visible change calls RebuildLayout, which rebuilds this
 * entry and asks the objective panel for a deferred rebuild, so a running game with a game menu is
 * required. Rewards made by SetReward are kept in a list so later color changes and fades reach
 * them.
 */
using System.Collections;
using System.Collections.Generic;
using MyBox;
using TerraScape.Configs;
using TerraScape.Configs.Objectives;
using TerraScape.GameEvents;
using TerraScape.Gameplay;
using TerraScape.UI;
using TerraScape.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TerraScape.Objectives
{
    public class UiObjective : MonoBehaviour
    {
        [SerializeField]
        private RectTransform rootLayout;
        [SerializeField]
        private TextMeshProUGUI textField;

        [Header("Colors")]
        [SerializeField]
        private Color normalColor = Color.white;
        [SerializeField]
        private Color completedColor = Color.green;
        [SerializeField]
        private Color failedColor = Color.red;
        [SerializeField]
        private Color rewardColor = Color.green;
        [SerializeField]
        private Color penaltyColor = Color.red;

        //  I C O N

        [Header("Icon")]
        [SerializeField]
        private Image icon;
        [SerializeField]
        private GameObject iconParent;

        //  P R O G R E S S

        [Header("Progress")]
        [SerializeField]
        private GameObject progressContainer;
        [SerializeField]
        private TextMeshProUGUI progressField;

        //  R E W A R D

        [Header("Rewards")]
        [SerializeField]
        private GameObject rewardPrefab;
        [SerializeField]
        private Transform rewardContainer;

        //  E X T R A

        [Header("Extra")]
        [SerializeField]
        private bool destroyOnCompletionOrFailed = true;
        [SerializeField]
        private float destroyDelay = 5.0f;
        [SerializeField]
        private float destroyFadeOutTime = 1.5f;
        [SerializeField]
        private List<Image> fadedImages = new List<Image>();
        [SerializeField]
        private List<TextMeshProUGUI> fadedText = new List<TextMeshProUGUI>();

        //  L O C A L

        private List<UiObjectiveReward> uiObjectiveRewards = new List<UiObjectiveReward>();

        /// <summary>
        /// ObjectivePanel reads this from the prefabs; TryDestroy sets it to false on this instance
        /// once the fade starts.
        /// </summary>
        public bool DestroyOnCompletionOrFailed => destroyOnCompletionOrFailed;

        /// <summary>
        /// Set by each SetReward call, so the last reward's sign picks the normal reward color for
        /// all of them.
        /// </summary>
        public bool IsPositiveReward { get; set; }

        private void Awake()
        {
            // No rewards exist yet at Awake, so this colors only the text and progress field.
            SetNormalColor(onlyText: true);
        }

        public void SetText(string text)
        {
            textField.text = text;
            RebuildLayout();
        }

        public void SetCompletedColor()
        {
            textField.color = completedColor;
            SetRewardColor(completedColor);
            SetProgressColor(completedColor);
        }

        public void SetFailedColor()
        {
            textField.color = failedColor;
            SetRewardColor(failedColor);
            SetProgressColor(failedColor);
        }

        /// <summary>
        /// onlyText leaves reward icons untinted and colors only reward texts; positive rewards get
        /// rewardColor, others penaltyColor.
        /// </summary>
        public void SetNormalColor(bool onlyText = false)
        {
            textField.color = normalColor;
            SetRewardColor((IsPositiveReward) ? rewardColor : penaltyColor, onlyText);
            SetProgressColor(normalColor);
        }

        private void SetRewardColor(Color color, bool onlyText = false)
        {
            for (int i = 0; i < uiObjectiveRewards.Count; i++)
            {
                uiObjectiveRewards[i].SetColor(color, onlyText);
            }
        }

        private void SetProgressColor(Color color)
        {
            if(progressField != null)
                progressField.color = color;
        }

        public void SetState(GameEventState gameEventState, ObjectiveIconType objectiveIconType)
        {
            // Awake and Active only restore normal colors; the icon and destroy logic are
            // untouched.
            if(gameEventState is GameEventState.Awake or GameEventState.Active)
            {
                SetNormalColor();
                return;
            }

            if (gameEventState is GameEventState.Completed)
            {
                // The Completion icon is shown only through this path, because SetIcon hides it
                // unless completed is true.
                if (objectiveIconType == ObjectiveIconType.Completion)
                    SetIcon(objectiveIconType, completed: true);
                SetCompletedColor();
                TryDestroy();
            }
            else if (gameEventState is GameEventState.Failed)
            {
                SetFailedColor();
                TryDestroy();
            }
        }

        public void SetProgress(string value)
        {
            // Layout is rebuilt only when the container first appears; later text updates do not
            // trigger a rebuild.
            if(!progressContainer.activeSelf)
            {
                progressContainer.SetActive(true);
                RebuildLayout();
            }

            progressField.text = value;
        }

        /// <summary>
        /// Each call adds another reward entry; nothing here removes earlier ones.
        /// </summary>
        public void SetReward(string rewardAmount, Sprite rewardSprite, string rewardIconTooltipLocaID, bool isPositive)
        {
            IsPositiveReward = isPositive;
            UiObjectiveReward objectiveReward = Instantiate(rewardPrefab, rewardContainer).GetComponent<UiObjectiveReward>();
            objectiveReward.SetValues(rewardAmount, rewardSprite, rewardIconTooltipLocaID);
            uiObjectiveRewards.Add(objectiveReward);

            RebuildLayout();
        }

        public virtual void SetIcon(ObjectiveIconType objectiveIconType, bool completed = false)
        {
            // Example: SetIcon(Completion) while active hides the icon; SetState(Completed,
            // Completion) later shows it.
            if (objectiveIconType == ObjectiveIconType.None || (objectiveIconType == ObjectiveIconType.Completion && !completed))
            {
                iconParent.SetActive(false);
                RebuildLayout();
                return;
            }
            else if (!iconParent.activeSelf)
            {
                iconParent.SetActive(true);
                // Moves the icon to the end of its parent so it appears after the other children
                // in layout order.
                iconParent.transform.SetAsLastSibling();
                RebuildLayout();
            }

            // Sprite and color are read from the objectives config on every call, even when the
            // icon was already visible.
            ObjectiveIconSetting objectiveIconSetting = Configurations._configs.objectives.GetObjectiveIconSetting(objectiveIconType);

            icon.sprite = objectiveIconSetting.icon;
            icon.color = objectiveIconSetting.iconColor;
        }

        /// <summary>
        /// Rebuilds this entry at once, then lets the panel schedule its own end-of-frame rebuild.
        /// </summary>
        protected void RebuildLayout()
        {
            Helper.ForceRebuildLayout(rootLayout);

            Game.currentGame.gameMenu.GetObjectivePanel().UpdateLayout();
        }

        /// <summary>
        /// Clearing the flag makes this one-shot: later Completed or Failed states recolor the
        /// entry but start no second coroutine.
        /// </summary>
        private void TryDestroy()
        {
            if (destroyOnCompletionOrFailed)
            {
                destroyOnCompletionOrFailed = false;
                StartCoroutine(DestroyRoutine());
            }
        }

        /// <summary>
        /// With the defaults it waits 5 s, fades for 1.5 s and waits 0.5 s more, so the entry is
        /// destroyed about 7 s after the state change.
        /// </summary>
        private IEnumerator DestroyRoutine()
        {
            yield return new WaitForSeconds(destroyDelay);

            for (int i = 0; i < fadedImages.Count; i++)
            {
                fadedImages[i].CrossFadeAlpha(0f, destroyFadeOutTime, false);
            }

            for (int i = 0; i < fadedText.Count; i++)
            {
                fadedText[i].CrossFadeAlpha(0f, destroyFadeOutTime, false);
            }

            for (int i = 0; i < uiObjectiveRewards.Count; i++)
            {
                uiObjectiveRewards[i].CrossFadeAlpha(destroyFadeOutTime);
            }

            // The extra 0.5 s lets the cross-fades finish before the object is removed.
            yield return new WaitForSeconds(destroyFadeOutTime + 0.5f);

            // The panel is asked to re-layout as this entry leaves it.
            Game.currentGame.gameMenu.GetObjectivePanel().UpdateLayout();
            Destroy(gameObject);
        }
    }
}
