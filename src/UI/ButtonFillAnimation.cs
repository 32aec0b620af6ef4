/*
 * Fills an image from empty to full while the pointer stays over it and empties it again when the
 * pointer leaves.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TerraScape.UI
{
    public class ButtonFillAnimation : MonoBehaviour
    {
        public Image image;

        private float currentValue = 0f;

        public float speed;

        private bool pointerStay;

        private void Update()
        {
            if (pointerStay)
            {
                if (currentValue < 100f)
                {
                    // currentValue is a percentage and speed is in percent per second. For
                    // example, speed 50 reaches 100 after 2 seconds. One frame's step may push it
                    // a little past 100.
                    currentValue += speed * Time.deltaTime;
                }

                image.fillAmount = currentValue / 100;
            }
        }

        public void PointerEnter()
        {
            pointerStay = true;
        }

        public void PointerLeft()
        {
            pointerStay = false;
            // Both values are reset, so the next enter starts the fill from empty.
            image.fillAmount = 0;
            currentValue = 0f;
        }
    }
}
