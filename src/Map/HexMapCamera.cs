/*
 * Moves a camera rig built from three transforms: the root slides and turns over the map, the
 * swivel tilts, and the stick moves along its local z axis to zoom. Setup waits until the hex grid
 * has finished building. It then derives map bounds from the chunk counts and places the rig.
 * Callers pass per-frame deltas to AdjustPosition, AdjustRotation, AdjustZoom and AdjustAngle,
 * which keep zoom in 0..1, tilt within the swivel limits and the position inside a clamped
 * rectangle. Focus and the reset paths replay those adjusters over time, and IsFocussing and
 * IsResetting stop a second animation from starting over a running one.
 */
using MyBox;
using System.Threading.Tasks;
using System;
using System.Collections;
using TerraScape.Configs;
using TerraScape.Utilities;
using UnityEngine;
using UnityEngine.EventSystems;

namespace TerraScape.Map
{


    public class HexMapCamera : MonoBehaviour
    {
        /// <summary>
        /// Set in Initialize(). FocusStatic goes through it, so it points at whichever instance
        /// initialized last and is null before any has.
        /// </summary>
        public static HexMapCamera _hexMapCamera;

        /// <summary>
        /// Margin that ClampPosition keeps between the rig position and each edge of its allowed
        /// rectangle.
        /// </summary>
        [SerializeField] private float cameraMapBoundary = 50f;
        [SerializeField] private float resetAnimationTime = 0.5f;
        

        [SerializeField]
        public Camera camera;


        [SerializeField]
        private float stickMinZoom, stickMaxZoom;

        [SerializeField]
        private float swivelMinTilt, swivelMaxTilt;

        [SerializeField]
        private float moveSpeedMinZoom, moveSpeedMaxZoom;

        [SerializeField]
        private float rotationSpeed;

        [SerializeField]
        private float tiltSpeed;

        [SerializeField]
        private bool fadeGridOnZoom;

        [SerializeField]
        private Transform swivel;

        [SerializeField]
        private Transform stick;

        [SerializeField]
        private HexGrid hexGrid;

        [Header("Initial Camera Values")]
        [SerializeField]
        private float initialZoom = 0.2f;

        [Header("Reset Camera")]
        [SerializeField]
        private bool animatedReset;
        [SerializeField] 
        private float initialTilt;
        [SerializeField] 
        private float initialRotationAngle;


        /// <summary>
        /// Derived from the chunk counts in Initialize(HexGrid). ClampPosition scales them into its
        /// bounds.
        /// </summary>
        private float mapSizeX, mapSizeZ;
        /// <summary>
        /// zoom is normalized to 0..1 and interpolates both the stick distance and the move speed.
        /// tilt is the swivel's x rotation in degrees.
        /// </summary>
        private float zoom, tilt;
        /// <summary>
        /// AdjustRotation keeps this in [0, 360).
        /// </summary>
        private float rotationAngle = 0;
        public bool IsMoving { get; set; }
        public bool IsResetting { get; private set; }
        public bool IsFocussing { get; private set; }

        /// <summary>
        /// A shared material, so setting _GridTransparency on it changes every renderer that uses
        /// it.
        /// </summary>
        private Material terrainMat;

        public Transform GetStick { get { return stick; } }
        public float ZoomLevel => zoom;

        void Start()
        {
            Initialize();
        }

        public void Initialize()
        {
            // Assigned before the try block, so the static handle exists even if the grid lookup
            // below throws.
            _hexMapCamera = this;
            // Any exception from finding the grid is swallowed, for example no object named "Hex
            // Grid". The camera then stays uninitialized.
            try
            {
                if (hexGrid == null)
                {
                    hexGrid = GameObject.Find("Hex Grid").GetComponent<HexGrid>();
                }
                if (hexGrid.mapCreationCompleted)
                {
                    Initialize(hexGrid);
                }
                else
                {
                    // Setup is deferred until the grid raises its completion event. The handler
                    // stays subscribed, so each later raise runs setup again.
                    hexGrid.onMapCreationCompleted += () =>
                    {
                        Initialize(hexGrid);
                    };
                }
            }
            catch (Exception)
            {

            }
        }

        public void Initialize(HexGrid hexGrid)
        {
            // Takes the first child renderer whose GameObject name contains "Terrain". If none
            // matches, terrainMat stays null and AdjustZoom skips grid fading.
            MeshRenderer[] mrs = this.hexGrid.GetComponentsInChildren<MeshRenderer>();
            for (int i = 0; i < mrs.Length; i++)
            {
                if (mrs[i].gameObject.name.Contains("Terrain"))
                {
                    terrainMat = mrs[i].sharedMaterial;
                    break;
                }
            }

            // All three transforms are zeroed so nothing from a previous map carries over before
            // the initial values are applied.
            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.identity;
            swivel.localPosition = Vector3.zero;
            swivel.localRotation = Quaternion.identity;
            stick.localPosition = Vector3.zero;
            stick.localRotation = Quaternion.identity;

            zoom = initialZoom;
            tilt = initialTilt;
            rotationAngle = initialRotationAngle;

            // Example: chunkCountX = 4 gives mapSizeX = 16 × innerRadius.
            mapSizeX = this.hexGrid.chunkCountX * 4 * HexMetrics.innerRadius;
            mapSizeZ = this.hexGrid.chunkCountZ * 4 * HexMetrics.outerRadius;

            // ClampPosition lets x range from cameraMapBoundary to 2 × mapSizeX −
            // cameraMapBoundary, so x = mapSizeX is the middle of that range. This start position
            // is not clamped itself.
            Vector3 pos = new Vector3(mapSizeX, 0, mapSizeZ / 2);
            transform.localPosition = pos;


            // With a zero delta these calls change no stored value. They only push zoom and tilt
            // onto the stick and swivel.
            AdjustZoom(0);
            AdjustAngle(0);
        }

