/*
 * Selects the Button on the same object during Awake, Start or both, as autoSelectOnAwake and
 * autoSelectOnStart say; without a Button it does nothing.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TerraScape.UI
{
    [RequireComponent(typeof(Selectable))]
    public class Selectable : MonoBehaviour
    {
        [SerializeField]
        bool autoSelectOnAwake;

        [SerializeField]
        bool autoSelectOnStart;

        Selectable selectable;
        Button button;
        void Awake()
        {
            // Components are looked up only while the cached reference is empty.
            if (selectable == null)
            {
                selectable = GetComponent<Selectable>();
                button = GetComponent<Button>();
            }
            if (autoSelectOnAwake && button != null)
            {
                button.Select();
            }
        }

        private void Start()
        {
            if (autoSelectOnStart && button != null)
            {
                button.Select();
            }
        }
    }
}
