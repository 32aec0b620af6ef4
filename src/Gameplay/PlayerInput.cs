/*
 * Reads player input each frame through Unity's Input System and turns it into hex map camera
 * movement, zoom and rotation, and into game actions such as building, deselecting, card and deck
 * selection and console navigation. Awake first resolves the scene's PlayerInput, the main camera
 * and the action references. It then enables the General, Player and UI action maps and attaches
 * one handler per action, and OnDestroy detaches the same set. When the window is focused and the
 * game is neither paused nor has keyboard actions disabled, Update raycasts the pointer to find
 * the hovered hex cell before moving the camera. The cell and the pointer-over-UI flag stored
 * there are what the later Build, Deselect and Cancel callbacks act on, and static members expose
 * the control scheme, rebinding state and mouse button events to other code.
 */
using System;
using Mirror;
using TerraScape.Map;
using TerraScape.UI;
using TerraScape.Utilities;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using Mouse = UnityEngine.InputSystem.Mouse;

namespace TerraScape.Gameplay
{
    public class PlayerInput : MonoBehaviour
    {
        /// <summary>
        /// Each member's name, turned into a string with ToString, is the key passed to FindAction,
        /// so it must match an action name in the input asset exactly; the numeric values play no
        /// part in the lookups. Renaming a member without renaming its action leaves FindAction
        /// with nothing to find.
        /// </summary>
        public enum InputActionHelper 
        {
            LeftMouseButton,
            RightMouseButton,
            MiddleMouseButton,
            Navigate = 4,
            Submit,
            Cancel,
            Point,
            Click,
            ScrollWheel,
            MiddleClick,
            RightClick,
            HideNotification,
            Build,
            Deselect,
            PreviewRotate,
            CameraMove,
            CameraMoveHorizontal,
            CameraMoveVertical,
            CameraClickMove,
            CameraRotate,
            CameraClickRotate,
            CameraZoom,
            Console,
            MousePosition,
            MouseMovement,
            UpgradeKeep,
            ToggleDeckSelection,
            UseOption1,
            UseOption2,
            UseOption3,
            UseOption4,
            Log,
            Glossary,
            HideUI,
            ResetCamera,
        }
        
        /// <summary>
        /// Member names double as action map names in the input asset, looked up through ToString
        /// in the same way as the action names above.
        /// </summary>
        public enum InputActionMapHelper
        {
            General,
            Player,
            UI
        }

        /// <summary>
        /// Can be set in the Inspector; if left empty, Initialize searches the scene for one, and
        /// Update does nothing while it is still null.
        /// </summary>
        [SerializeField] private HexMapCamera hexMapcamera;

        #region Input List

        [Header("Input")]
        [SerializeField] [Range(0.1f, 1f)] private float moveMapSpeed = 0.8f; // Speed the Camera is moved around the Map (Default: 0.8f)
        [SerializeField] [Range(0.01f, 0.1f)] private float smoothCamSpeed = 0.1f; // Smoothing value for the movement speed (Default: 0.1f)
        [SerializeField] [Range(0.001f, 0.1f)] private float mouseMoveMapSpeed = 0.01f; // Speed the Camera is moved around the Map by mouse drag (Default: 0.01f)

        [SerializeField] float moveGamepadMul = 0.5f;

        /// <summary>
        /// Scales the player's edge scrolling setting into edgeScrollingSpeed; see
        /// UpdateCursorBehaviour.
        /// </summary>
        [SerializeField] float edgeScrollingMultiplier = 0.5f;
        /// <summary>
        /// Derived in UpdateCursorBehaviour as toggle times setting value times
        /// edgeScrollingMultiplier, so a toggle of 1, a value of 2 and a multiplier of 0.5 give 1
        /// per frame along each axis while the cursor sits in the edge band.
        /// </summary>
        private float edgeScrollingSpeed = 0.5f; // if 0 edgeScrolling is not active
        /// <summary>
        /// Used only by the keyboard and mouse path; the gamepad path takes its padding from
        /// GamepadCursor instead.
        /// </summary>
        [SerializeField] private float edgeSize = 10f; // Distance before the Border to trigger EdgeScrolling (Default: 10f)

        [SerializeField] [Range(0.0001f, 0.01f)] private float mouseZoomSpeed = 0.001f; // Speed the Camera is zoomed (Default: 0.001f)

        [SerializeField] [Range(0.1f, 1f)] private float cameraRotationSpeed = 0.8f; // Speed the Camera is rotated (Default: 0.8f)
        [SerializeField] [Range(0.01f, 1f)] private float cameraRotationClickSpeed = 0.1f; // Speed the Camera is rotated by clicking rotation button (Default: 0.1f) 

        [Header("Gamepad")]
        [SerializeField] private float gamepadZoomSpeed = 1; // Speed the Camera is zoomed (Default: 1)

        // Mouse Variables
        private Camera camera;
        /// <summary>
        /// Gates every Debug.LogFormat in this class; the Debug.Log in OnControlsChanged runs
        /// regardless.
        /// </summary>
        [SerializeField] private bool debugLogs;
        /// <summary>
        /// Copied into the static PreventRebindDuplicates during InitializeInputActions so other
        /// code can read it without a reference to this component.
        /// </summary>
        [SerializeField] private bool preventRebindDuplicates;
        /// <summary>
        /// When true, the gamepad scheme also gets edge scrolling and drag movement, measured at
        /// the virtual cursor's position.
        /// </summary>
        [SerializeField] private bool gamepadEdgeScrolling;

