/*
 * Spins its transform about the local y axis at degreePerSecond while sunMovement is on.
 */
using UnityEngine;

namespace TerraScape.Animations
{
    public class SunMovement : MonoBehaviour
    {
        [SerializeField]
        bool sunMovement = default;

        [SerializeField]
        float degreePerSecond = 1f;

        void Start()
        {

        }

        void Update()
        {
            if (sunMovement)
            {
                // Scaling by frame time keeps the speed the same at any frame rate: 1 degree per
                // second at 60 frames is about 0.017 degrees per frame.
                float rotation = degreePerSecond * Time.deltaTime;

                transform.Rotate(0, rotation, 0);
            }
        }
    }
}
