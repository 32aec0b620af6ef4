using System;
using TerraScape.Gameplay;
using UnityEngine;
using UnityEngine.UI;

namespace TerraScape.UI
{
    /// <summary>
    /// Main menu tab with the 3D path of challenges. The map is shown and hidden with the tab, a
    /// picked challenge is reported at once and shown in the info panel, and Start becomes usable
    /// once a challenge is picked.
    /// </summary>
    public class ChallengePathPanel : TabPanel
    {
        [SerializeField] private ChallengesMap challengesMap;
        [SerializeField] private ChallengeInfoPanel challengeInfoPanel;
        [SerializeField] private Button startButton;

        private Action onStartSelected;
        private Action<Challenge> onChallengeSelected;

        /// <summary>
        /// Call once: builds the challenges from the saved highscores. Building them selects the
        /// last unlocked challenge, which already reports it through onChallengeSelected.
        /// </summary>
        public void Initialize(Action onStartSelected, Action<Challenge> onChallengeSelected)
        {
            this.onStartSelected = onStartSelected;
            this.onChallengeSelected = onChallengeSelected;

            startButton.interactable = false;
            startButton.onClick.AddListener(SelectStart);

            challengesMap.CreateChallenges(GameManager.highscores, OnChallengeSelected);
            challengesMap.SetActive(isActive);
        }

        public override void ActivateContent(bool activate = true, Action callback = null, bool tryUseHook = true)
        {
            base.ActivateContent(activate, callback, tryUseHook);
            challengesMap.SetActive(activate);
        }

        private void OnChallengeSelected(Challenge challenge)
        {
            startButton.interactable = challenge != null;
            if (challengeInfoPanel != null)
            {
                challengeInfoPanel.SetChallengeInfo(challenge);
            }
            onChallengeSelected?.Invoke(challenge);
        }

        private void SelectStart()
        {
            onStartSelected?.Invoke();
        }
    }
}
