/*
 * Places the children of a layout group along a circular arc around the group's origin, centered
 * on startAngle and evenly spaced. Placement happens while Unity asks for layout input, so the
 * SetLayout methods have nothing left to do.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TerraScape.UI
{
    public class RadialLayout : LayoutGroup
    {
        [SerializeField] float radialDistance;
        [SerializeField, Range(0, 360)] float startAngle;
        [SerializeField, Range(0, 180)] float maxAngleOffset;
        [SerializeField, Range(0, 180)] float maxElementDistanceAngle;
        [SerializeField] bool invertedChildOrder;

        protected override void OnEnable()
        {
            base.OnEnable();
            CalculateRadial();
        }

        public override void SetLayoutHorizontal()
        {

        }

        public override void SetLayoutVertical()
        {

        }

        public override void CalculateLayoutInputVertical()
        {
            CalculateRadial();
        }

        public override void CalculateLayoutInputHorizontal()
        {
            CalculateRadial();
        }

        private void CalculateRadial()
        {
            m_Tracker.Clear();

            int count = transform.childCount;

            if (count <= 0)
            {
                return;
            }

            int divisions = Mathf.Max(1, count - 1);
            // Spacing is the smaller of maxElementDistanceAngle and an even split of the full 2 ×
            // maxAngleOffset arc. With 5 children, an offset of 60 and a max distance of 20, that
            // is min(20, 120 / 4) = 20, so the children sit at startAngle -40, -20, 0, 20 and 40.
            float angleSlice = Mathf.Min(maxElementDistanceAngle, (maxAngleOffset * 2) / divisions);
            float currentAngle = startAngle - (count > 1 ? divisions * angleSlice / 2 : 0);

            for (int i = 0; i < count; i++)
            {
                int index = invertedChildOrder ? count - 1 - i : i;
                RectTransform child = (RectTransform)transform.GetChild(index);

                if (child == null)
                    continue;

                // Adding the elements to the tracker stops the user from modifiying their positions via the editor.
                m_Tracker.Add(this, child,
                    DrivenTransformProperties.Anchors |
                    DrivenTransformProperties.AnchoredPosition |
                    DrivenTransformProperties.Pivot);
                // Angles are measured clockwise from straight up: 0 points to (0, 1) and 90 points
                // to (1, 0).
                Vector3 pos = new Vector3(Mathf.Sin(currentAngle * Mathf.Deg2Rad), Mathf.Cos(currentAngle * Mathf.Deg2Rad), 0f);
                child.localPosition = pos * radialDistance;
                child.anchorMin = child.anchorMax = child.pivot = new Vector2(0.5f, 0.5f);
                currentAngle += angleSlice;
            }
        }
    }
}
