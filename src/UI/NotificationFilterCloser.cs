/*
 * Hides a filter popup when asked, unless the pointer is over the popup or over any listed UI
 * element; pointer enter and exit keep the popup's own hover flag current.
 */
using System.Collections.Generic;
using TerraScape.Settings;
using UnityEngine;
using UnityEngine.EventSystems;

namespace TerraScape.UI
{
	public class NotificationFilterCloser : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
	{
		[SerializeField]
		private List<OnUIElementState> onUIElementStates;
		private bool onElement;

		public void OnPointerEnter(PointerEventData eventData)
		{
			onElement = true;
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			onElement = false;
		}

		public void Hide()
		{
			for (var i = 0; i < onUIElementStates.Count; i++)
			{
				if (onUIElementStates[i].OnElement)
				{
					return;
				}
			}

			if (!onElement)
			{
				gameObject.SetActive(false);
			}
		}

	}
}