        /// <summary>
        /// Raised with the new scheme name each time PlayerInput reports a change of control
        /// scheme.
        /// </summary>
        [HideInInspector] public static Action<string> onControlsChanged;

        /// <summary>
        /// Seeded from PlayerInput in InitializeInputActions and updated in OnControlsChanged; the
        /// camera methods branch on it every frame.
        /// </summary>
        public static string CurrentControlScheme { get; set; } 
        public static readonly string KeyboardMouseScheme = "Keyboard&Mouse";
        public static readonly string GamepadScheme = "Gamepad";
        /// <summary>
        /// When the scheme is null or any name other than the two constants, both IsGamepad and
        /// IsKeyboard are false.
        /// </summary>
        public static bool IsGamepad => CurrentControlScheme == GamepadScheme;
        public static bool IsKeyboard => CurrentControlScheme == KeyboardMouseScheme;

        /// <summary>
        /// Set from outside this class; while it is true, Input_Cancel does nothing.
        /// </summary>
        public static bool IsRebinding { get; set; }
        public static bool PreventRebindDuplicates { get; set; }
        /// <summary>
        /// Static, so it survives the destruction of this component and a later instance skips
        /// reloading the saved rebinds.
        /// </summary>
        public static bool InitialzedBindingOverrides { get; set; }

        // Current Mouse Type = Mouse.Current clashes with some gamepads
        public static Mouse CurrentMouse { get; set; }

        #region Input Actions

        /// <summary>
        /// Static events raised from the action callbacks below, shared by all instances; the
        /// null-conditional invoke makes raising them with no subscribers harmless.
        /// </summary>
        [HideInInspector] public static Action onLeftMouseButtonDown;
        [HideInInspector] public static Action onRightMouseButtonDown;
        [HideInInspector] public static Action onLeftMouseButtonUp;
        [HideInInspector] public static Action onRightMouseButtonUp;
        [HideInInspector] public static Action onScroll;

        #region Referenced Actions

        [Header("Referenced Actions")]
        InputActionReference mousePositionReference;
        private InputActionReference mouseMovement;
        private InputActionReference cameraMove;
        private InputActionReference cameraZoom;
        private InputActionReference cameraRotate;
        private InputActionReference cameraClickRotate;
        private InputActionReference cameraClickMove;
        /// <summary>
        /// Written by HandleInput each frame and read by Input_Build, which refuses to build while
        /// the pointer was over UI.
        /// </summary>
        bool isPointerOverGameObject;
        /// <summary>
        /// True from the press to the release of CameraClickMove; while true,
        /// CalculateEdgeScrolling returns zero so edge scrolling and dragging do not add together.
        /// </summary>
        bool clickMovementActivated;
        /// <summary>
        /// Becomes true only once the pointer has moved more than 0.1 pixels during a press, so a
        /// click without movement does not count as a drag; Input_Deselect is skipped while it is
        /// true, and release clears both flags.
        /// </summary>
        bool clickMovementActive;
        /// <summary>
        /// Kept between frames so SmoothDamp eases from last frame's value toward the current
        /// input.
        /// </summary>
        private Vector2 smoothedCamMovement;
        /// <summary>
        /// Drag anchor, set when the press starts and moved to the current pointer position on
        /// every frame the drag pans, so each frame pans only by the newest movement.
        /// </summary>
        private Vector2 clickMovementStartPosition;

        #endregion

        #endregion

        #endregion Input List

        /// <summary>
        /// Replaced in Initialize by a mask of the terrain and water layers; raycasts only run
        /// after that, from Update.
        /// </summary>
        private int layerMask = (1 << 10);
        /// <summary>
        /// Cell under the pointer from the last raycast, null when the ray missed; kept unchanged
        /// on frames where the pointer is over UI or no game exists.
        /// </summary>
        private HexCell currentHexCell;

        private UnityEngine.InputSystem.PlayerInput playerInput;

        #region Init Methods

        /// <summary>
        /// Initialize must run first because InitializeInputActions subscribes through the
        /// playerInput it finds.
        /// </summary>
        private void Awake()
        {
            Initialize();
            InitializeInputActions();
        }

        /// <summary>
        /// Detaches every handler attached in Awake, so the actions stop calling back into a
        /// destroyed component.
        /// </summary>
        private void OnDestroy()
        {
            RemoveInputActions();
        }

        #endregion

        #region MAIN PUBLIC INPUT METHODS

        /// <summary>
        /// Hover detection runs before camera movement, so the preview reflects the pointer as it
        /// was before this frame's pan.
        /// </summary>
        private void Update()
        {
            if (Application.isFocused && !Settings.CurrentSettings.isPaused && !Settings.CurrentSettings.keyboardActionsDisabled)
            {
                // For the gamepad scheme with the pointer over UI, the method returns before any
                // hover or camera work; for keyboard and mouse it carries on, and HandleInput
                // checks the UI itself.
                if (hexMapcamera == null || (IsGamepad && EventSystem.current.IsPointerOverGameObject())) return;
                Vector2 mousePosition = mousePositionReference.action.ReadValue<Vector2>();
                HandleInput(mousePosition);
                HandleCamera(mousePosition);
            }
        }

