/*
 * Carries a deck, its level and the buildings it just unlocked, and turns them into colour-styled
 * localization tags.
 */
using System.Collections.Generic;
using TerraScape.Configs;
using TerraScape.Loca;

namespace TerraScape.UI {
    public class UnlockBuildingNotificationData : NotificationData {
        public DeckType deckType;
        public int deckLevel;
        public List<BuildingType> newlyUnlockedBuildings;

        public UnlockBuildingNotificationData(DeckType deckType, int deckLevel,
            List<BuildingType> newlyUnlockedBuildings) {
            this.deckType = deckType;
            this.deckLevel = deckLevel;
            this.newlyUnlockedBuildings = newlyUnlockedBuildings;
        }

        /// <summary>
        /// Returns two tags, the building at index in newlyUnlockedBuildings followed by the deck,
        /// both tinted with the deck colour and sharing one style list instance; index must be a
        /// valid position in that list.
        /// </summary>
        public LocaTagStyle[] GetLocaTags(int index) {
            Deck deck = Configurations._configs.decks.GetDeckByType(deckType);

            string buildingLoca =
                Configurations._configs.buildings.GetBuildingByType(newlyUnlockedBuildings[index]).buildingLoca;

            List<LocaStyleType> locaStyles = new List<LocaStyleType>() {LocaStyleType.Color};

            return new LocaTagStyle[] {
                new LocaTagStyle() {
                    locaID = buildingLoca,
                    locaTagType = LocaTagType.Building,
                    color = deck.color,
                    locaStyles = locaStyles
                },
                new LocaTagStyle() {
                    locaID = deck.deckLoca,
                    locaTagType = LocaTagType.Deck,
                    color = deck.color,
                    locaStyles = locaStyles
                }
            };
        }
    }
}
