using UnityEngine;

namespace TerraScape.Utilities
{
    /// <summary>
    /// Keeps its GameObject across scene loads, and holds what must last as long as the
    /// application does.
    /// </summary>
    public class DontDestroy : MonoBehaviour
    {
        /// <summary>
        /// Set once the disclaimer was accepted, so it is shown only once per run.
        /// </summary>
        public static bool disclaimerRead = false;

        private void Awake()
        {
            DontDestroyOnLoad(gameObject);
        }
    }
}
