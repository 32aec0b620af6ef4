/*
 * Declares an empty GizmoUtility component and a HexagonViewer component. HexagonViewer holds
 * inspector toggles for disabling its object or gizmos at start and for which hexagon outlines to
 * show, plus a private list of neighbor coordinates.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TerraScape.Map
{
    public class GizmoUtility : MonoBehaviour
    {

    }

    public class HexagonViewer : MonoBehaviour
    {
        [SerializeField]
        private bool disableGameobjectOnStart;

        [SerializeField]
        private bool disableGizmosOnStart = true;

        [SerializeField]
        private bool showInnerHexagon;

        [SerializeField]
        private bool showOuterHexagon;

        [SerializeField]
        private bool showInnerHexagonOfOuterCells;

        [SerializeField]
        private bool showOuterHexagonOfOuterCell;

        [SerializeField]
        private bool showInnerPerturbationArea;

        private List<Vector2Int> neighbors;
    }
}
