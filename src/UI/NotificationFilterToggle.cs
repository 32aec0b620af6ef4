/*
 * Represents one notification-type filter button. OnInitialize wires the click handler, defaults
 * to on and reads this type's code from a space-separated states string. A click flips the state,
 * asks the history panel to refresh its shown entries and recolors the button.
 */
using System;
using TerraScape.Gameplay;
using TerraScape.Settings;
using UnityEngine;
using UnityEngine.UI;

namespace TerraScape.UI
{
	public class NotificationFilterToggle : MonoBehaviour
	{
		[SerializeField]
		private NotificationHistoryPanel notificationHistoryPanel;
		[SerializeField]
		private Button button;
		[SerializeField]
		private Color activeColor;
		[SerializeField]
		private Color inactiveColor;
		[SerializeField]
		private NotificationType notificationType = NotificationType.NONE;

        public NotificationType NotificationType
		{
			get
			{
				return notificationType;
			}
		}
		public bool State
		{
			get
			{
				return state;
			}
		}
		public string ActiveStateCode
		{
			get
			{
				// The code is the type's cached value string plus a digit: 1 for on, 0 for off.
				return NotificationTypeExtension.ToValueStringCached(notificationType) + "1";
			}
		}
		public string InActiveStateCode
		{
			get
			{
				return NotificationTypeExtension.ToValueStringCached(notificationType) + "0";
			}
		}

		private bool state;
		private Image buttonImage;

		public void OnInitialize(string states)
		{
			button.onClick.AddListener(OnClick);
			state = true;
			buttonImage = button.GetComponent<Image>();
			SetState(states);
		}

		private void SetState(string statesString)
		{
			// Example: if the type's value string were "3", the string "2 1 30" would set the
			// state to off at token "30". If no token matches, the default of true stays and the
			// color is not updated.
			foreach (var state in statesString.Split(" ", StringSplitOptions.None))
			{
				if (state == ActiveStateCode || state == InActiveStateCode)
				{
					this.state = state == ActiveStateCode;
					UpdateImageColor();
					return;
				}
			}
		}

		private void OnDestroy()
		{
			if (button)
			{
				button.onClick.RemoveListener(OnClick);
			}
		}

		private void OnClick()
		{
			// Flipped before UpdateShownEntries runs, so a refresh that reads State sees the new
			// value.
			state = !state;
			notificationHistoryPanel.UpdateShownEntries();
			UpdateImageColor();
		}

		private void UpdateImageColor()
		{
			buttonImage.color = state ? activeColor : inactiveColor;
		}

	}
}
