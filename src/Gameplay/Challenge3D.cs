/*
 * Menu entry for one challenge: shows its locked or unlocked state, the earned ranking medal, and
 * a highlight while its toggle is on. Initialize must run before use. Turning the toggle on
 * reports this entry's challenge through the stored callback.
 */
using DG.Tweening;
using MyBox;
using System;
using TerraScape.Configs;
using UnityEngine;
using UnityEngine.UI;

namespace TerraScape.Gameplay
{
    public class Challenge3D : MonoBehaviour
    {
        [SerializeField] private GameObject lockedContainer;

        [SerializeField] private GameObject unlockedContainer;

        [SerializeField] private GameObject[] rankingMedals;

        [SerializeField] private GameObject highlight;

        [SerializeField] private Toggle toggle;

        private Challenge challenge;

        protected bool isUnlocked;

        private Action<Challenge> onPresetSelected;

        public Toggle Toggle { get { return toggle; } }

        public void Initialize(Challenge challenge, ChallengeEntryData challengeData, Action<Challenge> onPresetSelected)
        {
            toggle.onValueChanged.AddListener(OnToggleValueChange);
            this.challenge = challenge;
            this.onPresetSelected = onPresetSelected;
            // Entries with no record, or with a ranking value of 0, are shown with ranking 0 and
            // highscore 0.
            if (challengeData != null && challengeData.ranking > 0)
            {
                SetRanking(challengeData.ranking);
                SetHighscore(challengeData.highscore);
            }
            else
            {
                SetRanking(0);
                SetHighscore(0);
            }
        }

        public void SetUnlocked(bool unlocked = true)
        {
            lockedContainer.SetActive(!unlocked);
            unlockedContainer.SetActive(unlocked);
            toggle.interactable = unlocked;
            isUnlocked = unlocked;
        }

        public void SetRanking(MapRanking mapRanking)
        {
            for (int i = 0; i < rankingMedals.Length; i++)
            {
                // One medal is active, the one whose index equals the ranking's numeric value. For
                // example, ranking 2 shows rankingMedals[2], and a value past the array's end
                // shows none.
                rankingMedals[i].SetActive(i == (int)mapRanking);
            }
        }

        public void SetHighscore(int highscore)
        {
        }

        protected void OnToggleValueChange(bool toggled)
        {
            // Selection is reported only when the toggle turns on; the highlight follows both
            // states.
            if (toggled)
            {
                onPresetSelected?.Invoke(challenge);
            }
            highlight.SetActive(toggled);
        }
    }
}
