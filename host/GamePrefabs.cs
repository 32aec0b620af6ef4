using System.Collections.Generic;
using TerraScape.Animations;
using TerraScape.Audio;
using TerraScape.Buildings;
using TerraScape.Configs;
using TerraScape.Optimizations;
using TerraScape.UI;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.VFX;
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
                    weighted.prefab = BuildingPrefab(prefabs.Count > 1 ? building.buildingName + weighted.buildingVariant : building.buildingName,
                        building.buildingType == BuildingType.Windmill);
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
            ObjectivePrefabs.Assign(configs);
            OptimizedArt(configs);
        }

        /// <summary>
        /// The map's art the optimizer combines, with its helper as the art carries it: the props of forests, trees and
        /// biomes (grouped per cell), the transitions and the border cliffs (grouped by their biome textures). Each is a
        /// blank flat square (4 vertices) under the root, as the map reads the first child's renderer.
        /// </summary>
        static void OptimizedArt(Configurations configs)
        {
            var mesh = new Mesh { name = "Blank", vertices = new[] { new Vector3(-1, 0, -1), new Vector3(-1, 0, 1), new Vector3(1, 0, 1), new Vector3(1, 0, -1) },
                triangles = new[] { 0, 1, 2, 0, 2, 3 } };
            var material = new Material(new Shader("Blank")) { name = "Blank" };
            GameObject Art<T>(string name, OptimizationGroupType group) where T : BatchEntityHelper
            {
                GameObject prefab = Prefab(name);
                GameObject child = Go("Mesh", prefab.transform);
                MeshFilter filter = Add<MeshFilter>(child);
                filter.sharedMesh = mesh;
                MeshRenderer renderer = Add<MeshRenderer>(child);
                renderer.sharedMaterial = material;
                Add<T>(prefab, ("optimizationGroupType", group), ("meshCombineObjects", new List<MeshCombineObject> { new MeshCombineObject(child, renderer, filter) }));
                return prefab;
            }
            foreach (MapFeature feature in configs.mapFeatures.features)
                if (feature.featureType == HexCellFeature.Forest || feature.featureType == HexCellFeature.Tree)
                    foreach (MapFeatureVariant variant in feature.variants) variant.prefab = Art<BatchEntityHelper>(feature.name + variant.variant, OptimizationGroupType.Tree);
            foreach (MapDecoration decoration in configs.mapDecorations.decorations)
                foreach (MapDecorationVariant variant in decoration.variants) variant.prefab = Art<BatchEntityHelper>(variant.name, OptimizationGroupType.AllProps);
            foreach (MapTransition transition in configs.mapTransitions.transitions)
            {
                bool border = transition.transition == HexCellTransition.BorderCliff || transition.transition == HexCellTransition.BorderCliffShore;
                if (!border && transition.transition > HexCellTransition.CliffRiver) continue;
                foreach (MapTransitionVariant variant in transition.variants)
                    variant.prefab = border ? Art<BatchEntityHelper>(transition.name, OptimizationGroupType.BorderCliff) : Art<BatchTransitionHelper>(transition.name, OptimizationGroupType.Transitions);
            }
        }

        /// <summary>
        /// What is placed on a cell: its preview (tinted while choosing a cell), the placed building (its build sound
        /// through BuildingAudio), the footprint that hides props under it, and a blank mesh.
        /// </summary>
        public static GameObject BuildingPrefab(string name, bool working = false)
        {
            GameObject prefab = Prefab(name);
            GameObject mesh = Go("Mesh", prefab.transform);
            Add<MeshFilter>(mesh);
            MeshRenderer renderer = Add<MeshRenderer>(mesh);
            BuildingAudio audio = Add<BuildingAudio>(prefab, ("sfxSource", Add<AudioSource>(Go("Sfx", prefab.transform))),
                ("uiSource", Add<AudioSource>(Go("UiSfx", prefab.transform))));
            Add<Placeable>(prefab);
            Add<BuildingPreview>(prefab, ("coloredMeshes", new List<MeshRenderer> { renderer }));
            PlacedBuilding placed = Add<PlacedBuilding>(prefab, ("buildingAudio", audio));
            if (working) Working(placed, mesh);
            return Placeholders.FillAll(prefab);
        }

        /// <summary>
        /// A working building's animator, as its art carries it: the controller goes from Idle to Working when the game
        /// sets its "isWorking" bool (through the AnimatorTriggerManager); Working loops its sound (SoundBehaviour), plays
        /// its dust (VfxBehaviour), and its looping clip's events show the flour and start the creak (TriggeredAnimation), heard
        /// through the building's managed animation audio while it is in view.
        /// </summary>
        static void Working(PlacedBuilding placed, GameObject model)
        {
            Transform root = placed.transform;
            AudioSource work = Add<AudioSource>(Go("Work", root));
            work.clip = AudioClip.Create(root.name + "Work", 44100, 1, 44100, false);
            GameObject flour = Go("Flour", root);
            flour.SetActive(false);
            var sound = ScriptableObject.CreateInstance<SoundBehaviour>();
            Set(sound, "loop", true);
            Set(sound, "audioSource", work);
            var vfx = ScriptableObject.CreateInstance<VfxBehaviour>();
            Set(vfx, "particleSystems", new List<ParticleSystem> { Add<ParticleSystem>(Go("Dust", root)) });
            var creak = new TriggerAmbientAnimationAudio.AnimationAudioSetting { nameID = "Creak", audioClips = new[] { AudioClip.Create(root.name + "Creak", 44100 * 20, 1, 44100, false) } };
            TriggerAmbientAnimationAudio audioTrigger = Add<TriggerAmbientAnimationAudio>(placed.gameObject, ("animationAudioSettings", new[] { creak }));
            Add<TriggeredAnimation>(model, ("visualEffectObjects", new List<VfxObject> { new VfxObject { id = "Flour", gameobject = flour } }),
                ("potentialVisualEffectElements", new List<PotentialVfxElement> { new PotentialVfxElement { id = "Creak", effect = Add<VisualEffect>(Go("Creak", root)), startChance = 1, stopChance = 1 } }),
                ("useAudio", true), ("audioTrigger", audioTrigger));
            Animator animator = Add<Animator>(model);
            animator.runtimeAnimatorController = new RuntimeAnimatorController { states = {
                new AnimatorState { name = "Idle", transitions = { new AnimatorStateTransition { parameter = "isWorking", destinationState = "Working" } } },
                new AnimatorState { name = "Working", length = 4f, loop = true, behaviours = { sound, vfx }, transitions = { new AnimatorStateTransition { parameter = "isWorking", value = false, destinationState = "Idle" } },
                    events = { new AnimationEvent { functionName = "ActivateObject", stringParameter = "Flour" }, new AnimationEvent { functionName = "ActivatePotentialEffect", stringParameter = "Creak" } } } } };
            Set(placed, "animator", animator);
            Set(placed, "animatorTriggerManager", Add<AnimatorTriggerManager>(placed.gameObject, ("animators", new List<Animator> { animator })));
            Set(placed, "animationAudioTrigger", audioTrigger);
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
