using UnityEngine;
using UnityEngine.EventSystems;

namespace TerraScape.UI
{
    /// <summary>
    /// Tracks whether the pointer is over this UI element.
    /// </summary>
    public class OnUIElementState : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public bool OnElement { get; private set; }

        public void OnPointerEnter(PointerEventData eventData)
        {
            OnElement = true;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            OnElement = false;
        }

        /// <summary>
        /// A hidden element cannot be under the pointer, and it gets no exit event.
        /// </summary>
        private void OnDisable()
        {
            OnElement = false;
        }
    }
}
