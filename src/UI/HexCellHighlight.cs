using UnityEngine;
using UnityEngine.UI;

namespace TerraScape.UI
{
    /// <summary>
    /// Screen-space marker for a map cell; hiding sets alpha to 0 instead of disabling the object.
    /// </summary>
    public class HexCellHighlight : MonoBehaviour
    {
        [SerializeField] private RectTransform highlight;
        [SerializeField] private Image highlightImage;

        private bool breakCoroutine;
        public float fadeTime = 0.0002f;

        System.Collections.IEnumerator FadeHighlightCoroutine;

        /// <summary>
        /// Set HighlightUI Position
        /// </summary>
        /// <param name="position">New Position</param>
		public void SetPosition(Vector2 position)
        {
            // Sets anchoredPosition, which is relative to the anchors, not world space.
            highlight.anchoredPosition = position;
        }

        /// <summary>
        /// Set HighlightUI Local Position
        /// </summary>
        /// <param name="position">New Local Position</param>
        public void SetLocalPosition(Vector3 position)
        {
            highlight.localPosition = position;
        }

        /// <summary>
        /// Enables or disables highlight and sets color
        /// </summary>
        /// <param name="showHighlight">Enable or Disable Highlight</param>
        /// <param name="color">New Color</param>
        public void Highlight(bool showHighlight, Color color)
        {
            // When hidden, only alpha is zeroed, so the RGB of the passed color is still applied.
            color.a = showHighlight ? color.a : 0f;
            highlightImage.color = color;
        }
    }
}
