/*
 * Pools four kinds of in-world UI elements in static lists, and an element counts as free whenever
 * its own GameObject is inactive. Start empties the lists and pre-creates startCount points labels
 * and startCount range labels, plus one animated label and one building button, all inactive. The
 * plain getters hand out the first free element or create one. The cell-based getters first look
 * for an element already bound to the cell, active or not; otherwise they bind a free one to the
 * cell, place it at the cell's x and z and activate it. Each created element removes itself from
 * its list when it is destroyed.
 */
using System.Collections.Generic;
using TerraScape.Map;
using UnityEngine;

namespace TerraScape.UI
{
    public class InWorldUiPoolingSystem : MonoBehaviour
    {
        [SerializeField]
        private PointsLabel pointsLabel;
        [SerializeField]
        private PointsLabelAnimated pointsLabelAnimated;
        [SerializeField]
        private PointsRangeLabelAnimated pointsRangeLabelAnimated;
        [SerializeField]
        private BuildingButton buildingButton;
        [SerializeField]
        private RectTransform pointsLabelContainer;
        [SerializeField]
        private RectTransform animatedPointsLabelContainer;
        [SerializeField]
        private RectTransform buildingButtonContainer;
        [SerializeField]
        private Canvas gameMenu;
        /// <summary>
        /// The default is 37. Start creates this many points labels and range labels but only one
        /// of each other kind; those grow on demand.
        /// </summary>
        [SerializeField]
        int startCount = 37;

        /// <summary>
        /// The lists are static, so they outlive this component and are shared by every instance;
        /// Start clears them so entries from an earlier instance are not handed out.
        /// </summary>
        private static List<PointsLabel> pooledPointsLabels = new List<PointsLabel>();
        private static List<PointsLabelAnimated> pooledPointsLabelsAnimated = new List<PointsLabelAnimated>();
        private static List<PointsRangeLabelAnimated> pooledPointsRangeLabelsAnimated = new List<PointsRangeLabelAnimated>();
        private static List<BuildingButton> pooledBuildingButtons = new List<BuildingButton>();

        /// <summary>
        /// Singleton
        /// </summary>
        public static InWorldUiPoolingSystem pointsLabelPoolingSystem;
        /// <summary>
        /// The last instance to wake becomes the one reached through pointsLabelPoolingSystem.
        /// </summary>
        private void Awake()
        {
            pointsLabelPoolingSystem = this;
        }
        private void Start()
        {
            pooledPointsLabels.Clear();
            pooledPointsLabelsAnimated.Clear();
            pooledPointsRangeLabelsAnimated.Clear();
            pooledBuildingButtons.Clear();

            for (int i = 0; i < startCount; i++)
            {
                InstantiatePointsLabel();
            }
            for (int i = 0; i < startCount; i++)
            {
                InstantiatePointsRangeLabelAnimated();
            }
            InstantiatePointsLabelAnimated();
            InstantiateBuildingButton();
        }
        /// <summary>
        /// List.Remove drops the first matching entry and does nothing if the element is no longer
        /// in the list.
        /// </summary>
        public void RemovePooledElement<T>(T elem, List<T> pool) where T : PooledUiElement
        {
            pool.Remove(elem);
        }

