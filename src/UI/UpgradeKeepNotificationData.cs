/*
 * Carries a keep upgrade step and supplies one building tag naming the keep in the Timber deck's
 * colour.
 */
using TerraScape.Configs;
using TerraScape.Loca;

namespace TerraScape.UI {
    public class UpgradeKeepNotificationData : NotificationData {
        public KeepUpgradeStep keepUpgradeStep;

        public UpgradeKeepNotificationData(KeepUpgradeStep keepUpgradeStep) {
            this.keepUpgradeStep = keepUpgradeStep;
        }

        public LocaTagStyle[] GetLocaTags() {
            string buildingLoca = Configurations._configs.buildings.GetBuildingByType(BuildingType.Keep).buildingLoca;
            Deck deck = Configurations._configs.decks.GetDeckByType(DeckType.Timber);

            return new LocaTagStyle[] {
                new LocaTagStyle(buildingLoca, LocaTagType.Building, deck.color, true)
            };
        }
    }
}
