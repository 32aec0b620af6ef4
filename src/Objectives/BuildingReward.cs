/*
 * Grants a number of buildings of one type as an objective reward. Start looks up the building
 * config and fills the display strings, sprite and tooltip. OnComplete adds the buildings to the
 * current game by building name.
 */
using TerraScape.Configs;
using TerraScape.GameEvents;
using TerraScape.Gameplay;
using TerraScape.Loca;
using UnityEngine;

namespace TerraScape.Objectives
{
    public class BuildingReward : ObjectiveReward
    {
        [SerializeField]
        private BuildingType buildingType;
        [SerializeField]
        private int amount = 1;

        private Building building;

        private void Start()
        {
            base.IsPositive = true;

            building = Configurations._configs.buildings.GetBuildingByType(buildingType);

            // Example: amount 2 gives "(2x <name>)" here and "2 x <name>" for GetAmount, with the
            // name localized in the current language.
            GetRewardDisplayString = $"({amount.ToString()}x {LocaDB.Get(building.buildingLoca, Settings.CurrentSettings.currentLanguage)})";
            GetAmount = $"{amount.ToString()} x {LocaDB.Get(building.buildingLoca, Settings.CurrentSettings.currentLanguage)}";

            GetSprite = building.image;
            GetTooltip = building.tooltipLoca;
        }

        protected override void OnComplete()
        {
            // Uses the building looked up in Start, so completion must come after Start has run.
            Game.currentGame.AddBuilding(building.buildingName, amount);
        }
    }
}
