/*
 * Opens a web link when the button is clicked. The link is either a fixed URL or a localized entry
 * for the current language.
 */
using MyBox;
using TerraScape.Loca;
using TerraScape.Settings;
using UnityEngine;
using UnityEngine.UI;

namespace TerraScape.UI
{
    [RequireComponent(typeof(Button))]
    public class OpenUrlButton : MonoBehaviour
    {
        [SerializeField]
        private bool useLocalizedUrl;
        [Tooltip("Is also used as fallback if url cannot be localized")]
        [SerializeField, ConditionalField(nameof(useLocalizedUrl), true)]
        private string url = string.Empty;
        [SerializeField, ConditionalField(nameof(useLocalizedUrl))]
        private string urlLocaId = string.Empty;

        private void Awake()
        {
            GetComponent<Button>().onClick.AddListener(OnClickUrl);
        }

        private void OnClickUrl()
        {
            if (useLocalizedUrl)
            {
                // urlLocaId is looked up for the current language. The plain url and English are
                // passed as the fallback, as the field's tooltip describes.
                Application.OpenURL(LocaDB.Get(urlLocaId, CurrentSettings.currentLanguage, url, LocaLanguage.english));
            }
            else
            {
                // Without localization, an empty url is passed to OpenURL as it is.
                Application.OpenURL(url);
            }
        }
    }
}
