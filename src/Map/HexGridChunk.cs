/*
 * Builds the meshes for one chunk of up to sixteen hex cells, with land terrain, river surfaces,
 * open water, shore strips and estuaries each written into its own HexMesh. Cells are attached
 * with AddCell. Refresh only re-enables the component, so the chunk is cleared and rebuilt once in
 * the next LateUpdate no matter how many times Refresh was called. Triangulate walks every cell
 * and direction and draws the cell's inner sector, the band toward the neighbour and the corner
 * shared with two neighbours, choosing the shape from the edge type (slope, cliff, flat), rivers
 * and water. Feature flags copied from the HexGrid in Awake switch parts of this geometry off.
 */
using System.Collections.Generic;
using DG.Tweening;
using Mirror;
using TerraScape.Configs;
using TerraScape.Utilities;
using UnityEngine;

namespace TerraScape.Map
{
    /// <summary>
    /// Sits on a chunk object that owns the cell transforms and a child Canvas for their
    /// highlights. All five HexMesh fields must be assigned, because every rebuild clears and
    /// applies each of them.
    /// </summary>
    public class HexGridChunk : GizmoUtility
    {
        /// <summary>
        /// Receives the land surface: inner sectors, edge bands and corner fills, with per-vertex
        /// cell colours. River beds are carved into it by lowering e.v3 of an edge to the stream
        /// bed.
        /// </summary>
        public HexMesh terrain;
        /// <summary>
        /// Receives river surface quads and triangles with UVs, placed at RiverSurfaceY above the
        /// lowered bed in terrain.
        /// </summary>
        public HexMesh rivers;
        /// <summary>
        /// Receives the open water surface at WaterSurfaceY, coloured green for cells blocked by
        /// HexCellFeature.Water and blue for any other cell.
        /// </summary>
        public HexMesh water;
        /// <summary>
        /// Receives the shore strips of underwater cells that face a dry real neighbour; these
        /// carry UVs and no colours.
        /// </summary>
        public HexMesh waterShore;
        /// <summary>
        /// Receives the estuary quad drawn where an incoming river reaches an underwater cell from
        /// a neighbour above water.
        /// </summary>
        public HexMesh estuaries;
        /// <summary>
        /// Holds sixteen slots addressed by the index passed to AddCell. Slots that are never
        /// filled stay null and are skipped during triangulation.
        /// </summary>
        HexCell[] cells;
        /// <summary>
        /// Stays at -1 until it is set. AddCell passes it to each cell's SetData, so it must be
        /// assigned before any cells are added.
        /// </summary>
        public int chunkNumber = -1;
        /// <summary>
        /// Looked up by name in Awake and used only to read the generate flags.
        /// </summary>
        HexGrid hexGrid;
        /// <summary>
        /// Found among the children in Awake. AddCell parents highlights under it, and ShowUI
        /// toggles it.
        /// </summary>
        Canvas gridCanvas;
        /// <summary>
        /// Horizontal UV offset that TriangulateWaterShore_old raises by one for each shore segment
        /// it builds. Triangulate never resets it, so it keeps counting across calls and rebuilds.
        /// </summary>
        int uOffset;
        /// <summary>
        /// Each flag defaults to true and is overwritten from the HexGrid in Awake. The
        /// triangulation code reads only these copies, so changing a flag on the HexGrid later does
        /// not reach a chunk that has already woken.
        /// </summary>
        private bool generateConnections = true;
        private bool generateCliffs = true;
        private bool generateTerraces = true;
        private bool generateFlats = true;
        private bool generateSlopes = true;
        private bool generateCorners = true;
        private bool generateWater = true;
        private bool generateShores = true;
        private bool generateEstuaries = true;
        private bool generateRivers = true;

        /// <summary>
        /// The Canvas lookup must come before ShowUI, because ShowUI dereferences gridCanvas. Awake
        /// also needs an active GameObject named "Hex Grid" that carries a HexGrid; otherwise
        /// GameObject.Find returns null and the GetComponent call throws.
        /// </summary>
        private void Awake()
        {
            gridCanvas = GetComponentInChildren<Canvas>();
            // Sixteen slots, so AddCell only accepts indices 0 to 15; any other index throws
            // IndexOutOfRangeException.
            cells = new HexCell[16];
            ShowUI(true);
            
            // The flag copies below are taken once, here, before any triangulation can run.
            hexGrid = GameObject.Find("Hex Grid").GetComponent<HexGrid>();
            generateConnections = hexGrid.generateConnections;
            generateCliffs = hexGrid.generateCliffs;
            generateTerraces = hexGrid.generateTerraces;
            generateFlats = hexGrid.generateFlats;
            generateSlopes = hexGrid.generateSlopes;
            generateCorners = hexGrid.generateCorners;
            generateWater = hexGrid.generateWater;
            generateShores = hexGrid.generateShores;
            generateEstuaries = hexGrid.generateEstuaries;
            generateRivers = hexGrid.generateRivers;
        }

        /// <summary>
        /// Stores the cell in its slot, passes the slot index, this chunk's number and this chunk
        /// back to it through SetData, and parents it to the chunk. Passing false to SetParent
        /// keeps the cell's local transform values, so they are read relative to the chunk. Using
        /// an occupied index replaces the stored reference and leaves the earlier cell untouched.
        /// </summary>
        public void AddCell(int index, HexCell cell)
        {
            cells[index] = cell;
            cell.SetData(index, chunkNumber, this);
            cell.transform.SetParent(transform, false);
            // A highlight, when the cell has one, moves under the chunk Canvas. It is then drawn
            // with the chunk UI and hidden along with it by ShowUI(false).
            if (cell.highlight != null)
            {
                cell.highlight.transform.SetParent(gridCanvas.transform, false);
            }
            
        }

        /// <summary>
        /// Toggles the whole Canvas object, and with it every highlight that AddCell parented to
        /// it.
        /// </summary>
        public void ShowUI(bool visible) => gridCanvas.gameObject.SetActive(visible);


        /// <summary>
        /// Only marks the chunk dirty: enabling the component lets Unity call LateUpdate. Several
        /// Refresh calls in one frame therefore produce a single rebuild.
        /// </summary>
        public void Refresh() => enabled = true;

        /// <summary>
        /// Runs after every Update of the frame, so all cell changes made during the frame are in
        /// place before the meshes are rebuilt. Disabling afterwards stops further rebuilds until
        /// the next Refresh.
        /// </summary>
        private void LateUpdate()
        {
            Triangulate();
            enabled = false;
        }

        /// <summary>
        /// Does a full rebuild. Every mesh is cleared first so nothing from the previous build
        /// survives, all cells then append to the meshes, and Apply is called once per mesh only
        /// after every cell has added its geometry.
        /// </summary>
        private void Triangulate()
        {
            terrain.Clear();
            rivers.Clear();
            water.Clear();
            waterShore.Clear();
            estuaries.Clear();
            
            // Null slots are passed through as well; Triangulate(HexCell) ignores them.
            for (var i = 0; i < cells.Length; i++)
            {
                Triangulate(cells[i]);
            }
            
            terrain.Apply();
            rivers.Apply();
            water.Apply();
            waterShore.Apply();
            estuaries.Apply();
        }

        /// <summary>
        /// Handles one cell. For a ghost cell it first looks for the patterns of real and ghost
        /// neighbours that call for a partial hexagon fan, then it triangulates each direction
        /// through Triangulate(direction, cell). Ghost cells add no ordinary inner triangle there,
        /// so these fans are the only inner land they show.
        /// </summary>
        private void Triangulate(HexCell cell)
        {
            if (cell != null)
            {
                // Declared outside the loop, so once any direction matches a pattern the flag
                // stays true for the remaining directions of this cell.
                var allOuterNeighborsAreGhosts = false;

                // i += 1 walks the enum values from NE through NW in order. Next, Previous, Next2
                // and Previous2 give the directions one and two steps around from i.
                for (var i = HexDirection.NE; i <= HexDirection.NW; i += 1)
                {
                    // The test sits inside the loop, so the neighbour pattern is checked against
                    // each direction i in turn.
                    if (cell.IsGhostCell)
                    {
                        var center = cell.Position;
                        
                        var neighbor1 = cell.GetNeighbor(i);
                        var neighbor2 = cell.GetNeighbor(i.Next());
                        var neighbor3 = cell.GetNeighbor(i.Next2());
                        var neighbor4 = cell.GetNeighbor(i.Previous());
                        var neighbor5 = cell.GetNeighbor(i.Previous2());
                        
                        // The three solid edges cover sector i and the sectors on either side of
                        // it, all measured from the cell centre.
                        var solidFan1 = new EdgeVertices(center + HexMetrics.GetFirstSolidCorner(i), center + HexMetrics.GetSecondSolidCorner(i));
                        var solidFan2 = new EdgeVertices(center + HexMetrics.GetFirstSolidCorner(i.Next()), center + HexMetrics.GetSecondSolidCorner(i.Next()));
                        var solidFan3 = new EdgeVertices(center + HexMetrics.GetFirstSolidCorner(i.Previous()), center + HexMetrics.GetSecondSolidCorner(i.Previous()));
                        
                        // Half-cell pattern: neighbours i, i+1 and i-1 are real while i+2 and i-2
                        // are ghosts. Fans over the three sectors facing the real cells are drawn
                        // from the centre. For example, with i = NE the NE, E and NW neighbours
                        // are real and SE and W are ghosts, so the NW, NE and E sectors get
                        // filled.
                        if (neighbor1 != null && !neighbor1.IsGhostCell && neighbor2 != null && !neighbor2.IsGhostCell && neighbor4 != null && !neighbor4.IsGhostCell && neighbor3 != null && neighbor3.IsGhostCell && neighbor5 != null && neighbor5.IsGhostCell)
                        {
                            TriangulateEdgeFan(center, solidFan1, cell.VertexColor);
                            TriangulateEdgeFan(center, solidFan2, cell.VertexColor);
                            TriangulateEdgeFan(center, solidFan3, cell.VertexColor);
                            allOuterNeighborsAreGhosts = true;
                        }
                        else if (neighbor1 != null && !neighbor1.IsGhostCell && neighbor2 != null && !neighbor2.IsGhostCell && neighbor4 != null && neighbor4.IsGhostCell && neighbor3 != null && neighbor3.IsGhostCell)
                        {
                            // Third-cell pattern: i and i+1 are real, while i-1 and i+2 are
                            // ghosts; i-2 is not tested. Only two sectors are filled, fanned from
                            // the point halfway between the cell centre and the first solid corner
                            // of i.Next() instead of from the centre itself.
                            var solidFan1Center = cell.Position + HexMetrics.GetFirstSolidCorner(i.Next()) / 2f;
                            TriangulateEdgeFan(solidFan1Center, solidFan1, cell.VertexColor);
                            TriangulateEdgeFan(solidFan1Center, solidFan2, cell.VertexColor);
                            allOuterNeighborsAreGhosts = true;
                        }
                        
                    }
                    
                    // Written on every direction. When Triangulate(i, cell) reads
                    // IsHalfOrThirdCell for the shore test, it sees only the directions handled up
                    // to i.
                    cell.IsHalfOrThirdCell = allOuterNeighborsAreGhosts;
                    // A cell that shows a partial fan gets its current biome set back to
                    // OriginalBiome.
                    if(allOuterNeighborsAreGhosts) cell.CurrentBiome = cell.OriginalBiome;
                    
                    Triangulate(i, cell);
                }
            }
        }

        /// <summary>
        /// Builds one direction's sector of a cell: the inner part (a plain triangle, a castle fan
        /// or a river-carved variant), then the bridge and corner toward the neighbours, then the
        /// water, shore and estuary layers. e holds the five points v1 to v5 along the solid edge,
        /// and rivers lower only e.v3.
        /// </summary>
        private void Triangulate(HexDirection direction, HexCell cell)
        {
            var center = cell.Position;
            var e = new EdgeVertices(
                center + HexMetrics.GetFirstSolidCorner(direction),
                center + HexMetrics.GetSecondSolidCorner(direction)
                );

            // t1 and t2 are the same two solid corners that e is built from. They serve the single
            // plain triangle below.
            var t1 = center + HexMetrics.GetFirstSolidCorner(direction);
            var t2 = center + HexMetrics.GetSecondSolidCorner(direction);
            
            // With generateRivers off, river cells take the non-river path, so their sectors are
            // drawn without a bed.
            if (cell.HasRiver && generateRivers)
            {
                // A ghost cell with a river through this edge falls to TriangulateAdjacentToRiver,
                // so no bed and no surface are drawn for it.
                if (cell.HasRiverThroughEdge(direction) && !cell.IsGhostCell)
                {
                    // Lowering e.v3 to the stream bed carves the channel. This same e is passed on
                    // to TriangulateConnection, so the bridge starts from the lowered point too.
                    e.v3.y = cell.StreamBedY;
                    // A river that starts or ends in this cell gets a dead-end channel. Otherwise
                    // the river passes through, and the position of its other edge decides the
                    // channel shape.
                    if (cell.HasRiverBeginOrEnd)
                    {
                        TriangulateWithRiverBeginOrEnd(direction, cell, center, e);
                    }
                    else
                    {
                        TriangulateWithRiver(direction, cell, center, e);
                    }
                }
                else
                {
                    // Sectors of a river cell whose edge carries no river are still shaped around
                    // the river, because the fan centre moves away from the channel.
                    TriangulateAdjacentToRiver(direction, cell, center, e);
                }
            }
            else
            {
                // A castle cell gets a four-triangle fan across e's points instead of one
                // triangle. Ghost cells add no inner land on this path.
                if (cell.BlockerType == HexCellFeature.Castle && !cell.IsGhostCell)
                {
                    TriangulateEdgeFan(center, e, cell.VertexColor, false);
                }
                else if (!cell.IsGhostCell)
                {
                    // Default land sector: one triangle from the centre to the two solid corners,
                    // in the cell colour.
                    terrain.AddTriangle(center, t1, t2);
                    terrain.AddTriangleColor(cell.VertexColor);
                }
            }

            // Bridges are built only for NE, E and SE, so each edge shared by two cells is built
            // once. The cell across a SW, W or NW edge builds it from its own side.
            if (direction <= HexDirection.SE && generateConnections && cell.GetNeighbor(direction) != null)
            {
                TriangulateConnection(direction, cell, e);
            }

            // Water and shore both require an underwater cell, and each sits behind its own flag.
            if (cell.IsUnderwater && generateWater)
            {
                TriangulateWater(direction, cell, center);
            }

            if (cell.IsUnderwater && generateShores)
            {
                // A ghost cell gets shore strips only when it was marked as a half or third cell.
                // Ghost neighbours never receive a shore.
                if (!cell.IsGhostCell || (cell.IsGhostCell && cell.IsHalfOrThirdCell))
                {
                    var neighbor = cell.GetNeighbor(direction);
                    if (neighbor != null && !neighbor.IsUnderwater && !neighbor.IsGhostCell)
                    {
                        TriangulateWaterShore(direction, cell, center);
                    }
                }
            }

            // The estuary is drawn for an underwater real cell whose incoming river comes from a
            // neighbour that is not underwater. The result of GetNeighbor is used directly, so
            // that neighbour has to exist.
            if (generateEstuaries && !(cell.IsGhostCell) && cell.IsUnderwater && cell.HasIncomingRiver && !cell.GetNeighbor(cell.IncomingRiver).IsUnderwater)
            {
                TriangulateEstuary(cell, cell.IncomingRiver, center);
            }
        }

