using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace TerraScape.UI
{
    /// <summary>
    /// Reports the pointer entering (true) and leaving (false) the notification it sits on.
    /// </summary>
    public class NotificationHover : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        private Action<bool> onHover;

        /// <summary>
        /// Replaces the listener, so each notification shown gets only its own callback.
        /// </summary>
        public void Initialize(Action<bool> onHover)
        {
            this.onHover = onHover;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            onHover?.Invoke(true);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            onHover?.Invoke(false);
        }

        private void OnDestroy()
        {
            onHover = null;
        }
    }
}
