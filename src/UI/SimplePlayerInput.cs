using TerraScape.Gameplay;
using UnityEngine;
using UnityEngine.InputSystem;

namespace TerraScape.UI
{
    /// <summary>
    /// Pointer state for menus without the game's PlayerInput, read from the UI actions of its own
    /// InputActions: where the pointer is, how far the wheel turned this frame, and whether the
    /// left button is held and where it went down. mouseDownPosition may be moved by
    /// the reader to measure drags step by step.
    /// </summary>
    public class SimplePlayerInput : MonoBehaviour
    {
        public Vector2 mousePosition => inputActions.UI.Point.ReadValue<Vector2>();
        public Vector2 mouseScrollWheelValue => inputActions.UI.ScrollWheel.ReadValue<Vector2>();
        public bool IsMouseDown { get; private set; }
        public Vector2 mouseDownPosition;

        private InputActions inputActions;

        private void Awake()
        {
            inputActions = new InputActions();
            inputActions.UI.Click.performed += OnClickPerformed;
            inputActions.UI.Click.canceled += OnClickCanceled;
        }

        private void OnEnable()
        {
            inputActions.UI.Enable();
        }

        private void OnDisable()
        {
            inputActions.UI.Disable();
            IsMouseDown = false;
        }

        private void OnDestroy()
        {
            inputActions.UI.Click.performed -= OnClickPerformed;
            inputActions.UI.Click.canceled -= OnClickCanceled;
            inputActions.Dispose();
        }

        private void OnClickPerformed(InputAction.CallbackContext context)
        {
            IsMouseDown = true;
            mouseDownPosition = inputActions.UI.Point.ReadValue<Vector2>();
        }

        private void OnClickCanceled(InputAction.CallbackContext context)
        {
            IsMouseDown = false;
        }
    }
}
