/*
 * A toggle labeled and iconed for a map biome or feature, which reports each value change together
 * with that biome or feature type. It can join a ToggleGroup. The Toggle is fetched again wherever
 * it is still null, so the setters work even before Awake has run, for example on an inactive
 * object. Each setup call adds a new listener and never removes older ones.
 */
using System;
using TerraScape.Configs;
using TerraScape.Loca;
using TerraScape.Utilities;
using UnityEngine;
using UnityEngine.UI;

namespace TerraScape.UI
{
    [RequireComponent(typeof(Toggle))]
    public class ToggleButton : MonoBehaviour
    {
        [SerializeField]
        private TMPLocalization loca;
        [SerializeField]
        private Image icon;
        
        private Toggle toggle;

        private void Awake()
        {
            toggle = GetComponent<Toggle>();
        }

        public void SetToggleGroup(ToggleGroup toggleGroup)
        {
            // This repeats the lookup from Awake, because this method may run before Awake.
            if (toggle == null)
            {
                toggle = GetComponent<Toggle>();
            }
            
            toggle.group = toggleGroup;
        }

        public void SetLocaText(string locaId)
        {
            loca.SetLoca(locaId);
        }

        public void SetBiome(MapBiome biome, Action<HexCellBiome, bool> onValueChanged)
        {
            // The label comes from the biome type's loca id, not from the biome's name field.
            loca.SetLoca(biome.biomeType.ToLocaId());
            icon.sprite = biome.image;

            if (toggle == null)
            {
                toggle = GetComponent<Toggle>();
            }

            // The lambda captures this biome, so the biome type is reported with every change of
            // the toggle's state.
            toggle.onValueChanged.AddListener((isSelected) =>
            {
                onValueChanged?.Invoke(biome.biomeType, isSelected);
            });
        }
        
        public void SetFeature(MapFeature feature, Action<HexCellFeature, bool> onValueChanged)
        {
            if (toggle == null)
            {
                toggle = GetComponent<Toggle>();
            }
            
            // A null feature stands for "no feature". It gets the "[NONE]" label, its icon is left
            // unchanged, and it reports HexCellFeature.None.
            if (feature != null)
            {
                loca.SetLoca(feature.featureType.ToLocaId());
                icon.sprite = feature.image;

                toggle.onValueChanged.AddListener((isSelected) =>
                {
                    onValueChanged?.Invoke(feature.featureType, isSelected);
                });
            }
            else
            {
                loca.SetLoca("[NONE]");
                
                toggle.onValueChanged.AddListener((isSelected) =>
                {
                    onValueChanged?.Invoke(HexCellFeature.None, isSelected);
                });
            }
        }
    }
}
