/*
 * Drives ambient sound from the map camera. A singleton set in Awake, it is wired up by
 * Initialize, which subscribes OnUpdate to a tick from the time tick system. Each tick it picks
 * the layer whose height range holds the camera stick and keeps that layer's looping clip playing.
 * It then raycasts from the screen center onto the hex grid, rebuilds the sampled cell list for
 * the layer's range when the hit cell changes, and runs every child AmbientFeature, which reads
 * the center cell, sampled cells and layer back from it. An optional adaptive AudioListener
 * follows the view on its own tick.
 */
using DG.Tweening;
using MyBox;
using System.Collections.Generic;
using System.Linq;
using TerraScape.Configs;
using TerraScape.Gameplay;
using TerraScape.Map;
using TerraScape.TickSystem;
using UnityEngine;

namespace TerraScape.Audio{
    public class AmbientAudioSystem : MonoBehaviour {
        [Header("General")]
        [SerializeField] private bool isActive = true;
        [SerializeField, Tooltip("Set the update routine that will be used, needs to be set up on the Tick System itself.")] private TickType tickType = TickType.Unscaled;
        [SerializeField, Tooltip("Used for biomes. Not the medium and far layer!")] private bool use3DAmbient = true;
        [SerializeField] private AudioChannel audioChannel = AudioChannel.Ambient;
        /// <summary>
        /// Only colliders on layers in this mask are hit by the screen-center raycasts; the default
        /// mask selects layer 10 alone.
        /// </summary>
        [SerializeField] private LayerMask layerMask = 1 << 10;
        [SerializeField] private float layerFadeTime = 1;
        [SerializeField] private float volumeMultiplier = 1f;

        [Header("Layers")]
        [SerializeField, Tooltip("Should be ordered by close -> far, because first match the camera is below will be used as the active layer. The close layer is currently reserved for all the ambient features")] private AmbientLayer[] ambientLayers;

        [Header("Experimental")]
        [SerializeField] private bool useAdaptiveAudioListener = false;
        [SerializeField] private TickType adaptiveAudiolistenerTickType;

        [Header("Debug")]
        [SerializeField, Tooltip("Activates and shows an area of all sampled cells, when the camera is on the close layer.")] private bool debug = false;
        [SerializeField, ConditionalField(nameof(debug))] private GameObject raycastHelperObjectPrefab = null;
        [SerializeField, ConditionalField(nameof(debug))] private float debug_Y_Offset = 0f;

        /// <summary>
        /// Set in Awake; the static helpers read it without checks, so they need an instance to
        /// exist.
        /// </summary>
        private static AmbientAudioSystem instance;

        /// <summary>
        /// Holds the layer loop, or a 3D source when CreateNewAmbientSource is used with
        /// use3DAmbient; null means none is held, which StartLayerSound relies on.
        /// </summary>
        private AudioSource ambientSource;
        private AmbientLayer currentAmbientLayer;
        private HexCell currentCenterHexCell = null;

        private Camera mainCamera;
        private CustomTick tickInstance;

        private List<GameObject> debugCellHighlights = new List<GameObject>();

        private Transform hexMapCameraStick;
        private Transform adapativeAudioListener;

        /// <summary>
        /// previousCells holds the area from before the latest change of center cell; GetCellArea
        /// swaps in a new list for currentCells rather than clearing it, so the earlier list
        /// survives in previousCells.
        /// </summary>
        private List<HexCell> currentCells = new List<HexCell>();
        private List<HexCell> previousCells = new List<HexCell>();

        private List<AmbientFeature> ambientFeatures;
        private bool resumeLayerSound = false;

        #region Properties
        public static AmbientAudioSystem Instance => instance;
        public bool IsActive { get => isActive; set => isActive = value; }
        public float VolumeMul => volumeMultiplier;
        public HexCell GetCurrentCenterCell => currentCenterHexCell;
        public List<HexCell> CurrentCells => currentCells;
        public List<HexCell> PreviousCells => previousCells;
        public AudioSource AmbientSource { get => ambientSource; set => ambientSource = value; }
        public AmbientLayer CurrentAmbientLayer => currentAmbientLayer;

        /// <summary>
        /// Time per tick, taken as one over the tick instance's ticks per second; usable only after
        /// Initialize has assigned tickInstance.
        /// </summary>
        public float GetUpdateTime => (1 / tickInstance.GetTicksPerSec);

