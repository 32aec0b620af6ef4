/*
 * Base class for hoverable card buttons. It keeps a card count shown as text, a selection state
 * that can recolor the button, and two highlight objects for new unlocks and new draws. Hover
 * events from Hoverable set isHovered and call the virtual ShowInfo. Subclasses override ShowInfo
 * and SelectCard, and by default SelectCard toggles the selection. Start caches the Button and its
 * normal color, which SetSelected needs, so selection only works after Start has run.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using TerraScape.Loca;
using UnityEngine.Events;

namespace TerraScape.UI
{
    [RequireComponent(typeof(Button))]
    public class CardButton : Hoverable<Button>
    {
        [SerializeField]
        [FormerlySerializedAs("buildingPreview")]
        protected Image cardPreview;
        [SerializeField]
        [FormerlySerializedAs("buildingName")]
        protected TMPLocalization cardName;
        [SerializeField]
        [FormerlySerializedAs("buildingCount")]
        protected TextMeshProUGUI cardCount;
        /// <summary>
        /// When false, the count badge is hidden only for a count of exactly 1. Counts of 0,
        /// negative counts and counts above 1 are still shown.
        /// </summary>
        [SerializeField]
        private bool showCardCountIfOnlyOne = true;
        [SerializeField]
        private RectTransform cardCountRect;
        [SerializeField]
        protected TooltipTrigger tooltipTrigger;

        [SerializeField] 
        private GameObject newUnlockHighlight;
        [SerializeField] 
        private GameObject newDrawHighlight;
        
        /// <summary>
        /// Marks every card as newly drawn when it first starts, unless this is turned off.
        /// </summary>
        [SerializeField] 
        private bool highlightNewDrawOnStart = true;

        [SerializeField] 
        private bool overrideButtonColors = true;
        [SerializeField]
        private Color selectedColor;

        [SerializeField]
        protected UnityEvent onIncreaseCardCount;
        [SerializeField]
        protected UnityEvent onDecreaseCardCount;

        [SerializeField] 
        protected bool showCardInfo = true;
        
        [SerializeField]
        protected bool showTooltip;
        [SerializeField]
        protected bool showTooltipWhileSelected;

        [Header("Other")]
        [SerializeField] 
        private GameObject targetDummy;

        private Button button;

        public bool isSelected { get; private set; }
        public bool isHovered { get; private set; }
        public bool isNewUnlockHighlighted { get; private set; }
        public bool isNewDrawHighlighted { get; private set; }
        
        protected int count;

        /// <summary>
        /// The button's own normal color as it was at Start, put back when the card is deselected.
        /// </summary>
        private Color normalColor;

        private void Start()
        {
            button = GetComponent<Button>();
            normalColor = button.colors.normalColor;

            if (highlightNewDrawOnStart)
            {
                HighlightNewDraw();
            }
        }

        /// <summary>
        /// Stores the count without clamping and returns true when it drops below 1, which tells
        /// the caller the stack is used up. For example, SetCount(0) returns true and SetCount(2)
        /// returns false.
        /// </summary>
        public bool SetCount(int count)
        {
            this.count = count;
            cardCount.text = this.count.ToString();
            cardCountRect.gameObject.SetActive(this.count != 1 || showCardCountIfOnlyOne);
            return this.count < 1;
        }

        /// <summary>
        /// The decrease event fires before the new count is applied. A count of 1 goes to 0 and
        /// returns true.
        /// </summary>
        public bool ReduceCount()
        {
            onDecreaseCardCount?.Invoke();
            return SetCount(count - 1);
        }

        public bool AddCount( int addCount = 1)
        {
            onIncreaseCardCount?.Invoke();
            // The += changes the field before the clamp, but SetCount overwrites it right after.
            // For example, a count of 2 with addCount -5 leaves the field at -3, newCount becomes
            // 0, and SetCount(0) stores 0 and returns true.
            var newCount = Mathf.Max(0, count += addCount);

            // Any added card, even a negative addition, turns the new-draw highlight on.
            HighlightNewDraw();
            
            return SetCount(newCount);
        }

        public virtual void SelectCard() { SetSelected(!isSelected); }
        
        /// <summary>
        /// The state, colors and EventSystem focus change only when the value differs, but the
        /// color refresh at the end runs on every call.
        /// </summary>
        public void SetSelected(bool selected = true)
        {
            if (isSelected != selected)
            {
                isSelected = selected;

                if (overrideButtonColors)
                {
                    var colors = button.colors;
                    // Both the normal and the selected color are set, so the card shows
                    // selectedColor whether or not the EventSystem has it focused.
                    colors.normalColor = selected ? selectedColor : normalColor;
                    colors.selectedColor = selected ? selectedColor : normalColor;
                    button.colors = colors;
                }

                if (selected)
                {
                    button.Select();
                }
                else if (EventSystem.current.currentSelectedGameObject == button.gameObject)
                {
                    EventSystem.current.SetSelectedGameObject(null);
                }
            }

            // workaround to force color update
            button.interactable = false;
            button.enabled = false;
            button.enabled = true;
            button.interactable = true;
        }

        public void HighlightNewUnlock(bool highlighted = true)
        {
            // With no highlight object assigned, the flag is left unchanged, so
            // isNewUnlockHighlighted stays false.
            if (isNewUnlockHighlighted != highlighted && newUnlockHighlight != null)
            {
                isNewUnlockHighlighted = highlighted;
                newUnlockHighlight.SetActive(highlighted);
            }
        }
        
        public void HighlightNewDraw(bool highlighted = true)
        {
            // Same rule as the unlock highlight: with no object assigned, nothing is stored.
            if (isNewDrawHighlighted != highlighted && newDrawHighlight != null)
            {
                isNewDrawHighlighted = highlighted;
                newDrawHighlight.SetActive(highlighted);
            }
        }

        protected override void OnHover(bool hover, PointerEventData eventData)
        {
            isHovered = hover;
            // The pointer's screen position is passed on, so subclasses can place their info panel
            // next to it.
            ShowInfo(hover, eventData.position);
        }

        public virtual void ShowInfo(bool show, Vector3 position) { }
    }
}