        private void Initialize()
        {
            // Also used for the screen-to-world rays in HandleInput.
            camera = Camera.main;
            // Takes the first PlayerInput found in the scene and points its UI input module at the
            // scene's InputSystemUIInputModule.
            playerInput = FindObjectOfType<UnityEngine.InputSystem.PlayerInput>();
            playerInput.uiInputModule = FindObjectOfType<InputSystemUIInputModule>();
            mousePositionReference = InputActionReferencehelper.GetmMousePositionReferenceAction();
            mouseMovement = InputActionReferencehelper.GetMouseMovementAction();
            cameraMove = InputActionReferencehelper.GetCameraMoveAction();
            cameraZoom = InputActionReferencehelper.GetCameraZoomAction();
            cameraRotate = InputActionReferencehelper.GetCameraRotate();
            cameraClickRotate = InputActionReferencehelper.GetCameraClickRotate();
            cameraClickMove = InputActionReferencehelper.GetCameraClickMove();
            playerInput.camera = camera;
            // Restricts the hover raycast to terrain and water, so units or other objects in front
            // of the ground do not block cell detection.
            layerMask = LayerMask.GetMask(LayerSettings.terrainLayerName, LayerSettings.waterLayerName);
            // Fallback lookup when no camera was assigned in the Inspector.
            if (hexMapcamera == null) hexMapcamera = (HexMapCamera)FindObjectOfType(typeof(HexMapCamera));
            if (hexMapcamera != null)
            {
                // Applies zero-size position, rotation and zoom adjustments once at startup, so
                // each of the camera's adjust paths has run before the first Update.
                hexMapcamera.AdjustPosition(0f, 0f);
                hexMapcamera.AdjustRotation(0f);
                hexMapcamera.AdjustZoom(0f, false);
            }
            // Called once here for the initial settings and again whenever the settings raise
            // cursorBehaviourChangeEvent.
            UpdateCursorBehaviour();
        }

        #region Input Management

        /// <summary>
        /// Debug.Log here does not depend on debugLogs, so every scheme switch is logged.
        /// </summary>
        private void OnControlsChanged(UnityEngine.InputSystem.PlayerInput playerInput)
        {
            Debug.Log("INPUT DEVICE CHANGED: " + playerInput.currentControlScheme);
            CurrentControlScheme = playerInput.currentControlScheme;
            onControlsChanged?.Invoke(CurrentControlScheme);
        }

        /// <summary>
        /// Returns the action whose name matches in the PlayerInput's action asset; with no match
        /// there is no action to subscribe to.
        /// </summary>
        private InputAction GetInputAction(string name)
        {
            return playerInput.actions.FindAction(name);
        }

        private InputActionMap GetInputActionMap(string name)
        {
            return playerInput.actions.FindActionMap(name);
        }

        /// <summary>
        /// Every subscription added here has a matching removal in RemoveInputActions; a handler
        /// added here and not removed there stays attached to the action after this component is
        /// destroyed.
        /// </summary>
        private void InitializeInputActions()
        {
            playerInput.onControlsChanged += OnControlsChanged; // To Check Controll Scheme | KeyboardMouse - Gamepad
            // PlayerInput raises onControlsChanged only when the scheme changes, so the starting
            // scheme is read directly here.
            CurrentControlScheme = playerInput.currentControlScheme;
            PreventRebindDuplicates = preventRebindDuplicates;

            if (!InitialzedBindingOverrides) // load rebinds only one time
            {
                var rebinds = TerraScape.Settings.CurrentSettings.ReadCurrentRebinds();
                // A null or empty string means no rebinds were saved, and the default bindings
                // stay in place.
                if (!string.IsNullOrEmpty(rebinds))
                    playerInput.actions.LoadBindingOverridesFromJson(rebinds);
                InitialzedBindingOverrides = true;
            }

            TerraScape.Settings.CurrentSettings.cursorBehaviourChangeEvent += UpdateCursorBehaviour;

            #region Input General
            // The General, Player and UI maps are all enabled together, so actions from each map
            // respond at the same time.
            GetInputActionMap(InputActionMapHelper.General.ToString()).Enable();
            
            GetInputAction(InputActionHelper.LeftMouseButton.ToString()).performed += Input_LeftMouseButtonDown;
            GetInputAction(InputActionHelper.RightMouseButton.ToString()).performed += Input_RightMouseButtonDown;
            GetInputAction(InputActionHelper.LeftMouseButton.ToString()).canceled += Input_LeftMouseButtonUp;
            GetInputAction(InputActionHelper.RightMouseButton.ToString()).canceled += Input_RightMouseButtonUp;
            #endregion

            #region Input Player

            GetInputActionMap(InputActionMapHelper.Player.ToString()).Enable();

            // Build and Deselect use canceled, so they fire when the button is released rather
            // than when it is pressed.
            GetInputAction(InputActionHelper.Build.ToString()).canceled += Input_Build;
            GetInputAction(InputActionHelper.Deselect.ToString()).canceled += Input_Deselect;
            GetInputAction(InputActionHelper.PreviewRotate.ToString()).performed += Input_PreviewRotate;

            GetInputAction(InputActionHelper.Console.ToString()).performed += Input_Console;

            // started records the drag anchor and canceled ends the drag; CalculateClickMovement
            // does the panning between the two.
            GetInputAction(InputActionHelper.CameraClickMove.ToString()).started += Input_CameraClickMoveStarted;
            GetInputAction(InputActionHelper.CameraClickMove.ToString()).canceled += Input_CameraClickMoveCanceled;

            GetInputAction(InputActionHelper.UpgradeKeep.ToString()).performed += Input_UpgradeKeep;
            GetInputAction(InputActionHelper.ToggleDeckSelection.ToString()).performed += Input_ToggleDeckSelection;
  
            GetInputAction(InputActionHelper.UseOption1.ToString()).performed += Input_UseOption1;
            GetInputAction(InputActionHelper.UseOption2.ToString()).performed += Input_UseOption2;
            GetInputAction(InputActionHelper.UseOption3.ToString()).performed += Input_UseOption3;
            GetInputAction(InputActionHelper.UseOption4.ToString()).performed += Input_UseOption4;
            
            GetInputAction(InputActionHelper.Log.ToString()).performed += Input_ToggleLog;
            GetInputAction(InputActionHelper.ResetCamera.ToString()).performed += Input_ResetCamera;
            #endregion

            #region Input UI

            GetInputActionMap(InputActionMapHelper.UI.ToString()).Enable();

            GetInputAction(InputActionHelper.Click.ToString()).performed += Input_Click;

            GetInputAction(InputActionHelper.Cancel.ToString()).performed += Input_Cancel;
            GetInputAction(InputActionHelper.Submit.ToString()).performed += Input_Submit;
            GetInputAction(InputActionHelper.Navigate.ToString()).performed += Input_Navigate;

            // Two handlers sit on the same action and both run on each performed, in the order
            // they were added.
            GetInputAction(InputActionHelper.HideNotification.ToString()).performed += Input_HideNotification;
            GetInputAction(InputActionHelper.HideNotification.ToString()).performed += Input_HideNotificationFilters;

            GetInputAction(InputActionHelper.HideUI.ToString()).performed += Input_HideUI;
            #endregion
        }

