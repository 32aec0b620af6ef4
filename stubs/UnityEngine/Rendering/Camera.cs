// Stand-in for UnityEngine's Camera (the engine cannot be had here): a perspective camera whose projection math
// (screen, viewport and world points, rays) follows its transform and the screen size; it renders nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        [NonSerialized] static readonly List<Camera> cameras = new List<Camera>();

        [SerializeField] float m_FieldOfView = 60f;
        [SerializeField] float m_NearClipPlane = 0.3f;
        [SerializeField] float m_Aspect = -1f;

        public Camera() { lock (cameras) cameras.Add(this); }

        /// <summary>The first enabled camera on an active object tagged "MainCamera", or null.</summary>
        public static Camera main
        {
            get
            {
                lock (cameras)
                {
                    cameras.RemoveAll(c => c.destroyed);
                    foreach (Camera c in cameras)
                        if (c.gameObject != null && c.enabled && c.gameObject.activeInHierarchy && c.gameObject.CompareTag("MainCamera")) return c;
                }
                return null;
            }
        }

        /// <summary>Width over height: the screen's unless set.</summary>
        public float aspect
        {
            get => m_Aspect > 0f ? m_Aspect : (float)pixelWidth / pixelHeight;
            set => m_Aspect = value;
        }

        int pixelWidth => Screen.width;
        int pixelHeight => Screen.height;

        float TanHalfFov => MathF.Tan(m_FieldOfView * 0.5f * Mathf.Deg2Rad);

        /// <summary>World point to screen pixels; z is the distance in front of the camera along its view direction.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }

        Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float depth = local.z;
            float h = depth * TanHalfFov, w = h * aspect;
            return new Vector3((local.x / w + 1f) * 0.5f, (local.y / h + 1f) * 0.5f, depth);
        }

        Vector3 ScreenToViewportPoint(Vector3 position) => new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z);

        /// <summary>The ray from the near plane through the screen point.</summary>
        public Ray ScreenPointToRay(Vector3 pos) => ViewportPointToRay(ScreenToViewportPoint(pos));

        public Ray ViewportPointToRay(Vector3 pos)
        {
            Vector3 local = ViewDirection(pos);
            Quaternion rotation = transform.rotation;
            return new Ray(transform.position + rotation * (local * m_NearClipPlane), rotation * local);
        }

        /// <summary>The direction (in camera space, z = 1) through a viewport point.</summary>
        Vector3 ViewDirection(Vector3 viewport)
        {
            float t = TanHalfFov;
            return new Vector3((viewport.x * 2f - 1f) * t * aspect, (viewport.y * 2f - 1f) * t, 1f);
        }
    }
}