        public bool DebugMode => debug;
        public bool NothingHit { get; private set; }
        #endregion

        /// <summary>
        /// Linear scan of the current sampled cells, compared by reference.
        /// </summary>
        public static bool IsOnSampledArea(HexCell hexCell) {
            for (int i = 0; i < instance.currentCells.Count; i++) {
                if (instance.currentCells[i] == hexCell)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Unknown feature types are ignored; setting false goes through the Enabled setter, which
        /// stops the feature's sounds first.
        /// </summary>
        public static void SetFeatureState(AmbientFeature.FeatureType featureType, bool state) {
            AmbientFeature feature = instance.ambientFeatures.Find(x => x.GetFeatureType == featureType);
            if(feature != null) {
                feature.Enabled = state;
            }
        }

        #region Unity
        private void Awake() {
            instance = this;
        }
        private void OnDestroy() {
            if(tickInstance != null) {
                tickInstance.onTick -= OnUpdate;
            }
            if(TimeTickSystem.Instance != null) {
                TimeTickSystem.Instance.Remove(adaptiveAudiolistenerTickType, OnUpdateAudiolistener);
            }
        }
        #endregion

        /// <summary>
        /// Call once after the tick system and map camera exist. Camera setup comes first because
        /// layer selection reads the camera stick height and the listener setup reads the main
        /// camera.
        /// </summary>
        public void Initialize() {
            InitializeCamera();
            InitializeFeatures();
            InitialzeUpdate();
            InitializeAmbientLayer();
            InitializeAudioListener();
        }

        private void InitializeAmbientLayer() {
            currentAmbientLayer = GetCurrentAmbientLayer();
            StartLayerSound();
        }
        private void InitialzeUpdate() {
            tickInstance = TimeTickSystem.Instance.GetCustomTickByType(tickType);
            tickInstance.onTick += OnUpdate;
        }
        private void InitializeCamera() {
            hexMapCameraStick = HexMapCamera._hexMapCamera.GetStick;
            mainCamera = Camera.main;
        }

        private void InitializeFeatures() {
            ambientFeatures = GetComponentsInChildren<AmbientFeature>().ToList();
            ambientFeatures.ForEach(x => x.Initialize(this));
        }


        /// <summary>
        /// Main loop. Used by ambient features to update.
        /// </summary>
        private void OnUpdate() {
            // While inactive, the layer loop is faded out once and resumeLayerSound remembers
            // that, so the loop restarts on the first active tick; features are not updated
            // meanwhile.
            if (!isActive) {
                if(ambientSource != null) {
                    StopLayerSound(layerFadeTime);
                    resumeLayerSound = true;
                }
                return;
            }

            // Layer selection runs first so the features updated below see this tick's layer and,
            // after a type change, a cleared center cell.
            UpdateAmbientLayer();
            if (resumeLayerSound) {
                resumeLayerSound = false;
                StartLayerSound();
            }
            UpdateAmbientFeatures();

            if (debug) {
                ShowDebugArea();
            }
        }

        /// <summary>
        /// Height of the camera stick, or 0 when no stick is set, which selects whichever layer
        /// covers height 0.
        /// </summary>
        private float GetCameraHeight() {
            if (hexMapCameraStick != null) {
                return hexMapCameraStick.position.y;
            }
            return 0;
        }

        public AmbientFeature GetAmbientFeatureByType(AmbientFeature.FeatureType featureType) {
            for (int i = 0; i < ambientFeatures.Count; i++) {
                if (ambientFeatures[i].GetFeatureType == featureType)
                    return ambientFeatures[i];
            }
            return null;
        }

        /// <summary>
        /// The sampled area is recomputed only when the hit cell differs from the last center, so
        /// camera moves within one cell cost no area lookup.
        /// </summary>
        private bool ProcessCells() {
            RaycastHit hit;

            // Cast ray forward from center of the screen.
            Vector3 screenCenterPoint = new Vector3(0.5f, 0.5f, 0);
            if (Physics.Raycast(mainCamera.ViewportPointToRay(screenCenterPoint), out hit, Mathf.Infinity, layerMask)) {
                HexCell hexCell = Game.currentGame.hexGrid.GetCell(hit.point);
                if (hexCell != null) {
                    // Checks if the cell has changed, in order to recalulate Update
                    if (hexCell != currentCenterHexCell) {
                        currentCenterHexCell = hexCell;
                        GetCellArea(GetCellAreaCoordinates());
                    }

                    NothingHit = false;
                    return true;
                } else {
                    NothingHit = false;
                }
            }

            NothingHit = true;
            return false;
        }

        private void UpdateAmbientLayer() {
            AmbientLayer tempAmbientLayer = GetCurrentAmbientLayer();
            if (currentAmbientLayer != tempAmbientLayer) {
                // A different layer object of the same type keeps the current loop and feature
                // sounds; only a change of type fades them out and clears the center cell, which
                // forces ProcessCells to rebuild the area with the new layer's range.
                if (currentAmbientLayer.GetAmbientLayerType != CurrentLayerType()) {
                    StopLayerSound(layerFadeTime);
                    ambientFeatures.ForEach(x => x.StopAllSounds());
                    currentCenterHexCell = null;
                }
                currentAmbientLayer = tempAmbientLayer;
                // Does nothing while the old loop is still held in ambientSource, so a switch
                // between layers of the same type keeps the previous clip.
                StartLayerSound();     
            }
        }

        private void UpdateAmbientFeatures() {
            // Features are skipped on ticks where the center ray finds no hex cell.
            if (!ProcessCells()) {
                return;
            }

            ambientFeatures.ForEach(x => x.OnUpdate());
        }

        private void StartLayerSound() {
            // No second loop is started while one is held, and layers without a clip stay silent.
            if (ambientSource != null || currentAmbientLayer.GetAudioClip == null) {
                return;
            }

            currentAmbientLayer.IsPlayingAmbient = true;
            CreateNewAmbient2DSource(currentAmbientLayer.GetAudioClip, currentAmbientLayer.GetVolume, layerFadeTime);
        }

        #region ambient source
        /// <summary>
        /// With use3DAmbient the source is placed at position; otherwise a 2D source is made and
        /// position is ignored. Either way the result replaces ambientSource.
        /// </summary>
        public void CreateNewAmbientSource(Vector3 position, AudioClip audioClip, float volume, float fadeInTime) {
            if (use3DAmbient) {
                ambientSource = CreateNewAmbient3DSource(position, audioClip, volume, fadeInTime);
            } else {
                CreateNewAmbient2DSource(audioClip, volume, fadeInTime);
            }
        }

        /// <summary>
        /// Spawns at volume 1, then applies the given volume and starts the looping clip before the
        /// fade-in.
        /// </summary>
        private void CreateNewAmbient2DSource(AudioClip audioClip, float volume, float fadeInTime) {
            // Create new audio source and fade it in.
            ambientSource = AudioSystem.Spawn2DSource(null, 1, audioChannel);
            ambientSource.clip = audioClip;
            ambientSource.volume = volume;
            ambientSource.loop = true;
            ambientSource.Play();
            AudioSystem.FadeIn(ambientSource, fadeInTime);
        }
        public AudioSource CreateNewAmbient3DSource(Vector3 position, AudioClip audioClip, float volume, float fadeInTime) {
            // Create new audio source and fade it in.
            AudioSource source = AudioSystem.Spawn3DSource(position, null, 1, audioChannel);
            source.clip = audioClip;
            source.volume = volume;
            source.loop = true;
            // Linear rolloff makes the volume fall evenly to zero at the source's max distance.
            source.rolloffMode = AudioRolloffMode.Linear;
            source.Play();
            AudioSystem.FadeIn(source, fadeInTime);

            return source;
        }


        public void StopLayerSound(float fadeOutTime) {
            if (ambientSource == null) {
                return;
            }

            currentAmbientLayer.IsPlayingAmbient = false;
            // Fade out the old loop and destroy the gameobject
            AudioSystem.FadeOut(ambientSource, fadeOutTime, true);
            // Clearing the reference lets StartLayerSound create a fresh loop later.
            ambientSource = null;
        }

        #endregion

        #region helpers
        /// <summary>
        /// Type of the first layer whose range holds the camera height, or Close when none match,
        /// unlike GetCurrentAmbientLayer, which falls back to the first entry.
        /// </summary>
        private AmbientLayerType CurrentLayerType() {
            for (int i = 0; i < ambientLayers.Length; i++) {
                if (ambientLayers[i].InRange(GetCameraHeight())) {
                    return ambientLayers[i].GetAmbientLayerType;
                }
            }
            return AmbientLayerType.Close;
        }

        /// <summary>
        /// First layer in array order whose range contains the camera height; if none match, the
        /// first entry is returned, so the array must not be empty.
        /// </summary>
        private AmbientLayer GetCurrentAmbientLayer() {
            for (int i = 0; i < ambientLayers.Length; i++) {
                if (ambientLayers[i].InRange(GetCameraHeight())) {
                    return ambientLayers[i];
                }
            }
            return ambientLayers[0];
        }

        private List<HexCoordinates> GetCellAreaCoordinates() {
            // Requires currentCenterHexCell to be set; the range comes from the current layer.
            return currentCenterHexCell.GetCellCoordsInRange(CurrentAmbientLayer.GetSampleRange);
        }

        /// <summary>
        /// Every coordinate is added even when GetCell returns null, so CurrentCells may contain
        /// nulls and its readers skip them.
        /// </summary>
        private void GetCellArea(List<HexCoordinates> hexCoordinates) {
            previousCells = currentCells;
            currentCells = new List<HexCell>();
            for (int i = 0; i < hexCoordinates.Count; i++) {
                HexCell hexCell = Game.currentGame.hexGrid.GetCell(hexCoordinates[i]);
                currentCells.Add(hexCell);
            }
        }
        #endregion

        #region Audiolistener
        private void InitializeAudioListener() {
            if (!useAdaptiveAudioListener)
                return;

            // The camera's own listener is removed so only the new listener receives audio.
            Destroy(mainCamera.GetComponent<AudioListener>());
            adapativeAudioListener = new GameObject("Adpative Audiolistener").AddComponent<AudioListener>().transform;
            TimeTickSystem.Instance.Add(adaptiveAudiolistenerTickType, OnUpdateAudiolistener);
        }

        private void OnUpdateAudiolistener() {
            if (!useAdaptiveAudioListener)
                return;

            RaycastHit hit;

            // Cast ray forward from center of the screen.
            Vector3 screenCenterPoint = new Vector3(0.5f, 0.5f, 0);
            // On a miss the listener keeps its last position and rotation.
            if (Physics.Raycast(mainCamera.ViewportPointToRay(screenCenterPoint), out hit, Mathf.Infinity, layerMask)) {
                Vector3 hitPos = hit.point;
                // The listener sits above the ground point under the screen center, at the
                // camera's height, so panning moves what is heard with the view.
                adapativeAudioListener.position = new Vector3(hitPos.x, mainCamera.transform.position.y, hitPos.z);
                adapativeAudioListener.rotation = HexMapCamera._hexMapCamera.transform.rotation;
            }
        }
        #endregion

        #region Debug

        /// <summary>
        /// Highlights are shown only on the Close layer; on other layers they are all hidden but
        /// kept for reuse.
        /// </summary>
        private void ShowDebugArea() {
            DebugCreateHighlights();
            if (currentAmbientLayer.GetAmbientLayerType != AmbientLayerType.Close) {
                for (int i = 0; i < debugCellHighlights.Count; i++) {
                    debugCellHighlights[i].SetActive(false);
                }
                return;
            }

            for (int i = 0; i < debugCellHighlights.Count; i++) {
                if (i < currentCells.Count - 1) {
                    if (currentCells[i] == null)
                        continue;

                    Vector3 pos = currentCells[i].WorldPosition;
                    debugCellHighlights[i].transform.position = new Vector3(pos.x, pos.y + debug_Y_Offset, pos.z);

                    debugCellHighlights[i].SetActive(true);
                } else {
                    debugCellHighlights[i].SetActive(false);
                }
            }
        }

        /// <summary>
        /// Grows the pool of highlight objects until it matches the sampled cell count; it never
        /// shrinks, so extra highlights stay hidden in ShowDebugArea.
        /// </summary>
        private void DebugCreateHighlights() {
            if (debugCellHighlights.Count > currentCells.Count)
                return;

            for (int i = 0; i < currentCells.Count; i++) {
                if (debugCellHighlights.Count == currentCells.Count)
                    break;

                debugCellHighlights.Add(Instantiate(raycastHelperObjectPrefab));
            }
        }

        #endregion
    }
}