        /// <summary>
        /// T must be one of the four element types; any other type leaves element null, and setting
        /// gameMenu then throws.
        /// </summary>
        T InstantiatePooledElement<T>() where T : PooledUiElement
        {
            T element = default;
            if (typeof(T) == typeof(PointsLabel))
            {
                var pLabel = Instantiate(pointsLabel, pointsLabelContainer);
                // The index is the list count before Add, so the first label of a kind gets suffix
                // 0 and the next gets suffix 1.
                pLabel.gameObject.name = "PooledPointsLabel " + (pooledPointsLabels.Count);
                // The lambda captures this instance, so its destruction removes exactly this
                // element from the pool.
                pLabel.onDestroy += () => { RemovePooledElement(pLabel, pooledPointsLabels); };
                pooledPointsLabels.Add(pLabel);
                element = pLabel as T;
            }
            else if (typeof(T) == typeof(PointsLabelAnimated))
            {
                var pLabelAnimated = Instantiate(pointsLabelAnimated, animatedPointsLabelContainer);
                pLabelAnimated.gameObject.name = "PooledPointsLabelAnimated " + (pooledPointsLabelsAnimated.Count);
                pLabelAnimated.onDestroy += () => RemovePooledElement(pLabelAnimated, pooledPointsLabelsAnimated);
                pooledPointsLabelsAnimated.Add(pLabelAnimated);
                element = pLabelAnimated as T;
            }
            else if (typeof(T) == typeof(PointsRangeLabelAnimated))
            {
                var pRangeLabelAnimated = Instantiate(pointsRangeLabelAnimated, animatedPointsLabelContainer);
                pRangeLabelAnimated.gameObject.name = "PooledPointsRangeLabelAnimated " + (pooledPointsRangeLabelsAnimated.Count);
                pooledPointsRangeLabelsAnimated.Add(pRangeLabelAnimated);
                pRangeLabelAnimated.onDestroy += () => RemovePooledElement(pRangeLabelAnimated, pooledPointsRangeLabelsAnimated);
                element = pRangeLabelAnimated as T;
            }
            else if (typeof(T) == typeof(BuildingButton))
            {
                // this.buildingButton is the prefab field, and the local of the same name is the
                // new copy.
                var buildingButton = Instantiate(this.buildingButton, buildingButtonContainer);
                buildingButton.gameObject.name = "PooledBuildingButton " + (pooledBuildingButtons.Count);
                buildingButton.onDestroy += () => RemovePooledElement(buildingButton, pooledBuildingButtons);
                pooledBuildingButtons.Add(buildingButton);
                element = buildingButton as T;
            }
            element.gameMenu = gameMenu;
            // Elements are created inactive so they count as free for GetPooledElement at once.
            element.gameObject.SetActive(false);
            return element;
        }
        PointsLabel InstantiatePointsLabel()
        {
            return InstantiatePooledElement<PointsLabel>();
        }
        PointsLabelAnimated InstantiatePointsLabelAnimated()
        {
            return InstantiatePooledElement<PointsLabelAnimated>();
        }
        PointsRangeLabelAnimated InstantiatePointsRangeLabelAnimated()
        {
            return InstantiatePooledElement<PointsRangeLabelAnimated>();
        }
        BuildingButton InstantiateBuildingButton()
        {
            return InstantiatePooledElement<BuildingButton>();
        }

        public T GetPooledElement<T>(List<T> pool) where T : PooledUiElement
        {
            // Scans linearly in list order. activeSelf is the element's own flag, so an element
            // whose own flag is on counts as taken even under an inactive parent.
            foreach (var elem in pool)
            {
                if (!elem.gameObject.activeSelf)
                {
                    // A reused element comes back still inactive, while a newly created one comes
                    // back active; the cell-based getters activate the result themselves in both
                    // cases.
                    return elem;
                }
            }
            T pooledElement = InstantiatePooledElement<T>();
            pooledElement.ActivateContent(true);
            pooledElement.gameObject.SetActive(true);
            return pooledElement;
        }
        public PointsLabel GetPooledPointsLabel()
        {
            return GetPooledElement(pooledPointsLabels);
        }
        public PointsLabelAnimated GetPooledPointsLabelAnimated()
        {
            return GetPooledElement(pooledPointsLabelsAnimated);
        }
        public PointsRangeLabelAnimated GetPooledPointsRangeLabelAnimated()
        {
            return GetPooledElement(pooledPointsRangeLabelsAnimated);
        }
        public BuildingButton GetPooledBuildingButton()
        {
            return GetPooledElement(pooledBuildingButtons);
        }

