/*
 * Renders one row of the notification history. Awake creates empty data and hides the object. Set
 * records the type, loca id and parameters, switches off every icon and turns on the icon whose
 * entry type matches. It can also brighten the parameter colors before handing the text to
 * localization. Activate shows the row, moves it first among its siblings and rebuilds the text
 * layout.
 */
using MyBox;
using System;
using System.Linq;
using TerraScape.Gameplay;
using TerraScape.Loca;
using TerraScape.Utilities;
using TMPro;
using UnityEngine;

namespace TerraScape.UI
{
	public class NotificationEntry : MonoBehaviour
	{
		[SerializeField]
		NotificationEntryType[] notificationEntryTypes;
		[SerializeField]
		private RectTransform textContainer;
		[SerializeField]
		private TMPLocalization textLocalization;
		[SerializeField]
		private TextMeshProUGUI textfield;
		
		[SerializeField, Tooltip("Adjusts colors to display text on darker backgrounds.")]
		private bool colorCorrection = true;
		[SerializeField, Range(0f, 1f), ConditionalField(nameof(colorCorrection)), Tooltip("The HSV - Value which sets the brightness of the color.")]
		private float textColorValue = 1f;

		public NotificationEntryData NotificationEntryData { get; private set; }

		private void Awake()
		{
			NotificationEntryData = new NotificationEntryData();
			this.gameObject.SetActive(false);
		}

		public void Set(NotificationType notificationType, string notificationLocaID, LocaTag[] locaParams)
		{
			DisableAllIcons();

			NotificationEntryData.Update(notificationType, notificationLocaID, locaParams);

			//Show the notification entry icon
			var entryType = notificationEntryTypes.FirstOrDefault(x => x.notificationType == notificationType);

			if (colorCorrection && locaParams != null)
			{
				// Mutates each tag in place. Because V is replaced by a fixed value rather than
				// scaled, adjusting the same tags again gives the same color.
				foreach (var param in locaParams)
				{
					param.color = AdjustColorHSV(param.color, value: textColorValue);
				}
			}

			entryType?.ActivateIcon(textfield);
			textLocalization.SetLoca(notificationLocaID, locaParams);
		}

		public void Set(NotificationEntryData notificationEntryData)
		{
			NotificationEntryData = notificationEntryData;
			Set(notificationEntryData.notificationType, notificationEntryData.messageLocaID, notificationEntryData.locaParams);
		}

		public void Activate()
		{
			this.gameObject.SetActive(true);
			// Moves the entry to the start of its parent's child order, so the newest entry comes
			// first.
			transform.SetAsFirstSibling();

			Helper.ForceRebuildLayout(textContainer);
		}

		public void Deactivate()
		{
			this.gameObject.SetActive(false);
		}

		private void DisableAllIcons()
		{
			if (notificationEntryTypes == null) return;

			foreach (var notificationType in notificationEntryTypes)
			{
				if (notificationType != null && notificationType.icon != null && notificationType.icon.activeSelf)
				{
					notificationType.icon.SetActive(false);
				}
			}
		}

		/// <summary>
		/// A parameter left at -1 keeps the base component. Example: pure red (H 0, S 1, V 1) with
		/// value 0.8 gives H 0, S 1, V 0.8, which is RGB (0.8, 0, 0).
		/// </summary>
		private Color AdjustColorHSV(Color baseColor, float hue = -1f, float saturation = -1f, float value = -1f)
		{
			Color.RGBToHSV(baseColor, out float baseH, out float baseS, out float baseV);
			float newH = hue != -1f ? hue : baseH;
			float newS = saturation != -1f ? saturation : baseS;
			float newV = value != -1f ? value : baseV;
			return Color.HSVToRGB(newH, newS, newV);
		}

		/// <summary>
		/// Defines how to display a NotificationEntry.
		/// How do different NotificationTypes differ?
		/// </summary>
		[System.Serializable]
		public class NotificationEntryType
		{
			public string name = "";
			public NotificationType notificationType = NotificationType.NONE;
			public GameObject icon;

			public void ActivateIcon(TextMeshProUGUI notificationTypeTextfield)
			{
				// Entry types without an icon show no marker.
				if (icon == null) return;

				icon.SetActive(true);
			}
		}

	}
}
