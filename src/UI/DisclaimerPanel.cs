/*
 * Shows a disclaimer on start and records acceptance in DontDestroy.disclaimerRead, so a later
 * Start keeps it hidden. When checkExpirationDate is set and the current time is at or past the
 * configured date, the panel is shown with acceptance disabled. Declining quits the application.
 */
using TerraScape.Loca;
using System.Globalization;
using TerraScape.Utilities;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using MyBox;

namespace TerraScape.UI {
	public class DisclaimerPanel : Panel {

		[SerializeField] private Button quitButton;
		[SerializeField] private Button acceptButton;

		[Header("Expiration date MUST be in format: yyyy-MM-dd")]
		[SerializeField] private bool checkExpirationDate;
		[SerializeField, ConditionalField(nameof(checkExpirationDate), false)] private string expirationDate = "2999-01-01";

		[SerializeField] private bool hideInEditor = true;

		public override void Start() {
			base.Start();
			gameObject.SetActive(true);

			// The check is skipped when the parse format is empty. In that case the panel behaves
			// as if no expiry were set.
			if (checkExpirationDate && !string.IsNullOrEmpty(Timestamp.dateParseFormat)) {
				System.DateTime currentTime = System.DateTime.Now;
				System.DateTime expirationDate = System.DateTime.ParseExact(this.expirationDate, Timestamp.dateParseFormat, CultureInfo.InvariantCulture);
				int compareResult = currentTime.CompareTo(expirationDate);

				if (compareResult < 0) {
					ActivateContent(!DontDestroy.disclaimerRead);
				} else {
					acceptButton.interactable = false;
					ActivateContent(true);
				}
			} else {
				ActivateContent(!DontDestroy.disclaimerRead);
			}
		}

		private void Update() {
			// Holding H, W and Enter together accepts the disclaimer, and does so again on every
			// frame the keys stay held.
			if(Keyboard.current.hKey.isPressed && Keyboard.current.wKey.isPressed && Keyboard.current.enterKey.isPressed) {
				AcceptDisclaimer();
			}
		}

		public void AcceptDisclaimer() {
			ActivateContent(false);
			DontDestroy.disclaimerRead = true;
		}

		public void DeclineDisclaimer() {
			Application.Quit();
		}
	}
}
