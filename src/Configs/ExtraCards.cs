using System;
using System.Collections.Generic;
using UnityEngine;

namespace TerraScape.Configs
{
    /// <summary>
    /// Extra cards: cards that are not buildings.
    /// </summary>
    public enum ExtraCardType
    {
        None = 0,
        /// <summary>
        /// Demolishes the building on the cell it is played on.
        /// </summary>
        DestroyBuilding
    }

    /// <summary>
    /// A number of extra cards of one type, e.g. in a player's hand.
    /// </summary>
    [Serializable]
    public class CardStack
    {
        public ExtraCardType cardType;
        public int count;

        public CardStack()
        {
        }

        public CardStack(ExtraCardType cardType, int count)
        {
            this.cardType = cardType;
            this.count = count;
        }
    }

    /// <summary>
    /// An extra card: how it is shown, where it can be played, what it changes there, its sound,
    /// and how it is handed out after a deck choice.
    /// </summary>
    [Serializable]
    public class ExtraCard
    {
        public ExtraCardType cardType;
        public string cardName;
        public string cardLoca;
        public string cardTooltip;
        public Sprite image;

        [Header("Placement")]
        public GameObject prefab;
        public GameObject previewPrefab;
        public GroundType groundType;
        public RotationStep rotationStep;
        public HexCellBiome changedMapBiome;
        public bool changeMapBiomeOnPreview;
        public int points;

        [Header("Sound")]
        public AudioClip buildSfx;
        public float buildSfxVolumeScale = 1f;

        /// <summary>
        /// Chance (0..1) that dropCount cards are handed out after a deck choice, once the player
        /// level is at least minLevel.
        /// </summary>
        [Header("Drop")]
        public float dropChance;
        public int minLevel;
        public int dropCount = 1;

        public ExtraCard()
        {
        }

        /// <summary>
        /// A copy of the card, so a selected card can be changed without touching the config.
        /// </summary>
        public ExtraCard(ExtraCard other)
        {
            cardType = other.cardType;
            cardName = other.cardName;
            cardLoca = other.cardLoca;
            cardTooltip = other.cardTooltip;
            image = other.image;
            prefab = other.prefab;
            previewPrefab = other.previewPrefab;
            groundType = other.groundType;
            rotationStep = other.rotationStep;
            changedMapBiome = other.changedMapBiome;
            changeMapBiomeOnPreview = other.changeMapBiomeOnPreview;
            points = other.points;
            buildSfx = other.buildSfx;
            buildSfxVolumeScale = other.buildSfxVolumeScale;
            dropChance = other.dropChance;
            minLevel = other.minLevel;
            dropCount = other.dropCount;
        }

        public AudioClip GetBuildSfx()
        {
            return buildSfx;
        }

        public float GetBuildSfxVolumeScale()
        {
            return buildSfxVolumeScale;
        }

        /// <summary>
        /// "Name (Type: X)" padded to 50 columns, then points and ground, for the console.
        /// </summary>
        public string ToConsoleString()
        {
            string str = cardName + " (Type: " + cardType.ToString() + ")";
            str = str.PadRight(50);
            str += "Points: " + points.ToString() + " / Ground: " + groundType.ToString();
            return str;
        }
    }

    /// <summary>
    /// All extra cards.
    /// </summary>
    [Serializable]
    public class ExtraCards
    {
        public List<ExtraCard> extraCards = new List<ExtraCard>();

        /// <summary>
        /// Null for a type without a card.
        /// </summary>
        public ExtraCard GetCardByType(ExtraCardType cardType)
        {
            return extraCards.Find(x => x.cardType == cardType);
        }

        /// <summary>
        /// The card with exactly that name; null if there is none.
        /// </summary>
        public ExtraCard GetCardByName(string cardName)
        {
            return extraCards.Find(x => x.cardName == cardName);
        }

        public List<ExtraCard> GetAllExtras()
        {
            return extraCards;
        }

        /// <summary>
        /// Rolls each card the player level allows against its drop chance and returns a stack of
        /// dropCount cards for each card that passes; the list may be empty.
        /// </summary>
        public List<CardStack> TryGetAllCardStacksByChanceAndLevel(int level)
        {
            List<CardStack> cardStacks = new List<CardStack>();
            foreach (ExtraCard card in extraCards)
            {
                if (card.cardType != ExtraCardType.None && level >= card.minLevel && card.dropCount > 0
                    && UnityEngine.Random.value < card.dropChance)
                {
                    cardStacks.Add(new CardStack(card.cardType, card.dropCount));
                }
            }
            return cardStacks;
        }
    }
}
