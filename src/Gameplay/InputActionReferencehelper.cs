using UnityEngine;
using UnityEngine.InputSystem;

namespace TerraScape.Gameplay
{
    /// <summary>
    /// References to the input actions that are read every frame (pointer, camera). They come from
    /// the actions of the scene's Input System PlayerInput, so they share its enabled maps and
    /// rebinds; a scene without one gets them from a shared InputActions asset with all maps
    /// enabled.
    /// </summary>
    public static class InputActionReferencehelper
    {
        private static InputActions sharedActions;

        public static InputActionReference GetmMousePositionReferenceAction()
        {
            return GetReference(PlayerInput.InputActionHelper.MousePosition);
        }

        public static InputActionReference GetMouseMovementAction()
        {
            return GetReference(PlayerInput.InputActionHelper.MouseMovement);
        }

        public static InputActionReference GetCameraMoveAction()
        {
            return GetReference(PlayerInput.InputActionHelper.CameraMove);
        }

        public static InputActionReference GetCameraZoomAction()
        {
            return GetReference(PlayerInput.InputActionHelper.CameraZoom);
        }

        public static InputActionReference GetCameraRotate()
        {
            return GetReference(PlayerInput.InputActionHelper.CameraRotate);
        }

        public static InputActionReference GetCameraClickRotate()
        {
            return GetReference(PlayerInput.InputActionHelper.CameraClickRotate);
        }

        public static InputActionReference GetCameraClickMove()
        {
            return GetReference(PlayerInput.InputActionHelper.CameraClickMove);
        }

        private static InputActionReference GetReference(PlayerInput.InputActionHelper action)
        {
            return InputActionReference.Create(GetActions().FindAction(action.ToString()));
        }

        private static InputActionAsset GetActions()
        {
            UnityEngine.InputSystem.PlayerInput playerInput = Object.FindObjectOfType<UnityEngine.InputSystem.PlayerInput>();
            if (playerInput != null && playerInput.actions != null)
            {
                return playerInput.actions;
            }

            if (sharedActions == null || sharedActions.asset == null)
            {
                sharedActions = new InputActions();
                sharedActions.asset.Enable();
            }
            return sharedActions.asset;
        }
    }
}
