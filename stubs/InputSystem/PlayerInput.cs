// Stand-in for the Input System package's PlayerInput and UnityEngine.InputSystem.UI.InputSystemUIInputModule (it
// cannot be had here): the player's actions asset and its control scheme.
using System;
using UnityEngine.InputSystem.UI;

namespace UnityEngine.InputSystem
{
    public class PlayerInput : MonoBehaviour
    {
        [SerializeField] InputActionAsset m_Actions;
        [SerializeField] Camera m_Camera;
        [SerializeField] InputSystemUIInputModule m_UIInputModule;
        [NonSerialized] string m_CurrentControlScheme;

#pragma warning disable CS0067 // the devices never change here, so the scheme never does
        /// <summary>Raised when the player's control scheme changes (never here: the devices do not change).</summary>
        public event Action<PlayerInput> onControlsChanged;
#pragma warning restore CS0067

        /// <summary>The player's actions; setting them on an enabled player sets the player up with them at once.</summary>
        public InputActionAsset actions
        {
            get => m_Actions;
            set
            {
                if (value == m_Actions) return;
                m_Actions = value;
                if (isActiveAndEnabled) OnEnable();
            }
        }
        public Camera camera { get => m_Camera; set => m_Camera = value; }
        public InputSystemUIInputModule uiInputModule { get => m_UIInputModule; set => m_UIInputModule = value; }

        /// <summary>The scheme the player's devices (keyboard and mouse) use: the asset's first.</summary>
        public string currentControlScheme => m_CurrentControlScheme;

        void OnEnable()
        {
            if (m_Actions == null) return;
            m_CurrentControlScheme = FirstScheme();
        }

        string FirstScheme()
        {
            foreach (string scheme in m_Actions.ControlSchemeNames) return scheme;
            return null;
        }
    }
}

namespace UnityEngine.InputSystem.UI
{
    /// <summary>The UI input module of the Input System; the EventSystem's pointer is driven by the host.</summary>
    public class InputSystemUIInputModule : EventSystems.BaseInputModule { }
}
