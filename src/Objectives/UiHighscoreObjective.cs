/*
 * Shows a highscore variant of an objective entry. Instead of one icon it holds rating groups,
 * each tied to one ObjectiveIconType and a set of GameObjects. SetIcon switches on the objects of
 * the first group matching the type and rebuilds layout. No group is ever switched off here, so
 * ratings shown earlier stay visible. The completed flag is not used.
 */
using System.Collections.Generic;
using MyBox;
using TerraScape.Configs.Objectives;
using UnityEngine;

namespace TerraScape.Objectives
{
    public class UiHighscoreObjective : UiObjective
    {
        [System.Serializable]
        private class DisplayedRating
        {
            [SerializeField]
            private ObjectiveIconType rating;
            [SerializeField]
            private List<GameObject> activeRatings = new List<GameObject>();

            /// <summary>
            /// Returns whether this group matched, so the caller can stop at the first match.
            /// </summary>
            public bool ActivateRating(ObjectiveIconType rating)
            {
                if (this.rating == rating)
                {
                    for (int i = 0; i < activeRatings.Count; i++)
                    {
                        activeRatings[i].SetActive(true);
                    }

                    return true;
                }

                return false;
            }
        }

        [SerializeField]
        private List<DisplayedRating> ratings = new List<DisplayedRating>();

        public override void SetIcon(ObjectiveIconType objectiveIconType, bool completed = false)
        {
            for (int i = 0; i < ratings.Count; i++)
            {
                // When no group matches, nothing changes and no rebuild happens.
                if (ratings[i].ActivateRating(objectiveIconType))
                {
                    RebuildLayout();
                    return;
                }
            }
        }
    }
}
