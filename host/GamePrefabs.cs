using System.Collections.Generic;
using TerraScape.Audio;
using TerraScape.Buildings;
using TerraScape.Configs;
using TerraScape.UI;
using UnityEngine;
using UnityEngine.UI;
using static Host.Build;

namespace Host
{
    /// <summary>The prefabs the configuration names (buildings and the like), made with their game components.</summary>
    public static class GamePrefabs
    {
        public static void Assign(Configurations configs)
        {
            foreach (Building building in configs.buildings.GetAllBuildings())
            {
                List<WeightedPrefab> prefabs = building.WeightedPrefabs;
                for (int i = 0; i < prefabs.Count; i++)
                {
                    WeightedPrefab weighted = prefabs[i];
                    if (weighted.prefab != null) continue;
                    weighted.prefab = BuildingPrefab(prefabs.Count > 1 ? building.buildingName + weighted.buildingVariant : building.buildingName);
                    prefabs[i] = weighted;
                }
            }
            foreach (MergedBuilding merged in configs.mergedBuildings.mergedBuildings)
                if (merged.prefab == null) merged.prefab = BuildingPrefab(merged.mergedBuildingType.ToString());
            foreach (ExtraCard extra in configs.extraCards.GetAllExtras())
            {
                if (extra.prefab == null) extra.prefab = BuildingPrefab(extra.cardName);
                if (extra.previewPrefab == null) extra.previewPrefab = BuildingPrefab(extra.cardName + "Preview");
            }
            if (configs.loadingScreens.loadingScreenPrefab == null) configs.loadingScreens.loadingScreenPrefab = LoadingScreenPrefab();
        }

        /// <summary>
        /// What is placed on a cell: its preview (tinted while choosing a cell), the placed building (its build sound
        /// through BuildingAudio), the footprint that hides props under it, and a blank mesh.
        /// </summary>
        public static GameObject BuildingPrefab(string name)
        {
            GameObject prefab = Prefab(name);
            GameObject mesh = Go("Mesh", prefab.transform);
            Add<MeshFilter>(mesh);
            MeshRenderer renderer = Add<MeshRenderer>(mesh);
            BuildingAudio audio = Add<BuildingAudio>(prefab, ("sfxSource", Add<AudioSource>(Go("Sfx", prefab.transform))),
                ("uiSource", Add<AudioSource>(Go("UiSfx", prefab.transform))));
            Add<Placeable>(prefab);
            Add<BuildingPreview>(prefab, ("coloredMeshes", new List<MeshRenderer> { renderer }));
            Add<PlacedBuilding>(prefab, ("buildingAudio", audio));
            return Placeholders.FillAll(prefab);
        }

        static GameObject LoadingScreenPrefab()
        {
            GameObject prefab = Prefab("LoadingScreen", true);
            Add<Canvas>(prefab);
            Add<LoadingScreen>(prefab, ("progressLoca", Scenes.Label("Progress", prefab.transform, "")),
                ("descriptionLoca", Scenes.Label("Description", prefab.transform, "")), ("background", Add<Image>(Ui("Background", prefab.transform))));
            return Placeholders.FillAll(prefab);
        }
    }
}
