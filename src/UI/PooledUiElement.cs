/*
 * Base for pooled UI panels that follow a hex cell on screen. Each LateUpdate, and once in Awake,
 * it projects the cell's world position, or customPosition when set, to screen space and divides
 * it by the canvas scale factor to get an anchored position. Subclasses supply the cell accessors
 * and the hide logic.
 */
using System;
using TerraScape.Map;
using UnityEngine;
using UnityEngine.UI;

namespace TerraScape.UI
{
    public abstract class PooledUiElement : Panel
    {
        [SerializeField]
        protected RectTransform rectTransform;
        public System.Action onDestroy;
        public Canvas gameMenu;
        protected HexCell _hexCell;
        protected Vector3? customPosition;

        public abstract HexCell GetHexCell();
        public abstract void SetHexCell(HexCell hexCell);
        protected abstract void Hide();
        public abstract void HidePooledObject();

        /// <summary>
        /// Repositions every frame after all Update calls have run.
        /// </summary>
        private void LateUpdate()
        {
            UpdatePosition();
        }

        private void Awake()
        {
            UpdatePosition();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            onDestroy?.Invoke();
        }

        public void SetCustomPosition(Vector3? position)
        {
            customPosition = position;
        }

        public virtual void SetPosition(Vector2 position)
        {
            rectTransform.anchoredPosition = position;
        }

        public virtual void UpdatePosition()
        {
            // Does nothing without a cell. Subclasses override this to keep placing a label whose
            // cell has been cleared.
            if (rectTransform != null && GetHexCell() != null && gameMenu != null)
            {
                Vector3 worldPos = GetHexCell().WorldPosition;
                if (customPosition != null) worldPos = customPosition.Value;
                Vector2 position = Camera.main.WorldToScreenPoint(worldPos);
                float scaleFactor = gameMenu.scaleFactor;
                Vector2 AdjustedPosition = new Vector2(position.x / scaleFactor, position.y / scaleFactor);
                rectTransform.anchoredPosition = AdjustedPosition;
            }

        }
    }
}
