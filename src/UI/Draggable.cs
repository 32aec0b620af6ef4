using TerraScape.Utilities;
using UnityEngine;
using UnityEngine.EventSystems;

namespace TerraScape.UI
{
    /// <summary>
    /// Lets the pointer drag a card to another place in its row. While dragged, the card follows
    /// the pointer inside the dummy container and an empty placeholder keeps its gap in the row,
    /// moving to the place where the card would drop; on release the card takes the placeholder's
    /// place.
    /// </summary>
    public class Draggable : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        [SerializeField] private CanvasGroup canvasGroup;

        private RectTransform rectTransform;
        private RectTransform dummyContainer;
        private Transform originalParent;
        private RectTransform placeholder;

        /// <summary>
        /// Without a dummy container the card cannot be dragged.
        /// </summary>
        public void Intialize(RectTransform dummyContainer)
        {
            this.dummyContainer = dummyContainer;
            rectTransform = (RectTransform)transform;
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            if (dummyContainer == null || placeholder != null)
            {
                return;
            }

            originalParent = rectTransform.parent;
            placeholder = new GameObject(name + " Placeholder", typeof(RectTransform)).GetComponent<RectTransform>();
            placeholder.SetParent(originalParent, false);
            placeholder.SetSiblingIndex(rectTransform.GetSiblingIndex());
            placeholder.sizeDelta = rectTransform.sizeDelta;

            rectTransform.SetParent(dummyContainer, true);
            // The card must not catch the pointer itself, or nothing below it gets the drop.
            if (canvasGroup != null)
            {
                canvasGroup.blocksRaycasts = false;
            }
        }

        /// <summary>
        /// The placeholder goes after the cards that lie left of the pointer.
        /// </summary>
        public void OnDrag(PointerEventData eventData)
        {
            if (placeholder == null)
            {
                return;
            }

            rectTransform.position = eventData.position;

            int index = 0;
            for (int i = 0; i < originalParent.childCount; i++)
            {
                Transform child = originalParent.GetChild(i);
                if (child != placeholder && child.position.x < eventData.position.x)
                {
                    index++;
                }
            }
            placeholder.SetSiblingIndex(index);
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (placeholder == null)
            {
                return;
            }

            int index = placeholder.GetSiblingIndex();
            rectTransform.SetParent(originalParent, false);
            rectTransform.SetSiblingIndex(index);
            DestroyPlaceholder();

            if (canvasGroup != null)
            {
                canvasGroup.blocksRaycasts = true;
            }
            Helper.ForceRebuildLayout((RectTransform)originalParent);
        }

        private void DestroyPlaceholder()
        {
            if (placeholder != null)
            {
                Destroy(placeholder.gameObject);
                placeholder = null;
            }
        }

        private void OnDestroy()
        {
            DestroyPlaceholder();
        }
    }
}
