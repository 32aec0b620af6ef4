/*
 * Shows one pop-up and decides when it may close. ShowNotification stores the hidden and
 * before-hide callbacks, hooks hover tracking and starts delay tasks that make the notification
 * hideable and, for time-based conditions, request a hide. HideNotification then either restarts
 * the hide tweens through TriggerHide or calls Hide directly. Hide resets the flags, destroys
 * previews and invokes the hidden callback once.
 */
using DG.Tweening;
using MyBox;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TerraScape.Animations;
using TerraScape.Utilities;
using UnityEngine;

namespace TerraScape.UI
{
	/// <summary>
	/// Base for pop-ups shown one at a time. Hide only completes once the notification is hideable
	/// and, when keepShowingOnHover is enabled, the pointer is not over it.
	/// </summary>
	public class Notification : Panel
	{
		[Header("NOTIFICATION")]
		[SerializeField]
		private NotificationHover hover;

		[SerializeField]
		[Separator]
		protected HideCondition hideCondition;

		[SerializeField]
		[ConditionalField(nameof(hideWithAnimation))]
		protected DoTweenAnimationTrigger animationTrigger;

		[SerializeField]
		private UnityEngine.Events.UnityEvent onShowNotification;

		[SerializeField, Tooltip("If true keep in mind to reference 'UnlockNotification.HideUnlockNotification' in one of the triggered DoTWeen animations (onComplete)!")]
		protected bool hideWithAnimation = true;

		[SerializeField, ConditionalField(nameof(hideCondition), false, HideCondition.TimeBased, HideCondition.TimeAndInteractionBased)]
		protected float panelLifetime = 3f;

		[SerializeField, ConditionalField(nameof(hideCondition), false, HideCondition.InteractionBased, HideCondition.TimeAndInteractionBased)]
		protected float interactionHideDealy = .5f;

		[SerializeField]
		private bool keepShowingOnHover = true;

		/// <summary>
		/// beforeHideCallback runs only on the animated path, in TriggerHide; both callbacks are
		/// cleared after use, so each fires at most once per ShowNotification.
		/// </summary>
		protected Action hiddenCallback;
		protected Action beforeHideCallback;

		private bool isHovering;
		/// <summary>
		/// Set when a hide is requested while the panel is not interactable; OnDoTweenComplete acts
		/// on it.
		/// </summary>
		private bool hideAfterAnimation;
		protected List<GameObject> previews = new List<GameObject>();

		public bool isNotificationActive { get; protected set; }
		public bool isHideable { get; protected set; }


		public override void Start()
		{
			base.Start();
			// Subscribes to the base panel's tween completion so that a deferred hide can be
			// retried.
			onDoTweenComplete += OnDoTweenComplete;
		}

		protected void ShowNotification(Action onHiddenCallback = null, Action onBeforeHideCallback = null)
		{
			isNotificationActive = true;
			// Starts unhideable, so a hide request right after showing is ignored until the
			// interaction delay has passed.
			isHideable = false;
			hiddenCallback = onHiddenCallback;
			beforeHideCallback = onBeforeHideCallback;

			onShowNotification?.Invoke();
			hover.Initialize(OnHover);

			// Example with the defaults: after 0.5 s the notification becomes hideable, and at 3 s
			// HideNotification runs; if the pointer is over it then, the hide waits for
			// OnHover(false).
			if (hideCondition == HideCondition.TimeBased || hideCondition == HideCondition.TimeAndInteractionBased)
			{
				TaskHelper.LogExceptions(TaskHelper.WaitOrCancel(SetHideableAfterDelay(interactionHideDealy)));
				TaskHelper.LogExceptions(TaskHelper.WaitOrCancel(HideAfterDelay(panelLifetime)));
			}

			// Interaction-based notifications never schedule a hide themselves; they close only
			// when HideNotification is called, for example on pointer exit.
			if (hideCondition == HideCondition.InteractionBased)
			{
				SetHideableAfterDelay(interactionHideDealy);
			}

			SetPanelInteractable(false, true);
			RebuildLayout();
		}

		private async Task SetHideableAfterDelay(float seconds)
		{
			await TaskHelper.WaitOrCancel(TaskHelper.DelayTask(seconds));
			isHideable = true;
		}

		private async Task HideAfterDelay(float seconds)
		{
			await TaskHelper.WaitOrCancel(TaskHelper.DelayTask(seconds));
			HideNotification();
		}

		/// <summary>
		/// Pointer exit also requests a hide, which completes only if the notification is already
		/// hideable.
		/// </summary>
		private void OnHover(bool hover)
		{
			isHovering = hover;
			if (!hover)
			{
				HideNotification();
			}
		}

		public void HideNotification()
		{
			if (!isActive)
			{
				return;
			}

			if (!IsPanelInteractable())
			{
				// Set while the panel is not interactable, so the hide is retried once the
				// tween completes.
				hideAfterAnimation = true;
			}

			// With keepShowingOnHover on, hovering blocks the hide until the pointer leaves.
			if (isHideable && (!keepShowingOnHover || !isHovering))
			{
				if (hideWithAnimation && animationTrigger != null)
				{
					// Returns without calling Hide, so the notification stays active until
					// something calls Hide after the tweens run.
					TriggerHide();
					return;
				}
				Hide();
			}

		}

		private void OnDoTweenComplete()
		{
			if (hideAfterAnimation)
			{
				// Forces hideable even if the interaction delay has not elapsed, so the deferred
				// request passes the check in HideNotification; hovering can still block it.
				isHideable = true;
				HideNotification();
			}
		}

		protected void TriggerHide()
		{
			if (isHideable && (!keepShowingOnHover || !isHovering))
			{
				// Cleared first so that repeated hide requests during the tween neither restart it
				// nor invoke the before-hide callback again.
				isHideable = false;
				beforeHideCallback?.Invoke();
				beforeHideCallback = null;
				animationTrigger.TriggerAnimations(DoTweenAction.Restart);
			}
		}

		public void Hide()
		{
			// A second call, for example from both the lifetime task and a tween, returns before
			// touching content or callbacks.
			if (!isNotificationActive)
			{
				return;
			}

			isNotificationActive = false;
			isHideable = false;
			hideAfterAnimation = false;

			foreach (GameObject preview in previews)
			{
				Destroy(preview);
			}
			previews.Clear();

			ActivateContent(false, null, true);
			// The field is cleared before invoking, so a callback that shows the next notification
			// keeps the callback it stores.
			var callback = hiddenCallback;
			hiddenCallback = null;
			callback?.Invoke();
		}

	}
}
