/*
 * A pooled in-world button bound to a hex cell. SetContent fills a localized label and an icon and
 * shows one or both of them, and every click calls UpgradeKeep on the current game, whatever cell
 * the button sits on. The pooling system finds the button by its cell and hands it out again once
 * HidePooledObject has cleared that cell and deactivated it.
 */
using DG.Tweening;
using TerraScape.Gameplay;
using TerraScape.Loca;
using TerraScape.Map;
using TerraScape.Utilities;
using UnityEngine;
using UnityEngine.UI;

namespace TerraScape.UI
{
    public class BuildingButton : PooledUiElement
    {
        [SerializeField]
        private Button button;
        [SerializeField]
        private Transform textContainer;
        [SerializeField]
        private TMPLocalization locaText;
        [SerializeField]
        private Transform imageContainer;
        [SerializeField]
        private Image image;

        [SerializeField]
        BuildingButtonType buttonType;

        public HexCell hexCell { get => _hexCell; set => _hexCell = value; }

        public override HexCell GetHexCell()
        {
            return hexCell;
        }

        public override void SetHexCell(HexCell hexCell)
        {
            this.hexCell = hexCell;
        }

        public override void Start()
        {
            base.Start();

            // The listener is added in Start, so it is attached once for each instance.
            button.onClick.AddListener(OnClick);
        }

        public void SetContent(string locaId, Sprite icon)
        {
            locaText.SetLoca(locaId);
            image.sprite = icon;

            // Both contents are always assigned, and buttonType only picks what is visible: Icon
            // hides the text, Text hides the image, and any other value shows both.
            textContainer.gameObject.SetActive(buttonType != BuildingButtonType.Icon);
            imageContainer.gameObject.SetActive(buttonType != BuildingButtonType.Text);

            RebuildLayout();
        }

        private void OnClick()
        {
            Game.currentGame.UpgradeKeep();
        }

        protected override void Hide()
        {
        }

        public override void HidePooledObject()
        {
            // The cell must be cleared because GetExistingPooledElement also matches inactive
            // buttons by cell, and it would otherwise return this button for its old cell.
            hexCell = null;
            gameObject.SetActive(false);
            Hide();
            customPosition = null;
        }
    }
}
