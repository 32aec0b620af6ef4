using System;
using System.Collections;
using TerraScape.Utilities;
using UnityEngine;

namespace TerraScape.UI
{
    /// <summary>
    /// Lets a layout element glide to a new place in its list. Intialize leaves an empty drop slot
    /// of the same size in the layout and moves the element itself into a dummy container; the
    /// slot takes the list position and the element follows the slot, sliding there when moved
    /// with animation.
    /// </summary>
    public class Movable : MonoBehaviour
    {
        [SerializeField] private float moveDurationSec = 0.3f;
        [SerializeField] private CanvasGroup canvasGroup;
        [Tooltip("Alpha while an animated move runs")]
        [SerializeField, Range(0f, 1f)] private float movingAlpha = 0.5f;

        /// <summary>
        /// While set, the element snaps to its drop slot every frame unless a move animation runs.
        /// </summary>
        public bool shouldUpdatePosition = true;

        private RectTransform rectTransform;
        private RectTransform dropSlot;
        private Coroutine moveRoutine;

        /// <summary>
        /// Position in the layout list, counted by the drop slot.
        /// </summary>
        public int currentIndex => dropSlot != null ? dropSlot.GetSiblingIndex() : transform.GetSiblingIndex();

        public void Intialize(RectTransform dummyContainer)
        {
            rectTransform = (RectTransform)transform;
            Transform layoutParent = rectTransform.parent;

            dropSlot = new GameObject(name + " Drop Slot", typeof(RectTransform)).GetComponent<RectTransform>();
            dropSlot.SetParent(layoutParent, false);
            dropSlot.SetSiblingIndex(rectTransform.GetSiblingIndex());
            dropSlot.sizeDelta = rectTransform.sizeDelta;

            rectTransform.SetParent(dummyContainer, true);
            Helper.ForceRebuildLayout((RectTransform)layoutParent);
            SetPositionDropSlotPosition();
        }

        public void SetPositionDropSlotPosition()
        {
            if (dropSlot != null)
            {
                rectTransform.position = dropSlot.position;
            }
        }

        /// <summary>
        /// Moves the drop slot to the index (clamped to the list) and the element after it, at once
        /// or, with changeAlpha, animated and faded. onMoved gets the reached index.
        /// </summary>
        public void MoveToSiblingIndex(int index, bool changeAlpha, Action<int> onMoved)
        {
            if (dropSlot == null)
            {
                onMoved?.Invoke(currentIndex);
                return;
            }

            Transform layoutParent = dropSlot.parent;
            dropSlot.SetSiblingIndex(Mathf.Clamp(index, 0, layoutParent.childCount - 1));
            Helper.ForceRebuildLayout((RectTransform)layoutParent);

            if (moveRoutine != null)
            {
                StopCoroutine(moveRoutine);
                moveRoutine = null;
                SetAlpha(1f);
            }

            if (changeAlpha && isActiveAndEnabled)
            {
                moveRoutine = StartCoroutine(MoveToDropSlot(onMoved));
            }
            else
            {
                SetPositionDropSlotPosition();
                onMoved?.Invoke(currentIndex);
            }
        }

        private IEnumerator MoveToDropSlot(Action<int> onMoved)
        {
            Vector3 start = rectTransform.position;
            float time = 0f;
            SetAlpha(movingAlpha);
            while (time < moveDurationSec)
            {
                yield return null;
                time += Time.deltaTime;
                rectTransform.position = Vector3.Lerp(start, dropSlot.position, time / moveDurationSec);
            }
            SetPositionDropSlotPosition();
            SetAlpha(1f);
            moveRoutine = null;
            onMoved?.Invoke(currentIndex);
        }

        private void SetAlpha(float alpha)
        {
            if (canvasGroup != null)
            {
                canvasGroup.alpha = alpha;
            }
        }

        private void LateUpdate()
        {
            if (shouldUpdatePosition && moveRoutine == null)
            {
                SetPositionDropSlotPosition();
            }
        }

        /// <summary>
        /// The drop slot belongs to this element and goes with it.
        /// </summary>
        private void OnDestroy()
        {
            if (dropSlot != null)
            {
                Destroy(dropSlot.gameObject);
            }
        }
    }
}
