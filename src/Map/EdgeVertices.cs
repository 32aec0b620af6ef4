/*
 * Holds five points spaced along one hex edge and blends whole edges at once. The constructors
 * place the inner points between two corners by linear interpolation, and the static helpers blend
 * two edges vertex by vertex: fully, in terrace steps, or across while keeping one side's heights.
 */
using UnityEngine;
using TerraScape.Configs;

namespace TerraScape.Map
{
    public struct EdgeVertices
    {
        public Vector3 v1, v2, v3, v4, v5;

        /// <summary>
        /// Indices 1 to 5 select v1 to v5; any other value, such as 0 or 6, falls to the default
        /// and returns v1 rather than failing.
        /// </summary>
        public Vector3 Get(int vector)
        {
            switch (vector)
            {
                case 1:
                    return v1;
                case 2:
                    return v2;
                case 3:
                    return v3;
                case 4:
                    return v4;
                case 5:
                    return v5;
                default:
                    return v1;
            }
        }

        /// <summary>
        /// Inner points sit at quarter steps, so corners (0,0,0) and (4,0,0) give x values 0, 1, 2,
        /// 3, 4.
        /// </summary>
        public EdgeVertices(Vector3 corner1, Vector3 corner2)
        {
            v1 = corner1;
            v2 = Vector3.Lerp(corner1, corner2, 0.25f);
            v3 = Vector3.Lerp(corner1, corner2, 0.5f);
            v4 = Vector3.Lerp(corner1, corner2, 0.75f);
            v5 = corner2;
        }

        /// <summary>
        /// outerStep sets how far v2 and v4 sit from their corners while v3 stays at the midpoint;
        /// outerStep 0.1 with corners at x 0 and 10 gives 0, 1, 5, 9, 10.
        /// </summary>
        public EdgeVertices(Vector3 corner1, Vector3 corner2, float outerStep)
        {
            v1 = corner1;
            v2 = Vector3.Lerp(corner1, corner2, outerStep);
            v3 = Vector3.Lerp(corner1, corner2, 0.5f);
            v4 = Vector3.Lerp(corner1, corner2, 1f - outerStep);
            v5 = corner2;
        }

        /// <summary>
        /// Swaps the corners and rebuilds the inner points at quarter steps, so spacing made with
        /// outerStep is not carried over.
        /// </summary>
        public EdgeVertices Reverse()
        {
            return new EdgeVertices(v5, v1);
        }

        public static EdgeVertices TerraceLerp(EdgeVertices a, EdgeVertices b, int step)
        {
            EdgeVertices result;
            result.v1 = HexMetrics.TerraceLerp(a.v1, b.v1, step);
            result.v2 = HexMetrics.TerraceLerp(a.v2, b.v2, step);
            result.v3 = HexMetrics.TerraceLerp(a.v3, b.v3, step);
            result.v4 = HexMetrics.TerraceLerp(a.v4, b.v4, step);
            result.v5 = HexMetrics.TerraceLerp(a.v5, b.v5, step);
            return result;
        }

        public static EdgeVertices Lerp(EdgeVertices a, EdgeVertices b, float t)
        {
            EdgeVertices result;
            result.v1 = Vector3.Lerp(a.v1, b.v1, t);
            result.v2 = Vector3.Lerp(a.v2, b.v2, t);
            result.v3 = Vector3.Lerp(a.v3, b.v3, t);
            result.v4 = Vector3.Lerp(a.v4, b.v4, t);
            result.v5 = Vector3.Lerp(a.v5, b.v5, t);
            return result;
        }

        /// <summary>
        /// Blends x and z by t but keeps edge a's heights; a.v1 (0,2,0), b.v1 (4,6,0) and t 0.5
        /// give (2,2,0).
        /// </summary>
        public static EdgeVertices HorizontalLerpA(EdgeVertices a, EdgeVertices b, float t)
        {
            EdgeVertices result = new EdgeVertices();
            result.v1 = Vector3.Lerp(a.v1, b.v1, t);
            result.v1.y = a.v1.y;
            result.v2 = Vector3.Lerp(a.v2, b.v2, t);
            result.v2.y = a.v2.y;
            result.v3 = Vector3.Lerp(a.v3, b.v3, t);
            result.v3.y = a.v3.y;
            result.v4 = Vector3.Lerp(a.v4, b.v4, t);
            result.v4.y = a.v4.y;
            result.v5 = Vector3.Lerp(a.v5, b.v5, t);
            result.v5.y = a.v5.y;
            return result;
        }

        /// <summary>
        /// Same blend with heights from edge b, so those inputs give (2,6,0).
        /// </summary>
        public static EdgeVertices HorizontalLerpB(EdgeVertices a, EdgeVertices b, float t)
        {
            EdgeVertices result = new EdgeVertices();
            result.v1 = Vector3.Lerp(a.v1, b.v1, t);
            result.v1.y = b.v1.y;
            result.v2 = Vector3.Lerp(a.v2, b.v2, t);
            result.v2.y = b.v2.y;
            result.v3 = Vector3.Lerp(a.v3, b.v3, t);
            result.v3.y = b.v3.y;
            result.v4 = Vector3.Lerp(a.v4, b.v4, t);
            result.v4.y = b.v4.y;
            result.v5 = Vector3.Lerp(a.v5, b.v5, t);
            result.v5.y = b.v5.y;
            return result;
        }
    }
}
