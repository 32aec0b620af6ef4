/*
 * Raises the input field's number to at least limit when SetValue runs.
 */
using TMPro;
using UnityEngine;

namespace TerraScape.UI
{
    public class InputFieldLimiter : MonoBehaviour
    {
        [SerializeField]
        private TMP_InputField inputField;

        [SerializeField]
        int limit = 30;

        public void SetValue()
        {
            if (inputField != null)
            {
                // Example with limit 30: empty text or "12" becomes "30", and "45" stays.
                // Non-numeric text makes int.Parse throw.
                bool hasValidLimit = string.IsNullOrEmpty(inputField.text) || int.Parse(inputField.text) < limit;
                if (hasValidLimit)
                {
                    inputField.text = limit.ToString();
                }
            }
        }
    }
}