        /// <summary>
        /// Returns the first element whose cell equals cell, active or not, or null if there is
        /// none. An inactive element still matches until its cell is cleared.
        /// </summary>
        public T GetExistingPooledElement<T>(HexCell cell, List<T> pool) where T : PooledUiElement
        {
            foreach (var elem in pool)
            {
                if (elem.GetHexCell() == cell)
                {
                    return elem;
                }
            }
            return null;
        }
        public PointsLabel GetExistingPooledPointsLabel(HexCell cell)
        {
            return GetExistingPooledElement(cell, pooledPointsLabels);
        }
        /// <summary>
        /// Scans in list order. A label on cell with the wanted type is returned; a label on cell
        /// with another type ends the search with null if it is inactive, and is skipped if it is
        /// active. Example: an active label of another type on the cell is passed over, so a later
        /// matching label can still be found.
        /// </summary>
        public PointsLabelAnimated GetExistingPooledPointsLabelAnimated(HexCell cell, PointsLabelBuildingType type = PointsLabelBuildingType.Building)
        {
            foreach (var elem in pooledPointsLabelsAnimated)
            {
                if (elem.GetHexCell() == cell)
                {
                    if (elem.pointsLabelBuildingType == type)
                    {
                        return elem;
                    }
                    else if (!elem.gameObject.activeSelf)
                    {
                        return null;
                    }
                }
            }
            return null;
        }
        public PointsRangeLabelAnimated GetExistingPooledPointsRangeLabelAnimated(HexCell cell, HexCell buildingCell)
        {
            foreach (var elem in pooledPointsRangeLabelsAnimated)
            {
                // Matching on the pair lets one cell carry several range labels, one per building
                // cell.
                if (elem.GetHexCell() == cell && elem.buildingHexCell == buildingCell)
                {
                    return elem;
                }
            }
            return null;
        }
        public BuildingButton GetExistingPooledBuildingButton(HexCell cell)
        {
            return GetExistingPooledElement(cell, pooledBuildingButtons);
        }

        public T GetPooledElement<T>(HexCell cell, List<T> pool) where T : PooledUiElement
        {
            T existingElem = GetExistingPooledElement(cell, pool);
            // An existing element is returned as found, without being repositioned or reactivated.
            if (existingElem != null)
            {
                return existingElem;
            }
            return GetNewPooledElement(cell, pool);
        }
        public PointsLabel GetPooledPointsLabel(HexCell cell)
        {
            return GetPooledElement(cell, pooledPointsLabels);
        }
        public PointsLabelAnimated GetPooledPointsLabelAnimated(HexCell cell, PointsLabelBuildingType type = PointsLabelBuildingType.Building)
        {
            PointsLabelAnimated exist = GetExistingPooledPointsLabelAnimated(cell, type);
            if (exist != null)
            {
                exist.pointsLabelBuildingType = type;
                return exist;
            }
            // Binds cell and type through the fields directly instead of through SetHexCell.
            PointsLabelAnimated elem = GetPooledPointsLabelAnimated();
            elem.hexCell = cell;
            elem.pointsLabelBuildingType = type;
            // The cell's x and z become the 2D position, and its y is dropped.
            elem.SetPosition(new Vector2(cell.Position.x, cell.Position.z));
            elem.ActivateContent(true);
            elem.gameObject.SetActive(true);
            return elem;
        }
        public PointsRangeLabelAnimated GetPooledPointsRangeLabelAnimated(HexCell cell, HexCell buildingCell)
        {
            PointsRangeLabelAnimated exist = GetExistingPooledPointsRangeLabelAnimated(cell, buildingCell);
            if (exist != null)
            {
                return exist;
            }
            PointsRangeLabelAnimated elem = GetPooledPointsRangeLabelAnimated();
            elem.hexCell = cell;
            elem.buildingHexCell = buildingCell;
            elem.SetPosition(new Vector2(cell.Position.x, cell.Position.z));
            elem.ActivateContent(true);
            elem.gameObject.SetActive(true);
            return elem;
        }
        public BuildingButton GetPooledBuildingButton(HexCell cell)
        {
            return GetPooledElement(cell, pooledBuildingButtons);
        }

        /// <summary>
        /// Always takes a free or new element, even if one is already bound to cell;
        /// GetPooledElement(cell, pool) does the check for an existing element first.
        /// </summary>
        public T GetNewPooledElement<T>(HexCell cell, List<T> pool) where T : PooledUiElement
        {
            T elem = GetPooledElement(pool);
            elem.SetHexCell(cell);
            elem.SetPosition(new Vector2(cell.Position.x, cell.Position.z));
            elem.ActivateContent(true);
            elem.gameObject.SetActive(true);
            return elem;
        }
    }
}
