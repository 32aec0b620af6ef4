/*
 * Scene component that switches groups of map objects on and off and fades the tree wind value on
 * a shared material. Start stores the component in a static instance, records the material's
 * default wind strength and registers Initialize on the game's late start event. Initialize runs
 * only when optimize is set and a hex grid exists; it initializes the border cliff, transition and
 * hexcell groups and collects them into one list. The toggle methods run from OnValidate and
 * mostly compare the wanted state with one sample object before changing the rest. Static methods
 * give other code access to the transition group and the wind fades through the single instance.
 */
using DG.Tweening;
using System.Collections.Generic;
using TerraScape.Audio;
using TerraScape.Gameplay;
using TerraScape.Map;
using UnityEngine;

namespace TerraScape.Optimizations
{
    public class GameOptimizer : MonoBehaviour
    {
        public int MinMeshCombineAmount => minMeshCombineAmount;

        [SerializeField]
        private int minMeshCombineAmount = 2;

        [SerializeField]
        private List<OptimizationGroupHexcell> optimizationGroupHexcells = new List<OptimizationGroupHexcell>();

        [SerializeField]
        private string treeWindStrengthShaderName = string.Empty;
        [SerializeField]
        private float windFadeTime = 0.5f;

        [Header("Optimization Settings")]
        [SerializeField]
        private bool optimize = false;

        [Header("Optimization Groups")]
        [SerializeField]
        private OptimizationGroupBorderCliff optimizationGroupBorderCliffs;
        [SerializeField]
        private OptimizationGroupTransitions optimizationGroupTransitions;

        [Header("Wind")]
        [SerializeField]
        private bool fadeWind = false;
        [SerializeField]
        private Material treeSharedMaterial;
        [SerializeField]
        private AnimationCurve windFadinCurve;

        [Header("Toggles")]
        [SerializeField]
        private bool enableTrees = true;
        [SerializeField]
        private bool enableDecals = true;
        [SerializeField]
        private bool enableBuildings = true;
        [SerializeField]
        private bool enableWater = true;
        [SerializeField]
        private bool enableBorders = true;
        [SerializeField]
        private bool enableTransitions = true;
        [SerializeField]
        private bool enableRivers = true;
        [SerializeField]
        private bool enableFeature = true;

        private HexGrid hexGrid;

        /// <summary>
        /// Filled only by GatherData, in the order border cliffs, transitions, then hexcell groups;
        /// it stays empty until then, so group lookups return null.
        /// </summary>
        private List<OptimizationGroup> optimizationGroups = new List<OptimizationGroup>();
        /// <summary>
        /// Set by OnInitialzeGroup; the feature, river, water and building toggles return early
        /// until it is true.
        /// </summary>
        private bool initialzed;

        /// <summary>
        /// Each flag blocks a second fade in the same direction while one is running; a fade-in and
        /// a fade-out are not blocked against each other.
        /// </summary>
        private bool isWindFadingIn = false;
        private bool isWindFadingOut = false;

        /// <summary>
        /// Read from the shared material in Start; the fade-in returns to this value and OnDestroy
        /// writes it back.
        /// </summary>
        private float defaultTreeWindStrength;

        /// <summary>
        /// Starts true to match enableFeature's default, so ToggleFeature acts only once the
        /// inspector value differs from the value it last applied.
        /// </summary>
        private bool lastFeatureState = true;

        private static GameOptimizer instance;

        #region Start & Destroy

        private void Start()
        {
            // The static instance is the last GameOptimizer to run Start; the static entry points
            // below do nothing while it is null.
            instance = this;

            if (treeSharedMaterial != null )
                defaultTreeWindStrength = treeSharedMaterial.GetFloat(treeWindStrengthShaderName);


            // Initialize runs later, on the late start event; Game.currentGame has to exist here
            // or this line throws.
            Game.currentGame.onLateStartLocalGame += Initialize;
        }

        private void OnValidate()
        {
            // OnValidate runs when inspector values change; before initialization each toggle
            // either returns early or finds no group.
            ToggleTrees();
            ToggleWater();
            ToggleBuildings();
            ToggleBorderCliffs();
            ToggleTransitions();
            ToggleRivers();
            ToggleFeature();
        }

        private void OnDestroy()
        {
            // In the editor, changes to a shared material stay on the asset, so the recorded
            // default is written back when this component is destroyed.
            if (treeSharedMaterial != null)
                treeSharedMaterial.SetFloat(treeWindStrengthShaderName, defaultTreeWindStrength);

            optimize = false;
            // Stops any running fade so it cannot overwrite the restored value afterward.
            StopAllCoroutines();
        }

