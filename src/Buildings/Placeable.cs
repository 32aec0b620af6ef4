using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TerraScape.Buildings
{
    /// <summary>
    /// An object on the map with a round footprint on the ground. A building's Placeable finds the
    /// other placeables its footprint overlaps; the hideable ones among them (trees, props) are
    /// hidden while the building is previewed over them and destroyed once it is placed.
    /// </summary>
    public class Placeable : MonoBehaviour
    {
        [SerializeField, Min(0f)]
        [Tooltip("Footprint radius on the ground (x/z) in world units")]
        private float radius = 4f;
        [SerializeField]
        [Tooltip("Whether a building placed over this object removes it")]
        private bool hideable;

        /// <summary>
        /// Every placeable that exists, including hidden ones, so hidden objects can be shown again.
        /// </summary>
        private static readonly List<Placeable> placeables = new List<Placeable>();

        private readonly List<Placeable> collidingPlaceables = new List<Placeable>();

        private void Awake()
        {
            placeables.Add(this);
        }

        private void OnDestroy()
        {
            placeables.Remove(this);
            ForgetCollidingPlaceables();
        }

        /// <summary>
        /// Finds the hideable placeables overlapping the footprint at the current position and hides
        /// them; those hidden before that no longer overlap are shown again.
        /// </summary>
        public void UpdateCollidingPlaceables()
        {
            List<Placeable> previous = new List<Placeable>(collidingPlaceables);
            collidingPlaceables.Clear();

            foreach (Placeable other in placeables)
            {
                if (other != this && other != null && other.hideable && Overlaps(other))
                {
                    collidingPlaceables.Add(other);
                    other.gameObject.SetActive(false);
                }
            }

            foreach (Placeable other in previous)
            {
                if (other != null && !collidingPlaceables.Contains(other))
                {
                    other.gameObject.SetActive(true);
                }
            }
        }

        /// <summary>
        /// Shows every placeable this one has hidden and forgets them.
        /// </summary>
        public void ForgetCollidingPlaceables()
        {
            foreach (Placeable other in collidingPlaceables)
            {
                if (other != null)
                {
                    other.gameObject.SetActive(true);
                }
            }
            collidingPlaceables.Clear();
        }

        /// <summary>
        /// For a placed building: hides what it overlaps now and destroys those objects in the next
        /// frame.
        /// </summary>
        public void DestroyCollidingHideableGameObjectsInNextFrame()
        {
            UpdateCollidingPlaceables();
            List<Placeable> toDestroy = new List<Placeable>(collidingPlaceables);
            collidingPlaceables.Clear();
            StartCoroutine(DestroyNextFrame(toDestroy));
        }

        private IEnumerator DestroyNextFrame(List<Placeable> toDestroy)
        {
            yield return null;
            foreach (Placeable other in toDestroy)
            {
                if (other != null)
                {
                    Destroy(other.gameObject);
                }
            }
        }

        private bool Overlaps(Placeable other)
        {
            Vector3 a = transform.position;
            Vector3 b = other.transform.position;
            float dx = a.x - b.x;
            float dz = a.z - b.z;
            float reach = radius + other.radius;
            return dx * dx + dz * dz < reach * reach;
        }
    }
}
