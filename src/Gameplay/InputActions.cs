/*
 * Builds a keyboard-and-mouse input setup from inline JSON each time it is constructed, and
 * exposes it in two ways: the whole asset, and a typed view of four actions of the UI map. The
 * constructor parses the JSON, then resolves the UI map and its Cancel, Point, Click and
 * ScrollWheel actions once into readonly fields. The UIActions view only forwards to those fields
 * and to the map. The General and Player maps have no typed accessors and are reached by name
 * through the asset. Dispose destroys the asset, which ends the use of every action this instance
 * handed out.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;

namespace TerraScape.Gameplay
{
    /// <summary>
    /// Wrapper of the game's input actions asset, in the form the Input System generates: the
    /// asset is built from its JSON, with the maps General, Player and UI whose action names are
    /// those of PlayerInput.InputActionHelper (the player input looks them up by those names) and
    /// the Keyboard&amp;Mouse bindings. Each instance owns its own asset, so enabling or
    /// disabling its maps does not affect other instances.
    /// </summary>
    public class InputActions : IDisposable
    {
        /// <summary>
        /// This is set once in the constructor and never replaced, so every map and action from
        /// this instance, including the cached UI fields, belongs to this one asset. The General
        /// and Player actions are reached through it, for example
        /// asset.FindActionMap("Player").FindAction("Build").
        /// </summary>
        public InputActionAsset asset { get; }

        /// <summary>
        /// All the work happens at construction: the JSON is parsed, then the UI map and four of
        /// its actions are looked up, and a name missing from the JSON throws here instead of
        /// leaving a null field. Nothing is enabled, so no action reports input until the caller
        /// enables a map or the asset.
        /// </summary>
        public InputActions()
        {
            // The JSON is parsed on every construction, and malformed JSON throws before any field
            // is set. Composite parents (1DAxis, 2DVector) have an empty group while their parts
            // carry Keyboard&Mouse, and the scheme lists keyboard and mouse as required devices.
            // Some controls feed several actions: the right button drives RightMouseButton,
            // Deselect, CameraClickMove and RightClick, and W, A, S, D drive CameraMove plus
            // CameraMoveHorizontal and CameraMoveVertical. Q alone gives PreviewRotate -1 and E
            // alone gives +1, while W with D gives CameraMove a normalized vector of about (0.71,
            // 0.71).
            asset = InputActionAsset.FromJson(@"{
    ""name"": ""InputActions"",
    ""maps"": [
        {
            ""name"": ""General"",
            ""actions"": [
                {
                    ""name"": ""LeftMouseButton"",
                    ""type"": ""Button"",
                    ""expectedControlType"": ""Button""
                },
                {
                    ""name"": ""RightMouseButton"",
                    ""type"": ""Button"",
                    ""expectedControlType"": ""Button""
                },
                {
                    ""name"": ""MiddleMouseButton"",
                    ""type"": ""Button"",
                    ""expectedControlType"": ""Button""
                },
                {
                    ""name"": ""MousePosition"",
                    ""type"": ""Value"",
                    ""expectedControlType"": ""Vector2""
                },
                {
                    ""name"": ""MouseMovement"",
                    ""type"": ""Value"",
                    ""expectedControlType"": ""Vector2""
                }
            ],
            ""bindings"": [
                {
                    ""name"": """",
                    ""path"": ""<Mouse>/leftButton"",
                    ""groups"": ""Keyboard&Mouse"",
                    ""action"": ""LeftMouseButton"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": false
                },
                {
                    ""name"": """",
                    ""path"": ""<Mouse>/rightButton"",
                    ""groups"": ""Keyboard&Mouse"",
                    ""action"": ""RightMouseButton"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": false
                },
                {
                    ""name"": """",
                    ""path"": ""<Mouse>/middleButton"",
                    ""groups"": ""Keyboard&Mouse"",
                    ""action"": ""MiddleMouseButton"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": false
                },
                {
                    ""name"": """",
                    ""path"": ""<Mouse>/position"",
                    ""groups"": ""Keyboard&Mouse"",
                    ""action"": ""MousePosition"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": false
                },
                {
                    ""name"": """",
                    ""path"": ""<Mouse>/delta"",
                    ""groups"": ""Keyboard&Mouse"",
                    ""action"": ""MouseMovement"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": false
                }
            ]
        },
        {
            ""name"": ""Player"",
            ""actions"": [
                {
                    ""name"": ""Build"",
                    ""type"": ""Button"",
                    ""expectedControlType"": ""Button""
                },
                {
                    ""name"": ""Deselect"",
                    ""type"": ""Button"",
                    ""expectedControlType"": ""Button""
                },
                {
                    ""name"": ""PreviewRotate"",
                    ""type"": ""Value"",
                    ""expectedControlType"": ""Axis""
                },
                {
                    ""name"": ""Console"",
                    ""type"": ""Button"",
                    ""expectedControlType"": ""Button""
                },
                {
                    ""name"": ""CameraMove"",
                    ""type"": ""Value"",
                    ""expectedControlType"": ""Vector2""
                },
                {
                    ""name"": ""CameraMoveHorizontal"",
                    ""type"": ""Value"",
                    ""expectedControlType"": ""Axis""
                },
                {
                    ""name"": ""CameraMoveVertical"",
                    ""type"": ""Value"",
                    ""expectedControlType"": ""Axis""
                },
                {
                    ""name"": ""CameraClickMove"",
                    ""type"": ""Button"",
                    ""expectedControlType"": ""Button""
                },
                {
                    ""name"": ""CameraRotate"",
                    ""type"": ""Value"",
                    ""expectedControlType"": ""Axis""
                },
                {
                    ""name"": ""CameraClickRotate"",
                    ""type"": ""Button"",
                    ""expectedControlType"": ""Button""
                },
                {
                    ""name"": ""CameraZoom"",
                    ""type"": ""Value"",
                    ""expectedControlType"": ""Vector2""
                },
                {
                    ""name"": ""UpgradeKeep"",
                    ""type"": ""Button"",
                    ""expectedControlType"": ""Button""
                },
                {
                    ""name"": ""ToggleDeckSelection"",
                    ""type"": ""Button"",
                    ""expectedControlType"": ""Button""
                },
                {
                    ""name"": ""UseOption1"",
                    ""type"": ""Button"",
                    ""expectedControlType"": ""Button""
                },
                {
                    ""name"": ""UseOption2"",
                    ""type"": ""Button"",
                    ""expectedControlType"": ""Button""
                },
                {
                    ""name"": ""UseOption3"",
                    ""type"": ""Button"",
                    ""expectedControlType"": ""Button""
                },
                {
                    ""name"": ""UseOption4"",
                    ""type"": ""Button"",
                    ""expectedControlType"": ""Button""
                },
                {
                    ""name"": ""Log"",
                    ""type"": ""Button"",
                    ""expectedControlType"": ""Button""
                },
                {
                    ""name"": ""Glossary"",
                    ""type"": ""Button"",
                    ""expectedControlType"": ""Button""
                },
                {
                    ""name"": ""ResetCamera"",
                    ""type"": ""Button"",
                    ""expectedControlType"": ""Button""
                }
            ],
            ""bindings"": [
                {
                    ""name"": """",
                    ""path"": ""<Mouse>/leftButton"",
                    ""groups"": ""Keyboard&Mouse"",
                    ""action"": ""Build"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": false
                },
                {
                    ""name"": """",
                    ""path"": ""<Mouse>/rightButton"",
                    ""groups"": ""Keyboard&Mouse"",
                    ""action"": ""Deselect"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": false
                },
                {
                    ""name"": ""1DAxis"",
                    ""path"": ""1DAxis"",
                    ""groups"": """",
                    ""action"": ""PreviewRotate"",
                    ""isComposite"": true,
                    ""isPartOfComposite"": false
                },
                {
                    ""name"": ""negative"",
                    ""path"": ""<Keyboard>/q"",
                    ""groups"": ""Keyboard&Mouse"",
                    ""action"": ""PreviewRotate"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": true
                },
                {
                    ""name"": ""positive"",
                    ""path"": ""<Keyboard>/e"",
                    ""groups"": ""Keyboard&Mouse"",
                    ""action"": ""PreviewRotate"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": true
                },
                {
                    ""name"": """",
                    ""path"": ""<Keyboard>/backquote"",
                    ""groups"": ""Keyboard&Mouse"",
                    ""action"": ""Console"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": false
                },
                {
                    ""name"": ""2DVector"",
                    ""path"": ""2DVector"",
                    ""groups"": """",
                    ""action"": ""CameraMove"",
                    ""isComposite"": true,
                    ""isPartOfComposite"": false
                },
                {
                    ""name"": ""up"",
                    ""path"": ""<Keyboard>/w"",
                    ""groups"": ""Keyboard&Mouse"",
                    ""action"": ""CameraMove"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": true
                },
                {
                    ""name"": ""down"",
                    ""path"": ""<Keyboard>/s"",
                    ""groups"": ""Keyboard&Mouse"",
                    ""action"": ""CameraMove"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": true
                },
                {
                    ""name"": ""left"",
                    ""path"": ""<Keyboard>/a"",
                    ""groups"": ""Keyboard&Mouse"",
                    ""action"": ""CameraMove"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": true
                },
                {
                    ""name"": ""right"",
                    ""path"": ""<Keyboard>/d"",
                    ""groups"": ""Keyboard&Mouse"",
                    ""action"": ""CameraMove"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": true
                },
                {
                    ""name"": ""1DAxis"",
                    ""path"": ""1DAxis"",
                    ""groups"": """",
                    ""action"": ""CameraMoveHorizontal"",
                    ""isComposite"": true,
                    ""isPartOfComposite"": false
                },
                {
                    ""name"": ""negative"",
                    ""path"": ""<Keyboard>/a"",
                    ""groups"": ""Keyboard&Mouse"",
                    ""action"": ""CameraMoveHorizontal"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": true
                },
                {
                    ""name"": ""positive"",
                    ""path"": ""<Keyboard>/d"",
                    ""groups"": ""Keyboard&Mouse"",
                    ""action"": ""CameraMoveHorizontal"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": true
                },
                {
                    ""name"": ""1DAxis"",
                    ""path"": ""1DAxis"",
                    ""groups"": """",
                    ""action"": ""CameraMoveVertical"",
                    ""isComposite"": true,
                    ""isPartOfComposite"": false
                },
                {
                    ""name"": ""negative"",
                    ""path"": ""<Keyboard>/s"",
                    ""groups"": ""Keyboard&Mouse"",
                    ""action"": ""CameraMoveVertical"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": true
                },
                {
                    ""name"": ""positive"",
                    ""path"": ""<Keyboard>/w"",
                    ""groups"": ""Keyboard&Mouse"",
                    ""action"": ""CameraMoveVertical"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": true
                },
                {
                    ""name"": """",
                    ""path"": ""<Mouse>/rightButton"",
                    ""groups"": ""Keyboard&Mouse"",
                    ""action"": ""CameraClickMove"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": false
                },
                {
                    ""name"": ""1DAxis"",
                    ""path"": ""1DAxis"",
                    ""groups"": """",
                    ""action"": ""CameraRotate"",
                    ""isComposite"": true,
                    ""isPartOfComposite"": false
                },
                {
                    ""name"": ""negative"",
                    ""path"": ""<Keyboard>/z"",
                    ""groups"": ""Keyboard&Mouse"",
                    ""action"": ""CameraRotate"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": true
                },
                {
                    ""name"": ""positive"",
                    ""path"": ""<Keyboard>/x"",
                    ""groups"": ""Keyboard&Mouse"",
                    ""action"": ""CameraRotate"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": true
                },
                {
                    ""name"": """",
                    ""path"": ""<Mouse>/middleButton"",
                    ""groups"": ""Keyboard&Mouse"",
                    ""action"": ""CameraClickRotate"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": false
                },
                {
                    ""name"": """",
                    ""path"": ""<Mouse>/scroll"",
                    ""groups"": ""Keyboard&Mouse"",
                    ""action"": ""CameraZoom"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": false
                },
                {
                    ""name"": """",
                    ""path"": ""<Keyboard>/u"",
                    ""groups"": ""Keyboard&Mouse"",
                    ""action"": ""UpgradeKeep"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": false
                },
                {
                    ""name"": """",
                    ""path"": ""<Keyboard>/tab"",
                    ""groups"": ""Keyboard&Mouse"",
                    ""action"": ""ToggleDeckSelection"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": false
                },
                {
                    ""name"": """",
                    ""path"": ""<Keyboard>/1"",
                    ""groups"": ""Keyboard&Mouse"",
                    ""action"": ""UseOption1"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": false
                },
                {
                    ""name"": """",
                    ""path"": ""<Keyboard>/2"",
                    ""groups"": ""Keyboard&Mouse"",
                    ""action"": ""UseOption2"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": false
                },
                {
                    ""name"": """",
                    ""path"": ""<Keyboard>/3"",
                    ""groups"": ""Keyboard&Mouse"",
                    ""action"": ""UseOption3"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": false
                },
                {
                    ""name"": """",
                    ""path"": ""<Keyboard>/4"",
                    ""groups"": ""Keyboard&Mouse"",
                    ""action"": ""UseOption4"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": false
                },
                {
                    ""name"": """",
                    ""path"": ""<Keyboard>/l"",
                    ""groups"": ""Keyboard&Mouse"",
                    ""action"": ""Log"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": false
                },
                {
                    ""name"": """",
                    ""path"": ""<Keyboard>/g"",
                    ""groups"": ""Keyboard&Mouse"",
                    ""action"": ""Glossary"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": false
                },
                {
                    ""name"": """",
                    ""path"": ""<Keyboard>/home"",
                    ""groups"": ""Keyboard&Mouse"",
                    ""action"": ""ResetCamera"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": false
                }
            ]
        },
        {
            ""name"": ""UI"",
            ""actions"": [
                {
                    ""name"": ""Navigate"",
                    ""type"": ""PassThrough"",
                    ""expectedControlType"": ""Vector2""
                },
                {
                    ""name"": ""Submit"",
                    ""type"": ""Button"",
                    ""expectedControlType"": ""Button""
                },
                {
                    ""name"": ""Cancel"",
                    ""type"": ""Button"",
                    ""expectedControlType"": ""Button""
                },
                {
                    ""name"": ""Point"",
                    ""type"": ""PassThrough"",
                    ""expectedControlType"": ""Vector2""
                },
                {
                    ""name"": ""Click"",
                    ""type"": ""Button"",
                    ""expectedControlType"": ""Button""
                },
                {
                    ""name"": ""ScrollWheel"",
                    ""type"": ""PassThrough"",
                    ""expectedControlType"": ""Vector2""
                },
                {
                    ""name"": ""MiddleClick"",
                    ""type"": ""Button"",
                    ""expectedControlType"": ""Button""
                },
                {
                    ""name"": ""RightClick"",
                    ""type"": ""Button"",
                    ""expectedControlType"": ""Button""
                },
                {
                    ""name"": ""HideNotification"",
                    ""type"": ""Button"",
                    ""expectedControlType"": ""Button""
                },
                {
                    ""name"": ""HideUI"",
                    ""type"": ""Button"",
                    ""expectedControlType"": ""Button""
                }
            ],
            ""bindings"": [
                {
                    ""name"": ""2DVector"",
                    ""path"": ""2DVector"",
                    ""groups"": """",
                    ""action"": ""Navigate"",
                    ""isComposite"": true,
                    ""isPartOfComposite"": false
                },
                {
                    ""name"": ""up"",
                    ""path"": ""<Keyboard>/upArrow"",
                    ""groups"": ""Keyboard&Mouse"",
                    ""action"": ""Navigate"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": true
                },
                {
                    ""name"": ""down"",
                    ""path"": ""<Keyboard>/downArrow"",
                    ""groups"": ""Keyboard&Mouse"",
                    ""action"": ""Navigate"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": true
                },
                {
                    ""name"": ""left"",
                    ""path"": ""<Keyboard>/leftArrow"",
                    ""groups"": ""Keyboard&Mouse"",
                    ""action"": ""Navigate"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": true
                },
                {
                    ""name"": ""right"",
                    ""path"": ""<Keyboard>/rightArrow"",
                    ""groups"": ""Keyboard&Mouse"",
                    ""action"": ""Navigate"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": true
                },
                {
                    ""name"": """",
                    ""path"": ""<Keyboard>/enter"",
                    ""groups"": ""Keyboard&Mouse"",
                    ""action"": ""Submit"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": false
                },
                {
                    ""name"": """",
                    ""path"": ""<Keyboard>/escape"",
                    ""groups"": ""Keyboard&Mouse"",
                    ""action"": ""Cancel"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": false
                },
                {
                    ""name"": """",
                    ""path"": ""<Mouse>/position"",
                    ""groups"": ""Keyboard&Mouse"",
                    ""action"": ""Point"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": false
                },
                {
                    ""name"": """",
                    ""path"": ""<Mouse>/leftButton"",
                    ""groups"": ""Keyboard&Mouse"",
                    ""action"": ""Click"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": false
                },
                {
                    ""name"": """",
                    ""path"": ""<Mouse>/scroll"",
                    ""groups"": ""Keyboard&Mouse"",
                    ""action"": ""ScrollWheel"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": false
                },
                {
                    ""name"": """",
                    ""path"": ""<Mouse>/middleButton"",
                    ""groups"": ""Keyboard&Mouse"",
                    ""action"": ""MiddleClick"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": false
                },
                {
                    ""name"": """",
                    ""path"": ""<Mouse>/rightButton"",
                    ""groups"": ""Keyboard&Mouse"",
                    ""action"": ""RightClick"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": false
                },
                {
                    ""name"": """",
                    ""path"": ""<Keyboard>/space"",
                    ""groups"": ""Keyboard&Mouse"",
                    ""action"": ""HideNotification"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": false
                },
                {
                    ""name"": """",
                    ""path"": ""<Keyboard>/f1"",
                    ""groups"": ""Keyboard&Mouse"",
                    ""action"": ""HideUI"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": false
                }
            ]
        }
    ],
    ""controlSchemes"": [
        {
            ""name"": ""Keyboard&Mouse"",
            ""bindingGroup"": ""Keyboard&Mouse"",
            ""devices"": [
                {
                    ""devicePath"": ""<Keyboard>"",
                    ""isOptional"": false,
                    ""isOR"": false
                },
                {
                    ""devicePath"": ""<Mouse>"",
                    ""isOptional"": false,
                    ""isOR"": false
                }
            ]
        }
    ]
}");
            // UI
            m_UI = asset.FindActionMap("UI", throwIfNotFound: true);
            // Cancel is bound to Escape only. Because throwIfNotFound is true, a renamed or
            // removed action throws here at construction instead of leaving a null field that
            // would fail at its first use through UIActions.
            m_UI_Cancel = m_UI.FindAction("Cancel", throwIfNotFound: true);
            // Point reads the mouse position as a Vector2 in screen pixels. As a PassThrough
            // action it reports every change of its control directly, without the conflict
            // resolution a Value action applies between several bound controls.
            m_UI_Point = m_UI.FindAction("Point", throwIfNotFound: true);
            // Click reads the left mouse button, the same control that General's LeftMouseButton
            // and Player's Build read, so with several maps enabled one press can trigger all
            // three.
            m_UI_Click = m_UI.FindAction("Click", throwIfNotFound: true);
            // ScrollWheel takes the mouse scroll Vector2, which Player's CameraZoom also reads.
            // Only four of the ten UI actions are cached; Navigate, Submit, MiddleClick,
            // RightClick, HideNotification and HideUI exist in the asset but can only be reached
            // by name through the asset.
            m_UI_ScrollWheel = m_UI.FindAction("ScrollWheel", throwIfNotFound: true);
        }

        /// <summary>
        /// Call Dispose once, after the last use of any action from this instance: the cached
        /// fields and any UIActions views still point at the asset's actions afterwards.
        /// </summary>
        public void Dispose()
        {
            // UnityEngine.Object.Destroy defers the destruction until after the current frame's
            // update, so the actions can still be reached for the rest of that frame. Outside play
            // mode Unity rejects Destroy and asks for DestroyImmediate, so this only takes effect
            // in play mode.
            UnityEngine.Object.Destroy(asset);
        }

        // UI
        private readonly InputActionMap m_UI;
        /// <summary>
        /// The field is readonly and assigned only in the constructor, so it is always the same
        /// object that asset.FindAction("UI/Cancel") returns for this instance.
        /// </summary>
        private readonly InputAction m_UI_Cancel;
        /// <summary>
        /// Point's cached action; reading it through UIActions.Point costs a field access instead
        /// of a name lookup.
        /// </summary>
        private readonly InputAction m_UI_Point;
        /// <summary>
        /// Click is a Button-type action with no interactions, so started and performed both arrive
        /// when the left button is pressed, and canceled arrives on release.
        /// </summary>
        private readonly InputAction m_UI_Click;
        /// <summary>
        /// ScrollWheel's value is a Vector2 that is zero between scroll events, because the mouse
        /// scroll control resets every frame.
        /// </summary>
        private readonly InputAction m_UI_ScrollWheel;

        /// <summary>
        /// A value-type view that holds only the wrapper reference, so copying it is cheap and
        /// every copy acts on the same map: Disable on one copy disables the UI map for all copies
        /// and for anything else that uses this asset's UI map.
        /// </summary>
        public struct UIActions
        {
            /// <summary>
            /// m_Wrapper is null in default(UIActions), because a struct can exist without running
            /// the constructor; any property, Enable or Disable on such a value throws
            /// NullReferenceException.
            /// </summary>
            private InputActions m_Wrapper;
            /// <summary>
            /// InputActions.UI fills the view by passing the wrapper itself to this constructor.
            /// </summary>
            public UIActions(InputActions wrapper) { m_Wrapper = wrapper; }
            /// <summary>
            /// Each property forwards to the wrapper's field on every read and returns the same
            /// InputAction reference each time, not a copy.
            /// </summary>
            public InputAction Cancel => m_Wrapper.m_UI_Cancel;
            public InputAction Point => m_Wrapper.m_UI_Point;
            public InputAction Click => m_Wrapper.m_UI_Click;
            /// <summary>
            /// Nothing here enables the action, so reading ScrollWheel's value before the map is
            /// enabled gives zero.
            /// </summary>
            public InputAction ScrollWheel => m_Wrapper.m_UI_ScrollWheel;
            /// <summary>
            /// Enable turns on the whole UI map, all ten actions, not only the four exposed here;
            /// from then on Escape, the arrow keys, Enter, the mouse buttons, scroll, Space and F1
            /// all feed it.
            /// </summary>
            public void Enable() { m_Wrapper.m_UI.Enable(); }
            /// <summary>
            /// Disabling the map cancels any UI action in progress, so a held Click reports
            /// canceled at this call instead of on release.
            /// </summary>
            public void Disable() { m_Wrapper.m_UI.Disable(); }
        }

        /// <summary>
        /// Builds a fresh view on each access; because the view is a struct holding one reference,
        /// this allocates nothing on the heap, and UI.Enable() can be called straight on the
        /// member.
        /// </summary>
        public UIActions UI => new UIActions(this);
    }
}