        private void RemoveInputActions()
        {
            // Returns early when Awake never got as far as finding a PlayerInput.
            if (playerInput == null) return;

            TerraScape.Settings.CurrentSettings.cursorBehaviourChangeEvent -= UpdateCursorBehaviour;
            playerInput.onControlsChanged -= OnControlsChanged; // To Check Controll Scheme | KeyboardMouse - Gamepad

            #region Input General

            GetInputAction(InputActionHelper.LeftMouseButton.ToString()).performed -= Input_LeftMouseButtonDown;
            GetInputAction(InputActionHelper.RightMouseButton.ToString()).performed -= Input_RightMouseButtonDown;
            GetInputAction(InputActionHelper.LeftMouseButton.ToString()).canceled -= Input_LeftMouseButtonUp;
            GetInputAction(InputActionHelper.RightMouseButton.ToString()).canceled -= Input_RightMouseButtonUp;

            #endregion

            #region Input Player

            GetInputAction(InputActionHelper.Build.ToString()).canceled -= Input_Build;
            GetInputAction(InputActionHelper.Deselect.ToString()).canceled -= Input_Deselect;
            GetInputAction(InputActionHelper.PreviewRotate.ToString()).performed -= Input_PreviewRotate;

            GetInputAction(InputActionHelper.Console.ToString()).performed -= Input_Console;

            GetInputAction(InputActionHelper.CameraClickMove.ToString()).started -= Input_CameraClickMoveStarted;
            GetInputAction(InputActionHelper.CameraClickMove.ToString()).canceled -= Input_CameraClickMoveCanceled;

            GetInputAction(InputActionHelper.UpgradeKeep.ToString()).performed -= Input_UpgradeKeep;
            GetInputAction(InputActionHelper.ToggleDeckSelection.ToString()).performed -= Input_ToggleDeckSelection;
 
            GetInputAction(InputActionHelper.UseOption1.ToString()).performed -= Input_UseOption1;
            GetInputAction(InputActionHelper.UseOption2.ToString()).performed -= Input_UseOption2;
            GetInputAction(InputActionHelper.UseOption3.ToString()).performed -= Input_UseOption3;
            GetInputAction(InputActionHelper.UseOption4.ToString()).performed -= Input_UseOption4;
            
            GetInputAction(InputActionHelper.Log.ToString()).performed -= Input_ToggleLog;

            GetInputAction(InputActionHelper.ResetCamera.ToString()).performed -= Input_ResetCamera;
            #endregion

            #region Input UI

            GetInputAction(InputActionHelper.Click.ToString()).performed -= Input_Click;

            GetInputAction(InputActionHelper.Cancel.ToString()).performed -= Input_Cancel;
            GetInputAction(InputActionHelper.Submit.ToString()).performed -= Input_Submit;
            GetInputAction(InputActionHelper.Navigate.ToString()).performed -= Input_Navigate;

            GetInputAction(InputActionHelper.HideNotification.ToString()).performed -= Input_HideNotification;
            GetInputAction(InputActionHelper.HideNotification.ToString()).performed -= Input_HideNotificationFilters;

            GetInputAction(InputActionHelper.HideUI.ToString()).performed -= Input_HideUI;
            #endregion
        }

        private void UpdateCursorBehaviour()
        {
            // The toggle is read as an int and multiplied in, so 0 disables edge scrolling by
            // zeroing the speed and 1 keeps the scaled setting.
            int edgeScrolling = Settings.CurrentSettings.ReadCurrentEdgeScrollingToggled();
            float edgeScrollingValue = Settings.CurrentSettings.ReadCurrentEdgeScrollingValue();
            edgeScrollingSpeed = edgeScrolling * edgeScrollingValue * edgeScrollingMultiplier;

            // Confined keeps the cursor inside the game window, so it cannot leave the window
            // while edge scrolling.
            Cursor.lockState = Settings.CurrentSettings.ReadCurrentCursorLockedAsBoolean() ? CursorLockMode.Confined : CursorLockMode.None; // Lock into the window when settings.cursorLocked = true;
        }

        #endregion