        /// <summary>
        /// Draws the water surface for one direction at WaterSurfaceY. Real cells go to
        /// TriangulateOpenWater. Ghost cells repeat the half-cell and third-cell neighbour patterns
        /// of Triangulate(HexCell) using water corners, so water on a ghost covers the same sectors
        /// as its partial land fan.
        /// </summary>
        void TriangulateWater(HexDirection direction, HexCell cell, Vector3 center)
        {
            // center is a Vector3 parameter, so setting y here changes only the local value and
            // leaves the cell alone.
            center.y = cell.WaterSurfaceY;

            var neighbor = cell.GetNeighbor(direction);
            var neighbor2 = cell.GetNeighbor(direction);
            var neighbor3 = cell.GetNeighbor(direction.Next());
            var neighbor4 = cell.GetNeighbor(direction.Next2());
            var neighbor5 = cell.GetNeighbor(direction.Previous());
            var neighbor6 = cell.GetNeighbor(direction.Previous2());
            
            if(!cell.IsGhostCell)
                TriangulateOpenWater(direction, cell, neighbor, center);
            else
            {
                // Half-cell pattern (direction, Next and Previous real; Next2 and Previous2
                // ghosts): three water triangles are drawn over the sectors facing the real
                // neighbours, all from the raised centre.
                if (neighbor2 != null && !neighbor2.IsGhostCell && neighbor3 != null && !neighbor3.IsGhostCell && neighbor5 != null && !neighbor5.IsGhostCell && neighbor4 != null && neighbor4.IsGhostCell && neighbor6 != null && neighbor6.IsGhostCell)
                {
                    var c1 = center + HexMetrics.GetFirstWaterCorner(direction);
                    var c2 = center + HexMetrics.GetSecondWaterCorner(direction);
                    var c11 = c1;
                    var c22 = c2;
                    c11.y = c22.y = cell.Position.y;
                    var c3 = center + HexMetrics.GetFirstWaterCorner(direction.Next());
                    var c4 = center + HexMetrics.GetSecondWaterCorner(direction.Next());
                    var c33 = c3;
                    var c44 = c4;
                    c33.y = c44.y = cell.Position.y;
                    var c5 = center + HexMetrics.GetFirstWaterCorner(direction.Previous());
                    var c6 = center + HexMetrics.GetSecondWaterCorner(direction.Previous());
                    var c55 = c5;
                    var c66 = c6;
                    c55.y = c66.y = cell.Position.y;
                    
                    water.AddTriangle(center, c1, c2);
                    water.AddTriangle(center, c3, c4);
                    water.AddTriangle(center, c5, c6);
                    // The colour marks the blocker: green for HexCellFeature.Water and blue
                    // otherwise. One colour call follows for each triangle added above.
                    if(cell.BlockerType == HexCellFeature.Water)
                    {
                        water.AddTriangleColor(Color.green);
                        water.AddTriangleColor(Color.green);
                        water.AddTriangleColor(Color.green);
                    }
                    else
                    {
                        water.AddTriangleColor(Color.blue);
                        water.AddTriangleColor(Color.blue);
                        water.AddTriangleColor(Color.blue);
                    }
                }
                else if (neighbor2 != null && !neighbor2.IsGhostCell && neighbor3 != null && !neighbor3.IsGhostCell && neighbor5 != null && neighbor5.IsGhostCell && neighbor4 != null && neighbor4.IsGhostCell)
                {
                    var c1 = center + HexMetrics.GetFirstWaterCorner(direction);
                    var c2 = center + HexMetrics.GetSecondWaterCorner(direction);
                    var c3 = center + HexMetrics.GetFirstWaterCorner(direction.Next());
                    var c4 = center + HexMetrics.GetSecondWaterCorner(direction.Next());
                    var c11 = c1;
                    var c22 = c2;
                    c11.y = c22.y = cell.Position.y;
                    var c33 = c3;
                    var c44 = c4;
                    c33.y = c44.y = cell.Position.y;
                    // In the third-cell pattern the fan point lies halfway from the cell centre
                    // toward the first water corner of Next, lifted to the water surface. This
                    // mirrors the land fan point used for the same pattern.
                    var c5 = cell.Position + HexMetrics.GetFirstWaterCorner(direction.Next()) / 2f;
                    c5.y = center.y;
                    water.AddTriangle(c5, c1, c2);
                    water.AddTriangle(c5, c3, c4);
                    if(cell.BlockerType == HexCellFeature.Water)
                    {
                        water.AddTriangleColor(Color.green);
                        water.AddTriangleColor(Color.green);
                    }
                    else
                    {
                        water.AddTriangleColor(Color.blue);
                        water.AddTriangleColor(Color.blue);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the band between this cell's solid edge e1 and the neighbour's facing edge, plus
        /// the corner shared with the next neighbour. e2 is e1 moved by the bridge vector, whose y
        /// is replaced by the height difference so that e2 lands on the neighbour's level. A river
        /// crossing this edge gets its surface here, and the band shape is chosen by edge type.
        /// </summary>
        void TriangulateConnection(HexDirection direction, HexCell cell, EdgeVertices e1)
        {
            var neighbor = cell.GetNeighbor(direction);
            var bridge = HexMetrics.GetBridge(direction);
            if (neighbor == null)
            {
                return;
            }
            // Example: a cell at y 2 and a neighbour at y 5 give bridge.y = 3, so e2 = e1 + bridge
            // sits three units higher, at the neighbour's height.
            bridge.y = neighbor.Position.y - cell.Position.y;
            var e2 = new EdgeVertices(e1.v1 + bridge, e1.v5 + bridge);
            
            if (cell.HasRiverThroughEdge(direction))
            {
                // The far end of the channel drops to the neighbour's stream bed, so the bed
                // slopes between the two cells.
                e2.v3.y = neighbor.StreamBedY;
                // At a cliff the river surface is split at the middle of the bridge. The near half
                // stays at this cell's RiverSurfaceY and the far half at the neighbour's, with a
                // step between them.
                if (cell.GetEdgeType(direction) == HexEdgeType.Cliff)
                {
                    // middle and middle2 start at the midway points and then get the heights of e1
                    // and e2 respectively. Only their v2 and v4 feed the river quads.
                    var middle = new EdgeVertices((e1.v1 + e2.v1) / 2f, (e1.v5 + e2.v5) / 2f);
                    var middle2 = middle;
                    middle.v1.y = e1.v1.y;
                    middle.v2.y = e1.v2.y;
                    middle.v3.y = e1.v3.y;
                    middle.v4.y = e1.v4.y;
                    middle.v5.y = e1.v5.y;
                    middle2.v1.y = e2.v1.y;
                    middle2.v2.y = e2.v2.y;
                    middle2.v3.y = e2.v3.y;
                    middle2.v4.y = e2.v4.y;
                    middle2.v5.y = e2.v5.y;
                    // reversed is true when the river flows into this cell from this direction,
                    // and it flips the UVs in TriangulateRiverQuad. With v = 0.8 the forward
                    // layout spans v 0.8 to 1.0.
                    TriangulateRiverQuad(e1.v2, e1.v4, middle.v2, middle.v4, cell.RiverSurfaceY, cell.RiverSurfaceY, .8f, cell.HasIncomingRiver && cell.IncomingRiver == direction);
                    TriangulateRiverQuad(middle2.v2, middle2.v4, e2.v2, e2.v4, neighbor.RiverSurfaceY, neighbor.RiverSurfaceY, .8f, cell.HasIncomingRiver && cell.IncomingRiver == direction);
                }
                else
                {
                    // A river crossing any other edge type gets one quad sloping from this cell's
                    // river surface to the neighbour's.
                    TriangulateRiverQuad(e1.v2, e1.v4, e2.v2, e2.v4, cell.RiverSurfaceY, neighbor.RiverSurfaceY, .8f, cell.HasIncomingRiver && cell.IncomingRiver == direction);
                }
            }

            // Skipped only when both cells are ghosts; a band between a ghost and a real cell is
            // still drawn.
            if (!(cell.IsGhostCell && cell.GetNeighbor(direction).IsGhostCell))
            {
                // Dispatch by edge type. Slope uses terraces, which draw nothing while
                // generateTerraces is off. Cliff and Flat are gated by their own flags. Any other
                // type gets one straight strip.
                if ((cell.GetEdgeType(direction) == HexEdgeType.Slope))
                {
                    TriangulateEdgeTerraces(e1, cell, e2, neighbor, cell.HasRiverThroughEdge(direction));
                }
                else if (cell.GetEdgeType(direction) == HexEdgeType.Cliff)
                {
                    if(generateCliffs)
                        TriangulateEdgeCliff(e1, cell, e2, neighbor, cell.HasRiverThroughEdge(direction));
                }
                else if (cell.GetEdgeType(direction) == HexEdgeType.Flat)
                {
                    if(generateFlats)
                        TriangulateEdgeFlat(e1, cell, e2, neighbor, cell.HasRiverThroughEdge(direction));
                }
                else
                {
                    TriangulateEdgeSlope(e1, cell, e2, neighbor, cell.HasRiverThroughEdge(direction));
                }
            }
            var nextNeighbor = cell.GetNeighbor(direction.Next());
            if (cell.GetNeighbor(direction) != null && nextNeighbor != null)
            {
                // The corner is skipped only when all three cells are ghosts.
                if (!(cell.IsGhostCell && cell.GetNeighbor(direction).IsGhostCell && nextNeighbor.IsGhostCell))
                {
                    // Corners are built only for NE and E. This limits which of the three cells
                    // sharing a hex corner builds it.
                    if (direction <= HexDirection.E && nextNeighbor != null)
                    {
                        // v5 is the third corner point: this cell's edge end pushed across the
                        // next bridge and set to the next neighbour's height.
                        var v5 = e1.v5 + HexMetrics.GetBridge(direction.Next());
                        v5.y = nextNeighbor.Position.y;
                    
                        // The lowest of the three cells is passed first as the bottom, and the
                        // other two follow in the same rotation so the triangle keeps its winding.
                        // Example: cell 2, neighbour 1, next 3. The cell is above the neighbour
                        // and 1 <= 3, so the neighbour's point leads, then the next neighbour,
                        // then the cell. Ties go to the cell, then to the neighbour.
                        if (cell.Elevation <= neighbor.Elevation)
                        {
                            if (cell.Elevation <= nextNeighbor.Elevation)
                            {
                                TriangulateCorner(e1.v5, cell, e2.v5, neighbor, v5, nextNeighbor);
                            }
                            else
                            {
                                TriangulateCorner(v5, nextNeighbor, e1.v5, cell, e2.v5, neighbor);
                            }
                        }
                        else if (neighbor.Elevation <= nextNeighbor.Elevation)
                        {
                            TriangulateCorner(e2.v5, neighbor, v5, nextNeighbor, e1.v5, cell);
                        }
                        else
                        {
                            TriangulateCorner(v5, nextNeighbor, e1.v5, cell, e2.v5, neighbor);
                        }
                    }
                }
            }
            
            
        }


        /// <summary>
        /// Straight single-section strip between two edges. With a river, the inner points take the
        /// water colour.
        /// </summary>
        void TriangulateEdgeSlope(EdgeVertices begin, HexCell beginCell, EdgeVertices end, HexCell endCell, bool withRiver = false)
        {
            if (withRiver)
            {
                TriangulateEdgeStripWithRiver(begin, beginCell.VertexColor, end, endCell.VertexColor);
            }
            else
            {
                TriangulateEdgeStrip(begin, beginCell.VertexColor, end, endCell.VertexColor);
            }
            
        }
        /// <summary>
        /// Splits a sloped edge into terrace steps by lerping both the edges and the colours step
        /// by step: begin to step 1, each step to the next up to terraceSteps - 1, then the last
        /// step to end. For example, if terraceSteps were 5, the strips would run begin→1, 1→2,
        /// 2→3, 3→4 and 4→end. While generateTerraces is false, no geometry is added for the band.
        /// </summary>
        void TriangulateEdgeTerraces(EdgeVertices begin, HexCell beginCell, EdgeVertices end, HexCell endCell, bool withRiver = false)
        {
            if (generateTerraces)
            {
                var e2 = EdgeVertices.TerraceLerp(begin, end, 1);
                var c2 = HexMetrics.TerraceLerp(beginCell.VertexColor, endCell.VertexColor, 1);
                
                if (withRiver)
                {
                    if (generateTerraces || !generateTerraces && beginCell.GetEdgeType(endCell) != HexEdgeType.Slope)
                    {
                        TriangulateEdgeStripWithRiver(begin, beginCell.VertexColor, e2, c2);
                        // The loop starts at 2 because the strip to step 1 was added just before
                        // it.
                        for (var i = 2; i < HexMetrics.terraceSteps; i++)
                        {
                            var e1 = e2;
                            var c1 = c2;
                            e2 = EdgeVertices.TerraceLerp(begin, end, i);
                            c2 = HexMetrics.TerraceLerp(beginCell.VertexColor, endCell.VertexColor, i);
                            TriangulateEdgeStripWithRiver(e1, c1, e2, c2);
                        }
                    }

                    // The final strip joins whichever step the loop ended on to the neighbour's
                    // edge, so the band always reaches end.
                    TriangulateEdgeStripWithRiver(e2, c2, end, endCell.VertexColor);
                }
                else
                {
                    TriangulateEdgeStrip(begin, beginCell.VertexColor, e2, c2);
                    if (generateTerraces || !generateTerraces && beginCell.GetEdgeType(endCell) != HexEdgeType.Slope)
                    {
                        for (var i = 2; i < HexMetrics.terraceSteps; i++)
                        {
                            var e1 = e2;
                            var c1 = c2;
                            e2 = EdgeVertices.TerraceLerp(begin, end, i);
                            c2 = HexMetrics.TerraceLerp(beginCell.VertexColor, endCell.VertexColor, i);
                            TriangulateEdgeStrip(e1, c1, e2, c2);
                        }
                    }

                    TriangulateEdgeStrip(e2, c2, end, endCell.VertexColor);
                }
            }
        }
        /// <summary>
        /// Uses the same step sequence as TriangulateEdgeTerraces, without river handling or a flag
        /// check. Inside the loop it lerps only the positions from begin to end.
        /// </summary>
        void TriangulateMountainTerraces(EdgeVertices begin, HexCell beginCell, EdgeVertices end, HexCell endCell)
        {
            var e2 = EdgeVertices.TerraceLerp(begin, end, 1);
            var c2 = HexMetrics.TerraceLerp(beginCell.VertexColor, endCell.VertexColor, 1);
            
            TriangulateEdgeStrip(begin, beginCell.VertexColor, e2, c2);
            for (var i = 2; i < HexMetrics.terraceSteps; i++)
            {
                var e1 = e2;
                var c1 = c2;
                e2 = EdgeVertices.TerraceLerp(begin, end, i);
                TriangulateEdgeStrip(e1, c1, e2, c2);
            }
            TriangulateEdgeStrip(e2, c2, end, endCell.VertexColor);
        }
        /// <summary>
        /// Draws a cliff band in up to three strips. Equal elevations are cut at 1/3 and 2/3 with
        /// ordinary lerps. Unequal ones use the EdgeVertices horizontal lerp helpers at 0.5 from
        /// each side. The middle strip is left out when the edge type between the cells is Cliff.
        /// </summary>
        void TriangulateEdgeCliff(EdgeVertices begin, HexCell beginCell, EdgeVertices end, HexCell endCell, bool withRiver = false)
        {
            // Example: elevations 1 and 4 give t = 0.5, so e uses HorizontalLerpA at 0.5 and e2_
            // uses HorizontalLerpB at 1 - 0.5 = 0.5.
            float t = beginCell.Elevation == endCell.Elevation ? 1f / 3f : .5f;
            EdgeVertices e;
            // c keeps begin's colour and c2_ keeps end's colour, so the colour changes abruptly
            // instead of blending across the band.
            Color c = beginCell.VertexColor;
            EdgeVertices e2_;
            Color c2_ = endCell.VertexColor;
            if (beginCell.Elevation == endCell.Elevation)
            {
                e = EdgeVertices.Lerp(begin, end, 1f / 3f);
                e2_ = EdgeVertices.Lerp(begin, end, 2f / 3f);
            }
            else
            {
                e = EdgeVertices.HorizontalLerpA(begin, end, t);
                e2_ = EdgeVertices.HorizontalLerpB(begin, end, 1f - t);
            }

            if (withRiver)
            {
                TriangulateEdgeStripWithRiver(begin, beginCell.VertexColor, e, c);
                if (beginCell.GetEdgeType(endCell) != HexEdgeType.Cliff)
                {
                    TriangulateEdgeStripWithRiver(e, c, e2_, c2_);
                }
                TriangulateEdgeStripWithRiver(e2_, c2_, end, endCell.VertexColor);
            }
            else
            {
                TriangulateEdgeStrip(begin, beginCell.VertexColor, e, c);
                if (beginCell.GetEdgeType(endCell) != HexEdgeType.Cliff)
                {
                    TriangulateEdgeStrip(e, c, e2_, c2_);
                }
                TriangulateEdgeStrip(e2_, c2_, end, endCell.VertexColor);
            }
        }
        
        /// <summary>
        /// Cuts flat edges at 1/3 and 2/3, with colours lerped at the same fractions, giving three
        /// strips. These are the same fractions TriangulateCornerSubdivided uses on corner sides.
        /// </summary>
        void TriangulateEdgeFlat(EdgeVertices begin, HexCell beginCell, EdgeVertices end, HexCell endCell, bool withRiver = false)
        {
            var e = EdgeVertices.Lerp(begin, end, 1f / 3f);
            var e2 = EdgeVertices.Lerp(begin, end, 2f / 3f);
            var c = Color.Lerp(beginCell.VertexColor, endCell.VertexColor, 1f / 3f);
            var c2 = Color.Lerp(beginCell.VertexColor, endCell.VertexColor, 2f / 3f);

            if (withRiver)
            {
                TriangulateEdgeStripWithRiver(begin, beginCell.VertexColor, e, c2);
                TriangulateEdgeStripWithRiver(e, c, e2, c2);
                TriangulateEdgeStripWithRiver(e2, c2, end, endCell.VertexColor);
            }
            else
            {
                TriangulateEdgeStrip(begin, beginCell.VertexColor, e, c);
                TriangulateEdgeStrip(e, c, e2, c2);
                TriangulateEdgeStrip(e2, c2, end, endCell.VertexColor);
            }
        }
        /// <summary>
        /// Chooses the corner fill from the three edge types, expecting bottom to be the lowest
        /// cell (see TriangulateConnection). With terraces on, a slope on the bottom-left side is
        /// handled first, then bottom-right, then left-right. With terraces off, three slopes make
        /// one triangle, two slopes make a fan over the thirds of left-right, and a slope next to a
        /// cliff uses the cliff corner. Two flat sides give the subdivided corner. Combinations
        /// that match none of these add no geometry.
        /// </summary>
        void TriangulateCorner(Vector3 bottom, HexCell bottomCell, Vector3 left, HexCell leftCell, Vector3 right, HexCell rightCell)
        {
            var leftEdgeType = bottomCell.GetEdgeType(leftCell);
            var rightEdgeType = bottomCell.GetEdgeType(rightCell);
            var leftRightEdgeType = leftCell.GetEdgeType(rightCell);
            
            if (leftEdgeType == HexEdgeType.Slope && generateTerraces)
            {
                if (rightEdgeType == HexEdgeType.Slope)
                {
                    // Both sides from bottom are slopes, so terraces fan out from bottom toward
                    // left and right.
                    TriangulateCornerTerraces(bottom, bottomCell, left, leftCell, right, rightCell);
                }
                else if (rightEdgeType == HexEdgeType.Flat)
                {
                    // With a flat right side, the arguments are rotated so left leads as begin.
                    TriangulateCornerTerraces(left, leftCell, right, rightCell, bottom, bottomCell);
                }
                else
                {
                    // With a cliff on the right, the terraced left side ends at a boundary point
                    // on the cliff.
                    TriangulateCornerTerracesCliff_Right(bottom, bottomCell, left, leftCell, right, rightCell);
                }
                
            }
            else if (rightEdgeType == HexEdgeType.Slope && generateTerraces)
            {
                if (leftEdgeType == HexEdgeType.Flat)
                {
                    // Right slope with a flat left side: rotated so right leads.
                    TriangulateCornerTerraces(right, rightCell, bottom, bottomCell, left, leftCell);
                }
                else
                {
                    // Right slope with a cliff on the left: the arguments are swapped so the
                    // terraced side is passed second.
                    TriangulateCornerCliffTerraces_Left(bottom, bottomCell, right, rightCell, left, leftCell);
                }
                
            }
            else if (leftCell.GetEdgeType(rightCell) == HexEdgeType.Slope && generateTerraces)
            {
                if (rightCell.GetEdgeType(bottomCell) == HexEdgeType.Slope || leftCell.GetEdgeType(bottomCell) == HexEdgeType.Slope)
                {
                    // This six-argument call resolves to the six-parameter overload of
                    // TriangulateCornerTerracesCliffSlope, because C# prefers a candidate that
                    // needs no default arguments.
                    TriangulateCornerTerracesCliffSlope(left, leftCell, right, rightCell, bottom, bottomCell);
                }
                else
                {
                    TriangulateCornerTerracesCliffCliff(left, leftCell, right, rightCell, bottom, bottomCell);
                }
            }
            else if (leftEdgeType == HexEdgeType.Slope)
            {
                if (rightEdgeType == HexEdgeType.Slope)
                {
                    // All three sides are slopes but terraces are off, so a single triangle covers
                    // the corner.
                    if (leftRightEdgeType == HexEdgeType.Slope)
                    {
                        terrain.AddTriangle(left, right, bottom);
                        terrain.AddTriangleColor(leftCell.VertexColor, rightCell.VertexColor, bottomCell.VertexColor);
                    }
                    else
                    {
                        // Left-right is not a slope, so that side is cut at 1/3 and 2/3 and three
                        // triangles fan from bottom.
                        terrain.AddTriangle(bottom, left, Vector3.Lerp(left, right, 1f / 3f));
                        terrain.AddTriangleColor(bottomCell.VertexColor, leftCell.VertexColor, Color.Lerp(leftCell.VertexColor, rightCell.VertexColor, 1f / 3f));
                        terrain.AddTriangle(bottom, Vector3.Lerp(left, right, 1f / 3f), Vector3.Lerp(left, right, 2f / 3f));
                        terrain.AddTriangleColor(bottomCell.VertexColor, Color.Lerp(leftCell.VertexColor, rightCell.VertexColor, 1f / 3f), Color.Lerp(leftCell.VertexColor, rightCell.VertexColor, 2f / 3f));
                        terrain.AddTriangle(bottom, Vector3.Lerp(left, right, 2f / 3f), right);
                        terrain.AddTriangleColor(bottomCell.VertexColor, Color.Lerp(leftCell.VertexColor, rightCell.VertexColor, 2f / 3f), rightCell.VertexColor);
                    }
                }
                else
                {
                    if(generateCliffs)
                        TriangulateCornerCliff(left, leftCell, right, rightCell, bottom, bottomCell);
                }
            }
            else if (leftEdgeType == HexEdgeType.Flat && rightEdgeType == HexEdgeType.Flat)
            {
                TriangulateCornerSubdivided(bottom, bottomCell, left, leftCell, right, rightCell);
            }
        }
        
        /// <summary>
        /// Builds a corner with at least one cliff as nine triangles around a centre point. Each
        /// side gets two points: at 1/3 and 2/3 when both ends share an elevation, otherwise both
        /// at the midpoint with y snapped to each end's height, which forms a vertical step.
        /// Example: begin and left at elevation 1, right at 3. v1 and v3 sit at 1/3 and 2/3 toward
        /// left, while v2 and v4 share the begin-right midpoint at begin's and right's heights.
        /// </summary>
        void TriangulateCornerCliff(Vector3 begin, HexCell beginCell, Vector3 left, HexCell leftCell, Vector3 right, HexCell rightCell) {
            
            Vector3 v1 = Vector3.Lerp(begin, left, beginCell.Elevation == leftCell.Elevation ? 1f / 3f : .5f);
            if (beginCell.Elevation != leftCell.Elevation)
                v1.y = begin.y;
            Color c1 = beginCell.VertexColor;

            Vector3 v2 = Vector3.Lerp(begin, right, beginCell.Elevation == rightCell.Elevation ? 1f / 3f : .5f);
            if (beginCell.Elevation != rightCell.Elevation)
                v2.y = begin.y;
            Color c2 = beginCell.VertexColor;

            Vector3 v3 = Vector3.Lerp(begin, left, beginCell.Elevation == leftCell.Elevation ? 2f / 3f : .5f);
            if (beginCell.Elevation != leftCell.Elevation)
                v3.y = left.y;
            Color c3 = leftCell.VertexColor;

            Vector3 v4 = Vector3.Lerp(begin, right, beginCell.Elevation == rightCell.Elevation ? 2f / 3f : .5f);
            if (beginCell.Elevation != rightCell.Elevation)
                v4.y = right.y;
            Color c4 = rightCell.VertexColor;

            Vector3 v5 = Vector3.Lerp(left, right, leftCell.Elevation == rightCell.Elevation ? 1f / 3f : .5f);
            if (leftCell.Elevation != rightCell.Elevation)
                v5.y = left.y;
            Color c5 = leftCell.VertexColor;

            Vector3 v6 = Vector3.Lerp(left, right, leftCell.Elevation == rightCell.Elevation ? 2f / 3f : .5f);
            if (leftCell.Elevation != rightCell.Elevation)
                v6.y = right.y;
            Color c6 = rightCell.VertexColor;

            Vector3 center;
            Color c7;

            // The centre follows the equal-elevation pair when one exists. In the example above
            // begin equals left, so the centre is (v2 + v5) / 2 and its colour is halfway between
            // c2 and c5.
            if (leftCell.Elevation == rightCell.Elevation)
            {
                center = (v3 + v4) / 2f;
                c7 = Color.Lerp(c3, c4, .5f);
            }
            else if (rightCell.Elevation == beginCell.Elevation)
            {
                center = (v1 + v6) / 2f;
                c7 = Color.Lerp(c1, c6, .5f);
            }
            else if (beginCell.Elevation == leftCell.Elevation)
            {
                center = (v2 + v5) / 2f;
                c7 = Color.Lerp(c2, c5, .5f);
            }
            else
            {
                // When all three elevations differ, the centre is the average of the six points
                // and its colour the average of the six side colours. Its y is left's or right's
                // when begin is the highest cell, whichever of the two is in the middle, and
                // begin's height otherwise. Example: begin 5, left 3, right 1 gives left.y.
                var y = begin.y;
                if ((beginCell.Elevation > leftCell.Elevation && rightCell.Elevation < leftCell.Elevation))
                    y = left.y;
                if (beginCell.Elevation > rightCell.Elevation && leftCell.Elevation < rightCell.Elevation)
                    y = right.y;
                center = (v1 + v2 + v3 + v4 + v5 + v6) / 6f;
                center.y = y;
                c7 = (c1 + c2 + c3 + c4 + c5 + c6) / 6f;
            }
            
            //Top Center Triangle Strip
            terrain.AddTriangle(begin, v1, v2);
            // Two fans share the centre: each side's inner points connect to it, and the outer
            // triangles close against begin, left and right.
            terrain.AddTriangle(v2, v1, center);
            terrain.AddTriangle(v1, v3, center);
            terrain.AddTriangle(v4, v2, center);
            terrain.AddTriangle(v3, v5, center);
            terrain.AddTriangle(v6, v4, center);
            terrain.AddTriangle(left, v5, v3);
            terrain.AddTriangle(right, v4, v6);
            terrain.AddTriangle(v5, v6, center);
            

            //Top Center Color Strip
            terrain.AddTriangleColor(beginCell.VertexColor, c1, c2);
            // Colours follow the triangle calls above in the same order, one call per triangle,
            // with c7 at the centre.
            terrain.AddTriangleColor(c2, c1, c7);
            terrain.AddTriangleColor(c1, c3, c7);
            terrain.AddTriangleColor(c4, c2, c7);
            terrain.AddTriangleColor(c3, c5, c7);
            terrain.AddTriangleColor(c6, c4, c7);
            terrain.AddTriangleColor(leftCell.VertexColor, c5, c3);
            terrain.AddTriangleColor(rightCell.VertexColor, c4, c6);
            terrain.AddTriangleColor(c5, c6, c7);
        }
        
        /// <summary>
        /// Fills a corner whose two sides from begin are terraced. It adds a triangle to step 1,
        /// then quads between consecutive steps on both sides, then a closing band from the last
        /// step to the left-right side, with both edges of that band cut in thirds.
        /// </summary>
        void TriangulateCornerTerraces(Vector3 begin, HexCell beginCell, Vector3 left, HexCell leftCell, Vector3 right, HexCell rightCell) {
            var v3 = HexMetrics.TerraceLerp(begin, left, 1, false);
            var v4 = HexMetrics.TerraceLerp(begin, right, 1, false);
            Color c3 = HexMetrics.TerraceLerp(beginCell.VertexColor, leftCell.VertexColor, 1);
            Color c4 = HexMetrics.TerraceLerp(beginCell.VertexColor, rightCell.VertexColor, 1);
            
            terrain.AddTriangle(begin, v3, v4);
            terrain.AddTriangleColor(beginCell.VertexColor, c3, c4);

            // The loop stops before terraceSteps, so afterwards v3 and v4 hold the last inner
            // step. The closing band below connects them to left and right.
            for (var i = 2; i < HexMetrics.terraceSteps; i++)
            {
                var v1 = v3;
                var v2 = v4;
                var c1 = c3;
                var c2 = c4;
                v3 = HexMetrics.TerraceLerp(begin, left, i, false);
                v4 = HexMetrics.TerraceLerp(begin, right, i, false);
                c3 = HexMetrics.TerraceLerp(beginCell.VertexColor, leftCell.VertexColor, i);
                c4 = HexMetrics.TerraceLerp(beginCell.VertexColor, rightCell.VertexColor, i);
                terrain.AddQuad(v1, v2, v3, v4);
                terrain.AddQuadColor(c1, c2, c3, c4);
            }

            // v5 and v6 cut left-right at thirds, and v7 and v8 cut the last terrace line at
            // thirds.
            var v5 = Vector3.Lerp(left, right, 1f / 3f);
            var c5 = Color.Lerp(leftCell.VertexColor, rightCell.VertexColor, 1f / 3f);
            var v6 = Vector3.Lerp(left, right, 2f / 3f );
            var c6 = Color.Lerp(leftCell.VertexColor, rightCell.VertexColor, 2f / 3f);
            
            // v7 and v8 are lerped between points already run through Perturb, so they lie on the
            // straight line between the displaced step ends. Every vertex passed to the
            // AddQuadUnperturbed calls below has been through Perturb here.
            var v7 = Vector3.Lerp(HexMetrics.Perturb(v3), HexMetrics.Perturb(v4), 1f / 3f);
            var c7 = Color.Lerp(c3, c4, 1f / 3f);
            var v8 = Vector3.Lerp(HexMetrics.Perturb(v3), HexMetrics.Perturb(v4), 2f / 3f);
            var c8 = Color.Lerp(c3, c4, 2f / 3f);
            
            terrain.AddQuadUnperturbed(HexMetrics.Perturb(v3), v7, HexMetrics.Perturb(left), HexMetrics.Perturb(v5));
            terrain.AddQuadColor(c3, c7, leftCell.VertexColor, c5);

            terrain.AddQuadUnperturbed(v7, v8, HexMetrics.Perturb(v5), HexMetrics.Perturb(v6));
            terrain.AddQuadColor(c7, c8, c5, c6);

            terrain.AddQuadUnperturbed(v8, HexMetrics.Perturb(v4), HexMetrics.Perturb(v6), HexMetrics.Perturb(right));
            terrain.AddQuadColor(c8, c4, c6, rightCell.VertexColor);
        }

        /// <summary>
        /// Builds a corner where all three sides terrace, treating each cell in turn as the start.
        /// For index i the other two points are (i + 1) % 3 and (i + 2) % 3, so i = 2 pairs right
        /// with begin and left. Around each start it adds triangles out to step 1 and step 2 on
        /// both sides, then two triangles joining steps 2 and 3 to the centroid.
        /// </summary>
        void TriangulateMultiTerracesCorner(Vector3 begin, HexCell beginCell, Vector3 left, HexCell leftCell, Vector3 right, HexCell rightCell)
        {
            var points = new List<Vector3> { begin, left, right };
            var cells = new List<HexCell> { beginCell, leftCell, rightCell };
            for (var i = 0; i < points.Count; i++)
            {
                terrain.AddTriangle(
                    points[i],
                    HexMetrics.TerraceLerp(points[i], points[(i + 1) % 3], 1, false),
                    HexMetrics.TerraceLerp(points[i], points[(i + 2) % 3], 1, false)
                );
                terrain.AddTriangleColor(
                    cells[i].VertexColor,
                    HexMetrics.TerraceLerp(cells[i].VertexColor, cells[(i + 1) % 3].VertexColor, 1),
                    HexMetrics.TerraceLerp(cells[i].VertexColor, cells[(i + 2) % 3].VertexColor, 1)
                );
                terrain.AddTriangle(
                    HexMetrics.TerraceLerp(points[i], points[(i + 1) % 3], 1, false),
                    HexMetrics.TerraceLerp(points[i], points[(i + 1) % 3], 2, false),
                    HexMetrics.TerraceLerp(points[i], points[(i + 2) % 3], 1, false)
                );
                terrain.AddTriangleColor(
                    HexMetrics.TerraceLerp(cells[i].VertexColor, cells[(i + 1) % 3].VertexColor, 1),
                    HexMetrics.TerraceLerp(cells[i].VertexColor, cells[(i + 1) % 3].VertexColor, 2),
                    HexMetrics.TerraceLerp(cells[i].VertexColor, cells[(i + 2) % 3].VertexColor, 1)
                );
                terrain.AddTriangle(
                    HexMetrics.TerraceLerp(points[i], points[(i + 1) % 3], 2, false),
                    HexMetrics.TerraceLerp(points[i], points[(i + 2) % 3], 2, false),
                    HexMetrics.TerraceLerp(points[i], points[(i + 2) % 3], 1, false)
                );
                terrain.AddTriangleColor(
                    HexMetrics.TerraceLerp(cells[i].VertexColor, cells[(i + 1) % 3].VertexColor, 2),
                    HexMetrics.TerraceLerp(cells[i].VertexColor, cells[(i + 2) % 3].VertexColor, 2),
                    HexMetrics.TerraceLerp(cells[i].VertexColor, cells[(i + 2) % 3].VertexColor, 1)
                );
                
                // c and c2 are the centroid and the average colour of the three cells. They do not
                // depend on i.
                var c = (begin + left + right) / 3;
                var c2 = (beginCell.VertexColor + leftCell.VertexColor + rightCell.VertexColor) / 3;
                terrain.AddTriangle(
                    HexMetrics.TerraceLerp(points[i], points[(i + 1) % 3], 2, false),
                    HexMetrics.TerraceLerp(points[i], points[(i + 1) % 3], 3, false),
                    c);
                terrain.AddTriangleColor(
                    HexMetrics.TerraceLerp(cells[i].VertexColor, cells[(i + 1) % 3].VertexColor, 2),
                    HexMetrics.TerraceLerp(cells[i].VertexColor, cells[(i + 1) % 3].VertexColor, 3),
                    c2
                );
                terrain.AddTriangle(
                    HexMetrics.TerraceLerp(points[i], points[(i + 1) % 3], 2, false),
                    c,
                    HexMetrics.TerraceLerp(points[i], points[(i + 2) % 3], 2, false)
                );
                terrain.AddTriangleColor(
                    HexMetrics.TerraceLerp(cells[i].VertexColor, cells[(i + 1) % 3].VertexColor, 2),
                    c2,
                    HexMetrics.TerraceLerp(cells[i].VertexColor, cells[(i + 2) % 3].VertexColor, 2)
                );
            }
        }
        
        /// <summary>
        /// Handles a terraced bottom-left side with a cliff bottom-right. b is 1 over the elevation
        /// gap between right and begin, with begin first clamped to within two levels of right,
        /// then made positive. The boundary sits b of the way from begin to right. Example: begin
        /// 0, right 5 clamps begin to 3, so b = 1 / 2 = 0.5; begin 4, right 5 gives b = 1.
        /// </summary>
        void TriangulateCornerTerracesCliff_Right(Vector3 begin, HexCell beginCell, Vector3 left, HexCell leftCell, Vector3 right, HexCell rightCell)
        {
            float b = 1f / (rightCell.Elevation - Mathf.Clamp(beginCell.Elevation, rightCell.Elevation - 2, rightCell.Elevation + 2));
            if (b < 0)
            {
                b = -b;
            }
            Vector3 boundary = Vector3.Lerp(begin, right, b);
            Color boundaryColor = Color.Lerp(beginCell.VertexColor, rightCell.VertexColor, b);

            // The boundary is perturbed here because TriangulateBoundaryTriangle passes it to
            // AddTriangleUnperturbed as it receives it.
            boundary = HexMetrics.Perturb(boundary);

            TriangulateBoundaryTriangle(begin, beginCell, left, leftCell, boundary, boundaryColor, right, rightCell);
            
            // If left-right is also a slope, a second boundary triangle terraces from right toward
            // left with inverted winding. Otherwise a stepped fill is built at the middles of
            // begin-right and left-right: a triangle at left's height, a vertical quad rising to
            // right's height, and a final triangle at right.
            if (leftCell.GetEdgeType(rightCell) == HexEdgeType.Slope)
            {
                TriangulateBoundaryTriangle(right, rightCell, left, leftCell, boundary, boundaryColor, begin, beginCell, true);
            }
            else
            {
                var center = Vector3.Lerp(begin, right, .5f);
                var center2 = center;
                center.y = begin.y;
                center2.y = left.y;
                var center3 = Vector3.Lerp(left, right, .5f);
                center3.y = left.y;
                terrain.AddTriangle(left, center3, center2);
                // The point on begin-right takes the colour one third of the way from begin to
                // right.
                terrain.AddTriangleColor(leftCell.VertexColor, leftCell.VertexColor, Color.Lerp(beginCell.VertexColor, rightCell.VertexColor, 1f / 3f));
                var rightTop = center;
                var rightBottom = center3;
                rightTop.y = right.y;
                rightBottom.y = right.y;
                terrain.AddQuad(center3, center2, rightBottom, rightTop);
                terrain.AddQuadColor(leftCell.VertexColor, Color.Lerp(beginCell.VertexColor, rightCell.VertexColor, 1f / 3f), rightCell.VertexColor, rightCell.VertexColor);
                terrain.AddTriangle(rightTop, rightBottom, right);
                terrain.AddTriangleColor(rightCell.VertexColor);
            }
            
        }
        
        /// <summary>
        /// Called with bottom, right and left, so inside this method left is the terraced side and
        /// right is the cliff. b = 1 / |left - begin| in elevation. The boundary lies b * 0.5 along
        /// begin to right, while its colour uses b toward left. Example: begin 1, left 3 gives b =
        /// 0.5, the boundary a quarter of the way to right and the colour halfway to left.
        /// </summary>
        void TriangulateCornerCliffTerraces_Left(Vector3 begin, HexCell beginCell, Vector3 left, HexCell leftCell, Vector3 right, HexCell rightCell)
        {
            float b = 1f / (leftCell.Elevation - beginCell.Elevation);
            if (b < 0)
            {
                b = -b;
            }
            Vector3 boundary = Vector3.Lerp(begin, right, b * 0.5f);
            Color boundaryColor = Color.Lerp(beginCell.VertexColor, leftCell.VertexColor, b);

            boundary = HexMetrics.Perturb(boundary);

            // Passed as inverted because the sides are swapped, so the triangles wind the other
            // way.
            TriangulateBoundaryTriangle(begin, beginCell, left, leftCell, boundary, boundaryColor, right, rightCell, true);

            if (leftCell.GetEdgeType(rightCell) == HexEdgeType.Slope)
            {
                TriangulateBoundaryTriangle(right, rightCell, left, leftCell, boundary, boundaryColor, begin, beginCell);
            }
            else
            {
                var center = Vector3.Lerp(begin, right, .5f);
                var center2 = center;
                center.y = begin.y;
                center2.y = left.y;
                var center3 = Vector3.Lerp(left, right, .5f);
                center3.y = left.y;
                // Builds the same stepped fill as TriangulateCornerTerracesCliff_Right, with each
                // call's vertex order flipped to match the swapped sides.
                terrain.AddTriangle(center3, left, center2);
                terrain.AddTriangleColor(leftCell.VertexColor, leftCell.VertexColor, Color.Lerp(beginCell.VertexColor, rightCell.VertexColor, 1f / 3f));
                var rightTop = center;
                var rightBottom = center3;
                rightTop.y = right.y;
                rightBottom.y = right.y;
                terrain.AddQuad(center2, center3, rightTop, rightBottom);
                terrain.AddQuadColor(Color.Lerp(beginCell.VertexColor, rightCell.VertexColor, 1f / 3f), leftCell.VertexColor, rightCell.VertexColor, rightCell.VertexColor);
                terrain.AddTriangle(rightBottom, rightTop , right);
                terrain.AddTriangleColor(rightCell.VertexColor);
            }
        }
        
        /// <summary>
        /// Handles a corner where begin-left is a cliff. The boundary lies b along perturbed begin
        /// to perturbed left, with b = 1 / |left - begin|. Terraces fan from right toward begin
        /// into that boundary. Then either left terraces toward right or, when left-right is not a
        /// slope, a single triangle closes left, right and the boundary.
        /// </summary>
        void TriangulateCornerCliffTerraces(Vector3 begin, HexCell beginCell, Vector3 left, HexCell leftCell, Vector3 right, HexCell rightCell)
        {
            float b = 1f / (leftCell.Elevation - beginCell.Elevation);
            if (b < 0)
                b = -b;
            Vector3 boundary = Vector3.Lerp(HexMetrics.Perturb(begin), HexMetrics.Perturb(left), b);
            Color boundaryColor = Color.Lerp(beginCell.VertexColor, leftCell.VertexColor, b);
            
            TriangulateBoundaryTriangle(right, rightCell, begin, beginCell, boundary, boundaryColor, left, leftCell);
            
            if(leftCell.GetEdgeType(rightCell) == HexEdgeType.Slope)
            {
                TriangulateBoundaryTriangle(left, leftCell, right, rightCell, boundary ,boundaryColor, begin, beginCell);
            }
            else
            {
                terrain.AddTriangleUnperturbed(HexMetrics.Perturb(left), HexMetrics.Perturb(right), boundary);
                terrain.AddTriangleColor(leftCell.VertexColor, rightCell.VertexColor, boundaryColor);
            }
        }
        
        /// <summary>
        /// Works like TriangulateCornerTerracesCliff_Right, but the boundary is the begin-right
        /// midpoint at begin's height and the terraced side is drawn by
        /// TriangulateBoundaryTriangleOnRightCliff. b only sets the boundary colour; for example
        /// begin 1 and right 3 give the colour halfway between them.
        /// </summary>
        void TriangulateCornerTerracesCliff_DONE(Vector3 begin, HexCell beginCell, Vector3 left, HexCell leftCell, Vector3 right, HexCell rightCell) {
            float b = 1f / (rightCell.Elevation - beginCell.Elevation);
            if (b < 0)
            {
                b = -b;
            }
            var boundary = Vector3.Lerp(begin, right, .5f);
            boundary.y = begin.y;
            Color boundaryColor = Color.Lerp(beginCell.VertexColor, rightCell.VertexColor, b);

            TriangulateBoundaryTriangleOnRightCliff(begin, beginCell, left, leftCell, right, rightCell, boundary, boundaryColor);

            if (leftCell.GetEdgeType(rightCell) == HexEdgeType.Slope)
            {
                TriangulateBoundaryTriangle(left, leftCell, right, rightCell, boundary, boundaryColor, begin, beginCell);
            }
            else
            {
                var center = Vector3.Lerp(begin, right, .5f);
                var center2 = center;
                center.y = begin.y;
                center2.y = left.y;
                var center3 = Vector3.Lerp(left, right, .5f);
                center3.y = left.y;
                terrain.AddTriangle(left, center3, center2);
                terrain.AddTriangleColor(leftCell.VertexColor, leftCell.VertexColor, Color.Lerp(beginCell.VertexColor, rightCell.VertexColor, 1f / 3f));
                var rightTop = center;
                var rightBottom = center3;
                rightTop.y = right.y;
                rightBottom.y = right.y;
                terrain.AddQuad(center3, center2, rightBottom, rightTop);
                terrain.AddQuadColor(leftCell.VertexColor, Color.Lerp(beginCell.VertexColor, rightCell.VertexColor, 1f / 3f), rightCell.VertexColor, rightCell.VertexColor);
                terrain.AddTriangle(rightTop, rightBottom, right);
                terrain.AddTriangleColor(rightCell.VertexColor);
            }
        }

        /// <summary>
        /// Seven-parameter overload. The boundary is the begin-right midpoint at begin's height,
        /// and its colour is b = 1 / |right - begin| toward right. inverted picks the left-cliff
        /// helper and flips the winding of the two closing triangles, which span from the boundary,
        /// raised to left's and right's heights, to left and right.
        /// </summary>
        void TriangulateCornerTerracesCliffSlope(
            Vector3 begin, HexCell beginCell,
            Vector3 left, HexCell leftCell,
            Vector3 right, HexCell rightCell, bool inverted = false)
        {
            float b = 1f / (rightCell.Elevation - beginCell.Elevation);
            if (b < 0)
            {
                b = -b;
            }
            Vector3 boundary = Vector3.Lerp(begin, right, 0.5f);
            boundary.y = begin.y;
            Color boundaryColor = Color.Lerp(beginCell.VertexColor, rightCell.VertexColor, b);

            if (inverted)
            {
                TriangulateBoundaryTriangleOnLeftCliff(begin, beginCell, left, leftCell, right, rightCell, boundary, boundaryColor);
                
                var beginBoundary = boundary;
                var rightBoundary = boundary;
                beginBoundary.y = leftCell.Position.y;
                rightBoundary.y = rightCell.Position.y;
                terrain.AddTriangle(beginBoundary, rightBoundary, left);
                terrain.AddTriangleColor(Color.Lerp(beginCell.VertexColor, rightCell.VertexColor, .5f), rightCell.VertexColor, leftCell.VertexColor);
                terrain.AddTriangle(rightBoundary, right, left);
                terrain.AddTriangleColor(rightCell.VertexColor, rightCell.VertexColor, leftCell.VertexColor);
            }
            else
            {
                TriangulateBoundaryTriangleOnRightCliff(begin, beginCell, left, leftCell, right, rightCell, boundary, boundaryColor);
                var beginBoundary = boundary;
                var rightBoundary = boundary;
                beginBoundary.y = leftCell.Position.y;
                rightBoundary.y = rightCell.Position.y;
                terrain.AddTriangle(beginBoundary, left, rightBoundary);
                terrain.AddTriangleColor(Color.Lerp(beginCell.VertexColor, rightCell.VertexColor, .5f), leftCell.VertexColor, rightCell.VertexColor);
                terrain.AddTriangle(rightBoundary, left, right);
                terrain.AddTriangleColor(rightCell.VertexColor, leftCell.VertexColor, rightCell.VertexColor);
            }
            
        }
        
        /// <summary>
        /// Builds a corner where left-right terraces and both sides toward bot are cliffs. Two wall
        /// midpoints are taken, top-bot and mid-bot, each kept at its upper cell's height and
        /// duplicated at bot's height, plus cPairCenterMid between them at bot's height. Each
        /// terrace step along top to mid is paired with the same step along the line between the
        /// two upper midpoints to form a quad, and a triangle drops from that pair to
        /// cPairCenterMid.
        /// </summary>
        void TriangulateCornerTerracesCliffCliff(
            Vector3 top, HexCell topCell,
            Vector3 mid, HexCell midCell,
            Vector3 bot, HexCell botCell
            )
        {
            
            var cPairCenter = Vector3.Lerp(top, bot, .5f);
            var cPairCenter2 = Vector3.Lerp(mid, bot, .5f);
            
            var cPairCenterBot = cPairCenter;
            var cPairCenter2Bot = cPairCenter2;
            cPairCenter.y = top.y;
            cPairCenter2.y = mid.y;
            cPairCenterBot.y = bot.y;
            cPairCenter2Bot.y = bot.y;
            
            var cPairCenterMid = Vector3.Lerp(cPairCenter, cPairCenter2, .5f);
            cPairCenterMid.y = bot.y;
            
            // This loop starts at step 0 and also uses i + 1, so the steps run from 0 up to
            // terraceSteps.
            for(var i = 0; i < HexMetrics.terraceSteps; i += 1)
            {
                var r1 = HexMetrics.TerraceLerp(top, mid, i, false);
                var r2 = HexMetrics.TerraceLerp(top, mid, i + 1, false);
                var rPair1 = HexMetrics.TerraceLerp(cPairCenter, cPairCenter2, i, false);
                var rPair2 = HexMetrics.TerraceLerp(cPairCenter, cPairCenter2, i + 1, false);
                
                terrain.AddQuad(r1, rPair1, r2, rPair2);
                terrain.AddTriangle(rPair1, rPair2, cPairCenterMid);
                
                // Passes the colours of step i and step i + 1 along top to mid.
                terrain.AddQuadColor(HexMetrics.TerraceLerp(topCell.VertexColor, midCell.VertexColor, i), HexMetrics.TerraceLerp(topCell.VertexColor, midCell.VertexColor, i + 1));
                
                terrain.AddTriangleColor(
                    HexMetrics.TerraceLerp(topCell.VertexColor, midCell.VertexColor, i),
                    HexMetrics.TerraceLerp(topCell.VertexColor, midCell.VertexColor, i + 1),
                    botCell.VertexColor
                );
            }
            
            // Four triangles close the walls from the two upper midpoints down to bot's height and
            // to bot.
            terrain.AddTriangle(cPairCenter, cPairCenterMid, cPairCenterBot);
            terrain.AddTriangleColor(topCell.VertexColor, botCell.VertexColor, botCell.VertexColor);
            terrain.AddTriangle(cPairCenter2, cPairCenter2Bot, cPairCenterMid);
            terrain.AddTriangleColor(midCell.VertexColor, botCell.VertexColor, botCell.VertexColor);
            terrain.AddTriangle(cPairCenterBot, cPairCenterMid, bot);
            terrain.AddTriangleColor(botCell.VertexColor);
            terrain.AddTriangle(cPairCenter2Bot, bot, cPairCenterMid);
            terrain.AddTriangleColor(botCell.VertexColor);
        }

        /// <summary>
        /// Six-parameter overload, the one TriangulateCorner reaches. The higher of left and right
        /// becomes top. Terrace steps from top to mid are matched with points sliding down the
        /// vertical line at the top-bot midpoint, 0.2 of its height per step. inverted (left
        /// higher) swaps the ends of each quad so the winding holds.
        /// </summary>
        void TriangulateCornerTerracesCliffSlope(
            Vector3 left, HexCell leftCell,
            Vector3 right, HexCell rightCell,
            Vector3 bot, HexCell botCell)
        {
            var inverted = (leftCell.Elevation > rightCell.Elevation);

            Vector3 top, mid;
            HexCell topCell, midCell;

            if (inverted)
            {
                top = left;
                topCell = leftCell;
                mid = right;
                midCell = rightCell;
            }
            else
            {
                top = right;
                topCell = rightCell;
                mid = left;
                midCell = leftCell;
            }

            var cPairCenter = Vector3.Lerp(top, bot, .5f);
            var cPairCenterBot = cPairCenter;
            cPairCenter.y = top.y;
            cPairCenterBot.y = bot.y;
            var leftRightDistanceLerp = .2f;

            for(var i = 0; i < HexMetrics.terraceSteps; i++)
            {
                var r1 = HexMetrics.TerraceLerp(top, mid, inverted ? i : i + 1, false);
                // Example, not inverted, i = 0: r1 is step 1, rPair1 sits 0.2 down the line, r2 is
                // step 0 and rPair2 is at the top. The last pair reaches cPairCenterBot only when
                // terraceSteps × 0.2 equals 1.
                var rPair1 = Vector3.Lerp(cPairCenter, cPairCenterBot, inverted ? i * leftRightDistanceLerp : (i + 1) * leftRightDistanceLerp);
                var r2 = HexMetrics.TerraceLerp(top, mid, inverted ? i + 1 : i, false);
                var rPair2 = Vector3.Lerp(cPairCenter, cPairCenterBot, inverted ? (i + 1) * leftRightDistanceLerp : i * leftRightDistanceLerp);
                
                terrain.AddQuad(r1, rPair1, r2, rPair2);
                terrain.AddQuadColor(
                    HexMetrics.TerraceLerp(topCell.VertexColor, midCell.VertexColor, inverted ? i : i + 1),
                    Color.Lerp(topCell.VertexColor, botCell.VertexColor, inverted ? i * leftRightDistanceLerp : (i + 1) * leftRightDistanceLerp),
                    HexMetrics.TerraceLerp(topCell.VertexColor, midCell.VertexColor, inverted ? i + 1 : i),
                    Color.Lerp(topCell.VertexColor, botCell.VertexColor, inverted ? (i + 1) * leftRightDistanceLerp : i * leftRightDistanceLerp)
                );
            }
            // Closes the gap between mid, bot and the bottom of the vertical line, with the
            // argument order following inverted for the winding.
            terrain.AddTriangle(inverted ? mid : bot, inverted ? bot : mid, cPairCenterBot);
            terrain.AddTriangleColor(inverted ? midCell.VertexColor : botCell.VertexColor, inverted ? botCell.VertexColor : midCell.VertexColor, botCell.VertexColor);
        }
        
        /// <summary>
        /// Fills a corner between two flat sides. Each side is cut at 1/3 and 2/3: sub1 and sub2
        /// toward left, sub3 and sub4 toward right, sub5 and sub6 along left-right. Colours lerp at
        /// the same fractions, and the fill is a triangle at each cell plus two quads across the
        /// middle.
        /// </summary>
        void TriangulateCornerSubdivided(Vector3 begin, HexCell beginCell, Vector3 left, HexCell leftCell, Vector3 right, HexCell rightCell) {
            var sub1 = Vector3.Lerp(begin, left, 1f / 3f);
            var sub2 = Vector3.Lerp(begin, left, 2f / 3f);
            var sub3 = Vector3.Lerp(begin, right, 1f / 3f);
            var sub4 = Vector3.Lerp(begin, right, 2f / 3f);
            var sub5 = Vector3.Lerp(left, right, 1f / 3f);
            var sub6 = Vector3.Lerp(left, right, 2f / 3f);

            var beginColorSub1 = Color.Lerp(beginCell.VertexColor, leftCell.VertexColor, 1f / 3f);
            var beginColorSub2 = Color.Lerp(beginCell.VertexColor, leftCell.VertexColor, 2f / 3f);
            var beginColorSub3 = Color.Lerp(beginCell.VertexColor, rightCell.VertexColor, 1f / 3f);
            var beginColorSub4 = Color.Lerp(beginCell.VertexColor, rightCell.VertexColor, 2f / 3f);
            var leftRightColorSub5 = Color.Lerp(leftCell.VertexColor, rightCell.VertexColor, 1f / 3f);
            var leftRightColorSub6 = Color.Lerp(leftCell.VertexColor, rightCell.VertexColor, 2f / 3f);
            
            terrain.AddTriangle(begin, sub1, sub3);
            terrain.AddTriangleColor(beginCell.VertexColor, beginColorSub1, beginColorSub3);

            terrain.AddTriangle(left, sub5, sub2);
            terrain.AddTriangleColor(leftCell.VertexColor, leftRightColorSub5, beginColorSub2);

            terrain.AddTriangle(right, sub4, sub6);
            terrain.AddTriangleColor(rightCell.VertexColor, beginColorSub4, leftRightColorSub6);

            terrain.AddQuad(sub3, sub4, sub1, sub2);
            terrain.AddQuadColor(beginColorSub3, beginColorSub4, beginColorSub1, beginColorSub2);

            terrain.AddQuad(sub4, sub6, sub2, sub5);
            terrain.AddQuadColor(beginColorSub4, leftRightColorSub6, beginColorSub2, leftRightColorSub5);
        }

        /// <summary>
        /// Mirror of TriangulateCornerTerracesCliff_DONE, with the same midpoint boundary and
        /// colour. The terraced side is drawn by TriangulateBoundaryTriangleOnLeftCliff, and the
        /// stepped fill uses flipped vertex orders.
        /// </summary>
        void TriangulateCornerCliffTerraces_DONE(Vector3 begin, HexCell beginCell, Vector3 left, HexCell leftCell, Vector3 right, HexCell rightCell) {
            float b = 1f / (rightCell.Elevation - beginCell.Elevation);
            if (b < 0)
            {
                b = -b;
            }
            var boundary = Vector3.Lerp(begin, right, .5f);
            boundary.y = begin.y;
            Color boundaryColor = Color.Lerp(beginCell.VertexColor, rightCell.VertexColor, b);

            TriangulateBoundaryTriangleOnLeftCliff(begin, beginCell, left, leftCell, right, rightCell, boundary, boundaryColor);

            if (leftCell.GetEdgeType(rightCell) == HexEdgeType.Slope)
            {
                TriangulateBoundaryTriangle(left, leftCell, right, rightCell, boundary, boundaryColor, begin, beginCell);
            }
            else
            {
                var center = Vector3.Lerp(begin, right, .5f);
                var center2 = center;
                center.y = begin.y;
                center2.y = left.y;
                var center3 = Vector3.Lerp(left, right, .5f);
                center3.y = left.y;
                terrain.AddTriangle(center3, left, center2);
                terrain.AddTriangleColor(leftCell.VertexColor, leftCell.VertexColor, Color.Lerp(beginCell.VertexColor, rightCell.VertexColor, 1f / 3f));
                var rightTop = center;
                var rightBottom = center3;
                rightTop.y = right.y;
                rightBottom.y = right.y;
                terrain.AddQuad(center2, center3, rightTop, rightBottom);
                terrain.AddQuadColor(Color.Lerp(beginCell.VertexColor, rightCell.VertexColor, 1f / 3f), leftCell.VertexColor, rightCell.VertexColor, rightCell.VertexColor);
                terrain.AddTriangle(rightBottom, rightTop, right);
                terrain.AddTriangleColor(rightCell.VertexColor);
            }
        }
        
        /// <summary>
        /// Fans the terrace steps from begin toward left into a vertical line at the boundary's
        /// horizontal position, whose height follows each step. v2 keeps the boundary as passed in,
        /// while the working boundary starts at begin's height. Each step adds a triangle from step
        /// i-1 to step i to the boundary at step i's height. A closing pair at steps 4 and 5 joins
        /// left. inverted reverses each triangle's vertex order.
        /// </summary>
        void TriangulateBoundaryTriangle(
            Vector3 begin, HexCell beginCell,
            Vector3 left, HexCell leftCell,
            Vector3 boundary, Color boundaryColor,
            Vector3 right, HexCell rightCell,
            bool inverted = false) {

            var v2 = boundary;
            boundary.y = begin.y;

            if (!inverted)
            {
                terrain.AddTriangleUnperturbed(
                    HexMetrics.Perturb(begin),
                    HexMetrics.Perturb(HexMetrics.TerraceLerp(begin, left, 1, false)),
                    boundary
                );
                terrain.AddTriangleColor(beginCell.VertexColor, HexMetrics.TerraceLerp(beginCell.VertexColor, leftCell.VertexColor, 1), boundaryColor);
            }
            else
            {
                terrain.AddTriangleUnperturbed(
                    HexMetrics.Perturb(begin),
                    boundary,
                    HexMetrics.Perturb(HexMetrics.TerraceLerp(begin, left, 1, false))
                );
                terrain.AddTriangleColor(beginCell.VertexColor, boundaryColor, HexMetrics.TerraceLerp(beginCell.VertexColor, leftCell.VertexColor, 1));
            }

            var v3 = HexMetrics.Perturb(HexMetrics.TerraceLerp(begin, left, 1, false));
            var c3 = HexMetrics.TerraceLerp(beginCell.VertexColor, leftCell.VertexColor, 1);
            
            // Even steps add a filler triangle on the boundary line between the heights of steps
            // i-1 and i-2. Its third point is step i-2 when i is a multiple of 4, and v1 (step
            // i-1) otherwise. Example: i = 2 uses v1, and i = 4 uses step 2.
            for (var i = 2; i < HexMetrics.terraceSteps; i++)
            {
                var v1 = v3;
                var c1 = c3;
                // The boundary keeps its horizontal position and takes the height of unperturbed
                // step i.
                boundary.y = HexMetrics.TerraceLerp(begin, left, i, false).y;
                v3 = HexMetrics.Perturb(HexMetrics.TerraceLerp(begin, left, i, false));
                c3 = HexMetrics.TerraceLerp(beginCell.VertexColor, leftCell.VertexColor, i);

                if (i % 2 == 0)
                {
                    var boundaryTemp1 = v2;
                    var boundaryTemp2 = v2;
                    // The two filler points sit at v2's horizontal position with the heights of
                    // perturbed steps i-1 and i-2.
                    boundaryTemp1.y = HexMetrics.Perturb(HexMetrics.TerraceLerp(begin, left, i - 1, false)).y;
                    boundaryTemp2.y = HexMetrics.Perturb(HexMetrics.TerraceLerp(begin, left, i - 2, false)).y;
                    
                    if (!inverted)
                    {
                        terrain.AddTriangleUnperturbed(
                            boundaryTemp1,
                            boundaryTemp2,
                            (i % 4 == 0 ? HexMetrics.Perturb(HexMetrics.TerraceLerp(begin, left, i - 2, false)) : v1));
                        terrain.AddTriangleColor(
                            HexMetrics.TerraceLerp(boundaryColor, leftCell.VertexColor, i - 1),
                            HexMetrics.TerraceLerp(boundaryColor, leftCell.VertexColor, i - 2),
                            i % 4 == 0 ? HexMetrics.TerraceLerp(beginCell.VertexColor, leftCell.VertexColor, i - 2) : c1);
                    }
                    else
                    {
                        terrain.AddTriangleUnperturbed(
                            boundaryTemp2,
                            boundaryTemp1,
                            (i % 4 == 0 ? HexMetrics.Perturb(HexMetrics.TerraceLerp(begin, left, i - 2, false)) : v1));
                        terrain.AddTriangleColor(
                            HexMetrics.TerraceLerp(boundaryColor, leftCell.VertexColor, i - 2),
                            HexMetrics.TerraceLerp(boundaryColor, leftCell.VertexColor, i - 1),
                            i % 4 == 0 ? HexMetrics.TerraceLerp(beginCell.VertexColor, leftCell.VertexColor, i - 2) : c1);
                    }
                }

                if (!inverted)
                {
                    terrain.AddTriangleUnperturbed(v1, v3, boundary);
                    terrain.AddTriangleColor(c1, c3, HexMetrics.TerraceLerp(beginCell.VertexColor, leftCell.VertexColor, i));
                }
                else
                {
                    terrain.AddTriangleUnperturbed(v3, v1, boundary);
                    terrain.AddTriangleColor(c3, c1, HexMetrics.TerraceLerp(beginCell.VertexColor, leftCell.VertexColor, i));
                }
            }

            // The closing triangles use fixed steps 4 and 5 on the boundary line and step 4 on the
            // begin-left side. Their boundary colours lerp from begin's colour toward
            // boundaryColor.
            var fourthBoundary = boundary;
            fourthBoundary.y = HexMetrics.TerraceLerp(begin, left, 4, false).y;
            var fourthBoundaryColor = HexMetrics.TerraceLerp(beginCell.VertexColor, boundaryColor, 4);
            var fourthEdgePoint = boundary;
            fourthEdgePoint.y = HexMetrics.TerraceLerp(begin, left, 5, false).y;
            var fourthEdgeColor = HexMetrics.TerraceLerp(beginCell.VertexColor, boundaryColor, 5);

            if (!inverted)
            {
                terrain.AddTriangleUnperturbed(
                    HexMetrics.Perturb(left),
                    fourthEdgePoint,
                    fourthBoundary);
                terrain.AddTriangleColor(leftCell.VertexColor, fourthEdgeColor, fourthBoundaryColor);
                terrain.AddTriangleUnperturbed(
                    HexMetrics.Perturb(left),
                    fourthBoundary,
                    HexMetrics.Perturb(HexMetrics.TerraceLerp(begin, left, 4, false)));
                terrain.AddTriangleColor(leftCell.VertexColor, fourthBoundaryColor, HexMetrics.TerraceLerp(beginCell.VertexColor, leftCell.VertexColor, 4));
            }
            else
            {
                terrain.AddTriangleUnperturbed(
                    HexMetrics.Perturb(left),
                    fourthBoundary,
                    fourthEdgePoint);
                terrain.AddTriangleColor(leftCell.VertexColor, fourthBoundaryColor, fourthEdgeColor);
                terrain.AddTriangleUnperturbed(
                    HexMetrics.Perturb(left),
                    HexMetrics.Perturb(HexMetrics.TerraceLerp(begin, left, 4, false)),
                    fourthBoundary);
                terrain.AddTriangleColor(
                    leftCell.VertexColor,
                    HexMetrics.TerraceLerp(beginCell.VertexColor, leftCell.VertexColor, 4),
                    fourthBoundaryColor);
            }
        }

        /// <summary>
        /// Terraces from begin toward left into a column at cliffEdgeTop. v3 starts at the
        /// perturbed cliffEdgeTop and drops each step to the previous step's height, while v4 keeps
        /// its earlier height. Even steps add a column triangle, step 4 adds one more with v4
        /// raised to left's height, and every step adds the triangle from step i-1 to step i into
        /// the column. The last triangle joins the final step, left and v2.
        /// </summary>
        void TriangulateBoundaryTriangleOnRightCliff(
            Vector3 begin, HexCell beginCell,
            Vector3 left, HexCell leftCell,
            Vector3 right, HexCell rightCell,
            Vector3 cliffEdgeTop, Color cliffEdgeTopColor)
        {
            var v2 = HexMetrics.Perturb(cliffEdgeTop);
            // v2 is the column top at left's height, used only by the final triangle.
            v2.y = left.y;

            // Color.Lerp clamps t to [0, 1]. Example: begin elevation 3 and right 1 give t = 0.5.
            // Begin 1 and right 3 give -0.5, which clamps to 0, so boundaryColor equals begin's
            // colour.
            var boundaryColor = Color.Lerp(beginCell.VertexColor, rightCell.VertexColor, 1f / (beginCell.Elevation - rightCell.Elevation));
            var v3 = HexMetrics.Perturb(cliffEdgeTop);
            
            terrain.AddTriangleUnperturbed(
                HexMetrics.Perturb(begin), 
                HexMetrics.Perturb(HexMetrics.TerraceLerp(begin, left, 1, false)),
                HexMetrics.Perturb(cliffEdgeTop)
            );
            terrain.AddTriangleColor(beginCell.VertexColor, HexMetrics.TerraceLerp(beginCell.VertexColor, leftCell.VertexColor, 1), cliffEdgeTopColor);

            var v5 = HexMetrics.Perturb(HexMetrics.TerraceLerp(begin, left, 1, false));
            var c5 = HexMetrics.TerraceLerp(beginCell.VertexColor, leftCell.VertexColor, 1);
            for (var i = 2; i < HexMetrics.terraceSteps; i++)
            {
                var v1 = v5;
                var c1 = c5;
                var v4 = v3;
                
                v5 = HexMetrics.Perturb(HexMetrics.TerraceLerp(begin, left, i, false));
                c5 = HexMetrics.TerraceLerp(beginCell.VertexColor, leftCell.VertexColor, i);
                
                // Moves the column point to the previous step's height before the triangles below
                // use it.
                v3.y = v1.y;

                if (i % 2 == 0)
                {
                    terrain.AddTriangleUnperturbed(
                        v3,
                        v4,
                        v1
                    );
                    // At i = 2 the divisor i - 2 is 0, so 1f / 0 is positive infinity, which
                    // Color.Lerp clamps to 1, giving boundaryColor. At i = 4 the two weights are
                    // 1/3 and 1/2.
                    terrain.AddTriangleColor(Color.Lerp(cliffEdgeTopColor, boundaryColor, 1f / (i - 1)), Color.Lerp(cliffEdgeTopColor, boundaryColor, 1f / (i - 2)), c1);
                }
                
                // Only step 4 adds this extra triangle, with v4 lifted to left's height.
                if (i == 4)
                {
                    v4.y = left.y;
                    terrain.AddTriangleUnperturbed(
                        v4,
                        v3,
                        v5
                    );
                    terrain.AddTriangleColor(Color.Lerp(cliffEdgeTopColor, boundaryColor, 1f / (i - 1)), Color.Lerp(cliffEdgeTopColor, boundaryColor, 1f / (i - 2)), leftCell.VertexColor);
                }
                
                terrain.AddTriangleUnperturbed(
                    v1,
                    v5,
                    v3
                );
                terrain.AddTriangleColor(c1, c5, cliffEdgeTopColor);
                
            }

            terrain.AddTriangleUnperturbed(
                v5,
                HexMetrics.Perturb(left),
                v2
            );
            terrain.AddTriangleColor(c5, leftCell.VertexColor, boundaryColor);
        }
        
        /// <summary>
        /// Mirror of TriangulateBoundaryTriangleOnRightCliff with the same points and colours. Each
        /// triangle lists its vertices in the opposite order, so the faces turn the other way.
        /// </summary>
        void TriangulateBoundaryTriangleOnLeftCliff(
            Vector3 begin, HexCell beginCell,
            Vector3 left, HexCell leftCell,
            Vector3 right, HexCell rightCell,
            Vector3 cliffEdgeTop, Color cliffEdgeTopColor)
        {
            var v2 = HexMetrics.Perturb(cliffEdgeTop);
            v2.y = left.y;

            var boundaryColor = Color.Lerp(beginCell.VertexColor, rightCell.VertexColor, 1f / (beginCell.Elevation - rightCell.Elevation));
            var v3 = HexMetrics.Perturb(cliffEdgeTop);
            
            terrain.AddTriangleUnperturbed(
                HexMetrics.Perturb(HexMetrics.TerraceLerp(begin, left, 1, false)),
                HexMetrics.Perturb(begin),
                HexMetrics.Perturb(cliffEdgeTop)
            );
            terrain.AddTriangleColor(HexMetrics.TerraceLerp(beginCell.VertexColor, leftCell.VertexColor, 1), beginCell.VertexColor, cliffEdgeTopColor);

            var v5 = HexMetrics.Perturb(HexMetrics.TerraceLerp(begin, left, 1, false));
            var c5 = HexMetrics.TerraceLerp(beginCell.VertexColor, leftCell.VertexColor, 1);
            for (var i = 2; i < HexMetrics.terraceSteps; i++)
            {
                var v1 = v5;
                var c1 = c5;
                var v4 = v3;
                
                v5 = HexMetrics.Perturb(HexMetrics.TerraceLerp(begin, left, i, false));
                c5 = HexMetrics.TerraceLerp(beginCell.VertexColor, leftCell.VertexColor, i);
                
                v3.y = v1.y;

                if (i % 2 == 0)
                {
                    terrain.AddTriangleUnperturbed(
                        v3,
                        v1,
                        v4
                    );
                    terrain.AddTriangleColor(Color.Lerp(cliffEdgeTopColor, boundaryColor, 1f / (i - 1)), c1, Color.Lerp(cliffEdgeTopColor, boundaryColor, 1f / (i - 2)));
                }
                
                if (i == 4)
                {
                    v4.y = left.y;
                    terrain.AddTriangleUnperturbed(
                        v4,
                        v5,
                        v3
                    );
                    terrain.AddTriangleColor(Color.Lerp(cliffEdgeTopColor, boundaryColor, 1f / (i - 1)), leftCell.VertexColor, Color.Lerp(cliffEdgeTopColor, boundaryColor, 1f / (i - 2)));
                }
                
                terrain.AddTriangleUnperturbed(
                    v5,
                    v1,
                    v3                
                );
                terrain.AddTriangleColor(c5, c1, cliffEdgeTopColor);
                
            }

            terrain.AddTriangleUnperturbed(
                HexMetrics.Perturb(left),
                v5,
                v2
            );
            terrain.AddTriangleColor(leftCell.VertexColor, c5, boundaryColor);
        }
        
        /// <summary>
        /// Adds four triangles from center to consecutive edge points v1 to v5, all in one colour.
        /// It serves castle sectors, ghost partial fans and the inner part of sectors next to a
        /// river.
        /// </summary>
        void TriangulateEdgeFan(Vector3 center, EdgeVertices edge, Color color, bool unperturbed = false)
        {
            terrain.AddTriangle(center, edge.v1, edge.v2);
            terrain.AddTriangleColor(color);
            terrain.AddTriangle(center, edge.v2, edge.v3);
            terrain.AddTriangleColor(color);
            terrain.AddTriangle(center, edge.v3, edge.v4);
            terrain.AddTriangleColor(color);
            terrain.AddTriangle(center, edge.v4, edge.v5);
            terrain.AddTriangleColor(color);
        }
        
        /// <summary>
        /// Same fan, but v2, v3 and v4 take the biome water colour while center, v1 and v5 keep the
        /// cell colour, tinting the channel of a river's dead end.
        /// </summary>
        void TriangulateEdgeFanWithRiver(Vector3 center, EdgeVertices edge, Color color) {
            var newColor = TerraScape.Configs.MapBiomes.GetBiomeVertexColor(HexCellBiome.Water);
            
            terrain.AddTriangle(center, edge.v1, edge.v2);
            terrain.AddTriangleColor(color, color, newColor);
            terrain.AddTriangle(center, edge.v2, edge.v3);
            terrain.AddTriangleColor(color, newColor, newColor);
            terrain.AddTriangle(center, edge.v3, edge.v4);
            terrain.AddTriangleColor(color, newColor, newColor);
            terrain.AddTriangle(center, edge.v4, edge.v5);
            terrain.AddTriangleColor(color, newColor, color);
        }
        
        /// <summary>
        /// Adds four quads between matching points of e1 and e2, passing c1 and c2 for the e1 and
        /// e2 sides.
        /// </summary>
        void TriangulateEdgeStrip(
			EdgeVertices e1, Color c1,
			EdgeVertices e2, Color c2)
        {
            terrain.AddQuad(e1.v1, e1.v2, e2.v1, e2.v2);
            terrain.AddQuadColor(c1, c2);
            terrain.AddQuad(e1.v2, e1.v3, e2.v2, e2.v3);
            terrain.AddQuadColor(c1, c2);
            terrain.AddQuad(e1.v3, e1.v4, e2.v3, e2.v4);
            terrain.AddQuadColor(c1, c2);
            terrain.AddQuad(e1.v4, e1.v5, e2.v4, e2.v5);
            terrain.AddQuadColor(c1, c2);
        }
        
        /// <summary>
        /// River version: v2, v3 and v4 on both edges take the water colour, while v1 and v5 keep
        /// c1 on e1 and c2 on e2, so the channel is tinted along the whole band.
        /// </summary>
        void TriangulateEdgeStripWithRiver(
			EdgeVertices e1, Color c1,
			EdgeVertices e2, Color c2) {
            var newColor = TerraScape.Configs.MapBiomes.GetBiomeVertexColor(HexCellBiome.Water);
            
            terrain.AddQuad(e1.v1, e1.v2, e2.v1, e2.v2);
            terrain.AddQuadColor(c1, newColor, c2, newColor);
            terrain.AddQuad(e1.v2, e1.v3, e2.v2, e2.v3);
            terrain.AddQuadColor(newColor);
            terrain.AddQuad(e1.v3, e1.v4, e2.v3, e2.v4);
            terrain.AddQuadColor(newColor);
            terrain.AddQuad(e1.v4, e1.v5, e2.v4, e2.v5);
            terrain.AddQuadColor(newColor, c1, newColor, c2);
        }

        /// <summary>
        /// Perturbs the e1 side here and hands the e2 points to AddQuadUnperturbed as they are.
        /// </summary>
        void TriangulateEdgeStripToUnperturbed(
            EdgeVertices e1, Color c1,
			EdgeVertices e2, Color c2)
        {
            terrain.AddQuadUnperturbed(HexMetrics.Perturb(e1.v1), HexMetrics.Perturb(e1.v2), e2.v1, e2.v2);
            terrain.AddQuadColor(c1, c2);
            terrain.AddQuadUnperturbed(HexMetrics.Perturb(e1.v2), HexMetrics.Perturb(e1.v3), e2.v2, e2.v3);
            terrain.AddQuadColor(c1, c2);
            terrain.AddQuadUnperturbed(HexMetrics.Perturb(e1.v3), HexMetrics.Perturb(e1.v4), e2.v3, e2.v4);
            terrain.AddQuadColor(c1, c2);
            terrain.AddQuadUnperturbed(HexMetrics.Perturb(e1.v4), HexMetrics.Perturb(e1.v5), e2.v4, e2.v5);
            terrain.AddQuadColor(c1, c2);
        }
        
        /// <summary>
        /// Carves a sector that a through-flowing river enters or leaves. centerL and centerR are
        /// the two banks at the centre, placed according to which other edge the river uses. m1 is
        /// the middle edge between them and the outer edge e. Quads and triangles fill the bed with
        /// water colour on the inner points, and river surface quads run from the bank line out to
        /// e.
        /// </summary>
        void TriangulateWithRiver(HexDirection direction, HexCell cell, Vector3 center, EdgeVertices e) {
            Vector3 centerL, centerR;
            EdgeVertices m1;
            var newColor = TerraScape.Configs.MapBiomes.GetBiomeVertexColor(HexCellBiome.Water);
            // Straight river through the opposite edge: the centre widens into a line, each bank a
            // quarter of the way toward the neighbouring sectors' solid corners.
            if (cell.HasRiverThroughEdge(direction.Opposite()))
            {
                centerL = center + HexMetrics.GetFirstSolidCorner(direction.Previous()) * .25f;
                centerR = center + HexMetrics.GetSecondSolidCorner(direction.Next()) * .25f;
                m1 = new EdgeVertices(
                    Vector3.Lerp(centerL, e.v1, .5f),
                    Vector3.Lerp(centerR, e.v5, .5f),
                    1 / 6f
                );
            }
            else if (cell.HasRiverThroughEdge(direction.Next()))
            {
                // Sharp turn into Next: both banks lie on the line from center to e.v5, at 1/4 and
                // 3/4. An extra triangle fills the land between the cell centre, m1.v1 and the
                // near bank point.
                centerL = Vector3.Lerp(center, e.v5, .25f);
                centerR = Vector3.Lerp(center, e.v5, .75f);
                var l = Vector3.Distance(cell.Position, e.v1);
                // eMid lies at distance l (centre to e.v1) from e.v5, in the direction of the
                // point halfway between centre and e.v1. m1.v1 is then overwritten with that
                // halfway point.
                var vec = (Vector3.Lerp(cell.Position, e.v1, .5f) - e.v5).normalized;
                var eMid = vec * l + e.v5;
                m1 = new EdgeVertices(eMid, e.v5);
                m1.v1 = Vector3.Lerp(e.v1, cell.Position, .5f);
                terrain.AddTriangle(cell.Position, m1.v1, Vector3.Lerp(cell.Position, e.v5, .25f));
                terrain.AddTriangleColor(cell.VertexColor, cell.VertexColor, newColor);
            }
            else if (cell.HasRiverThroughEdge(direction.Previous()))
            {
                // Sharp turn into Previous mirrors the case above, using e.v1 instead of e.v5.
                centerL = Vector3.Lerp(center, e.v1, .75f);
                centerR = Vector3.Lerp(center, e.v1, .25f);
                
                var l = Vector3.Distance(cell.Position, e.v5);
                var vec = (Vector3.Lerp(cell.Position, e.v5, .5f) - e.v1).normalized;
                var eMid = vec * l + e.v1;
                m1 = new EdgeVertices(e.v1, eMid);
                m1.v5 = Vector3.Lerp(cell.Position, e.v5, .5f);
                terrain.AddTriangle(cell.Position, Vector3.Lerp(cell.Position, e.v1, .25f), m1.v5);
                terrain.AddTriangleColor(cell.VertexColor, newColor, cell.VertexColor);
            }
            else if (cell.HasRiverThroughEdge(direction.Next2()))
            {
                centerL = center;
                // Gentle bend to Next2: centerL stays at the centre, and centerR moves toward the
                // middle of the Next edge by 0.5 × innerToOuter.
                centerR = center + HexMetrics.GetSolidEdgeMiddle(direction.Next()) * (0.5f * HexMetrics.innerToOuter);
                m1 = new EdgeVertices(
                    Vector3.Lerp(centerL, e.v1, .5f),
                    Vector3.Lerp(centerR, e.v5, .5f),
                    1 / 6f
                );
            }
            else
            {
                // By elimination the other river edge is Previous2, which mirrors the bend above.
                centerL = center + HexMetrics.GetSolidEdgeMiddle(direction.Previous()) * (0.5f * HexMetrics.innerToOuter);
                centerR = center;
                m1 = new EdgeVertices(
                    Vector3.Lerp(centerL, e.v1, .5f),
                    Vector3.Lerp(centerR, e.v5, .5f),
                    1 / 6f
                );
            }
            // The channel centre sits between the banks at e.v3's stream bed height, and m1.v3 is
            // lowered to match.
            center = Vector3.Lerp(centerL, centerR, .5f);
            
            m1.v3.y = center.y = e.v3.y;
            
            // Outer quads: e.v1, e.v5, m1.v1 and m1.v5 keep the cell colour, while the inner
            // points take the water colour.
            terrain.AddQuad(e.v4, m1.v4, e.v5, m1.v5);
            terrain.AddQuadColor(newColor, newColor, cell.VertexColor, cell.VertexColor);
            terrain.AddQuad(e.v3, m1.v3, e.v4, m1.v4);
            terrain.AddQuadColor(newColor);
            terrain.AddQuad(e.v2, m1.v2, e.v3, m1.v3);
            terrain.AddQuadColor(newColor);
            terrain.AddQuad(e.v1, m1.v1, e.v2, m1.v2);
            terrain.AddQuadColor(cell.VertexColor, cell.VertexColor, newColor, newColor);

            terrain.AddTriangle(centerL, m1.v1, m1.v2);
            terrain.AddTriangleColor(TerraScape.Configs.MapBiomes.GetBiomeVertexColor(HexCellBiome.Water), cell.VertexColor, TerraScape.Configs.MapBiomes.GetBiomeVertexColor(HexCellBiome.Water));
            terrain.AddQuad(centerL, center, m1.v2, m1.v3);
            terrain.AddQuadColor(TerraScape.Configs.MapBiomes.GetBiomeVertexColor(HexCellBiome.Water));
            terrain.AddQuad(center, centerR, m1.v3, m1.v4);
            terrain.AddQuadColor(TerraScape.Configs.MapBiomes.GetBiomeVertexColor(HexCellBiome.Water));
            terrain.AddTriangle(centerR, m1.v4, m1.v5);
            terrain.AddTriangleColor(TerraScape.Configs.MapBiomes.GetBiomeVertexColor(HexCellBiome.Water), TerraScape.Configs.MapBiomes.GetBiomeVertexColor(HexCellBiome.Water), cell.VertexColor);

            // The surface is drawn when the neighbour in this direction is underwater or when this
            // cell is dry. Both branches add the same two quads: bank line to m1 with v starting
            // at 0.4, and m1 to e with v starting at 0.6.
            if (cell.GetNeighbor(direction).IsUnderwater)
            {
                // reversed when IncomingRiver is this direction, which flips the UV layout in
                // TriangulateRiverQuad.
                bool reversed = cell.IncomingRiver == direction;
                TriangulateRiverQuad(centerL, centerR, m1.v2, m1.v4, cell.RiverSurfaceY, 0.4f, reversed);
                TriangulateRiverQuad(m1.v2, m1.v4, e.v2, e.v4, cell.RiverSurfaceY, 0.6f, reversed);
            }
            else if(!cell.IsUnderwater)
            {
                bool reversed = cell.IncomingRiver == direction;
                TriangulateRiverQuad(centerL, centerR, m1.v2, m1.v4, cell.RiverSurfaceY, 0.4f, reversed);
                TriangulateRiverQuad(m1.v2, m1.v4, e.v2, e.v4, cell.RiverSurfaceY, 0.6f, reversed);

            }
        }

        /// <summary>
        /// Builds a sector where a river starts or ends. m1 lies halfway from the centre to the
        /// edge, with its middle lowered to the stream bed. The strip and fan use water-coloured
        /// inner points, and a dry cell also gets a surface quad from m1 to e plus a triangle from
        /// the centre.
        /// </summary>
        void TriangulateWithRiverBeginOrEnd(HexDirection direction, HexCell cell, Vector3 center, EdgeVertices e) {
            var m1 = new EdgeVertices(
                Vector3.Lerp(center, e.v1, 0.5f),
                Vector3.Lerp(center, e.v5, 0.5f)
                );
            m1.v3.y = e.v3.y;
            
            TriangulateEdgeStripWithRiver(m1, cell.VertexColor, e, cell.VertexColor);
            TriangulateEdgeFanWithRiver(center, m1, cell.VertexColor);

            if (!(cell.IsUnderwater))
            {
                bool reversed = cell.HasIncomingRiver;
                TriangulateRiverQuad(m1.v2, m1.v4, e.v2, e.v4, cell.RiverSurfaceY, 0.6f, reversed);
            
                // The centre and the two m1 points are raised to RiverSurfaceY, the same height
                // TriangulateRiverQuad gave the quad.
                center.y = m1.v2.y = m1.v4.y = cell.RiverSurfaceY;
                rivers.AddTriangle(center, m1.v2, m1.v4);
                if (reversed)
                {
                    // The tip UV is (0.5, 0.4). The other two have v 0.2 when reversed and 0.6
                    // otherwise, the start values TriangulateRiverQuad computes for v = 0.6 in
                    // those two layouts.
                    rivers.AddTriangleUV(new Vector2(.5f, .4f), new Vector2(1f, .2f), new Vector3(0f, .2f));
                }
                else
                {
                    rivers.AddTriangleUV(new Vector2(.5f, .4f), new Vector2(0f, .6f), new Vector3(1f, .6f));
                }
            }
        }
        
        /// <summary>
        /// Builds a sector of a river cell whose own edge has no river. The fan centre moves away
        /// from the channel, then a strip from m to e and a fan from the centre fill the sector in
        /// the cell colour. Sectors matching none of the tests below keep the real centre.
        /// </summary>
        void TriangulateAdjacentToRiver(HexDirection direction, HexCell cell, Vector3 center, EdgeVertices e) {
            if (cell.HasRiverThroughEdge(direction.Next()))
            {
                if (cell.HasRiverThroughEdge(direction.Previous()))
                {
                    // Rivers on both Next and Previous: the sector lies inside a bend, so its
                    // centre moves toward the middle of this edge by 0.5 × innerToOuter.
                    center += HexMetrics.GetSolidEdgeMiddle(direction) * (0.5f * HexMetrics.innerToOuter);
                }
                else if (cell.HasRiverThroughEdge(direction.Previous2()))
                {
                    // Rivers on Next and Previous2: the centre moves a quarter of the way toward
                    // this direction's first solid corner.
                    center += HexMetrics.GetFirstSolidCorner(direction) * .25f;
                }
            }
            else if (cell.HasRiverThroughEdge(direction.Previous()) && cell.HasRiverThroughEdge(direction.Next2()))
            {
                // Rivers on Previous and Next2: the centre moves a quarter of the way toward the
                // second solid corner.
                center += HexMetrics.GetSecondSolidCorner(direction) * .25f;
            }
            var m = new EdgeVertices(
                Vector3.Lerp(center, e.v1, 0.5f),
                Vector3.Lerp(center, e.v5, 0.5f)
                );
            
            TriangulateEdgeStrip(m, cell.VertexColor, e, cell.VertexColor);
            TriangulateEdgeFan(center, m, cell.VertexColor);
            
        }
        
		/// <summary>
		/// Flat river quad with both edges at height y.
		/// </summary>
		void TriangulateRiverQuad (
			Vector3 v1, Vector3 v2, Vector3 v3, Vector3 v4,
			float y, float v, bool reversed) {
			TriangulateRiverQuad(v1, v2, v3, v4, y, y, v, reversed);
		}
		
		/// <summary>
		/// Forwards the start and end heights unchanged to the general overload.
		/// </summary>
		void TriangulateRiverQuadSloped(
			Vector3 v1, Vector3 v2, Vector3 v3, Vector3 v4,
			float yStart, float yEnd, float v, bool reversed
		) {
			TriangulateRiverQuad(v1, v2, v3, v4, yStart, yEnd, v, reversed);
		}
		
		/// <summary>
		/// Sets v1 and v2 to y1 and v3 and v4 to y2, adds the quad to rivers, then sets its UVs.
		/// Forward runs u 0 to 1 with v from v to v + 0.2; reversed runs u 1 to 0 with v from 0.8 -
		/// v to 0.6 - v. Example, v = 0.6: forward gives 0.6 to 0.8, reversed gives 0.2 to 0.0.
		/// </summary>
		void TriangulateRiverQuad (
			Vector3 v1, Vector3 v2, Vector3 v3, Vector3 v4,
			float y1, float y2, float v, bool reversed
			) {
			v1.y = v2.y = y1;
			v3.y = v4.y = y2;
			rivers.AddQuad(v1, v2, v3, v4);
			if (reversed)
			{
				rivers.AddQuadUV(1f, 0f, .8f - v, .6f - v);
			}
			else
			{
				rivers.AddQuadUV(0f, 1f, v, v + 0.2f);
			}
		}

        /// <summary>
        /// Adds one water triangle from the raised centre to this direction's water corners, plus a
        /// coast quad when the neighbour is a real cell above water.
        /// </summary>
        void TriangulateOpenWater(HexDirection direction, HexCell cell, HexCell neighbor, Vector3 center) {
            var c1 = center + HexMetrics.GetFirstWaterCorner(direction);
            var c2 = center + HexMetrics.GetSecondWaterCorner(direction);

            var c11 = c1;
            var c22 = c2;
            c11.y = c22.y = cell.Position.y;
            
            water.AddTriangle(center, c1, c2);
            if(cell.BlockerType == HexCellFeature.Water)
            {
                water.AddTriangleColor(Color.green);
            }
            else
            {
                water.AddTriangleColor(Color.blue);
            }

            if (neighbor != null && !neighbor.IsGhostCell && !neighbor.IsUnderwater)
            {
                TriangulateWaterCoast(direction, cell, center);
            }
        }
        /// <summary>
        /// Extends the water surface from this cell's water corners to the neighbour's solid
        /// corners on the side facing back (direction.Opposite()). It uses the neighbour's centre
        /// lowered to this cell's water height. GetNeighbor(direction) is used without a null test,
        /// so callers must make sure the neighbour exists.
        /// </summary>
        public void TriangulateWaterCoast(HexDirection direction, HexCell cell, Vector3 center) {
            var c3 = cell.GetNeighbor(direction).Position;
            c3.y = cell.WaterSurfaceY;

            var c1 = center + HexMetrics.GetFirstWaterCorner(direction);
            var c2 = center + HexMetrics.GetSecondWaterCorner(direction);
            
            
            var bridgeCorner1 = c3 + HexMetrics.GetFirstSolidCorner(direction.Opposite());
            var bridgeCorner2 = c3 + HexMetrics.GetSecondSolidCorner(direction.Opposite());
            
            water.AddQuad(c1, c2, bridgeCorner2, bridgeCorner1);
            
            if(cell.BlockerType == HexCellFeature.Water)
            {
                water.AddQuadColor(Color.green);
            }
            else
            {
                water.AddQuadColor(Color.blue);
            }
        }
       
        /// <summary>
        /// Builds the shore strip, at WaterSurfaceY, for an underwater cell facing a dry neighbour.
        /// cc1 and cc2 are the shore corners of this direction and cc5 their midpoint. Where the
        /// previous or next neighbour is also underwater, a side triangle reaches 70% along that
        /// sector's shore edge (cc6, cc7).
        /// </summary>
        void TriangulateWaterShore(HexDirection direction, HexCell cell, Vector3 center)
        {
            center.y = cell.WaterSurfaceY;

            var cc1 = center + HexMetrics.GetFirstShoreCorner(direction);
            var cc2 = center + HexMetrics.GetSecondShoreCorner(direction);

            // Vector3.Lerp with t = 1 returns its second argument, so cc3 and cc4 both equal
            // center and the three triangles below fan from the centre.
            var cc3 = Vector3.Lerp(center + HexMetrics.GetFirstShoreCorner(direction), center, 1f);
            var cc4 = Vector3.Lerp(center + HexMetrics.GetSecondShoreCorner(direction), center, 1f);
            var cc5 = Vector3.Lerp(cc1, cc2, .5f);

            var cc6 = Vector3.Lerp(center + HexMetrics.GetSecondShoreCorner(direction.Previous()), center + HexMetrics.GetFirstShoreCorner(direction.Previous()), .7f);
            var cc7 = Vector3.Lerp(center + HexMetrics.GetFirstShoreCorner(direction.Next()), center + HexMetrics.GetSecondShoreCorner(direction.Next()), .7f);
            
            waterShore.AddTriangle(cc3, cc1, cc5);
            waterShore.AddTriangle(cc5, cc4, cc3);
            waterShore.AddTriangle(cc4, cc5, cc2);
            
            var neighbor1 = cell.GetNeighbor(direction.Previous());
            var neighbor2 = cell.GetNeighbor(direction.Next());

            // With both sides underwater there are five triangles, so five UV calls are made, with
            // u in steps of 0.25.
            if(neighbor1 != null && neighbor1.IsUnderwater && neighbor2 != null && neighbor2.IsUnderwater)
            {
                waterShore.AddTriangle(cc1, cc3, cc6);
                waterShore.AddTriangle(cc4, cc2, cc7);
                waterShore.AddTriangleUV(new Vector2(.25f, 0f), new Vector2(0f, 1f), new Vector2(.5f, 1f));
                waterShore.AddTriangleUV(new Vector2(.5f, 1f), new Vector2(.75f, 0f), new Vector2(.25f, 0f));
                waterShore.AddTriangleUV(new Vector2(.75f, 0f), new Vector2(.5f, 1f), new Vector2(1f, 1f));
                waterShore.AddTriangleUV(new Vector2(0f, 1f), new Vector2(.25f, 0f), new Vector2(0f, 0f));
                waterShore.AddTriangleUV(new Vector2(.75f, 0f), new Vector2(1f, 1f), new Vector2(1f, 0f));
            }
            else if(neighbor1 != null && neighbor1.IsUnderwater)
            {
                // Only the previous side is underwater: four triangles, with u in steps of thirds.
                waterShore.AddTriangle(cc1, cc3, cc6);
                waterShore.AddTriangleUV(new Vector2(1f / 3f, 0f), new Vector2(0f, 1f), new Vector2(2f / 3f, 1f));
                waterShore.AddTriangleUV(new Vector2(2f / 3f, 1f), new Vector2(1f, 0f), new Vector2(1f / 3f, 0f));
                waterShore.AddTriangleUV(new Vector2(1f, 0f), new Vector2(2f / 3f, 1f), new Vector2(1f, 1f));
                waterShore.AddTriangleUV(new Vector2(0f, 1f), new Vector2(1f / 3f, 0f), new Vector2(0f, 0f));
            }
            else if(neighbor2 != null && neighbor2.IsUnderwater)
            {
                // Only the next side is underwater: four triangles, also in thirds.
                waterShore.AddTriangle(cc4, cc2, cc7);
                waterShore.AddTriangleUV(new Vector2(0f, 0f), new Vector2(0f, 1f), new Vector2(1f / 3f, 1f));
                waterShore.AddTriangleUV(new Vector2(1f / 3f, 1f), new Vector2(2f / 3f, 0f), new Vector2(0f, 0f));
                waterShore.AddTriangleUV(new Vector2(2f / 3f, 0f), new Vector2(1f / 3f, 1f), new Vector2(1f, 1f));
                waterShore.AddTriangleUV(new Vector2(2f / 3f, 0f), new Vector2(1f, 1f), new Vector2(1f, 0f));
            }
            else
            {
                // No underwater side: three triangles, with u at 0, 0.5 and 1.
                waterShore.AddTriangleUV(new Vector2(0f, 0f), new Vector2(0f, 1f), new Vector2(.5f, 1f));
                waterShore.AddTriangleUV(new Vector2(.5f, 1f), new Vector2(1f, 0f), new Vector2(0f, 0f));
                waterShore.AddTriangleUV(new Vector2(1f, 0f), new Vector2(.5f, 1f), new Vector2(1f, 1f));
            }
        }
        /// <summary>
        /// Adds a four-triangle water fan to the water corners, then shore triangles toward the
        /// neighbour's facing solid edge (e2) and the next neighbour, with u shifted by uOffset.
        /// When the next neighbour exists, each call raises uOffset by one, so consecutive calls
        /// take the next unit of u.
        /// </summary>
        void TriangulateWaterShore_old(HexDirection direction, HexCell cell, HexCell neighbor, Vector3 center) {
            var e1 = new EdgeVertices(
                center + HexMetrics.GetFirstWaterCorner(direction),
                center + HexMetrics.GetSecondWaterCorner(direction)
                );
            
            water.AddTriangle(center, e1.v1, e1.v2);
            water.AddTriangleColor(Color.blue);
            water.AddTriangle(center, e1.v2, e1.v3);
            water.AddTriangleColor(Color.blue);
            water.AddTriangle(center, e1.v3, e1.v4);
            water.AddTriangleColor(Color.blue);
            water.AddTriangle(center, e1.v4, e1.v5);
            water.AddTriangleColor(Color.blue);

            // e2 is built from the neighbour's solid corners in the Opposite direction, second
            // corner first, at the water height.
            var c2 = neighbor.Position;
            c2.y = center.y;
            var e2 = new EdgeVertices(
                c2 + HexMetrics.GetSecondSolidCorner(direction.Opposite()),
                c2 + HexMetrics.GetFirstSolidCorner(direction.Opposite()));

            var nextNeighbor = cell.GetNeighbor(direction.Next());

            if (nextNeighbor != null)
            {
                
                // v5 takes the next neighbour's water corner when that cell is underwater and its
                // solid corner otherwise.
                Vector3 v5 = nextNeighbor.Position + (nextNeighbor.IsUnderwater ? HexMetrics.GetFirstWaterCorner(direction.Previous()) : HexMetrics.GetFirstSolidCorner(direction.Previous()));
                v5.y = center.y;
                var e3 = new EdgeVertices(
                    center + HexMetrics.GetFirstWaterCorner(direction.Next()),
                    center + HexMetrics.GetSecondWaterCorner(direction.Next()));

                var v6 = e3.v2;
                v6.y = center.y;

                var e4 = new EdgeVertices(
                    c2 + HexMetrics.GetFirstSolidCorner(direction.Opposite()),
                    c2 + HexMetrics.GetSecondSolidCorner(direction.Next()));
                var c6 = e4.v2;

                var nextCenter = nextNeighbor.Position;
                nextCenter.y = center.y;
                var e5 = new EdgeVertices(
                    nextCenter + HexMetrics.GetFirstWaterCorner(direction.Previous()),
                    nextCenter + HexMetrics.GetSecondWaterCorner(direction.Previous()));
                var e6 = new EdgeVertices(
                    nextCenter + HexMetrics.GetSecondSolidCorner(direction.Previous2()),
                    nextCenter + HexMetrics.GetFirstSolidCorner(direction.Previous2()));
                
                // An underwater next neighbour gets a quad across to v5 and c6. A dry one gets
                // triangles toward its facing solid edge e6 instead.
                if (nextNeighbor.IsUnderwater)
                {
                    waterShore.AddTriangle(e1.v5, e1.v4, e2.v4);
                    waterShore.AddTriangleUV(new Vector2(.25f + uOffset, 0f), new Vector2(.125f + uOffset, 0f), new Vector2(.25f + uOffset, 1f));
                    waterShore.AddTriangle(e2.v2, e1.v3, e1.v2);
                    waterShore.AddTriangleUV(new Vector2(.875f + uOffset, 1f), new Vector2(.75f + uOffset, 0f), new Vector2(.75f + uOffset, 0f));
                    waterShore.AddTriangle(e2.v4, e1.v4, e1.v3);
                    waterShore.AddTriangleUV(new Vector2(.875f + uOffset, 1f), new Vector2(.75f + uOffset, 0f), new Vector2(.75f + uOffset, 0f));
                    waterShore.AddTriangle(e1.v3, e2.v2, e2.v4);
                    waterShore.AddTriangleUV(new Vector2(.75f + uOffset, 0f), new Vector2(.875f + uOffset, 1f), new Vector2(.875f + uOffset, 1f));
                    
                    waterShore.AddQuad(e1.v5, v5, e2.v4, c6);
                    waterShore.AddQuadUV(new Vector2(.25f + uOffset, 0f), new Vector2(.75f + uOffset, 0f), new Vector2(.25f + uOffset, 1f), new Vector2(.75f + uOffset, 1f));
                    
                    waterShore.AddTriangle(e4.v2, e5.v2, e5.v1);
                    waterShore.AddTriangleUV(new Vector2(.75f + uOffset, 1f), new Vector2(.75f + uOffset, 0f), new Vector2(.75f + uOffset, 0f));

                    uOffset += 1;
                }
                else
                {
                    waterShore.AddTriangle(e3.v2, e6.v1, e6.v2);
                    waterShore.AddTriangleUV(new Vector2(.75f + uOffset, 0f), new Vector2(.75f + uOffset, 1f), new Vector2(.875f + uOffset, 1f));
                    waterShore.AddTriangle(e2.v2, e1.v3, e1.v2);
                    waterShore.AddTriangleUV(new Vector2(.875f + uOffset, 1f), new Vector2(.75f + uOffset, 0f), new Vector2(.75f + uOffset, 0f));
                    waterShore.AddTriangle(e2.v4, e1.v4, e1.v3);
                    waterShore.AddTriangleUV(new Vector2(.875f + uOffset, 1f), new Vector2(.75f + uOffset, 0f), new Vector2(1.25f + uOffset, 0f));
                    waterShore.AddTriangle(e1.v3, e2.v2, e2.v4);
                    waterShore.AddTriangleUV(new Vector2(.75f + uOffset, 0f), new Vector2(.875f + uOffset, 1f), new Vector2(.875f + uOffset, 1f));
                    
                    waterShore.AddTriangle(e2.v5, e1.v5, e1.v4);
                    waterShore.AddTriangleUV(new Vector2(0, 0), new Vector2(0, 0), new Vector2(0, 0));
                    
                    waterShore.AddTriangle(e1.v5, e2.v5, v5);
                    waterShore.AddTriangleUV(new Vector2(0, 0), new Vector2(0, 0), new Vector2(0, 0));
                    
                    waterShore.AddTriangle(e1.v5, v5, v6);
                    waterShore.AddTriangleUV(new Vector2(0, 0), new Vector2(0, 0), new Vector2(0, 0));
                    
                    waterShore.AddTriangle(e1.v4, e2.v4, e2.v5);
                    waterShore.AddTriangleUV(new Vector2(.25f + uOffset, 0f), new Vector2(.125f + uOffset, 1f), new Vector2(.25f + uOffset, 1f));
                    uOffset += 1;
                }
            }
        }

        /// <summary>
        /// Makes a river quad from height y1 down to y2, perturbs it, then moves the lower pair up
        /// toward the upper pair to where the fall meets waterY.
        /// </summary>
        void TriangulateWaterfallInWater(Vector3 v1, Vector3 v2, Vector3 v3, Vector3 v4, float y1, float y2, float waterY) {
            v1.y = v2.y = y1;
            v3.y = v4.y = y2;
            v1 = HexMetrics.Perturb(v1);
            v2 = HexMetrics.Perturb(v2);
            v3 = HexMetrics.Perturb(v3);
            v4 = HexMetrics.Perturb(v4);
            // Example: y1 = 3, y2 = 1 and waterY = 2 give t = (2 - 1) / (3 - 1) = 0.5, so v3 and
            // v4 end halfway up toward v1 and v2.
            float t = (waterY - y2) / (y1 - y2);
            v3 = Vector3.Lerp(v3, v1, t);
            v4 = Vector3.Lerp(v4, v2, t);
            rivers.AddQuadUnperturbed(v1, v2, v3, v4);
            rivers.AddQuadUV(0f, 1f, 0.8f, 1f);
        }
        
        /// <summary>
        /// Adds a single quad at the water surface, spanning from the shore corners of the river's
        /// direction to the second shore corner of Next2 and the first of Previous2. Its UVs sit at
        /// the corners of the unit square.
        /// </summary>
        void TriangulateEstuary(HexCell cell, HexDirection direction, Vector3 center) {
            center.y = cell.WaterSurfaceY;
			var cc1 = center + HexMetrics.GetFirstShoreCorner(direction);
			var cc2 = center + HexMetrics.GetSecondShoreCorner(direction);
			var cc3 = center + HexMetrics.GetSecondShoreCorner(direction.Next2());
			var cc4 = center + HexMetrics.GetFirstShoreCorner(direction.Previous2());

            estuaries.AddQuad(cc3, cc2, cc4, cc1);
            estuaries.AddQuadUV(new Vector2(1f, 1f), new Vector2(1f, 0f), new Vector2(0f, 1f), new Vector2(0f, 0f));
        }

        /// <summary>
        /// Adds two side triangles to waterShore, then a quad, a triangle and a quad between e1 and
        /// e2 to estuaries, each with its UV. The second UV set switches between two layouts: one
        /// with v from 0.8 to 1.15 when incomingRiver is true, and one with v from -0.35 to 0
        /// otherwise.
        /// </summary>
        void TriangulateEstuary_old(EdgeVertices e1, EdgeVertices e2, bool incomingRiver)
        {
            waterShore.AddTriangle(e2.v1, e1.v2, e1.v1);
            waterShore.AddTriangle(e2.v5, e1.v5, e1.v4);
            waterShore.AddTriangleUV(new Vector2(0f, 1f), new Vector2(0f, 0f), new Vector2(0f, 0f));
            waterShore.AddTriangleUV(new Vector2(0f, 1f), new Vector2(0f, 0f), new Vector2(0f, 0f));
            
            estuaries.AddQuad(e2.v1, e1.v2, e2.v2, e1.v3);
            estuaries.AddTriangle(e1.v3, e2.v2, e2.v4);
            estuaries.AddQuad(e1.v3, e1.v4, e2.v4, e2.v5);
            estuaries.AddQuadUV(new Vector2(0f, 1f), new Vector2(0f, 0f), new Vector2(1f, 1f), new Vector2(0f, 0f));
            estuaries.AddTriangleUV(new Vector2(0f, 0f), new Vector2(1f, 1f), new Vector2(1f, 1f));
            estuaries.AddQuadUV(new Vector2(0f, 0f), new Vector2(0f, 0f), new Vector2(1f, 1f), new Vector2(0f, 1f));

            // The two UV2 layouts are mirror images: u values swap sides and v moves from above
            // 0.8 to at or below 0.
            if (incomingRiver)
            {
                estuaries.AddQuadUV2(
                    new Vector2(1.5f, 1f), new Vector2(.7f, 1.15f),
                    new Vector2(1f, .8f), new Vector2(.5f, 1.1f)
                );
                estuaries.AddTriangleUV2(
                    new Vector2(.5f, 1.1f), new Vector2(1f, .8f), new Vector2(0f, .8f)
                );
                estuaries.AddQuadUV2(
                    new Vector2(.5f, 1.1f), new Vector2(.3f, 1.15f),
                    new Vector2(0f, .8f), new Vector2(-.5f, 1f)
                );
            }
            else
            {
                estuaries.AddQuadUV2(
                    new Vector2(-.5f, -.2f), new Vector2(.3f, -.35f),
                    new Vector2(0f, 0f), new Vector2(.5f, -.3f)
                );
                estuaries.AddTriangleUV2(
                    new Vector2(.5f, -.3f), new Vector2(0f, 0f), new Vector2(1f, 0f)
                );
                estuaries.AddQuadUV2(
                    new Vector2(.5f, -.3f), new Vector2(.7f, -.35f),
                    new Vector2(1f, 0f), new Vector2(1.5f, -.2f)
                );
            }
        }
    }
}
