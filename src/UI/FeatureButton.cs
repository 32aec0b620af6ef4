/*
 * Labels a button with a map feature's or biome's name and hands that object to the callback on
 * each click. The Button is fetched in Awake, so the setters need Awake to have run first.
 */
using System;
using TerraScape.Configs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TerraScape.UI
{
    [RequireComponent(typeof(Button))]
    public class FeatureButton : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI text;
        
        private Button button;

        private void Awake()
        {
            button = GetComponent<Button>();
        }

        public void SetFeature(MapFeature feature, Action<MapFeature> onButtonClick)
        {
            text.text = feature.name;
            // AddListener adds and never replaces, so a second SetFeature or SetBiome call makes
            // one click fire both callbacks.
            button.onClick.AddListener(() =>
            {
                onButtonClick?.Invoke(feature);
            });
        }
        
        public void SetBiome(MapBiome biome, Action<MapBiome> onButtonClick)
        {
            text.text = biome.name;
            button.onClick.AddListener(() =>
            {
                onButtonClick?.Invoke(biome);
            });
        }
    }
}