        /// <summary>
        /// Updates the hovered cell and the building preview: it hides the preview when the pointer
        /// is over UI or over a ghost cell, and shows or hides it for the hovered cell otherwise.
        /// </summary>
        private void HandleInput(Vector2 mousePosition)
        {
            // Cached for Input_Build, which runs outside Update and needs this frame's result.
            isPointerOverGameObject = EventSystem.current.IsPointerOverGameObject();
            bool hasGame = Game.currentGame != null;
            if (hasGame)
            {
                if (!isPointerOverGameObject)
                {
                    // Update mouse position using custom cursor 
                    if (CurrentMouse != null)
                    {
                        // A custom cursor set in CurrentMouse overrides the position passed in
                        // from the action.
                        mousePosition = CurrentMouse.position.ReadValue();
                    }

                    Ray inputRay = camera.ScreenPointToRay(mousePosition);
                    
                    // Cleared before the raycast so that a ray hitting no terrain or water leaves
                    // the cell null instead of the previous cell.
                    currentHexCell = null;
                    if (Physics.Raycast(inputRay, out RaycastHit hit, Mathf.Infinity, layerMask))
                    {
                        currentHexCell = Game.currentGame.hexGrid.GetCell(hit.point);
                        // Ghost cells get no preview; HidePreview is called instead.
                        if (!currentHexCell.IsGhostCell)
                        {
                            Game.currentGame.ShowOrHideCurrentPreview(currentHexCell);
                        }
                        else
                        {
                            Game.currentGame.HidePreview();
                        }
                    }
                }
                else
                {
                    // Over UI the preview is hidden and currentHexCell keeps its last value.
                    Game.currentGame.HidePreview(true);
                }
            }
        }

        /// <summary>
        /// Movement is applied even while the camera is resetting, but zoom and both kinds of
        /// rotation are skipped then.
        /// </summary>
        private void HandleCamera(Vector2 mousePosition)
        {
            Vector2 movement = MoveCamera(mousePosition);
            if (!hexMapcamera.IsResetting)
            {
                ZoomCamera();
                RotateCamera();
                CameraClickRotation();
            }

            // IsMoving reflects only the move action's value; edge scrolling and drag panning move
            // the camera without setting it.
            if (movement.x != 0 || movement.y != 0)
            {
                hexMapcamera.IsMoving = true;
            }
            else
            {
                hexMapcamera.IsMoving = false;
            }
        }

        /// <summary>
        /// Combines the smoothed move action, edge scrolling and drag panning into one position
        /// change, and returns only the raw normalized move input.
        /// </summary>
        private Vector2 MoveCamera(Vector2 mousePosition)
        {
            // Normalizing keeps diagonal input from moving faster: (1, 1) becomes about (0.707,
            // 0.707).
            Vector2 movement = cameraMove.action.ReadValue<Vector2>().normalized;
            if (debugLogs && !movement.Equals(Vector2.zero))
            {
                Debug.LogFormat("INPUT: Cam Movement {0}", movement);
            }

            // The velocity starts at zero on every call, and the scaled result is written back
            // into smoothedCamMovement, so next frame's smoothing starts from the scaled value.
            Vector2 vel = Vector2.zero;
            smoothedCamMovement = Vector2.SmoothDamp(smoothedCamMovement, movement, ref vel, smoothCamSpeed);
            smoothedCamMovement *= moveMapSpeed;

            if (CurrentControlScheme == KeyboardMouseScheme)
            {
                // Edge scrolling and drag panning are added on top of the smoothed movement, after
                // the moveMapSpeed scaling, so moveMapSpeed does not affect them.
                smoothedCamMovement += CalculateEdgeScrolling(mousePosition, edgeSize) + CalculateClickMovement(mousePosition);
            }
            else if(CurrentControlScheme == GamepadScheme && gamepadEdgeScrolling)
            {
                // With gamepad edge scrolling on, the position comes from the virtual cursor, and
                // the padding from GamepadCursor, rather than from the pointer action.
                mousePosition = CurrentMouse.position.ReadValue(); // use cursor position instead of desired screen point
                smoothedCamMovement += CalculateEdgeScrolling(mousePosition, GamepadCursor.Instance.EdgeScrollPadding) + CalculateClickMovement(mousePosition);
            }

            // && binds tighter than ||, so the position is applied for keyboard and mouse always,
            // and for gamepad only while click rotation is not fully pressed; any other scheme
            // applies nothing.
            if (CurrentControlScheme == KeyboardMouseScheme || CurrentControlScheme == GamepadScheme && cameraClickRotate.action.ReadValue<float>() != 1f)
            {
                hexMapcamera.AdjustPosition(smoothedCamMovement);
            }

            return movement;
        }

        /// <summary>
        /// Only the y component of the zoom input is used, scaled by a per-scheme speed: a mouse
        /// wheel value of 120 with a speed of 0.001 gives a zoom step of 0.12, while a gamepad
        /// value is multiplied by gamepadZoomSpeed.
        /// </summary>
        private void ZoomCamera()
        {
            Vector2 scroll = cameraZoom.action.ReadValue<Vector2>();

            if (CurrentControlScheme == KeyboardMouseScheme)
            {
                hexMapcamera.AdjustZoom(scroll.y * mouseZoomSpeed, true);
            }
            else
            {
                hexMapcamera.AdjustZoom(scroll.y * gamepadZoomSpeed, true);
            }
        }

