using System;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace TerraScape.AddressableUtilities
{
    /// <summary>
    /// Loads Addressables assets synchronously, for data that must be there before the first scene.
    /// </summary>
    public static class AddressablesHelper
    {
        /// <summary>
        /// Loads the text asset at address (its project path, e.g.
        /// "Assets/Scripts/Localization/localization.csv") and passes its text to onLoaded before
        /// returning. If it cannot be loaded, onFailed gets an empty text.
        /// </summary>
        public static void SyncLoadingTextAsset(string address, Action<string> onLoaded, Action<string> onFailed = null)
        {
            TextAsset textAsset;
            try
            {
                // A failed load is logged by Addressables itself and gives null.
                textAsset = Addressables.LoadAssetAsync<TextAsset>(address).WaitForCompletion();
            }
            catch (Exception e)
            {
                Debug.LogError("Loading " + address + " failed: " + e.Message);
                textAsset = null;
            }

            if (textAsset != null)
            {
                onLoaded?.Invoke(textAsset.text);
            }
            else
            {
                onFailed?.Invoke(string.Empty);
            }
        }
    }
}
