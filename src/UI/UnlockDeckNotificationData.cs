/*
 * Carries one newly unlocked deck and turns it into a single localization tag for the deck name,
 * tinted with the deck colour.
 */
using System.Collections.Generic;
using TerraScape.Configs;
using TerraScape.Loca;

namespace TerraScape.UI {
    public class UnlockDeckNotificationData : NotificationData {
        public DeckType newlyUnlockedDeck;

        public UnlockDeckNotificationData(DeckType newlyUnlockedDeck) {
            this.newlyUnlockedDeck = newlyUnlockedDeck;
        }

        public LocaTagStyle[] GetLocaTags() {
            Deck deck = Configurations._configs.decks.GetDeckByType(newlyUnlockedDeck);

            List<LocaStyleType> locaStyles = new List<LocaStyleType>() {LocaStyleType.Color};

            return new LocaTagStyle[] {new LocaTagStyle() {
                locaID = deck.deckLoca,
                locaTagType = LocaTagType.Deck,
                color = deck.color,
                locaStyles = locaStyles
            }
        };
    }
}
}