        /// <summary>
        /// The rotate action gives a signed float; it is scaled by cameraRotationSpeed, so an input
        /// of -1 with a speed of 0.8 rotates by -0.8.
        /// </summary>
        private void RotateCamera()
        {
            float rotationDirection = cameraRotate.action.ReadValue<float>();
            
            if (CurrentControlScheme == KeyboardMouseScheme)
            {
                hexMapcamera.AdjustRotation(rotationDirection * cameraRotationSpeed);
            }
            else if (CurrentControlScheme == GamepadScheme && (Game.currentGame == null || !Game.currentGame.HasBuildingPreview))
            {
                // On gamepad, rotation is skipped while the game has a building preview, and it
                // runs normally when no game exists.
                hexMapcamera.AdjustRotation(rotationDirection * cameraRotationSpeed);
            }
        }

        // Can also use inputSystem Composites: https://docs.unity3d.com/Packages/com.unity.inputsystem@1.0/manual/ActionBindings.html#example-bindings-for-in-game-camera-rotation
        private void CameraClickRotation()
        {
            // Runs only while the click-rotate action reads exactly 1, which is the fully pressed
            // value.
            if (cameraClickRotate.action.ReadValue<float>() == 1)
            {
                Vector2 mouseMovementValue = mouseMovement.action.ReadValue<Vector2>();

                // The gamepad speed is ten times the mouse speed: with a cameraRotationClickSpeed
                // of 0.1, mouse deltas are scaled by 0.1 and gamepad deltas by 1.
                float speedMultiplier = CurrentControlScheme == KeyboardMouseScheme ? cameraRotationClickSpeed : cameraRotationClickSpeed * 10;
                // Horizontal movement turns the camera and vertical movement changes its angle.
                hexMapcamera.AdjustRotation(mouseMovementValue.x * speedMultiplier);
                hexMapcamera.AdjustAngle(mouseMovementValue.y * speedMultiplier);
            }
        }

        /// <summary>
        /// Returns a per-axis offset of plus or minus edgeScrollingSpeed when the cursor is within
        /// padding pixels of a screen edge; for example, with a screen width of 1920 and padding of
        /// 10, an x above 1910 pans right and an x below 10 pans left.
        /// </summary>
        private Vector2 CalculateEdgeScrolling(Vector2 mousePosition, float padding)
        {
            Vector2 camPosition = new Vector2();

            // While a drag is held, edge scrolling contributes nothing.
            if (!clickMovementActivated)
            {
                if (mousePosition.x > Screen.width - padding) // check settings if true or false - Screen.width -> Input mouse cursor (mousePosition.x) enters window.width
                {
                    camPosition.x += edgeScrollingSpeed;
                }
                else if (mousePosition.x < padding)
                {
                    camPosition.x -= edgeScrollingSpeed;
                }

                if (mousePosition.y > Screen.height - padding) // Screen.height -> Input mouse cursor (mousePosition.y) enters window.height
                {
                    camPosition.y += edgeScrollingSpeed;
                }
                else if (mousePosition.y < padding)
                {
                    camPosition.y -= edgeScrollingSpeed;
                }
            }

            return camPosition;
        }

        /// <summary>
        /// Pans the map opposite to the pointer's movement since the last frame while
        /// CameraClickMove is held, and starts panning only after the 0.1-pixel threshold is
        /// crossed.
        /// </summary>
        private Vector2 CalculateClickMovement(Vector2 mousePosition)
        {
            Vector2 camPosition = new Vector2();

            var leftDown = cameraClickMove.action.ReadValue<float>();
            if (clickMovementActivated && leftDown == 1)
            {
                // A grab value of 0 is treated as not loaded yet; it is filled from the saved
                // setting before the first drag uses it.
                if (Settings.CurrentSettings.currentMapGrabValue == 0)
                {
                    Settings.CurrentSettings.SetMapGrabValue(Settings.CurrentSettings.ReadCurrentMapGrabValue());
                }
                // The Vector2 values convert to Vector3 with z set to 0, so this is the plain 2D
                // pixel distance.
                if (Vector3.Distance(clickMovementStartPosition, mousePosition) > 0.1f)
                {
                    clickMovementActive = true;
                }
                if (clickMovementActive)
                {
                    // The anchor minus the current position moves the camera against the pointer:
                    // an anchor x of 500 and a current x of 480, with a speed of 0.01 and a grab
                    // value of 1, give an x of 0.2.
                    camPosition.x = (clickMovementStartPosition.x - mousePosition.x) * mouseMoveMapSpeed * Settings.CurrentSettings.currentMapGrabValue;
                    camPosition.y = (clickMovementStartPosition.y - mousePosition.y) * mouseMoveMapSpeed * Settings.CurrentSettings.currentMapGrabValue;
                    // Moving the anchor to the current position makes the next frame measure only
                    // new movement, so the pan does not build up while the pointer is held still.
                    clickMovementStartPosition = mousePosition;
                    if (debugLogs)
                    {
                        Debug.LogFormat("INPUT: CalculateClickMovement {0}  - {1} = {2}",mousePosition, mousePosition, camPosition);
                    }
                }
            }

            return camPosition;
        }

        #endregion

        #region INPUT ACTIONS
        /// <summary>
        /// The four mouse button handlers pass performed (press) and canceled (release) on to the
        /// static events, with no other checks.
        /// </summary>
        private void Input_LeftMouseButtonDown(InputAction.CallbackContext context)
        {
            if (debugLogs)
            {
                Debug.LogFormat("INPUT: LeftMouseButtonDown\n{0}", context);
            }

            onLeftMouseButtonDown?.Invoke();
        }

        private void Input_RightMouseButtonDown(InputAction.CallbackContext context)
        {
            if (debugLogs)
            {
                Debug.LogFormat("INPUT: RightMouseButtonDown\n{0}", context);
            }

            onRightMouseButtonDown?.Invoke();
        }

