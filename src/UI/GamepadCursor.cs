using UnityEngine;

namespace TerraScape.UI
{
    /// <summary>
    /// The on-screen cursor steered with a gamepad. It is a scene singleton; the map camera reads
    /// how close to the screen border the cursor must come to scroll the map.
    /// </summary>
    public class GamepadCursor : MonoBehaviour
    {
        public static GamepadCursor Instance { get; private set; }

        [SerializeField, Tooltip("Distance in pixels from the screen border at which the cursor scrolls the map")]
        private float edgeScrollPadding = 30f;

        public float EdgeScrollPadding => edgeScrollPadding;

        private void Awake()
        {
            Instance = this;
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }
    }
}
