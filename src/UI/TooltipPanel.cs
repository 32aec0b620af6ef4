/*
 * Shows one localized tooltip at a screen position, with an optional signed points value. It flips
 * its anchors to the left or right of that position depending on a screen threshold. It remembers
 * which loca id it shows, so HideTooltip given an id closes it only for that id.
 */
using TerraScape.Gameplay;
using TerraScape.Loca;
using TerraScape.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TerraScape.UI
{
    public class TooltipPanel : Panel
    {
        [SerializeField]
        private RectTransform tooltipRectTransform;
        [SerializeField]
        private RectTransform positionRectTransform;
        [SerializeField]
        private RectTransform textRectTransform;
        [SerializeField]
        private TMPLocalization tooltipLoca;
        [SerializeField]
        private TextMeshProUGUI pointsText;

        [Header("Settings")]
        [SerializeField]
        private Color colorPos = Color.green;
        [SerializeField]
        private Color colorNeg = Color.red;
        [SerializeField, Tooltip("Distance from mouse"), Range(0.0f, 0.2f)]
        private float offset_X = 0.0f;
        [SerializeField, Tooltip("Pivot Alignment: Bottom == 1; Center == 0.5; Top == 0"), Range(0.0f, 1.0f)]
        private float offset_Y;
        [SerializeField, Range(0.0f, 1.0f)]
        private float leftFromMouseScreenRatio = 0.7f;
        private string locaId;

        float gameMenuWidth;
        public override void Start()
        {
            base.Start();
            // Read once. sizeDelta is in canvas units, which is why ShowTooltip multiplies by the
            // canvas scale factor before comparing with a screen position.
            gameMenuWidth = Game.currentGame.gameMenu.GetComponent<RectTransform>().sizeDelta.x;
        }

        public void ShowTooltip(string locaId, Vector2 position, int points = 0)
        {
            this.locaId = locaId;
            tooltipLoca.SetLoca(locaId);
            tooltipRectTransform.position = position;


            // Example: width 1600, ratio 0.7 and scale factor 1 give a threshold of 1120, so x =
            // 1300 counts as right.
            var isOnRight = position.x > gameMenuWidth * leftFromMouseScreenRatio * Game.currentGame.gameMenu.GetCanvasScaleFactor;

            float left_right = isOnRight ? 1 : 0;
            // Anchors and pivot get x = 1 + offset_X on the right and 0 - offset_X on the left,
            // with y = offset_Y; an offset_X of 0.05 gives 1.05 or -0.05.
            float left_right_offset = isOnRight ? offset_X : -offset_X;

            positionRectTransform.anchorMin = new Vector2(left_right + left_right_offset, offset_Y);
            positionRectTransform.anchorMax = new Vector2(left_right + left_right_offset, offset_Y);
            positionRectTransform.pivot = new Vector2(left_right + left_right_offset, offset_Y);

            ActivateContent(true);
            SetPoints(points);

            RebuildLayout();
        }

        public void SetPoints(int points = 0)
        {
            // Zero hides the points text. Otherwise positives use colorPos and negatives use
            // colorNeg, and the text is the plain integer, so 5 shows "5" and -3 shows "-3".
            bool hasPoints = points != 0;
            pointsText.gameObject.SetActive(hasPoints);

            if (hasPoints)
            {
                string str = points.ToString();
                Color color = Color.white;
                if (points > 0)
                {
                    str = points.ToString();
                    color = colorPos;
                }
                if (points < 0)
                {
                    str = points.ToString();
                    color = colorNeg;
                }
                pointsText.text = str;
                pointsText.color = color;
            }
        }

        public void HideTooltip(string locaId = null)
        {
            // Null or empty hides the tooltip unconditionally. A given id hides it only if that id
            // is the one shown, so a trigger that is left does not close a tooltip another trigger
            // has since opened.
            if (string.IsNullOrEmpty(locaId) || locaId.Equals(this.locaId))
            {
                ActivateContent(false);
                tooltipLoca.SetLoca(null);
            }
        }
    }
}
