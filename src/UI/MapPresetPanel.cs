/*
 * Builds the map preset grid. All configured presets are spawned in row-major order into copies of
 * a row template under the toggle group, and each gets its highscore, lock state and the shared
 * selection callback. Afterwards the first preset is switched on and reported as selected.
 */
using MyBox;
using System;
using System.Collections.Generic;
using TerraScape.Configs;
using TerraScape.Gameplay;
using UnityEngine;
using UnityEngine.UI;
using static TerraScape.Utilities.Helper;

namespace TerraScape.UI
{
    public class MapPresetPanel : Panel
    {
        [SerializeField] private MapPreset presetPrefab;
        [SerializeField] private int columCount = 3;
        [SerializeField] private ToggleGroup toggleGroup;
        [SerializeField] private Transform rowDummy;

        public void CreatePresets(Action<Configs.Map> onPresetSelected, bool allowSelectLockedPresets = true)
        {
            Configs.Map[] mapPresets = Configurations._configs.mapInfos.GetAllMapPresets();
            HighscoreData highscores = GameManager.highscores;

            int rowCount = 1;
            // For example, 7 presets with 3 columns give ceil(7 / 3) = 3 rows, and the last row
            // holds one preset.
            if (mapPresets != null)
                rowCount = (int)Math.Ceiling((float)mapPresets.Length / columCount);

            List <Toggle> presetToggles = new List<Toggle>();
            MapPreset selectedMap = null;
            for (int i = 0; i < rowCount; i++)
            {
                Transform row = Instantiate(rowDummy, toggleGroup.transform);
                row.gameObject.SetActive(true);
                forcedRebuildTransforms.Add(row.GetComponent<RectTransform>());
                for (int j = 0; j < columCount; j++)
                {
                    // This is a row-major index: with 3 columns, row 1, column 2 gives 1 * 3 + 2 =
                    // 5.
                    int spawnIndex = i * columCount + j;
                    // Slots past the end of the list stay empty in the last row.
                    if (spawnIndex < mapPresets.Length)
                    {
                        Configs.Map mapPreset = mapPresets[spawnIndex];
                        HighscoreEntryData highscoreData = highscores.GetHighscoreDataForMap(mapPreset.mapSize, mapPreset.mapShape);
                        MapPreset spawnedObject = Instantiate(presetPrefab, row);

                        bool unlocked = spawnedObject.IsUnlocked(mapPreset.unlockID);
                        spawnedObject.Initialize(mapPreset, highscoreData, onPresetSelected);
                        spawnedObject.SetUnlocked(unlocked);
                        spawnedObject.toggle.group = toggleGroup;
                        // Locked presets stay clickable unless allowSelectLockedPresets is false.
                        spawnedObject.toggle.interactable = allowSelectLockedPresets || unlocked;
                        // The first spawned preset becomes the default selection, whether it is
                        // locked or not.
                        if (selectedMap == null)
                            selectedMap = spawnedObject;

                        presetToggles.Add(spawnedObject.toggle);
                    }
                }
            }

            // somehow the first toggle is disabled afterwards...
            // this hack fixes it for now
            for (int k = 0; k < presetToggles.Count; k++)
            {
                presetToggles[k].isOn = false;
            }
            presetToggles[0].isOn = true;
            // Reports the first preset through the callback directly, in addition to any report
            // from its toggle turning on.
            selectedMap.Select();
        }
    }
}
