using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using TerraScape.Loca;
using TerraScape.Gameplay;
using TerraScape.Configs;
using TerraScape.Utilities;
using TerraScape.Settings;
using System;

namespace TerraScape.UI
{
	/// <summary>
	/// The queue head is the notification currently on screen. It is removed only in the hidden
	/// callback, which then starts the next one.
	/// </summary>
	public class NotificationHistory : MonoBehaviour
	{
		[SerializeField]
		private bool hidePanelOnNewNotification = true;
		[SerializeField]
		private float waitTimeWhenPaused = .5f;

		[SerializeField]
		NotificationHistoryPanel notificationHistoryPanel;
		[SerializeField]
		NotificationFilterCloser notificationFiltersCloser;
		[SerializeField]
		[UnityEngine.Serialization.FormerlySerializedAs("unlockDeckNotification")]
		UnlockDeckAndBuildingNotification unlockDeckAndBuildigNotification;
		[SerializeField]
		UpgradeKeepNotification upgradeKeepNotification;

		List<NotificationData> notificationQueue = new List<NotificationData>();
		public NotificationHistoryPanel GetNotificationHistoryPanel
		{
			get
			{
				return notificationHistoryPanel;
			}
		}
		public bool IsPaused { get; set; }

		public void AddNotificationEntry(NotificationType notificationType, string locaID, LocaTag[] locaParams)
		{
			notificationHistoryPanel.AddNotificationEntry(notificationType, locaID, locaParams);
		}

		public void AddNotificationEntry(NotificationEntryData notificationEntryData)
		{
			notificationHistoryPanel.AddNotificationEntry(notificationEntryData);
		}

		public void HideNotificationFilters()
		{
			notificationFiltersCloser.Hide();
		}

		public void ToggleNotificationPanel()
		{
			notificationHistoryPanel.TogglePanel();
		}

		public void TriggerDeckUnlockNotifications(List<DeckType> newlyUnlockedDecks)
		{
			foreach (var deckType in newlyUnlockedDecks)
			{
				var unlockData = new UnlockDeckNotificationData(deckType);
				bool added = !notificationQueue.ContainsNotification(unlockData);

				//Don't add new notification data if there is already one of the same deck.
				if (added)
				{
					notificationQueue.Add(unlockData);
				}

				// A count of one means nothing was showing, so this starts the chain. A duplicate
				// that was not added does not re-trigger the item already shown.
				if (added && notificationQueue.Count == 1)
				{
					TriggerNextNotification();
				}
			}
		}

		public void TriggerBuildingUnlockNotification(DeckType deckType, int deckLevel, List<BuildingType> newlyUnlockedBuildings)
		{
			var unlockData = new UnlockBuildingNotificationData(deckType, deckLevel, newlyUnlockedBuildings);
			bool added = !notificationQueue.ContainsNotification(unlockData);

			//Don't add new notification data if there is already one of the same deck.
			if (added)
			{
				notificationQueue.Add(unlockData);
			}

			if (added && notificationQueue.Count == 1)
			{
				TriggerNextNotification();
			}
		}

		public void TriggerKeepUpgradeNotification(KeepUpgradeStep keepUpgradeStep)
		{
			var upgradeData = new UpgradeKeepNotificationData(keepUpgradeStep);
			bool added = !notificationQueue.ContainsNotification(upgradeData);

			//Don't add new notification data if there is already one of the same deck.
			if (added)
			{
				// The level is set only for a new step, before queuing. If a show for an earlier
				// step is still queued, it will display this level.
				upgradeKeepNotification.KeepUpgradeNotificationLevel = keepUpgradeStep.level;
				notificationQueue.Add(upgradeData);
			}

			if (added && notificationQueue.Count == 1)
			{
				TriggerNextNotification();
			}
		}

