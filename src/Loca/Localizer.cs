using UnityEngine;
using TerraScape.Settings;
using TerraScape.Loca;

namespace TerraScape.Loca
{
    /// <summary>
    /// Reads the current language on start
    /// </summary>
    public class Localizer : MonoBehaviour
    {
        void Start()
        {
            // Loads the saved language when the scene starts.
            CurrentSettings.ReadCurrentLanguage();
        }
    }
}
