// Stand-in for UnityEngine's Ray and Plane (the engine cannot be had here).
using System;
using System.Globalization;

namespace UnityEngine
{
    /// <summary>A half line from an origin along a normalized direction.</summary>
    [Serializable]
    public struct Ray
    {
        Vector3 m_Origin;
        Vector3 m_Direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            m_Origin = origin;
            m_Direction = direction.normalized;
        }

        public Vector3 origin => m_Origin;
        public Vector3 direction => m_Direction;

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "Origin: {0}, Dir: {1}", m_Origin, m_Direction);
    }

    /// <summary>A plane through the points p with Dot(normal, p) + distance = 0.</summary>
    [Serializable]
    public struct Plane
    {
        Vector3 m_Normal;
        float m_Distance;

        public Plane(Vector3 inNormal, float d)
        {
            m_Normal = inNormal.normalized;
            m_Distance = d;
        }

        public Vector3 normal => m_Normal;
        public float distance => m_Distance;
    }
}
