// Stand-in for UnityEngine's Physics raycasts, RaycastHit and colliders (the engine cannot be had here): rays are
// tested against the colliders of the scene in world space (mesh colliders triangle by triangle), honouring layer
// masks and only the colliders of active objects; the nearest hit wins. No simulation runs.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct RaycastHit
    {
        internal Collider m_Collider;

        public Vector3 point { get; set; }
        public float distance { get; set; }
        public Collider collider => m_Collider;
    }

    public static class Physics
    {
        const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo)
            => Raycast(new Ray(origin, direction), out hitInfo, Mathf.Infinity, DefaultRaycastLayers);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
            => Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask);

        /// <summary>The nearest hit along the ray within maxDistance on a collider whose layer is in the mask.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            if (ray.direction == Vector3.zero) return false;
            bool found = false;
            float best = maxDistance;
            foreach (Collider collider in Collider.Live())
            {
                if ((layerMask & (1 << collider.gameObject.layer)) == 0) continue;
                if (collider.RaycastCore(ray, best, out RaycastHit hit) && hit.distance <= best)
                {
                    best = hit.distance;
                    hitInfo = hit;
                    found = true;
                }
            }
            return found;
        }
    }

    /// <summary>Base of the colliders; the scene's colliders are found through a registry, not by walking the scene.</summary>
    public class Collider : Component
    {
        [NonSerialized] static readonly List<Collider> all = new List<Collider>();

        public Collider() { lock (all) all.Add(this); }

        /// <summary>The colliders that take part in queries: on an active object of the scene.</summary>
        internal static List<Collider> Live()
        {
            var result = new List<Collider>();
            lock (all)
            {
                all.RemoveAll(c => c.destroyed || (c.gameObject != null && c.gameObject.destroyed));
                foreach (Collider c in all)
                    if (c.gameObject != null && c.gameObject.activeInHierarchy) result.Add(c);
            }
            return result;
        }

        /// <summary>The nearest hit of the ray on this collider no farther than maxDistance.</summary>
        internal virtual bool RaycastCore(Ray ray, float maxDistance, out RaycastHit hit)
        {
            hit = default;
            return false;
        }
    }
}
