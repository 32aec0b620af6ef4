/*
 * Sets the glossary heading to the heading id of whichever sub-panel is activated. Initialize must
 * be called for the handlers to exist, and each call adds another pair. OnDestroy removes them
 * through DeleteCallbacks on both sub-panels.
 */
using TerraScape.Loca;
using UnityEngine;

namespace TerraScape.UI {
	public class GlossaryPanel : Panel {

		[SerializeField] private TMPLocalization glossaryHeading;

		[SerializeField] private MergedBuildingsPanel mergedBuildingsPanel;
		[SerializeField] private GlossaryHintsPanel hintsPanel;

		public override void Start() {
			base.Start();
		}

		protected override void OnDestroy() {
			base.OnDestroy();
			mergedBuildingsPanel.DeleteCallbacks();
			hintsPanel.DeleteCallbacks();
		}

		public void Initialize() {
			mergedBuildingsPanel.Initialize();

			mergedBuildingsPanel.onActivated += () => { SetGlossaryHeading(mergedBuildingsPanel.headingLocaId); };
			hintsPanel.onActivated += () => { SetGlossaryHeading(hintsPanel.headingLocaId); };
		}

		public void SetGlossaryHeading(string locaId) {
			glossaryHeading.SetLoca(locaId);
		}

	}
}