		private void TriggerNextNotification()
		{
			if (notificationQueue.Count > 0)
			{
				// While paused, the queue stays untouched and a poll retries later. Each call made
				// while paused starts its own poll.
				if (TerraScape.Settings.CurrentSettings.isPaused || IsPaused)
				{
					TaskHelper.LogExceptions(TaskHelper.WaitOrCancel(WaitTilActive()));
				}
				else
				{
					var data = notificationQueue[0];

					if (hidePanelOnNewNotification)
					{
						// The history panel is closed during a pop-up and reopened at its last
						// position in each hidden callback.
						notificationHistoryPanel.ClosePanel(true);
						notificationHistoryPanel.DisablePanelInteraction();
					}

					switch (data)
					{
						case UnlockDeckNotificationData unlockDeckNotificationData:
							UnlockDeck(data);
							break;

						case UnlockBuildingNotificationData unlockBuildingNotificationData:
							UnlockBuilding(data);
							break;

						case UpgradeKeepNotificationData upgradeKeepNotificationData:
							UnlockUpgradeKeep(data);
							break;
					}
				}
			}
		}

		/// <summary>
		/// Manages the processing of a new deck notification.
		/// </summary>
		/// <param name="notificationData">The new deck notification.</param>
		void UnlockDeck(NotificationData notificationData)
		{
			UnlockDeckNotificationData data = (UnlockDeckNotificationData)notificationData;
			
			//Show the unlock notification
			unlockDeckAndBuildigNotification.ShowDeckUnlockNotification(data, () =>
			{
				//After the notification is done, add an entry in the notification history
				//and start the next notification.
				if (hidePanelOnNewNotification)
				{
					notificationHistoryPanel.OpenPanelAtLastPosition();
				}

				AddNotificationEntry(NotificationType.UnlockDeck, unlockDeckAndBuildigNotification.DeckNotificationLocaId, data.GetLocaTags());

				//Remove last notification from list and open next notification
				notificationQueue.RemoveAt(0);
				TriggerNextNotification();
			});
		}

		/// <summary>
		/// Manages the processing of a new building notification.
		/// </summary>
		/// <param name="notificationData">The new building notification.</param>
		void UnlockBuilding(NotificationData notificationData)
		{
			UnlockBuildingNotificationData data = (UnlockBuildingNotificationData)notificationData;

			//Show the building unlock notification
			unlockDeckAndBuildigNotification.ShowBuildingUnlockNotification(data, () =>
			{
				//After the notification is done, add an entry in the notification history
				//and start the next notification.

				if (hidePanelOnNewNotification)
				{
					notificationHistoryPanel.OpenPanelAtLastPosition();
				}
				// A building notification adds one history entry per unlocked building. An empty
				// list adds none.
				for (int i = 0; i < data.newlyUnlockedBuildings.Count; i++)
				{
					AddNotificationEntry(NotificationType.UnlockBuilding, unlockDeckAndBuildigNotification.BuildingNotificationLocaId, data.GetLocaTags(i));
				}

				//Remove last notification from list and open next notification
				notificationQueue.RemoveAt(0);
				TriggerNextNotification();
			});
		}

		/// <summary>
		/// Manages the processing of a new upgrade notification.
		/// </summary>
		/// <param name="notificationData">The new upgrade notification.</param>
		void UnlockUpgradeKeep(NotificationData notificationData)
		{
			var data = (UpgradeKeepNotificationData)notificationData;

			// Unlike decks and buildings, the history entry for a keep upgrade is added before it
			// is shown.
			AddNotificationEntry(NotificationType.UpgradeKeep, upgradeKeepNotification.NotificationLocaId, data.GetLocaTags());

			//Show the upgrade in the notification
			upgradeKeepNotification.ShowUpgradeKeepNotification(data, () =>
			{
				//After the notification is done, start the next notification.
				if (hidePanelOnNewNotification)
				{
					notificationHistoryPanel.OpenPanelAtLastPosition();
				}

				//Remove last notification from list and open next notification
				notificationQueue.RemoveAt(0);
				TriggerNextNotification();
			});
		}

		private async Task WaitTilActive()
		{
			// Polls every waitTimeWhenPaused seconds until both pause flags are cleared.
			while (TerraScape.Settings.CurrentSettings.isPaused || IsPaused)
			{
				await TaskHelper.WaitOrCancel(TaskHelper.DelayTask(waitTimeWhenPaused));
			}
			TriggerNextNotification();
		}
	}
}
