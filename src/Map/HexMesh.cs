using System.Collections.Generic;
using UnityEngine;

namespace TerraScape.Map
{
    /// <summary>
    /// One mesh layer of a chunk (terrain, rivers, water, shore or estuaries). Clear starts a new
    /// build, the Add methods append triangles with their colours or uv sets, and Apply writes
    /// everything to the mesh at once. With useCollider the same mesh is handed to the
    /// MeshCollider, so rays from the pointer hit the cells.
    /// </summary>
    [RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
    public class HexMesh : MonoBehaviour
    {
        [SerializeField]
        private bool useCollider;
        [SerializeField]
        private bool useColors;
        [SerializeField]
        private bool useUVCoordinates;
        [SerializeField]
        private bool useUV2Coordinates;

        private Mesh hexMesh;
        private MeshCollider meshCollider;

        // Taken from ListPool in Clear and given back in Apply, so the chunks of a map share a
        // few lists instead of each keeping its own.
        [System.NonSerialized] private List<Vector3> vertices;
        [System.NonSerialized] private List<int> triangles;
        [System.NonSerialized] private List<Color> colors;
        [System.NonSerialized] private List<Vector2> uvs;
        [System.NonSerialized] private List<Vector2> uv2s;

        private void Awake()
        {
            GetComponent<MeshFilter>().mesh = hexMesh = new Mesh();
            hexMesh.name = "Hex Mesh";
            if (useCollider)
            {
                meshCollider = GetComponent<MeshCollider>();
                if (meshCollider == null)
                {
                    meshCollider = gameObject.AddComponent<MeshCollider>();
                }
            }
        }

        /// <summary>
        /// Empties the mesh and starts new lists. Lists of a build that was never applied go back
        /// to the pool first.
        /// </summary>
        public void Clear()
        {
            ReleaseLists();
            hexMesh.Clear();
            vertices = ListPool<Vector3>.Get();
            triangles = ListPool<int>.Get();
            colors = ListPool<Color>.Get();
            uvs = ListPool<Vector2>.Get();
            uv2s = ListPool<Vector2>.Get();
        }

        /// <summary>
        /// Colours and uvs are only written when enabled and given for every vertex. Calling Apply
        /// without Clear writes nothing.
        /// </summary>
        public void Apply()
        {
            if (vertices == null)
            {
                return;
            }

            hexMesh.vertices = vertices.ToArray();
            if (useColors && colors.Count == vertices.Count)
            {
                hexMesh.colors = colors.ToArray();
            }
            if (useUVCoordinates && uvs.Count == vertices.Count)
            {
                hexMesh.uv = uvs.ToArray();
            }
            if (useUV2Coordinates && uv2s.Count == vertices.Count)
            {
                hexMesh.uv2 = uv2s.ToArray();
            }
            hexMesh.triangles = triangles.ToArray();
            hexMesh.RecalculateNormals();

            if (useCollider && meshCollider != null)
            {
                // Assigning null first makes the collider take the changed mesh again.
                meshCollider.sharedMesh = null;
                meshCollider.sharedMesh = hexMesh;
            }

            ReleaseLists();
        }

        private void ReleaseLists()
        {
            if (vertices != null)
            {
                ListPool<Vector3>.Add(vertices);
                ListPool<int>.Add(triangles);
                ListPool<Color>.Add(colors);
                ListPool<Vector2>.Add(uvs);
                ListPool<Vector2>.Add(uv2s);
                vertices = null;
                triangles = null;
                colors = null;
                uvs = null;
                uv2s = null;
            }
        }

        #region Triangles
        /// <summary>
        /// Corners are perturbed by the noise; give them clockwise as seen from above.
        /// </summary>
        public void AddTriangle(Vector3 v1, Vector3 v2, Vector3 v3)
        {
            AddTriangleUnperturbed(HexMetrics.Perturb(v1), HexMetrics.Perturb(v2), HexMetrics.Perturb(v3));
        }

        /// <summary>
        /// For corners that are already perturbed or must stay exactly in place.
        /// </summary>
        public void AddTriangleUnperturbed(Vector3 v1, Vector3 v2, Vector3 v3)
        {
            int vertexIndex = vertices.Count;
            vertices.Add(v1);
            vertices.Add(v2);
            vertices.Add(v3);
            triangles.Add(vertexIndex);
            triangles.Add(vertexIndex + 1);
            triangles.Add(vertexIndex + 2);
        }

        public void AddTriangleColor(Color color)
        {
            colors.Add(color);
            colors.Add(color);
            colors.Add(color);
        }

        public void AddTriangleColor(Color c1, Color c2, Color c3)
        {
            colors.Add(c1);
            colors.Add(c2);
            colors.Add(c3);
        }

        public void AddTriangleUV(Vector2 uv1, Vector2 uv2, Vector2 uv3)
        {
            uvs.Add(uv1);
            uvs.Add(uv2);
            uvs.Add(uv3);
        }

        /// <summary>
        /// Second uv set, e.g. the flow of an estuary.
        /// </summary>
        public void AddTriangleUV2(Vector2 uv1, Vector2 uv2, Vector2 uv3)
        {
            uv2s.Add(uv1);
            uv2s.Add(uv2);
            uv2s.Add(uv3);
        }
        #endregion

        #region Quads
        /// <summary>
        /// v1 and v2 are the near edge, v3 and v4 the far edge, both in the same order; the quad is
        /// split into (v1, v3, v2) and (v2, v3, v4).
        /// </summary>
        public void AddQuad(Vector3 v1, Vector3 v2, Vector3 v3, Vector3 v4)
        {
            AddQuadUnperturbed(HexMetrics.Perturb(v1), HexMetrics.Perturb(v2), HexMetrics.Perturb(v3), HexMetrics.Perturb(v4));
        }

        public void AddQuadUnperturbed(Vector3 v1, Vector3 v2, Vector3 v3, Vector3 v4)
        {
            int vertexIndex = vertices.Count;
            vertices.Add(v1);
            vertices.Add(v2);
            vertices.Add(v3);
            vertices.Add(v4);
            triangles.Add(vertexIndex);
            triangles.Add(vertexIndex + 2);
            triangles.Add(vertexIndex + 1);
            triangles.Add(vertexIndex + 1);
            triangles.Add(vertexIndex + 2);
            triangles.Add(vertexIndex + 3);
        }

        public void AddQuadColor(Color color)
        {
            colors.Add(color);
            colors.Add(color);
            colors.Add(color);
            colors.Add(color);
        }

        /// <summary>
        /// c1 for the near edge, c2 for the far edge.
        /// </summary>
        public void AddQuadColor(Color c1, Color c2)
        {
            colors.Add(c1);
            colors.Add(c1);
            colors.Add(c2);
            colors.Add(c2);
        }

        public void AddQuadColor(Color c1, Color c2, Color c3, Color c4)
        {
            colors.Add(c1);
            colors.Add(c2);
            colors.Add(c3);
            colors.Add(c4);
        }

        public void AddQuadUV(Vector2 uv1, Vector2 uv2, Vector2 uv3, Vector2 uv4)
        {
            uvs.Add(uv1);
            uvs.Add(uv2);
            uvs.Add(uv3);
            uvs.Add(uv4);
        }

        public void AddQuadUV2(Vector2 uv1, Vector2 uv2, Vector2 uv3, Vector2 uv4)
        {
            uv2s.Add(uv1);
            uv2s.Add(uv2);
            uv2s.Add(uv3);
            uv2s.Add(uv4);
        }

        /// <summary>
        /// u runs across the quad (near and far edge alike), v from the near to the far edge.
        /// </summary>
        public void AddQuadUV(float uMin, float uMax, float vMin, float vMax)
        {
            uvs.Add(new Vector2(uMin, vMin));
            uvs.Add(new Vector2(uMax, vMin));
            uvs.Add(new Vector2(uMin, vMax));
            uvs.Add(new Vector2(uMax, vMax));
        }
        #endregion
    }
}
