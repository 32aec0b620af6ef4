/*
 * Creates the glossary hint tab from the GlossaryHints config when the panel starts. Each hint
 * gets a button that shows its title and text on click. When the container has a TabBar, the
 * buttons are registered as tabs and the first one is selected. With an empty hint list nothing is
 * created or shown.
 */
using TerraScape.Configs;
using TerraScape.Loca;
using UnityEngine;
using UnityEngine.UI;

namespace TerraScape.UI {
	public class GlossaryHintsPanel : TabPanel {

		[SerializeField] private GlossaryHints glossaryHints;

		[SerializeField] public string headingLocaId = "ui_glossray_hints";

		[SerializeField] private TMPLocalization hintTitleLoca;
		[SerializeField] private TMPLocalization hintTextLoca;

		[SerializeField] private RectTransform hintListContainer;

		[SerializeField] private LocaTextButton hintButtonPrefab;
		[SerializeField] private GameObject listSeperatorPrefab;

		public override void Start() {
			base.Start();

			CreateHintsList();
		}

		public void CreateHintsList() {
			var hints = glossaryHints.GetGlossaryHints();

			if (hints.Count > 0) {
				TabBar tabBar = hintListContainer.GetComponent<TabBar>();

				// hint is declared inside the loop, so each click handler captures its own hint
				// and not the last one.
				for (int i = 0; i < hints.Count; i++) {
					GlossaryHint hint = hints[i];

					LocaTextButton button = Instantiate(hintButtonPrefab, hintListContainer);
					button.name = "HintButton_" + hint.hintTitleLoca;
					button.SetLoca(hint.hintTitleLoca);
					button.onClick += () => ShowHint(hint.hintTitleLoca);

					if (tabBar != null) {
						TabButton tabButton = button.GetComponent<TabButton>();
						if (tabButton != null) {
							tabBar.AddTabButton(tabButton);
							if (i == 0) {
								tabButton.SelectAndShow(true, false);
							}
						}
					}

					// Separators go only between buttons, so n hints get n - 1 separators.
					if (i < hints.Count - 1) {
						Instantiate(listSeperatorPrefab, hintListContainer);
					}
				}

				// Shows the first hint directly, whether or not a TabBar was found.
				ShowHint(hints[0].hintTitleLoca);
			}
		}

		public void ShowHint(string hintTitleLoca) {
			GlossaryHint? hint = glossaryHints.GetGlossaryHintByTitleLoca(hintTitleLoca);

			// When no hint matches, only the text is cleared; the title keeps its previous value.
			if(hint != null) {
				this.hintTitleLoca.SetLoca(hint.Value.hintTitleLoca);
				this.hintTextLoca.SetLoca(hint.Value.hintTextLoca);
			} else {
				this.hintTextLoca.SetLoca("");
			}

			RebuildLayout();
		}

	}
}
