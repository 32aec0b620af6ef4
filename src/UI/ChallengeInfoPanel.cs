/*
 * Fills the panel with a challenge's name and description from loca ids and shows it; a null
 * challenge hides the content.
 */
using TerraScape.Gameplay;
using TerraScape.Loca;
using UnityEngine;

namespace TerraScape.UI
{
    public class ChallengeInfoPanel : Panel
    {
        [SerializeField] private TMPLocalization challengeNameLocaText;
        [SerializeField] protected TMPLocalization challengeDescriptionLoca;

        public void SetChallengeInfo(Challenge challenge)
        {
            if (challenge != null)
            {
                challengeNameLocaText.SetLoca(challenge.loca);
                challengeDescriptionLoca.SetLoca(challenge.descriptionLoca);

                // The layout is rebuilt after both texts are set and before the content is shown.
                RebuildLayout();
                SetContentActive(true);
            }
            else
            {
                SetContentActive(false);
            }
        }
    }
}
