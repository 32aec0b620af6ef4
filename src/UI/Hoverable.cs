using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

namespace TerraScape.UI
{
    /// <summary>
    /// Base of UI elements that react to the pointer resting on their selectable (T). Entering
    /// reports OnHover(true) after waitForSecondsOnEnter; leaving reports OnHover(false) after
    /// waitForSecondsOnHoverExit when the hover had been reported, else after
    /// waitForSecondsOnExit. A newer pointer event replaces a report still waiting; pointerHover
    /// always tells whether the pointer is over the element right now.
    /// </summary>
    public abstract class Hoverable<T> : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler where T : UnityEngine.UI.Selectable
    {
        [Header("Hover")]
        [SerializeField]
        protected float waitForSecondsOnEnter = 0.5f;
        [SerializeField]
        protected float waitForSecondsOnExit = 0f;
        [SerializeField]
        protected float waitForSecondsOnHoverExit = 0f;

        protected bool pointerHover;

        private bool hoverReported;
        private Coroutine pendingReport;

        protected abstract void OnHover(bool hover, PointerEventData eventData);

        public void OnPointerEnter(PointerEventData eventData)
        {
            pointerHover = true;
            ScheduleReport(true, eventData, waitForSecondsOnEnter);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            pointerHover = false;
            ScheduleReport(false, eventData, hoverReported ? waitForSecondsOnHoverExit : waitForSecondsOnExit);
        }

        private void ScheduleReport(bool hover, PointerEventData eventData, float delay)
        {
            if (pendingReport != null)
            {
                StopCoroutine(pendingReport);
                pendingReport = null;
            }

            if (delay <= 0f || !isActiveAndEnabled)
            {
                Report(hover, eventData);
            }
            else
            {
                pendingReport = StartCoroutine(ReportDelayed(hover, eventData, delay));
            }
        }

        private IEnumerator ReportDelayed(bool hover, PointerEventData eventData, float delay)
        {
            yield return new WaitForSeconds(delay);
            pendingReport = null;
            Report(hover, eventData);
        }

        private void Report(bool hover, PointerEventData eventData)
        {
            hoverReported = hover;
            OnHover(hover, eventData);
        }
    }
}
