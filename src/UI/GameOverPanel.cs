/*
 * Fills the single-player and multiplayer game-over screen. It shows either the won or the lost
 * content, and writes the same info text and scores into both so either can be displayed. The info
 * text id is looked up by game-over state in a serialized table.
 */
using System.Linq;
using TerraScape.Gameplay;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TerraScape.Loca;

namespace TerraScape.UI {
	public class GameOverPanel : Panel {

		[System.Serializable]
		public struct GameOverTextLoca {
			public GameOverState gameOverState;
			public string infoLocaId;
		}

		#region Won Content
		[Header("Won")]
		[SerializeField] private RectTransform contentWon;
		[SerializeField] private TMPLocalization infoLocaTextWon;
		[SerializeField] private TextMeshProUGUI scoreWon;
		[SerializeField] private TextMeshProUGUI scoreMapWon;
		#endregion

		#region Lost Content
		[Header("Lost")]
		[SerializeField] private RectTransform contentLost;
		[SerializeField] private TMPLocalization infoLocaTextLost;
		[SerializeField] private TextMeshProUGUI scoreLost;
		[SerializeField] private TextMeshProUGUI scoreMapLost;
		#endregion

		#region Locas
		[Header("Localization")]
		[SerializeField] private GameOverTextLoca[] gameOverLocas;
		#endregion

		public void SetInteractable(bool interactible) {
			if (TryGetComponent(out CanvasGroup canvasGroup)) {
				canvasGroup.interactable = interactible;
			}
		}

		public void SetContent(GameOverState gameOverState, int points, int mapPoints) {
			// Only SPWon and MPWon count as won; every other state shows the lost content.
			bool wonContent = gameOverState == GameOverState.SPWon || gameOverState == GameOverState.MPWon;
			contentWon.gameObject.SetActive(wonContent);
			contentLost.gameObject.SetActive(!wonContent);

			// If no table entry matches the state, FirstOrDefault returns a default struct, so
			// SetLoca receives a null id.
			GameOverTextLoca gameOverTextLoca = gameOverLocas.FirstOrDefault(x => x.gameOverState == gameOverState);
			infoLocaTextWon.SetLoca(gameOverTextLoca.infoLocaId);
			infoLocaTextLost.SetLoca(gameOverTextLoca.infoLocaId);

			scoreWon.text = points.ToString();
			scoreLost.text = points.ToString();
			scoreMapWon.text = mapPoints.ToString();
			scoreMapLost.text = mapPoints.ToString();
		}

		public void Hide() {
			ActivateContent(false);
		}
	}
}