        private void Input_LeftMouseButtonUp(InputAction.CallbackContext context)
        {
            if (debugLogs)
            {
                Debug.LogFormat("INPUT: LeftMouseButtonUp\n{0}", context);
            }

            onLeftMouseButtonUp?.Invoke();
        }

        private void Input_RightMouseButtonUp(InputAction.CallbackContext context)
        {
            if (debugLogs)
            {
                Debug.LogFormat("INPUT: RightMouseButtonUp\n{0}", context);
            }

            onRightMouseButtonUp?.Invoke();
        }

        /// <summary>
        /// Fires on release and builds on the cell from the last Update; it is blocked when
        /// keyboard actions are disabled or the pointer was over UI, and currentHexCell is passed
        /// through as it is, including null.
        /// </summary>
        private void Input_Build(InputAction.CallbackContext context)
        {
            if (debugLogs)
            {
                Debug.LogFormat("INPUT: Build\n{0}", context);
            }

            if (Game.currentGame != null && !Settings.CurrentSettings.keyboardActionsDisabled && !isPointerOverGameObject)
            {
                Game.currentGame.TryBuild(currentHexCell);
            }
        }

        private void Input_Deselect(InputAction.CallbackContext context)
        {
            if (debugLogs)
            {
                Debug.LogFormat("INPUT: Deselect\n{0}", context);
            }

            // Skipped once a drag has panned the map, so the press that moved the camera does not
            // also deselect.
            if (Game.currentGame != null && !Settings.CurrentSettings.keyboardActionsDisabled && !clickMovementActive)
            {
                Game.currentGame.DeselectPreview(currentHexCell);
            }
        }

        private void Input_PreviewRotate(InputAction.CallbackContext context)
        {
            if (debugLogs)
            {
                Debug.LogFormat("INPUT: PreviewRotate\n{0}", context);
            }

            if (Game.currentGame != null && !Settings.CurrentSettings.keyboardActionsDisabled)
            {
                if (Game.currentGame.HasBuildingPreview)
                {
                    // The float is truncated to an int, so 1.0 gives 1, -1.0 gives -1 and a
                    // partial value such as 0.5 gives 0.
                    int direction = (int)context.ReadValue<float>();
                    Game.currentGame.RotatePreview(direction);
                }
            }
        }

        private void Input_Console(InputAction.CallbackContext context)
        {
            if (debugLogs)
            {
                Debug.LogFormat("INPUT: Console\n{0}", context);
            }

            if (Game.currentGame != null)
            {
                // Works regardless of keyboardActionsDisabled.
                Game.currentGame.gameMenu.ToggleNextConsoleView();
            }
        }

        private void Input_CameraClickMoveStarted(InputAction.CallbackContext context)
        {
            if (debugLogs)
            {
                Debug.LogFormat("INPUT: CameraClickMove - started\n{0}", context);
            }

            // The anchor is read from the same pointer action that Update reads, so the first drag
            // frame compares positions from one source.
            clickMovementActivated = true;
            clickMovementStartPosition = mousePositionReference.action.ReadValue<Vector2>();
        }

        private void Input_CameraClickMoveCanceled(InputAction.CallbackContext context)
        {
            if (debugLogs)
            {
                Debug.LogFormat("INPUT: CameraClickMove - canceled\n{0}", context);
            }
            // Releasing ends the drag and also clears the moved flag, so Deselect works again on
            // the next press.
            clickMovementActivated = clickMovementActive = false;
        }

        private void Input_UpgradeKeep(InputAction.CallbackContext context)
        {
            if (debugLogs)
            {
                Debug.LogFormat("INPUT: Input_UpgradeKeep - performed\n{0}", context);
            }

            if (Game.currentGame != null)
            {
                // Upgrades only when the game menu reports the keep button as active.
                if (Game.currentGame.gameMenu.IsKeepButtonActive())
                {
                    Game.currentGame.UpgradeKeep();
                }
            }
        }

        private void Input_ToggleDeckSelection(InputAction.CallbackContext context)
        {
            if (debugLogs)
            {
                Debug.LogFormat("INPUT: Input_ToggleDeckSelection - performed\n{0}", context);
            }

            if (Game.currentGame != null && !Settings.CurrentSettings.keyboardActionsDisabled)
            {
                Game.currentGame.gameMenu.DeckButtonPanelSelect();
            }
        }

        /// <summary>
        /// UseOption1 to UseOption4 map to indices 0 to 3 in OptionSelection.
        /// </summary>
        private void Input_UseOption1(InputAction.CallbackContext context)
        {
            if (debugLogs)
            {
                Debug.LogFormat("INPUT: Input_UseOption1 - performed\n{0}", context);
            }

            OptionSelection(0);
        }

        private void Input_UseOption2(InputAction.CallbackContext context)
        {
            if (debugLogs)
            {
                Debug.LogFormat("INPUT: Input_UseOption2 - performed\n{0}", context);
            }

            OptionSelection(1);
        }

        private void Input_UseOption3(InputAction.CallbackContext context)
        {
            if (debugLogs)
            {
                Debug.LogFormat("INPUT: Input_UseOption3 - performed\n{0}", context);
            }

            OptionSelection(2);
        }

        private void Input_UseOption4(InputAction.CallbackContext context)
        {
            if (debugLogs)
            {
                Debug.LogFormat("INPUT: Input_UseOption4 - performed\n{0}", context);
            }

            OptionSelection(3);
        }

