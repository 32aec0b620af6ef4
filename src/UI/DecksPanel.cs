/*
 * Builds and tears down the list of deck choice buttons and shows or hides the selection panel.
 * AddDeckSelection always calls Clear first, then creates one DeckButton per deck in a shared
 * container. When spawnSeperators is on, it also creates separators around the buttons. The
 * deckButtons and deckSeperators lists own the created objects so that Clear can destroy them.
 * SelectDeck and the show and hide methods work on that same state.
 */
using TerraScape.Gameplay;
using System.Collections.Generic;
using TerraScape.Configs;
using UnityEngine;
using UnityEngine.UI;
using MyBox;

namespace TerraScape.UI {
	public class DecksPanel : Panel {

		#region Fields & Properties

		[SerializeField] private DeckButton defaultDeckButton;
		[SerializeField] private RectTransform decksContainer;

		/// <summary>
		/// When on, n decks produce n + 1 separators: one before the first button and one after
		/// each button.
		/// </summary>
		[SerializeField] private bool spawnSeperators;
		[SerializeField, ConditionalField(nameof(spawnSeperators), false)] private RectTransform deckButtonSeperator;

		[SerializeField] private float flipAnimationDelayPerCard = 0.1f;

		private List<DeckButton> deckButtons = new List<DeckButton>();
		private List<RectTransform> deckSeperators = new List<RectTransform>();

		#endregion

		#region Panel-Related

		[SerializeField] public UnityEngine.Events.UnityEvent onShowEvent;
		[SerializeField] public UnityEngine.Events.UnityEvent onHideEvent;

		public void ShowSelectionPanel(bool show = true, bool showEffect = true) {
			// Does nothing when the panel is already in the requested state, so the show and hide
			// events fire only on a real change.
			if (isActive != show) {
				// Without the effect, the content is switched directly and neither event is
				// invoked.
				if (!showEffect) {
					SetContentActive(show);
					return;
				}

				ActivateContent(show);

				if (show) {
					onShowEvent?.Invoke();
				} else {
					onHideEvent?.Invoke();
				}
			}
		}

		public void ToggleSelectionPanel() {
			Game.currentGame.ToggleDeckSelection();
		}

		public void SetInteractable(bool interactible) {
			if (TryGetComponent(out CanvasGroup canvasGroup)) {
				canvasGroup.interactable = interactible;
			}
		}

		#endregion

		public void SelectDeck(int index) {
			// Only acts while the panel is active; an index at or past the button count is
			// ignored.
			if (isActive && index < deckButtons.Count) {
				deckButtons[index].SelectDeckWithAnimations();
			}
		}

		public void AddDeckSelection(List<DeckType> decks, List<DeckType> newlyUnlockedDecks = null, List<DeckType> newlyUnlockedBuildingDecks = null, List<DeckType> currentNewlyUnlockedDecks = null, List<DeckType> currentNewlyUnlockedBuildingDecks = null) {
			Clear();

			// Leading separator, placed before the first deck button.
			if(spawnSeperators) {
				RectTransform deckSeperator = Instantiate(deckButtonSeperator, decksContainer);
				deckSeperators.Add(deckSeperator);
			}

			int index = 0;
			foreach(var deckType in decks) {
				DeckButton deckButton = Instantiate(defaultDeckButton, decksContainer);
				// Each button's flip starts later by its position. For example, the third deck
				// (index 2) with the default 0.1 gets a 0.2 delay.
				deckButton.SetDeck(deckType, index * flipAnimationDelayPerCard, callback: () => {
					bool showNewDeckUnlockIcon = newlyUnlockedDecks != null && newlyUnlockedDecks.Contains(deckType);
					// The VFX shows only when the icon also shows and the deck is in the current
					// list; a null list counts as not containing the deck.
					bool showNewDeckUnlockVfx = showNewDeckUnlockIcon && currentNewlyUnlockedDecks != null && currentNewlyUnlockedDecks.Contains(deckType);
					deckButton.ShowNewUnlockIcon(showNewDeckUnlockIcon);
					deckButton.ShowNewUnlockVfx(showNewDeckUnlockVfx);

					bool showNewBuildingUnlockIcon = newlyUnlockedBuildingDecks != null && newlyUnlockedBuildingDecks.Contains(deckType);
					bool showNewBuildingUnlockVfx = showNewBuildingUnlockIcon && currentNewlyUnlockedBuildingDecks != null && currentNewlyUnlockedBuildingDecks.Contains(deckType);
					deckButton.ShowNewUnlockedBuildingIcon(showNewBuildingUnlockIcon);
					deckButton.ShowNewUnlockedBuildingVfx(showNewBuildingUnlockVfx);
				});
				deckButtons.Add(deckButton);
				index++;

				if (spawnSeperators) {
					RectTransform deckSeperator = Instantiate(deckButtonSeperator, decksContainer);
					deckSeperators.Add(deckSeperator);
				}
			}

			RebuildLayout();
		}

		/// <summary>
		/// Separators are destroyed only while spawnSeperators is true; otherwise the separator
		/// list is left as it is.
		/// </summary>
		public void Clear() {
			foreach(var deckSelection in deckButtons) {
				Destroy(deckSelection.gameObject);
			}
			deckButtons.Clear();


			if (spawnSeperators) {
				foreach (var deckSeperator in deckSeperators) {
					Destroy(deckSeperator.gameObject);
				}
				deckSeperators.Clear();
			}
		}
	}
}
