/*
 * Multiplayer in-game HUD that forwards player-point updates to PlayersPointsPanel. It switches
 * between the own-turn and other-players-turn overlays and controls the next-turn button. Ending a
 * turn goes through the local player of the current game, and game over hides both overlays before
 * showing the multiplayer game-over panel.
 */
using System.Collections.Generic;
using TerraScape.Gameplay;
using TerraScape.Networking;
using UnityEngine;
using UnityEngine.UI;

namespace TerraScape.UI {
	public class IngameMultiplayerPanel : Panel {

		[SerializeField] private PlayersPointsPanel playersPointsPanel;
		[SerializeField] private MultiplayerGameOverPanel gameOverPanel;

		[SerializeField] private RectTransform otherPlayersTurnOverlay;
		[SerializeField] private RectTransform ownTurnOverlay;
		[SerializeField] private Button nextTurnButton;

		[SerializeField] private bool autoDisableNextTurnButtonAtStart = true;

		public void CreateOrUpdateUpdatePlayerPoints(NetworkPlayer.NetworkPlayerData playerData, int currentPoints, bool isLocalPlayer, bool hasLost) {
			playersPointsPanel.CreateOrUpdatePlayerPoints(playerData, currentPoints, isLocalPlayer, hasLost);
		}

		public void UpdatePlayers(List<NetworkPlayer> players) {
			playersPointsPanel.UpdatePlayers(players);
		}

		public void SetPlayerHasLost(string playerId, bool hasLost) {
			playersPointsPanel.SetPlayerHasLost(playerId, hasLost);
		}

		/// <summary>
		/// The two overlays are kept mutually exclusive: showing one hides the other.
		/// </summary>
		public void ShowOthersPlayersTurnOverlay(bool show = true) {
			otherPlayersTurnOverlay.gameObject.SetActive(show);
			ownTurnOverlay.gameObject.SetActive(!show);
		}

		public void ShowOwnTurnOverlay(bool show = true) {
			ownTurnOverlay.gameObject.SetActive(show);
			otherPlayersTurnOverlay.gameObject.SetActive(!show);
			// When this flag is on, the next-turn button starts each own turn disabled and must be
			// enabled later through SetNextTurnButtonInteractable.
			if (autoDisableNextTurnButtonAtStart) {
				nextTurnButton.interactable = false;
			}
		}

		public void SetPlayersTurn(string playerId) {
			playersPointsPanel.SetPlayersTurn(playerId);
		}

		public void SetNextTurnButtonInteractable(bool interactible = true) {
			// Enabling also makes the button visible; disabling only changes interactable and
			// leaves visibility unchanged.
			if(interactible) {
				SetNextTurnButtonActive();
			}
			nextTurnButton.interactable = interactible;
		}

		public void SetNextTurnButtonActive(bool active = true) {
			nextTurnButton.gameObject.SetActive(active);
		}

		public void OnEndTurnButtonClicked() {
			Game.currentGame.localPlayer.EndCurrentTurn();
		}

		public void ShowMultiplayerGameOverPanel(List<NetworkPlayer> players) {
			ownTurnOverlay.gameObject.SetActive(false);
			otherPlayersTurnOverlay.gameObject.SetActive(false);
			gameOverPanel.ShowMultiplayerGameOverPanel(players);
		}
	}
}