        #endregion

        #region Initialize

        public void Initialize()
        {
            // With optimize off, no group is initialized, the group list stays empty and
            // AddTransitionObject returns null.
            if (Game.currentGame != null && optimize)
            {
                hexGrid = Game.currentGame.hexGrid;

                if (hexGrid != null)
                    GatherData();
            }

        }

        private void GatherData()
        {
            // Each group's Initialize receives this optimizer; the border cliff group returns at
            // once when inactive.
            optimizationGroupBorderCliffs.Initialize(this);
            optimizationGroupTransitions.Initialize(this);

            optimizationGroupHexcells.ForEach(x => x.Initialize(this));

            // Groups are added whatever their IsActive state, and this order decides which group
            // GetOptimizationGroupByType finds first.
            optimizationGroups.Add(optimizationGroupBorderCliffs);
            optimizationGroups.Add(optimizationGroupTransitions);
            optimizationGroups.AddRange(optimizationGroupHexcells);
        }

        /// <summary>
        /// Linear search that returns the first group of the given type, or null when there is none
        /// or GatherData has not run.
        /// </summary>
        public OptimizationGroup GetOptimizationGroupByType(OptimizationGroupType optimizationGroupType)
        {
            for (int i = 0; i < optimizationGroups.Count; i++)
            {
                if (optimizationGroups[i].GetOptimizationGroupType == optimizationGroupType)
                    return optimizationGroups[i];
            }
            return null;
        }

        /// <summary>
        /// Returns at the first active group that is still uninitialized and leaves initialzed
        /// false, so it must be called again once that group is ready. Inactive groups are ignored,
        /// and an empty list sets the flag at once.
        /// </summary>
        public void OnInitialzeGroup()
        {
            for (int i = 0; i < optimizationGroups.Count; i++)
            {
                if (optimizationGroups[i].IsActive == true)
                {
                    if (optimizationGroups[i].IsInitialized == false)
                        return;
                }
            }
            initialzed = true;
        }

        #endregion

        public static OptimizedPropertyBlockCluster AddTransitionObject(BatchTransitionHelper batchTransitionHelper)
        {
            if (instance != null)
            {
                // Only the transition group handles these objects, and only while both it and the
                // optimizer are enabled; otherwise the result is null.
                if ( instance.optimizationGroupTransitions.IsActive && instance.optimize)
                    return instance.optimizationGroupTransitions.AddMeshCombineObjectsToCluster(batchTransitionHelper);

                return null;
            }

            return null;
        }

        public static void StartTreeFadeIn()
        {
            if (instance != null)
            {
                if (instance.fadeWind == true && instance.isWindFadingIn == false)
                {
                    instance.StartCoroutine(instance.WindFadeIn(instance.treeSharedMaterial, instance.windFadeTime));
                }
            }
        }

        public static void StartTreeFadeOut()
        {
            if (instance != null)
            {
                if (instance.fadeWind == true && instance.isWindFadingOut == false)
                {
                    instance.StartCoroutine(instance.WindFadeOut(instance.treeSharedMaterial, instance.windFadeTime));
                }
            }
        }

        private System.Collections.IEnumerator WindFadeIn(Material sharedMaterial, float fadeInTime)
        {
            isWindFadingIn = true;

            float startValue = sharedMaterial.GetFloat(treeWindStrengthShaderName);
            float targetValue = defaultTreeWindStrength;

            float currentTime = 0;

            while (currentTime < fadeInTime)
            {
                // With fadeInTime 0.5, a start of 0 and a default of 1, after 0.25 s the value is
                // curve(0.5) * 0.5. The last step can pass fadeInTime, and Mathf.Lerp clamps its
                // factor to 1.
                currentTime += Time.deltaTime;
                // The curve is sampled at currentTime / fadeInTime, which rises from 0 toward 1,
                // and is then multiplied by the linear blend toward the default
                // strength.
                sharedMaterial.SetFloat(treeWindStrengthShaderName, windFadinCurve.Evaluate(currentTime / fadeInTime) * Mathf.Lerp(startValue, targetValue, currentTime / fadeInTime));
                yield return null;
            }

            isWindFadingIn = false;
        }

        private System.Collections.IEnumerator WindFadeOut(Material sharedMaterial, float fadeOutTime)
        {
            isWindFadingOut = true;

            float startValue = sharedMaterial.GetFloat(treeWindStrengthShaderName);

            float currentTime = 0;

            while (currentTime < fadeOutTime)
            {
                currentTime += Time.deltaTime;
                // Linear fade to zero: a start of 0.8 with a time of 0.5 gives 0.4 after 0.25 s,
                // and because Lerp clamps, the last frame writes exactly 0.
                sharedMaterial.SetFloat(treeWindStrengthShaderName, Mathf.Lerp(startValue, 0, currentTime / fadeOutTime));
                yield return null;
            }

            isWindFadingOut = false;
        }