        public void AdjustPosition(Vector2 delta)
        {
            AdjustPosition(delta.x, delta.y);
        }

        public void AdjustPosition(float xDelta, float zDelta)
        {
            // The input is normalized and then rotated by the rig's yaw, so movement follows the
            // current view direction. Zero input normalizes to a zero vector and the rig does not
            // move.
            Vector3 direction = transform.localRotation * new Vector3(xDelta, 0F, zDelta).normalized;
            // Speed comes from the larger axis, so diagonal input is not faster: (1, 1) and (1, 0)
            // both give 1, while (0.5, 0) gives 0.5.
            float damping = Mathf.Max(Mathf.Abs(xDelta), Mathf.Abs(zDelta));
            // Speed runs from moveSpeedMinZoom at zoom 0 to moveSpeedMaxZoom at zoom 1. It is
            // scaled by deltaTime, so this is meant to be called once per frame.
            float distance = Mathf.Lerp(moveSpeedMinZoom, moveSpeedMaxZoom, zoom) * damping * Time.deltaTime;

            Vector3 position = transform.localPosition;
            position += direction * distance;
            transform.localPosition = ClampPosition(position);
        }

        private Vector3 ClampPosition(Vector3 position)
        {
            // Only x and z are clamped and y is left as is. Example: mapSizeX = 160 and a boundary
            // of 50 allow x from 50 to 270.
            float xMax = mapSizeX * 2 - cameraMapBoundary;
            float xMin = cameraMapBoundary;
            float zMax = mapSizeZ * 1.5f - cameraMapBoundary;
            float zMin = cameraMapBoundary;

            position.x = Mathf.Clamp(position.x, xMin, xMax);
            position.z = Mathf.Clamp(position.z, zMin, zMax);

            return position;
        }

        public void AdjustRotation(float delta)
        {
            rotationAngle += delta * Time.deltaTime * rotationSpeed;
            // A single wrap step is enough while one call moves less than 360°. Example: 350 + 15
            // = 365 wraps to 5. It also folds the reset routine's 360 + initial target back into
            // range.
            if (rotationAngle < 0f)
            {
                rotationAngle += 360f;
            }
            else if (rotationAngle >= 360f)
            {
                rotationAngle -= 360f;
            }
            transform.localRotation = Quaternion.Euler(0f, rotationAngle, 0f);
        }

        public void AdjustZoom(float delta, bool ifNotOverUi = false)
        {
            // With ifNotOverUi set, scrolling over UI is ignored. This relies on
            // EventSystem.current existing.
            if (ifNotOverUi && IsMouseOverUI())
            {
                return;
            }

            // Zoom 0 places the stick at stickMinZoom and zoom 1 places it at stickMaxZoom.
            zoom = Mathf.Clamp01(zoom + delta);

            float distance = Mathf.Lerp(stickMinZoom, stickMaxZoom, zoom);
            stick.localPosition = new Vector3(0f, 0f, distance);

            // Fading runs only on a real zoom change, so the zero-delta calls from setup and reset
            // never update the transparency.
            if (terrainMat != null && delta != 0 && fadeGridOnZoom)
            {
                // Ratio of the current stick distance to the min-zoom distance. At min zoom the
                // ratio is 1, giving 0 after the shift and clamp. At half that distance it is 0.5,
                // giving 0.5 − 0.3 = 0.2.
                float z = stick.localPosition.z / stickMinZoom;

                z = 1 - z;

                terrainMat.SetFloat("_GridTransparency", Mathf.Clamp(z - 0.3f, 0f, 1f));
            }
        }

        public void AdjustAngle(float delta)
        {
            // Subtracting means a positive delta lowers the tilt.
            tilt -= delta * tiltSpeed;
            tilt = Mathf.Clamp(tilt, swivelMinTilt, swivelMaxTilt);
            swivel.localRotation = Quaternion.Euler(tilt, 0f, 0f);
        }

        private bool IsMouseOverUI()
        {
            return EventSystem.current.IsPointerOverGameObject();
        }

