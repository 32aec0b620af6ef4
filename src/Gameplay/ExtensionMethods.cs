/*
 * Gameplay extension helpers. They check whether decks and buildings are unlocked for the local
 * player, detect duplicate notifications in a queue, filter and print built buildings and extras,
 * and update Deterministics lists in place. They also gather building, feature and biome influence
 * entries for display and find merged-building formations around a hex cell. Many of them read
 * global state from Game.currentGame, GameData.loadedData and Configurations._configs, so those
 * must be set before calling. Unlock checks chain from BuildingType to Building to Deck to
 * DeckType, and the influence helpers share one sign filter and a descending sort by points.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using TerraScape.Configs;
using TerraScape.Utilities;
using TerraScape.Map;
using TerraScape.UI;

using UnityEngine;

using HexCellFeature = TerraScape.Configs.HexCellFeature;
using Building = TerraScape.Configs.Building;

namespace TerraScape.Gameplay
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// Delegates to the DeckType overload using the deck's deckType, so both overloads give the
        /// same result for the same type.
        /// </summary>
        public static bool isUnlocked(this Deck deck)
        {
            return isUnlocked(deck.deckType);
        }
        /// <summary>
        /// The result depends on the current map's unlock data for this deck type. With no entry
        /// the deck counts as locked. Otherwise unlockByKeep chooses whether the keep level or the
        /// player level is compared. The test is inclusive: keepUnlockLevel 3 with keep level 2
        /// gives false, and keep level 3 gives true.
        /// </summary>
        public static bool isUnlocked(this DeckType deckType)
        {
            var deck = Game.currentGame.currentMapInfo.GetDeckUnlockDataByType(deckType);

            if (deck.HasValue)
            {
                if (deck.Value.unlockByKeep)
                    return deck.Value.keepUnlockLevel <= Game.currentGame.localPlayer.GetCurrentKeepLevel();
                else
                    return deck.Value.playerUnlockLevel <= Game.currentGame.localPlayer.GetCurrentLevel();
            }
            else
                return false;
        }
        /// <summary>
        /// None is rejected before any config lookup. Other types are resolved from the building
        /// configs and passed to the Building overload.
        /// </summary>
        public static bool isUnlocked(this BuildingType buildingType)
        {
            if (buildingType == BuildingType.None) return false;
            var building = Configurations._configs.buildings.GetBuildingByType(buildingType);
            return isUnlocked(building);
        }
        /// <summary>
        /// Free and Multiplayer need two things: the building's main deck must be unlocked, and the
        /// player's level in that deck must reach the building's unlock level in the deck.
        /// Challenge mode unlocks only buildings listed in the loaded challenge data. Any other
        /// mode returns false.
        /// </summary>
        public static bool isUnlocked(this Building building)
        {
            if (building != null && (GameData.loadedData.gameMode == GameMode.Free || GameData.loadedData.gameMode == GameMode.Multiplayer))
            {
                // The deck checked is the one named by the building's mainBuildingInDeck, not a
                // deck found by searching.
                var deck = Configurations._configs.decks.GetDeckByType(building.mainBuildingInDeck);

                if (!isUnlocked(deck)) return false;

                var deckLevelOfPlayer = Game.currentGame.localPlayer.GetCurrentDeckLevel(building.mainBuildingInDeck);

                // Inclusive comparison: with an unlock level of 2 inside the deck, deck level 2
                // gives true and deck level 1 gives false.
                return deck.GetDeckUnlockLevelOfBuilding(building.buildingType) <= deckLevelOfPlayer;
            }

            // Reached when the building is null or the mode is neither Free nor Multiplayer.
            if (GameData.loadedData.gameMode == GameMode.Challenge)
            {
                // Any listed entry with the same building type unlocks it. Order and duplicates in
                // the challenge list make no difference.
                foreach(var db in GameData.loadedData.challengeData.buildings)
                {
                    if (db.buildingType == building.buildingType)
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns true if the queue already holds a deck-unlock notification for the same deck.
        /// Other notification types fail the is test and are skipped, so a mixed queue is fine.
        /// </summary>
        public static bool ContainsNotification(this List<NotificationData> notificationQueue, UnlockDeckNotificationData notificationData)
        {
            foreach (var notification in notificationQueue)
            {
                if (notification is UnlockDeckNotificationData)
                {
                    var notificationD = notification as UnlockDeckNotificationData;
                    if (notificationD.newlyUnlockedDeck == notificationData.newlyUnlockedDeck)
                        return true;
                }
            }
            return false;
        }
        /// <summary>
        /// A building-unlock entry matches when both deck type and deck level are equal. The lists
        /// of unlocked buildings are not compared here, unlike the ContainsData overload for this
        /// type.
        /// </summary>
        public static bool ContainsNotification(this List<NotificationData> notificationQueue, UnlockBuildingNotificationData notificationData)
        {
            foreach (var notification in notificationQueue)
            {
                if (notification is UnlockBuildingNotificationData)
                {
                    var notificationD = notification as UnlockBuildingNotificationData;
                    if (notificationD.deckType == notificationData.deckType && notificationD.deckLevel == notificationData.deckLevel)
                        return true;
                }
            }
            return false;
        }
        /// <summary>
        /// A keep-upgrade entry matches on the keep level of its upgrade step alone.
        /// </summary>
        public static bool ContainsNotification(this List<NotificationData> notificationQueue, UpgradeKeepNotificationData notificationData)
        {
            foreach (var notification in notificationQueue)
            {
                if (notification is UpgradeKeepNotificationData)
                {
                    var notificationD = notification as UpgradeKeepNotificationData;
                    if (notificationD.keepUpgradeStep.keepLevel == notificationData.keepUpgradeStep.keepLevel)
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Builds one debug line from four parts: the indentation, then the configured name and
        /// type, then ExtendWidth(50), then points, the cell's current biome and its feature type.
        /// The cell is looked up from the building's coordinates on the current hex grid.
        /// </summary>
        public static string ToConsoleString(this BuiltBuilding builtBuilding, int indentation = 0)
        {
            var building = Configurations._configs.buildings.GetBuildingByType(builtBuilding.buildingType);
            var cell = Game.currentGame.hexGrid.GetCell(builtBuilding.coordinates);

            var indentationStr = Helper.GetIndentationStr(indentation);

            string str = indentationStr + building.buildingName + " (Type: " + building.buildingType.ToString() + ")";
            str = str.ExtendWidth(50);
            str += "Points: " + builtBuilding.points.ToString() + " / Biome: " + cell.CurrentBiome.ToString() + " / Previous Cell Feature: " + cell.FeatureType.ToString();

            return str;
        }

        /// <summary>
        /// Returns a new list in input order and leaves the input untouched. The result is empty
        /// when nothing matches.
        /// </summary>
        public static List<BuiltBuilding> GetAllByType(this List<BuiltBuilding> builtBuildings, BuildingType type)
        {
            var newList = new List<BuiltBuilding>();

            foreach (var building in builtBuildings)
            {
                if (building.buildingType == type)
                    newList.Add(building);
            }

            return newList;
        }
        /// <summary>
        /// The owner test uses string.Equals, an exact, case-sensitive comparison. The type and the
        /// owner must both match.
        /// </summary>
        public static List<BuiltBuilding> GetAllOwnByType(this List<BuiltBuilding> builtBuildings, string playerId, BuildingType type)
        {
            var newList = new List<BuiltBuilding>();

            foreach (var building in builtBuildings)
            {
                if (building.buildingType == type && building.playerId.Equals(playerId))
                    newList.Add(building);
            }

            return newList;
        }
        /// <summary>
        /// Matches against the configured buildingName for each built building's type, not against
        /// data stored on the built building. A null or empty name returns an empty list without
        /// scanning.
        /// </summary>
        public static List<BuiltBuilding> GetAllByName(this List<BuiltBuilding> builtBuildings, string name, bool caseSensitive = true)
        {
            var newList = new List<BuiltBuilding>();

            if (string.IsNullOrEmpty(name)) return newList;

            foreach (var building in builtBuildings)
            {
                var buildingName = Configurations._configs.buildings.GetBuildingByType(building.buildingType).buildingName;
                var otherName = name;
                // Case-insensitive mode lowercases both sides with ToLower. The comparison then
                // uses the current culture's casing rules.
                if (!caseSensitive)
                {
                    buildingName = buildingName.ToLower();
                    otherName = otherName.ToLower();
                }
                if (buildingName.Equals(otherName))
                    newList.Add(building);
            }

            return newList;
        }

        /// <summary>
        /// Prints only indentation, the extra card's name and its type. There are no stats, unlike
        /// the BuiltBuilding overload.
        /// </summary>
        public static string ToConsoleString(this BuiltExtra extra, int indentation = 0)
        {
            var extraCard = Configurations._configs.extraCards.GetCardByType(extra.extraType);
            Game.currentGame.hexGrid.GetCell(extra.coordinates);

            var indentationStr = Helper.GetIndentationStr(indentation);

            string str = indentationStr + extraCard.cardName + " (Type: " + extraCard.cardType.ToString() + ")";

            return str;
        }
        /// <summary>
        /// Works like the BuiltBuilding GetAllByName, but matches against the configured cardName
        /// of each extra's type.
        /// </summary>
        public static List<BuiltExtra> GetAllByName(this List<BuiltExtra> builtExtras, string name, bool caseSensitive = true)
        {

            var newList = new List<BuiltExtra>();

            if (string.IsNullOrEmpty(name)) return newList;

            foreach (var extra in builtExtras)
            {
                var extraName = Configurations._configs.extraCards.GetCardByType(extra.extraType).cardName;
                var otherName = name;
                if (!caseSensitive)
                {
                    extraName = extraName.ToLower();
                    otherName = otherName.ToLower();
                }
                if (extraName.Equals(otherName))
                    newList.Add(extra);
            }

            return newList;
        }

        /// <summary>
        /// Adds an entry only when no entry with this enumValue exists. An existing entry keeps its
        /// old count: with (5, 3) present, TryAddWithCount(5, 9) changes nothing.
        /// </summary>
        public static void TryAddWithCount(this List<Deterministics> deterministics, int enumValue, int count)
        {
            for (int i = 0; i < deterministics.Count; i++)
            {
                if (deterministics[i].enumValue == enumValue) return;
            }

            deterministics.Add(new Deterministics { enumValue = enumValue, count = count });
        }
        /// <summary>
        /// Upsert: the first entry with this enumValue is replaced with the new count, otherwise a
        /// new entry is added. Writing a new element through the indexer works whether
        /// Deterministics is a class or a struct.
        /// </summary>
        public static void SetCount(this List<Deterministics> deterministics, int enumValue, int count)
        {
            for (int i = 0; i < deterministics.Count; i++)
            {
                if (deterministics[i].enumValue == enumValue)
                {
                    deterministics[i] = new Deterministics { enumValue = enumValue, count = count };
                    return;
                }
            }

            deterministics.Add(new Deterministics { enumValue = enumValue, count = count });
        }
        /// <summary>
        /// Adds to the first matching entry's count, or inserts the given count when there is no
        /// match. With (5, 3) present, AddCount(5, 2) gives (5, 5). On an empty list it gives (5,
        /// 2). Later duplicates of the same enumValue are never touched.
        /// </summary>
        public static void AddCount(this List<Deterministics> deterministics, int enumValue, int count)
        {
            for (int i = 0; i < deterministics.Count; i++)
            {
                if (deterministics[i].enumValue == enumValue)
                {
                    deterministics[i] = new Deterministics { enumValue = enumValue, count = deterministics[i].count + count };
                    return;
                }
            }

            deterministics.Add(new Deterministics { enumValue = enumValue, count = count });
        }
        /// <summary>
        /// Overwrites every count and keeps each enumValue. An empty list is left as it is.
        /// </summary>
        public static void SetCountToAll(this List<Deterministics> deterministics, int count)
        {
            for (int i = 0; i < deterministics.Count; i++)
            {
                deterministics[i] = new Deterministics { enumValue = deterministics[i].enumValue, count = count };
            }
        }

        /// <summary>
        /// Filters by the groundType in each building type's config. FindAll returns a new list in
        /// the original order.
        /// </summary>
        public static List<BuiltBuilding> GetBuiltBuildingsByGroundType(this List<BuiltBuilding> builtBuildings, GroundType type)
        {
            return builtBuildings.FindAll((building) => Configurations._configs.buildings.GetBuildingByType(building.buildingType).groundType == type);
        }
        /// <summary>
        /// Same filter as GetBuiltBuildingsByGroundType, applied to deck buildings.
        /// </summary>
        public static List<DeckBuilding> GetDeckBuildingsByGroundType(this List<DeckBuilding> deckBuildings, GroundType type)
        {
            return deckBuildings.FindAll((building) => Configurations._configs.buildings.GetBuildingByType(building.buildingType).groundType == type);
        }
        /// <summary>
        /// Joins building, feature and biome influences for one sign, then sorts by points, highest
        /// first. OrderByDescending is stable, so ties keep source order: buildings, then features,
        /// then biomes. Only building influences respect showOnlyUnlockedBuildings.
        /// </summary>
        public static List<InfluenceInfo> GetInfluences(this Building building, int sign, bool showOnlyUnlockedBuildings = false)
        {
            List<InfluenceInfo> influences = new List<InfluenceInfo>();
            influences.AddRange(building.GetBuildingInfluences(sign, showOnlyUnlockedBuildings));
            influences.AddRange(building.GetFeatureInfluences(sign));
            influences.AddRange(building.GetBiomeInfluences(sign));
            return influences.OrderByDescending((x) => x.points).ToList();
        }
        /// <summary>
        /// Collects positive entries, then negative ones, then sorts them together. Zero-point
        /// entries pass neither sign test, so they never appear here.
        /// </summary>
        public static List<InfluenceInfo> GetBuildingInfluences(this Building building, bool showOnlyUnlockedBuildings = false)
        {
            List<InfluenceInfo> influences = new List<InfluenceInfo>();
            influences.AddRange(building.GetBuildingInfluences(1, showOnlyUnlockedBuildings));
            influences.AddRange(building.GetBuildingInfluences(-1, showOnlyUnlockedBuildings));
            return influences.OrderByDescending((x) => x.points).ToList();
        }
        /// <summary>
        /// Sign filter: 0 keeps any nonzero points, a positive sign keeps points &gt; 0 and a
        /// negative sign keeps points &lt; 0. For example, entries of +3, -2 and 0 with sign -1
        /// give only -2. Entries of type None are skipped.
        /// </summary>
        public static List<InfluenceInfo> GetBuildingInfluences(this Building building, int sign, bool showOnlyUnlockedBuildings = false)
        {
            List<InfluenceInfo> influences = new List<InfluenceInfo>();

            List<Building.BuildingInfluence> list = new List<Building.BuildingInfluence>(building.buildingInfluences);
            // Sorting by the enum's integer value first fixes the order of tied entries after the
            // final stable descending sort.
            list = list.OrderBy((x) => (int)x.buildingType).ToList();

            foreach (var inf in list)
            {
                if (inf.buildingType != BuildingType.None)
                {
                    var infBuilding = Configurations._configs.buildings.GetBuildingByType(inf.buildingType);
                    // The entry is kept when the filter is off or the influencing building is
                    // unlocked in the current game mode.
                    if (!showOnlyUnlockedBuildings || ExtensionMethods.isUnlocked(infBuilding))
                    {
                        if ((sign == 0 && inf.points != 0) || (sign > 0 && inf.points > 0) || (sign < 0 && inf.points < 0))
                            influences.Add(new InfluenceInfo(InfluenceType.Building, infBuilding.buildingLoca, infBuilding.tooltipLoca, infBuilding.image, inf.points, inf.highlight));
                    }
                }
            }

            influences = influences.OrderByDescending((x) => x.points).ToList();
            return influences;
        }
        /// <summary>
        /// Both-sign wrapper for merged-building influences, with the same ordering as
        /// GetBuildingInfluences.
        /// </summary>
        public static List<InfluenceInfo> GetMergedBuildingInfluences(this Building building, bool showOnlyUnlockedBuildings = false)
        {
            List<InfluenceInfo> influences = new List<InfluenceInfo>();
            influences.AddRange(building.GetMergedBuildingInfluences(1, showOnlyUnlockedBuildings));
            influences.AddRange(building.GetMergedBuildingInfluences(-1, showOnlyUnlockedBuildings));
            return influences.OrderByDescending((x) => x.points).ToList();
        }
        /// <summary>
        /// A merged building counts as unlocked only when every distinct building type in its
        /// formation is unlocked. A formation with no buildings counts as unlocked. The sign filter
        /// is the same as for building influences.
        /// </summary>
        public static List<InfluenceInfo> GetMergedBuildingInfluences(this Building building, int sign, bool showOnlyUnlockedBuildings = false)
        {
            List<InfluenceInfo> influences = new List<InfluenceInfo>();

            List<Building.MergedBuildingInfluence> list = new List<Building.MergedBuildingInfluence>(building.mergedBuildingInfluences);
            list = list.OrderBy((x) => (int)x.mergedBuildingType).ToList();

            foreach (var inf in list)
            {
                if (inf.mergedBuildingType != MergedBuildingType.None)
                {
                    var infMergedBuilding = Configurations._configs.mergedBuildings.GetMergedBuildingByType(inf.mergedBuildingType);

                    var unlocked = true;
                    // This unlock scan runs even when showOnlyUnlockedBuildings is false; its
                    // result is then ignored.
                    foreach (var bb in infMergedBuilding.GetBuildingsInFormation())
                    {
                        unlocked &= ExtensionMethods.isUnlocked(Configurations._configs.buildings.GetBuildingByType(bb));
                    }

                    if (showOnlyUnlockedBuildings && !unlocked) continue;

                    if ((sign == 0 && inf.points != 0) || (sign > 0 && inf.points > 0) || (sign < 0 && inf.points < 0))
                        influences.Add(new InfluenceInfo(InfluenceType.MergedBuilding, infMergedBuilding.mergedBuildingLoca, infMergedBuilding.tooltipLoca, infMergedBuilding.image, inf.points, inf.highlight));
                }
            }

            influences = influences.OrderByDescending((x) => x.points).ToList();
            return influences;
        }

        /// <summary>
        /// Both-sign wrapper for map feature influences, so zero-point entries are left out.
        /// </summary>
        public static List<InfluenceInfo> GetFeatureInfluences(this Building building)
        {
            List<InfluenceInfo> influences = new List<InfluenceInfo>();
            influences.AddRange(building.GetFeatureInfluences(1));
            influences.AddRange(building.GetFeatureInfluences(-1));
            return influences.OrderByDescending((x) => x.points).ToList();
        }
        /// <summary>
        /// The sign test runs before the config lookup, so a filtered-out feature is never looked
        /// up. Loca and tooltip ids are taken from the feature type of the looked-up config.
        /// </summary>
        public static List<InfluenceInfo> GetFeatureInfluences(this Building building, int sign)
        {
            List<InfluenceInfo> influences = new List<InfluenceInfo>();

            var list = new List<Building.MapFeatureInfluence>(building.mapFeatureInfluences);
            list = list.OrderBy((x) => (int)x.featureType).ToList();

            foreach (var inf in list)
            {
                if (inf.featureType != HexCellFeature.None)
                {
                    if ((sign == 0 && inf.points != 0) || (sign > 0 && inf.points > 0) || (sign < 0 && inf.points < 0))
                    {
                        var infMapFeature = Configurations._configs.mapFeatures.GetMapFeatureByType(inf.featureType);
                        influences.Add(new InfluenceInfo(InfluenceType.Feature, infMapFeature.featureType.ToLocaId(), infMapFeature.featureType.ToTooltipLocaId(), infMapFeature.image, inf.points, inf.highlight));
                    }
                }
            }

            influences = influences.OrderByDescending((x) => x.points).ToList();
            return influences;
        }

        /// <summary>
        /// Both-sign wrapper for biome influences, so zero-point entries are left out.
        /// </summary>
        public static List<InfluenceInfo> GetBiomeInfluences(this Building building)
        {
            List<InfluenceInfo> influences = new List<InfluenceInfo>();
            influences.AddRange(building.GetBiomeInfluences(1));
            influences.AddRange(building.GetBiomeInfluences(-1));
            return influences.OrderByDescending((x) => x.points).ToList();
        }
        /// <summary>
        /// Same sign filter and ordering as the feature version, applied to biome influences. Biome
        /// type None is skipped.
        /// </summary>
        public static List<InfluenceInfo> GetBiomeInfluences(this Building building, int sign)
        {
            List<InfluenceInfo> influences = new List<InfluenceInfo>();

            var list = new List<Building.MapBiomeInfluence>(building.mapBiomeInfluences);
            list = list.OrderBy((x) => (int)x.biomeType).ToList();

            foreach (var inf in list)
            {
                if (inf.biomeType != HexCellBiome.None)
                {
                    if ((sign == 0 && inf.points != 0) || (sign > 0 && inf.points > 0) || (sign < 0 && inf.points < 0))
                    {
                        var infMapBiome = Configurations._configs.mapBiomes.GetBiomeByType(inf.biomeType);
                        influences.Add(new InfluenceInfo(InfluenceType.Biome, infMapBiome.biomeType.ToLocaId(), infMapBiome.biomeType.ToTooltipLocaId(), infMapBiome.image, inf.points, inf.highlight));
                    }
                }
            }

            influences = influences.OrderByDescending((x) => x.points).ToList();
            return influences;
        }

        /// <summary>
        /// Finds a matching deck-unlock entry by casting each notification. A notification of
        /// another type throws on the cast, and the empty catch skips it. The result matches the
        /// ContainsNotification overload for this type.
        /// </summary>
        public static bool ContainsData(this List<NotificationData> notifications, UnlockDeckNotificationData data)
        {
            foreach (var notification in notifications)
            {
                try
                {
                    var d = (UnlockDeckNotificationData)notification;
                    if (d.newlyUnlockedDeck == data.newlyUnlockedDeck)
                        return true;
                }
                catch (Exception)
                {
                }
            }
            return false;
        }
        /// <summary>
        /// Stricter than ContainsNotification: it also needs the same number of newly unlocked
        /// buildings. Only the counts are compared, not which buildings they are.
        /// </summary>
        public static bool ContainsData(this List<NotificationData> notifications, UnlockBuildingNotificationData data)
        {
            foreach (var notification in notifications)
            {
                try
                {
                    var d = (UnlockBuildingNotificationData)notification;
                    if (d.deckType == data.deckType && d.deckLevel == data.deckLevel && d.newlyUnlockedBuildings.Count == data.newlyUnlockedBuildings.Count)
                        return true;
                }
                catch (Exception)
                {

                }
            }
            return false;
        }

        /// <summary>
        /// An on-map formation matches only when the center cell, the rotation direction and the
        /// formation (by IsEqualTo) are all equal.
        /// </summary>
        public static bool ContainsFormation(this List<MergedBuildingFormationOnMap> formationsOnMap, MergedBuildingFormationOnMap formationOnMap)
        {
            foreach (var f in formationsOnMap)
            {
                if (f.centerCell == formationOnMap.centerCell &&
                    f.rotationDirection == formationOnMap.rotationDirection &&
                    f.formation.IsEqualTo(formationOnMap.formation))
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Compares formations with IsEqualTo alone, with no map placement involved.
        /// </summary>
        public static bool ContainsFormation(this List<MergedBuildingFormation> formations, MergedBuildingFormation formation)
        {
            foreach (var f in formations)
            {
                if (f.IsEqualTo(formation)) return true;
            }
            return false;
        }
        /// <summary>
        /// The center cell is not compared, so the same shape anywhere on the map counts. A
        /// candidate must first pass IsSimilarTo, optionally allowing mirroring. Then each
        /// formation is rotated by its own rotation direction, and the two results must be
        /// IsEqualTo.
        /// </summary>
        public static bool ContainsSimilarFormation(this List<MergedBuildingFormationOnMap> formationsOnMap, MergedBuildingFormationOnMap formationOnMap, bool checkMirrored = false)
        {
            foreach (var f in formationsOnMap)
            {
                if (f.formation.IsSimilarTo(formationOnMap.formation, checkMirrored))
                {
                    var rot1 = f.formation.Rotate(f.rotationDirection);
                    var rot2 = formationOnMap.formation.Rotate(formationOnMap.rotationDirection);
                    if (rot1.IsEqualTo(rot2)) return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Uses IsSimilarTo alone, without the rotation check done by the on-map overload.
        /// </summary>
        public static bool ContainsSimilarFormation(this List<MergedBuildingFormation> formations, MergedBuildingFormation formation, bool checkMirrored = false)
        {
            foreach (var f in formations)
            {
                if (f.IsSimilarTo(formation, checkMirrored))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Finds every placement of the merged building's rotated formations that includes the
        /// given built cell. Each candidate center is the cell itself or one of its neighbours. A
        /// null or empty cell returns an empty list. A result records only the outer slots actually
        /// filled by matching buildings, so a placement with some required neighbours missing is
        /// still returned with those slots left unset. Duplicates are removed with
        /// ContainsFormation.
        /// </summary>
        public static List<MergedBuildingFormationOnMap> GetAllBuildingsInMergedBuildingShape(this HexCell hexCell, MergedBuilding possibleMergedBuilding)
        {
            List<MergedBuildingFormationOnMap> formationsOnMap = new List<MergedBuildingFormationOnMap>();

            if (hexCell != null && hexCell.BuildingType != BuildingType.None)
            {
                List<HexCell> allCellsAround = new List<HexCell>() { hexCell };
                
                allCellsAround.AddRange(hexCell.neighbors.ToList());

                foreach (var formation in possibleMergedBuilding.GetRotatedFormations())
                {
                    foreach (var cell in allCellsAround)
                    {
                        if (cell != null)
                        {
                            var centerOfFormation = possibleMergedBuilding.formation.centerBuilding;
                            // A center of None acts as a wildcard and accepts any candidate cell.
                            // Otherwise the candidate must hold the center building.
                            if (centerOfFormation == BuildingType.None || cell.BuildingType == centerOfFormation)
                            {
                                var newFormation = new MergedBuildingFormation();
                                newFormation.centerBuilding = centerOfFormation;

                                bool hasAllConnections = true;
                                // The given cell must be the candidate center or one of its six
                                // neighbours for the placement to count. This is checked for every
                                // direction, whether or not its slot matched.
                                bool hasGivenCell = (cell == hexCell);
                                for (int i = 0; i < 6; i++)
                                {
                                    // The slot before i, wrapping around: i = 0 gives 5 and i = 3
                                    // gives 2, so the first and last slots are checked as
                                    // adjacent.
                                    int prev = (i + 6 - 1) % 6;
                                    var outerBuilding = formation.outerBuildings[i];

                                    var neighbor = cell.GetNeighbor((HexDirection)i);
                                    hasGivenCell |= (neighbor == hexCell);
                                    // When the slot requires a building, a missing neighbour
                                    // fails this test.
                                    if (outerBuilding == BuildingType.None || (neighbor != null && neighbor.BuildingType == outerBuilding))
                                    {
                                        if (outerBuilding != BuildingType.None)
                                        {
                                            // Cliff or Slope edges between the center and a
                                            // matched outer building reject the whole placement,
                                            // even when every other slot matches.
                                            var edgeType = cell.GetEdgeType(neighbor);
                                            hasAllConnections &= edgeType != HexEdgeType.Cliff && edgeType != HexEdgeType.Slope;
                                            var prevNeighbor = cell.GetNeighbor((HexDirection)prev);
                                            // The edge between two adjacent outer cells is checked
                                            // when the previous slot requires a building and its
                                            // neighbour exists, even if that neighbour holds a
                                            // different building.
                                            if (formation.outerBuildings[prev] != BuildingType.None && prevNeighbor != null)
                                            {
                                                var directionType = prevNeighbor.GetEdgeType(neighbor);
                                                hasAllConnections &= directionType != HexEdgeType.Cliff && directionType != HexEdgeType.Slope;
                                            }
                                        }
                                        if (outerBuilding == BuildingType.None || (neighbor != null && neighbor.BuildingType == outerBuilding))
                                        {
                                            // The requirement is copied into the result only for
                                            // slots that matched. Slots that did not match are
                                            // left unwritten.
                                            newFormation.outerBuildings[i] = outerBuilding;
                                        }
                                    }
                                }
                                // Connections are checked only across matched slots, so missing
                                // required buildings do not reject the placement.
                                if (hasGivenCell && hasAllConnections)
                                {
                                    // The rotation stored is the one of the rotated formation that
                                    // produced the match. The result formation holds only the
                                    // matched slots, not the full rotated formation.
                                    var onMapFormation = new MergedBuildingFormationOnMap() { centerCell = cell, rotationDirection = formation.rotation, formation = newFormation };
                                    if (!formationsOnMap.ContainsFormation(onMapFormation))
                                        formationsOnMap.Add(onMapFormation);
                                }
                            }
                        }
                    }
                }
            }

            return formationsOnMap;
        }

        /// <summary>
        /// Returns the distinct building types of the formation. The center comes first if it is
        /// not None, then the outer slots in index order, skipping None and repeats. For example,
        /// center A with outer slots [B, None, B, C, None, A] gives [A, B, C].
        /// </summary>
        public static List<BuildingType> GetBuildingsInFormation(this MergedBuilding mergedBuilding)
        {
            List<BuildingType> list = new List<BuildingType>();
            if (mergedBuilding.formation.centerBuilding != BuildingType.None)
                list.Add(mergedBuilding.formation.centerBuilding);

            for (int i = 0; i < 6; i++)
            {
                var type = mergedBuilding.formation.outerBuildings[i];
                if (type != BuildingType.None && !list.Contains(type))
                    list.Add(type);
            }

            return list;
        }
    }
}
