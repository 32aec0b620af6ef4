/*
 * Swaps the Image on its own object to highlightColor while the pointer is over it, and back to
 * the color it had when first enabled.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TerraScape.UI
{
    public class SimpleHoverHighlight : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        private Image image;
        [SerializeField]
        private Color highlightColor = Color.white;
        private Color defaultColor = Color.white;

        void OnEnable()
        {
            // This runs once, so later enables reuse the first saved default even if the image
            // color has changed since.
            if (image == null)
            {
                image = GetComponent<Image>();
                defaultColor = image.color;
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            image.color = highlightColor;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            image.color = defaultColor;
        }
    }
}