        public static void FocusStatic(Vector3 position, float camZoom = -1)
        {
            _hexMapCamera.Focus(position, camZoom);
        }
        public void Focus(Vector3 position, float camZoom = -1)
        {
            if (IsFocussing) { return; }

            // Casts from the camera straight forward against the terrain and water layers to find
            // the ground point at the centre of the view. If nothing is hit, Focus does nothing.
            int terrainLayer = LayerMask.GetMask(LayerSettings.terrainLayerName, LayerSettings.waterLayerName);

            Vector3 ray = camera.transform.TransformDirection(Vector3.forward);

            RaycastHit hit;
            if (Physics.Raycast(camera.transform.position, ray, out hit, Mathf.Infinity, terrainLayer))
            {
                Vector3 hitPos = hit.point;
                Vector3 camPos = transform.position;

                // After flattening to the hit height, toCamVector is the horizontal offset from
                // the viewed point to the rig root. Adding it to the target keeps the same
                // framing.
                camPos.y = hitPos.y;
                Vector3 toCamVector = camPos - hitPos;

                float yDiff = Mathf.Max(hitPos.y, position.y) - Mathf.Min(hitPos.y, position.y);

                float angleOfRay = Vector3.Angle(ray, Vector3.down);

                // When the target is higher or lower than the hit point, the sightline meets its
                // height at a shifted spot. The shift is the height difference × tan(angle from
                // straight down). Example: a difference of 2 at 45° gives 2.
                float adjacent = yDiff * Mathf.Tan(angleOfRay * Mathf.Deg2Rad);
                Vector3 offset = toCamVector.normalized * adjacent;

                // The offset's sign depends on whether the hit point or the target is higher.
                if (hitPos.y > position.y)
                {
                    offset *= -1;
                }

                Vector3 finalPos = position + toCamVector + offset;
                // Keeps the rig at its current height so the move is only horizontal.
                finalPos.y = transform.position.y;

                IsFocussing = true;

                // The move task is not awaited, so Focus returns at once. MoveCamToPositionTask
                // clears IsFocussing when it ends.
                TaskHelper.LogExceptions(TaskHelper.WaitOrCancel(MoveCamToPositionTask(finalPos, camZoom, 0.5f)));
            }
        }

        public async Task MoveCamToPositionTask(Vector3 position, float camZoom = -1, float seconds = 0.5f)
        {
            float moveStepTime = 0.01f;
            // Example: 0.5 s at 0.01 s per step gives 50 steps, each moving 1/50 of the distance.
            float moveSteps = seconds / moveStepTime;
            Vector3 moveStepVector = (position - transform.position) / moveSteps;

            float camZoomStep = 0;
            // Zoom changes only when camZoom > 0, so the default of −1, or 0, leaves the zoom
            // where it is. Each step goes through AdjustZoom, which clamps the zoom and fades the
            // grid.
            if(camZoom > 0)
            {
                camZoomStep = (camZoom - zoom) / moveSteps;
            }

            for (int i = 0; i < moveSteps; i++)
            {
                AdjustZoom(camZoomStep);
                transform.position += moveStepVector;
                await TaskHelper.WaitOrCancel(TaskHelper.DelayTask(moveStepTime));
            }
            // Snapping to the exact target removes accumulated float error and any extra step
            // taken when the step count is fractional.
            transform.position = position;
            IsFocussing = false;
        }


        public void ResetCamera()
        {
            // The animated reset starts one coroutine and ignores requests while it runs. The
            // instant reset restores the stored values and reapplies them with zero-delta adjuster
            // calls.
            if (animatedReset)
            {
                if (!IsResetting)
                {
                    StartCoroutine(ResetCameraRoutine());
                }
                return;
            }

            zoom = initialZoom;
            tilt = initialTilt;
            rotationAngle = initialRotationAngle;

            AdjustRotation(0);
            AdjustZoom(0);
            AdjustAngle(0);
        }

        private IEnumerator ResetCameraRoutine()
        {
            IsResetting = true;

            float timer = 0;
            float startTilt = tilt;
            float startZoom = zoom;
            float startAngle = rotationAngle;

            float endAngle = initialRotationAngle;
            // Turns the shorter way round. Example: with an initial angle of 0 and a current angle
            // of 300, the target is 360, a 60° turn instead of −300°.
            if (rotationAngle > 180 + initialRotationAngle)
            {
                endAngle = 360 + initialRotationAngle;
            }

            while (timer < resetAnimationTime)
            {
                // Progress can exceed 1 on the last frame, but Mathf.Lerp clamps its t argument,
                // so values never overshoot.
                timer += Time.deltaTime;
                float progress = timer / resetAnimationTime;

                zoom = Mathf.Lerp(startZoom, initialZoom, progress);
                tilt = Mathf.Lerp(startTilt, initialTilt, progress);
                rotationAngle = Mathf.Lerp(startAngle, endAngle, progress);

                AdjustRotation(0);
                AdjustZoom(0);
                AdjustAngle(0);

                yield return null;
            }

            // Snaps to the exact initial angle. Zoom and tilt already reached their targets on the
            // final clamped frame.
            rotationAngle = initialRotationAngle;
            AdjustRotation(0);

            IsResetting = false;
        }
    }
}
