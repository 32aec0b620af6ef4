/*
 * Panel that creates a new, empty challenge. Initialize stores the callbacks. Opening the panel
 * runs onOpen and blocks keyboard actions, closing it unblocks them, and SelectGenerate closes the
 * panel before handing a fresh ChallengeData to onGenerate.
 */
using TerraScape.Configs;
using TerraScape.Gameplay;
using TerraScape.UI;
using TerraScape.Utilities;
using UnityEngine;
using UnityEngine.UI;

namespace TerraScape.Challenges
{
    public class GenerateChallengePanel : Panel
    {
        public System.Action<ChallengeData, System.Action> onGenerate;

        private System.Action onOpen;

        private DialogPanel dialogPanel;

        public void ActivateContent(bool activate)
        {
            base.ActivateContent(activate);
            if (activate)
            {
                this.onOpen?.Invoke();
            }
            Settings.CurrentSettings.keyboardActionsDisabled = activate;
        }

        public void Initialize(DialogPanel dialogPanel, System.Action<ChallengeData, System.Action> onGenerate = null, System.Action onOpen = null)
        {
            this.dialogPanel = dialogPanel;
            this.onGenerate = onGenerate;
            this.onOpen = onOpen;
        }

        public void SelectGenerate()
        {
            ActivateContent(false);
            // No completion callback is passed, so the receiver's OnGenerated step does nothing.
            onGenerate?.Invoke(new ChallengeData(), null);
        }
    }
}
