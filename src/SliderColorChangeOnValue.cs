/*
 * Sets an Image to one colour when a reported value equals the configured value, and back to its
 * starting colour otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

public class SliderColorChangeOnValue : MonoBehaviour
{
    [SerializeField]
    [Tooltip("the value when the color should be changed")]
    private float value = 1;

    [SerializeField]
    private Image targetGraphic;

    [SerializeField]
    private Color changeColor;

    private Color defaultColor;
    private bool savedOriginalColor = false;

    private void Start()
    {
        SaveColor();
    }

    private void SaveColor()
    {
        if (!savedOriginalColor && targetGraphic != null)
        {
            defaultColor = targetGraphic.color;
            savedOriginalColor = true;
        }
    }

    public void ValidateValue(float value)
    {
        // This is an exact float comparison: with value 1, only exactly 1 gives changeColor, and
        // 0.99 restores the default.
        if (value == this.value)
        {
            // SaveColor runs first so the original colour is captured even if this is called
            // before Start.
            SaveColor();
            ChangeColor(changeColor);
        } else
        {
            SaveColor();
            ChangeColor(defaultColor);
        }
    }

    private void ChangeColor(Color color)
    {
        if (targetGraphic != null) targetGraphic.color = color;
    }
}