        #region Optimizers

        private void ToggleFeature()
        {
            if (initialzed == false)
                return;

            // Acts only when enableFeature differs from the last applied value; cells without a
            // feature object are skipped.
            if (hexGrid != null && hexGrid.cells != null && enableFeature != lastFeatureState)
            {
                for (int i = 0; i < hexGrid.cells.Length; i++)
                {
                    if (hexGrid.cells[i].featureObject != null)
                        hexGrid.cells[i].featureObject.SetActive(enableFeature);
                }
                lastFeatureState = enableFeature;
            }
        }

        private void ToggleTrees()
        {
            // The tree group handles both tree renderers and decals, so enableTrees and
            // enableDecals both go through it; nothing happens before GatherData fills the group
            // list.
            var treeOptimizer = GetOptimizationGroupByType(OptimizationGroupType.Tree);

            if (treeOptimizer != null)
                (treeOptimizer as OptimizationGroupHexcell).SetMeshRenderer(enableTrees);

            if (treeOptimizer != null)
                (treeOptimizer as OptimizationGroupHexcell).SetDecals(enableDecals);
        }

        private void ToggleRivers()
        {
            if (initialzed == false)
                return;

            // Check before if values changed, otherwise skip (speeding up the editor)
            if (hexGrid == null || hexGrid.Rivers == null || hexGrid.Rivers.Count == 0)
                return;

            if (hexGrid.Rivers[0].Count > 0)
            {
                // Uses the first segment of the first river as the state of all rivers.
                if (hexGrid.Rivers[0][0].gameObject.activeSelf == enableRivers)
                {
                    return;
                }
            }

            // When value changed, activate/deactivate rivers
            for (int j = 0; j < hexGrid.Rivers.Count; j++)
            {
                // Every segment of every river gets the same state.
                for (int i = 0; i < hexGrid.Rivers[j].Count; i++)
                {
                    hexGrid.Rivers[j][i].gameObject.SetActive(enableRivers);
                }
            }
        }

        private void ToggleBorderCliffs()
        {
            var borderCliffOptimizer = GetOptimizationGroupByType(OptimizationGroupType.BorderCliff);
            if (borderCliffOptimizer != null)
                borderCliffOptimizer.SetActiveState(enableBorders);
        }

        private void ToggleTransitions()
        {
            var transitionGroup = GetOptimizationGroupByType(OptimizationGroupType.Transitions);
            if (transitionGroup != null)
                transitionGroup.SetActiveState(enableTransitions);
        }

        private void ToggleWater()
        {
            if (initialzed == false)
                return;

            if (hexGrid != null && hexGrid.GetHexGridChunks != null)
            {
                // The first chunk's water renderer stands in for all chunks; if it already matches
                // enableWater, the loop is skipped.
                if (hexGrid.GetHexGridChunks[0].water.GetComponent<MeshRenderer>().enabled == enableWater)
                {
                    return;
                }
            }

            for (int i = 0; i < hexGrid.GetHexGridChunks.Length; i++)
            {
                if (hexGrid.GetHexGridChunks[i] != null)
                {
                    hexGrid.GetHexGridChunks[i].water.GetComponent<MeshRenderer>().enabled = enableWater;
                }
            }
        }

        private void ToggleBuildings()
        {
            if (initialzed == false)
                return;


            // Only the local player's built buildings are toggled.
            List<BuiltBuilding> builtBuildings = Game.currentGame.localPlayer.GetBuiltBuildings();
            if (builtBuildings != null && builtBuildings.Count > 0)
            {
                // The first building's placed object stands in for all; if it already matches
                // enableBuildings, nothing changes.
                if (hexGrid.GetCell(builtBuildings[0].coordinates).placedBuilding.gameObject.activeSelf == enableBuildings)
                {
                    return;
                }
            }
            for (int i = 0; i < builtBuildings.Count; i++)
            {
                // Each building's scene object is found through the cell at its coordinates.
                hexGrid.GetCell(builtBuildings[i].coordinates).placedBuilding.gameObject.SetActive(enableBuildings);
            }
        }

        #endregion

        public void DestroyObject(GameObject destroyedObject)
        {
            // Unity's Destroy defers the removal until the end of the current frame.
            Destroy(destroyedObject);
        }
    }
}
