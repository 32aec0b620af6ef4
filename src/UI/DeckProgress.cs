/*
 * Shows one deck's points progress as a fill bar with a tooltip, and shows its content only once
 * the fill reaches a threshold. Initialize reads the deck config and sets up the Movable on the
 * same object. SetProgress and AutoUpdateDeckProgressIfNotFullOrEmpty turn a DeckLevel into
 * current, target and previous-target points. SetDeckProgress stores these and either jumps the
 * bar or asks the DeckProgressBar to animate. The bar then calls back into OnScoreChanged for each
 * counted step and into OnUpdateFinished at the end. countingPoints, targetDeckPoints and
 * newTargetDeckPoints are shared by these calls, so a target that arrives mid-animation waits
 * until counting reaches the old target.
 */
using System;
using TerraScape.Configs;
using TerraScape.Gameplay;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TerraScape.UI
{
    public class DeckProgress : MonoBehaviour
    {
        [SerializeField] private RectTransform content;
        [SerializeField] private Image deckImage;
        [SerializeField] private Image tintImage;
        [SerializeField] private DeckProgressBar progressBar;
        [SerializeField] private TooltipTrigger tooltipTrigger;
        [SerializeField] private bool showProgressValuesInTooltip = true;
        [SerializeField] private bool showRelativePoints = true;
        [SerializeField] private bool overflowProgress;
        /// <summary>
        /// Fired whenever SetDeckProgress runs with isNew, which is the default, including the
        /// first setup from Initialize.
        /// </summary>
        [SerializeField] public UnityEvent onCurrentPointsChange;
        [SerializeField] public UnityEvent onScoreIncreaseStep;
        [SerializeField] public UnityEvent onProgressbarFilledCompletelyEvent;
        [SerializeField] private UnityEvent onDissolveAnimation;
        [SerializeField] private UnityEvent onBecomeVisible;
        [SerializeField] private UnityEvent onBecomeInvisible;

        public float progress => progressBar.GetFillValue();

        public Action onPositionIsCorrect;
        /// <summary>
        /// Starts true, so the first UpdateVisibility hides the content only if the fill is below
        /// showProgressLimit.
        /// </summary>
        private bool isVisible = true;
        private string deckLoca = "";
        private bool isAtCorrectPosition = true;

        /// <summary>
        /// Code-side counterpart of onProgressbarFilledCompletelyEvent;
        /// OnProgressBarFilledCompletely fires both.
        /// </summary>
        public Action<int> onProgressbarFilledCompletely;
        public Action<int> onProgressbarEmptied;
        
        private Action<int> onProgressBarUpdateFinished;
        private Action<float> onProgressChanged;
        
        private Action<DeckProgress> onManualValueUpdateCallback;
        private Movable movable;
        
        private int currentDeckPoints;
        private int targetDeckPoints;
        /// <summary>
        /// Most recently requested target, held here while counting has not yet reached the active
        /// targetDeckPoints.
        /// </summary>
        private int newTargetDeckPoints;
        private int prevTargetDeckPoints;
        /// <summary>
        /// Points the bar has counted up to so far, written on every OnScoreChanged step.
        /// </summary>
        private int countingPoints;
        
        /// <summary>
        /// Fill fraction at or above which the content is shown, compared against the bar's clamped
        /// 0..1 fill.
        /// </summary>
        private float showProgressLimit;

        public bool isAtFirstPosition => movable.currentIndex == 0;
        public bool IsVisible => isVisible;
        public DeckType deckType { get; private set; }

        /// <summary>
        /// Needs a Movable on the same GameObject, since every positioning call goes through it.
        /// The bar is zeroed before the first SetDeckProgress so the initial visibility check sees
        /// a fresh fill.
        /// </summary>
        public void Initialize(DeckType deckType, int currentDeckPoints, int targetDeckPoints, int prevTargetDeckPoints, RectTransform deckProgresDummyContainer, float showProgressLimit, Action<DeckProgress> onManualValueUpdateCallback = null)
        {
            var deck = Configurations._configs.decks.GetDeckByType(deckType);
            deckLoca = deck.deckLoca;
            deckImage.sprite = deck.image;
            if (tintImage != null) tintImage.color = deck.tintColor;
            this.deckType = deckType;
            name = deck.deckName;
            this.showProgressLimit = showProgressLimit;
            this.onManualValueUpdateCallback = onManualValueUpdateCallback;

            movable = GetComponent<Movable>();
            movable.Intialize(deckProgresDummyContainer);
            progressBar.SetFillValue(0);
            SetDeckProgress(currentDeckPoints, targetDeckPoints, prevTargetDeckPoints, false);

            UpdateVisibility();
        }


        public void SetMovableAutoPosition(bool autoUpdatePosition = true)
        {
            movable.shouldUpdatePosition = autoUpdatePosition;
            
            if (autoUpdatePosition) 
                movable.SetPositionDropSlotPosition();
        }
        
        public void MoveToSiblingIndex(int index, bool changeAlpha = false)
        {
            // The callback receives the index actually reached. onPositionIsCorrect fires once,
            // only when that equals the requested index, and is then cleared, so listeners must
            // subscribe again for each move.
            movable.MoveToSiblingIndex(index, changeAlpha, newIndex =>
            {
                this.isAtCorrectPosition = false;
                
                if (newIndex == index)
                {
                    this.isAtCorrectPosition = true;
                    onPositionIsCorrect?.Invoke();
                    onPositionIsCorrect = null;
                }
            });
        }
        
        public void AutoUpdateDeckProgressIfNotFullOrEmpty(bool withAnimation = true)
        {
            var deckLevel = Game.currentGame.localPlayer.GetCurrentDeckDeckLevel(deckType);
            var deck =  Configurations._configs.decks.GetDeckByType(deckType);
            var level = deckLevel.level;
            int next = deck.GetNextDeckUnlockLevel(level);
            // For example, level 5 with next unlock 10 gives 0.5 and updates, while level 0 or
            // level equal to next gives 0 or 1 and is skipped.
            var progress = level > 0 ? (float) level / next : 0f;
            
            if(progress != 0 && progress != 1)
            {
                SetProgress(deckLevel, withAnimation);
                UpdateVisibility();
            }
        }

        public void SetProgress(DeckLevel deckLevel, bool withAnimation = true, Action<float> onProgressChanged = null)
        {
            if (deckLevel.deckType == deckType)
            {
                var deck =  Configurations._configs.decks.GetDeckByType(deckType);
                var level = deckLevel.level;
                var next = deck.GetNextDeckUnlockLevel(level);
                var prev = deck.GetPreviousDeckUnlockLevel(level);
                // Replaces any earlier listener instead of adding to it; passing null clears it.
                this.onProgressChanged = null;
                this.onProgressChanged += onProgressChanged;
                SetDeckProgress(level, next, prev, withAnimation);
            }
        }

        public void SetProgressValue(float value)
        {
            progressBar.SetFillValue(value);
            UpdateVisibility();
            onManualValueUpdateCallback?.Invoke(this);
        }
        
        private void SetDeckProgress(int currentDeckPoints, int targetDeckPoints, int prevTargetDeckPoints, bool withAnimation = true, bool isNew = true)
        {
            this.currentDeckPoints = currentDeckPoints;
            newTargetDeckPoints = targetDeckPoints;
            // While counting is below the active target, the old target and previous target are
            // kept and only newTargetDeckPoints changes. For example, target 30, counting 20 and a
            // new target 50 keep 30 active. At counting 30 or more the new values take over.
            this.prevTargetDeckPoints = countingPoints < this.targetDeckPoints ? this.prevTargetDeckPoints : prevTargetDeckPoints;
            this.targetDeckPoints = countingPoints < this.targetDeckPoints ? this.targetDeckPoints : newTargetDeckPoints;
            
            progressBar.SetPoints(this.currentDeckPoints,this.targetDeckPoints, this.prevTargetDeckPoints);
            UpdateDeckProgress(withAnimation);
            if (isNew)onCurrentPointsChange?.Invoke();
        }
        
        private void UpdateDeckProgress(bool withAnimation = true)
        {
            if (withAnimation)
            {
                // Animated path: the fraction is taken from the points already counted, not the
                // new total. Prev 10, target 30 and counting 20 give 10/20 = 0.5, and the bar is
                // then handed counting and current points plus the step and finish callbacks.
                var currentPoints = countingPoints - prevTargetDeckPoints;
                var targetPoints = targetDeckPoints - prevTargetDeckPoints;
                float progress = (float)currentPoints / targetPoints;
                progressBar.UpdateProgressBar(progress, countingPoints, currentDeckPoints, OnProgressBarFilledCompletely, OnProgressBarEmptied, OnUpdateFinished, OnScoreChanged);
            }
            else
            {
                var currentPoints = currentDeckPoints - prevTargetDeckPoints;
                var targetPoints = targetDeckPoints - prevTargetDeckPoints;
                // Direct path: prev 10, target 30 and current 25 give 15/20 = 0.75. A target no
                // higher than prev gives 0 rather than dividing by zero or less.
                var progress = targetPoints > 0 ? (float)currentPoints / targetPoints : 0;
                SetProgressValue(progress);
                UpdateVisibility();
                movable.SetPositionDropSlotPosition();
                // Syncs countingPoints to the final value and refreshes the tooltip, as one
                // finished counting step would.
                OnScoreChanged(currentDeckPoints, currentDeckPoints, targetDeckPoints);
                onProgressChanged?.Invoke(progress);
            }
        }
        
        public void OnProgressBarFilledCompletely(int points)
        {
            onProgressbarFilledCompletely?.Invoke(points);
            onProgressbarFilledCompletelyEvent?.Invoke();
        }

        public void OnProgressBarEmptied(int points)
        {
            onProgressbarEmptied?.Invoke(points);
        }
        
        public void OnUpdateFinished(int points)
        {
            // Counting has caught up, so the finish is passed on. Otherwise the stored new target
            // is applied without animation.
            if(countingPoints == currentDeckPoints)
            {
                onProgressBarUpdateFinished?.Invoke(points);
                return;
            }
            
            SetDeckProgress(currentDeckPoints, newTargetDeckPoints, prevTargetDeckPoints, false);
        }
        
        /// <summary>
        /// The parameters shadow the fields of the same names: the tooltip and overflow check use
        /// the values passed by the bar, while prevTargetDeckPoints is the field.
        /// </summary>
        public void OnScoreChanged(int points, int currentDeckPoints, int targetDeckPoints)
        {
            countingPoints = this.currentDeckPoints = points;
            if (overflowProgress)
            {
                // With overflowProgress, reaching the active target moves the range on. Prev
                // becomes the old target and the pending new target becomes active, so the bar
                // keeps filling into the next range.
                if (currentDeckPoints == this.targetDeckPoints)
                {
                    prevTargetDeckPoints = this.targetDeckPoints;
                    this.targetDeckPoints = newTargetDeckPoints;
                }
                progressBar.SetPoints(this.currentDeckPoints, this.targetDeckPoints, prevTargetDeckPoints);
            }

            // update visibility
            UpdateVisibility();

            // update tooltip
            if (showProgressValuesInTooltip)
            {
                string pointsText = "";
                if (showRelativePoints)
                {
                    // Relative mode shows progress within the current range: prev 10, current 25
                    // and target 30 give " (15/20)". Absolute mode gives " (25/30)".
                    pointsText = $" ({currentDeckPoints - prevTargetDeckPoints}/{targetDeckPoints - prevTargetDeckPoints})";
                }
                else
                {
                    pointsText = $" ({currentDeckPoints}/{targetDeckPoints})";
                }
                tooltipTrigger.OverrideLocaId(deckLoca + pointsText);
            }
            else
            {
                tooltipTrigger.OverrideLocaId(deckLoca);
            }

            onScoreIncreaseStep?.Invoke();
            // Here progress is the property, so listeners receive the bar's current fill, not a
            // computed fraction.
            onProgressChanged?.Invoke(progress);
        }

        private void UpdateVisibility()
        {
            // For example, a limit of 0.2 and a fill of 0.1 hide the content. Events and SetActive
            // run only when the state actually flips.
            bool isVisible = progressBar.GetFillValue() >= showProgressLimit;
            if (isVisible != this.isVisible)
            {
                content.gameObject.SetActive(isVisible);
                this.isVisible = isVisible;
                if (isVisible)
                {
                    onBecomeVisible?.Invoke();
                }
                else
                {
                    onBecomeInvisible?.Invoke();
                }
            }
        }

        public void PlayDissolveAnimation()
        {
            onDissolveAnimation?.Invoke();
        }
    }
}