        /// <summary>
        /// The same index selects either a deck, while deck selection is active, or the building
        /// card at that sorted position; a missing card button is skipped.
        /// </summary>
        private void OptionSelection(int index)
        {
            if (Game.currentGame != null && !Settings.CurrentSettings.keyboardActionsDisabled)
            {
                if (!Game.currentGame.gameMenu.IsDeckSelectionActive())
                {
                    CardButton cardButton = Game.currentGame.gameMenu.GetBuildingCardButtonBySortedIndex(index);
                    if (cardButton != null) cardButton.SelectCard();
                }
                else
                {
                    Game.currentGame.gameMenu.SelectDeck(index);
                }
            }
        }

        private void Input_ToggleLog(InputAction.CallbackContext context)
        {
            // The debug log sits inside the check, so it is written only when the toggle actually
            // runs.
            if (Game.currentGame != null && !Settings.CurrentSettings.keyboardActionsDisabled)
            {
                if (debugLogs)
                {
                    Debug.LogFormat("INPUT: Input_ToggleLog - performed\n{0}", context);
                }

                Game.currentGame.gameMenu.ToggleNotificationPanel();
            }
        }

        private void Input_Click(InputAction.CallbackContext context)
        {
            if (debugLogs)
            {
                Debug.LogFormat("INPUT: Click\n{0}", context);
            }

            if(Game.currentGame != null)
            {
                // Runs on every UI Click once a game exists, with no pointer or settings checks.
                Game.currentGame.gameMenu.OnClick();
            }
        }

        private void Input_Cancel(InputAction.CallbackContext context)
        {
            if (debugLogs)
            {
                Debug.LogFormat("INPUT: Cancel\n{0}", context);
            }

            if (Game.currentGame != null)
            {
                // While a rebind is in progress the Cancel press is ignored, so it neither
                // deselects the preview nor calls OnEsc.
                if (!IsRebinding)
                {
                    // Deselects before calling OnEsc, using the cell from the last hover raycast.
                    Game.currentGame.DeselectPreview(currentHexCell);
                    Game.currentGame.gameMenu.OnEsc();
                }
            }
        }

        private void Input_Submit(InputAction.CallbackContext context)
        {
            if (debugLogs)
            {
                Debug.LogFormat("INPUT: Submit\n{0}", context);
            }

            if (Game.currentGame != null)
            {
                // Submit only sends console input, and only while the console is open.
                if (Game.currentGame.gameMenu.isConsoleActive)
                {
                    Game.currentGame.gameMenu.ProcessConsoleInput();
                }
            }
        }

        private void Input_Navigate(InputAction.CallbackContext context)
        {
            var readValue = context.ReadValue<Vector2>();
            // The value must equal a unit vector exactly, so a diagonal or partial stick value
            // such as (0.1, 0.99) matches no branch.
            if (readValue == Vector2.up)
            {
                if (debugLogs)
                {
                    Debug.LogFormat("INPUT: Navigate - up\n{0}", context);
                }

                if (Game.currentGame != null)
                {
                    if (Game.currentGame.gameMenu.isConsoleActive)
                    {
                        // Up steps to the previous console history entry and down to the next, and
                        // only while the console is open.
                        Game.currentGame.gameMenu.NavigateTroughConsoleHistory(ConsoleHistoryNavigation.prev);
                    }
                }
            }
            else if (readValue == Vector2.down)
            {
                if (debugLogs)
                {
                    Debug.LogFormat("INPUT: Navigate - down\n{0}", context);
                }

                if (Game.currentGame != null)
                {
                    if (Game.currentGame.gameMenu.isConsoleActive)
                    {
                        Game.currentGame.gameMenu.NavigateTroughConsoleHistory(ConsoleHistoryNavigation.next);
                    }
                }
            }
            else if (readValue == Vector2.left)
            {
                // Left and right only produce debug logs.
                if (debugLogs)
                {
                    Debug.LogFormat("INPUT: Navigate - left\n{0}", context);
                }
            }
            else if (readValue == Vector2.right)
            {
                if (debugLogs)
                {
                    Debug.LogFormat("INPUT: Navigate - right\n{0}", context);
                }
            }
        }

        private void Input_HideNotification(InputAction.CallbackContext context)
        {
            if (debugLogs)
            {
                Debug.LogFormat("INPUT: Hide Notification\n{0}", context);
            }

            if (Game.currentGame != null)
            {
                Game.currentGame.gameMenu.OnHideNotification();
            }
        }

        private void Input_HideNotificationFilters(InputAction.CallbackContext context)
        {
            if (debugLogs)
            {
                Debug.LogFormat("INPUT: Hide Notification Filters\n{0}", context);
            }

            if (Game.currentGame != null)
            {
                Game.currentGame.gameMenu.OnHideNotificationFilters();
            }
        }

        private void Input_HideUI(InputAction.CallbackContext context)
        {
            if (debugLogs)
            {
                Debug.LogFormat("INPUT: Hide UI\n{0}", context);
            }

            if (Game.currentGame != null)
            {
                // Toggling UI visibility is skipped while the console is open.
                if (!Game.currentGame.gameMenu.isConsoleActive)
                {
                    Game.currentGame.gameMenu.ToggleShowAllUIElements();
                }
            }
        }

        private void Input_ResetCamera(InputAction.CallbackContext context)
        {
            if (debugLogs)
            {
                Debug.LogFormat("INPUT: Reset Camera \n{0}", context);
            }

            // Resets through the static HexMapCamera._hexMapCamera rather than through the
            // hexMapcamera field, and does nothing while that static is null.
            if (HexMapCamera._hexMapCamera != null) HexMapCamera._hexMapCamera.ResetCamera();
        }
        #endregion
    }
}
