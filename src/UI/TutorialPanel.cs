using UnityEngine;

namespace TerraScape.UI
{
    /// <summary>
    /// Panel that is displayed on the side of game.
    /// It can display multiple contents. The active one is the one that is enabled.
    /// </summary>
    public class TutorialPanel : Panel
    {
        /// <summary>
        /// Show or hide tutorial
        /// </summary>
        /// <param name="show">If show=true it shows, otherwise it hides.</param>
        public void ShowTutorial(bool show = true)
        {
            this.ActivateContent(show);
        }

        /// <summary>
        /// Trigger tutorial
        /// </summary>
        public void TriggerTutorial()
        {
            // Toggles whatever the current active state is.
            this.ActivateContent(!this.isActive);
        }
    }
}
