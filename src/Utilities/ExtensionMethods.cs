using System.Collections.Generic;
using TerraScape.Configs;
using UnityEngine;

namespace TerraScape.Utilities
{
    public static class ExtensionMethods
    {
        #region String
        /// <summary>
        /// The same number for the same text in every run (string.GetHashCode differs between
        /// runs on .NET): 32-bit FNV-1a over the characters.
        /// </summary>
        public static int GetStableHashCode(this string text)
        {
            unchecked
            {
                uint hash = 2166136261;
                foreach (char c in text)
                {
                    hash = (hash ^ c) * 16777619;
                }
                return (int)hash;
            }
        }

        /// <summary>
        /// Pads str on the right with fill up to width characters, so console columns line up;
        /// longer strings are left as they are.
        /// </summary>
        public static string ExtendWidth(this string str, int width, char fill = ' ')
        {
            return str.PadRight(width, fill);
        }

        /// <summary>
        /// "forest" gives "Forest"; the rest of the string is left as it is.
        /// </summary>
        public static string ToUpperFirstChar(this string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return str;
            }

            return char.ToUpperInvariant(str[0]) + str.Substring(1);
        }
        #endregion

        #region List
        /// <summary>
        /// A random item of the list, drawn from the engine's generator; an empty list throws.
        /// </summary>
        public static T GetRandomObjectFromList<T>(this List<T> list)
        {
            return list[Random.Range(0, list.Count)];
        }
        #endregion

        #region Maps
        /// <summary>
        /// A grey image of the map, map[x, y] giving pixel (x, y), e.g. 0 black and 1 white.
        /// </summary>
        public static Texture2D ArrayToImage(this float[,] map)
        {
            int width = map.GetLength(0);
            int height = map.GetLength(1);
            Texture2D texture = new Texture2D(width, height);
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    float value = map[x, y];
                    texture.SetPixel(x, y, new Color(value, value, value));
                }
            }
            return texture;
        }

        /// <summary>
        /// A new map holding the product of both maps at each point; both must be the same size.
        /// </summary>
        public static float[,] MultiplyMaps(this float[,] map, float[,] otherMap)
        {
            int width = map.GetLength(0);
            int height = map.GetLength(1);
            float[,] result = new float[width, height];
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    result[x, y] = map[x, y] * otherMap[x, y];
                }
            }
            return result;
        }

        /// <summary>
        /// A new map holding the sum of both maps at each point; both must be the same size.
        /// </summary>
        public static float[,] AddMap(this float[,] map, float[,] otherMap)
        {
            int width = map.GetLength(0);
            int height = map.GetLength(1);
            float[,] result = new float[width, height];
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    result[x, y] = map[x, y] + otherMap[x, y];
                }
            }
            return result;
        }

        /// <summary>
        /// A new map with 1 where the value is above threshold and 0 elsewhere.
        /// </summary>
        public static float[,] ConvertArrayToBinary(this float[,] map, float threshold)
        {
            int width = map.GetLength(0);
            int height = map.GetLength(1);
            float[,] result = new float[width, height];
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    result[x, y] = map[x, y] > threshold ? 1f : 0f;
                }
            }
            return result;
        }
        #endregion

        #region Cards
        /// <summary>
        /// Adds amount (negative to remove) to the stack of this building type; a stack that drops
        /// to 0 leaves the list (the hand is empty when the list is). A type not yet in the list is
        /// added when amount is positive.
        /// </summary>
        public static void AddOrRemoveBuilding(this List<DeckBuilding> buildings, BuildingType buildingType, int amount)
        {
            for (int i = 0; i < buildings.Count; i++)
            {
                if (buildings[i].buildingType == buildingType)
                {
                    if (buildings[i].count + amount > 0) buildings[i] = new DeckBuilding(buildingType, buildings[i].count + amount);
                    else buildings.RemoveAt(i);
                    return;
                }
            }

            if (amount > 0)
            {
                buildings.Add(new DeckBuilding(buildingType, amount));
            }
        }

        /// <summary>
        /// Sets the stack of this building type to count (never below 0), adding the type if it is
        /// not in the list yet.
        /// </summary>
        public static void SetBuilding(this List<DeckBuilding> buildings, BuildingType buildingType, int count)
        {
            count = Mathf.Max(0, count);
            for (int i = 0; i < buildings.Count; i++)
            {
                if (buildings[i].buildingType == buildingType)
                {
                    buildings[i] = new DeckBuilding(buildingType, count);
                    return;
                }
            }

            buildings.Add(new DeckBuilding(buildingType, count));
        }

        /// <summary>
        /// Adds amount (negative to remove) to the stack of this extra card type; a stack that drops
        /// to 0 leaves the list. A type not yet in the list is added when amount is positive.
        /// </summary>
        public static void AddOrRemoveExtra(this List<CardStack> extras, ExtraCardType extraType, int amount)
        {
            for (int i = 0; i < extras.Count; i++)
            {
                if (extras[i].cardType == extraType)
                {
                    if (extras[i].count + amount > 0) extras[i] = new CardStack(extraType, extras[i].count + amount);
                    else extras.RemoveAt(i);
                    return;
                }
            }

            if (amount > 0)
            {
                extras.Add(new CardStack(extraType, amount));
            }
        }

        /// <summary>
        /// Sets the stack of this extra card type to count (never below 0), adding the type if it
        /// is not in the list yet.
        /// </summary>
        public static void SetExtra(this List<CardStack> extras, ExtraCardType extraType, int count)
        {
            count = Mathf.Max(0, count);
            for (int i = 0; i < extras.Count; i++)
            {
                if (extras[i].cardType == extraType)
                {
                    extras[i] = new CardStack(extraType, count);
                    return;
                }
            }

            extras.Add(new CardStack(extraType, count));
        }
        #endregion
    }
}
