/*
 * Registers Mirror binary readers and writers for the network messages and game-state records that
 * server and clients exchange, so a NetworkWriter on one side and a NetworkReader on the other
 * agree byte for byte. Each write method appends fields in a fixed order, and its matching read
 * method consumes them in that same order. Nullable records lead with a bool presence flag and
 * read back as null when it is false; enums travel as their int value, except SceneOperation,
 * which is a single byte. Lists and arrays go through the library's WriteList/ReadList and
 * WriteArray/ReadArray, which find each element's handler in the static Writer<T>.write and
 * Reader<T>.read delegates. InitReadWriters fills those delegates before the first scene loads.
 */
using System;
using System.Collections.Generic;
using TerraScape.Configs;
using TerraScape.GameEvents;
using TerraScape.Gameplay;
using TerraScape.Loca;
using TerraScape.Networking;
using TerraScape.Objectives;
using TerraScape.Utilities;
using UnityEngine;
using static TerraScape.Utilities.SceneLoader;

namespace Mirror
{
    /// <summary>
    /// Holds only static methods and no fields of its own. The one piece of state it shares with
    /// the rest of the program is the library's per-type Writer&lt;T&gt;/Reader&lt;T&gt; delegate
    /// slots, which InitReadWriters assigns and everything else reads.
    /// </summary>
    public static class GeneratedNetworkCode
    {
        // TimeSnapshotMessage
        public static TimeSnapshotMessage _Read_TimeSnapshotMessage(NetworkReader reader)
        {
            // Nothing is consumed from the reader, because the message has no serialized fields. A
            // default instance is all the receiver needs, and this pairs with the writer below,
            // which emits nothing.
            return new TimeSnapshotMessage();
        }

        /// <summary>
        /// Writes zero bytes. If a field is ever added to the message, a read of the same type must
        /// be added at the same position in _Read_TimeSnapshotMessage, or every later read in the
        /// buffer shifts.
        /// </summary>
        public static void _Write_TimeSnapshotMessage(NetworkWriter writer, TimeSnapshotMessage value)
        {
        }

        // ReadyMessage
        public static ReadyMessage _Read_ReadyMessage(NetworkReader reader)
        {
            // Field-less message: the reader consumes no bytes and hands back a fresh default
            // ReadyMessage, matching the empty writer.
            return new ReadyMessage();
        }

        /// <summary>
        /// Empty body on purpose of symmetry: the reader above reads nothing, so writing anything
        /// here would misalign whatever follows in the buffer.
        /// </summary>
        public static void _Write_ReadyMessage(NetworkWriter writer, ReadyMessage value)
        {
        }

        // NotReadyMessage
        public static NotReadyMessage _Read_NotReadyMessage(NetworkReader reader)
        {
            // Like ReadyMessage, this carries no data; a default NotReadyMessage is returned
            // without touching the reader.
            return new NotReadyMessage();
        }

        /// <summary>
        /// Emits no bytes, mirroring _Read_NotReadyMessage, which consumes none.
        /// </summary>
        public static void _Write_NotReadyMessage(NetworkWriter writer, NotReadyMessage value)
        {
        }

        // AddPlayerMessage
        public static AddPlayerMessage _Read_AddPlayerMessage(NetworkReader reader)
        {
            // No fields are read, so the receiver gets a default AddPlayerMessage.
            return new AddPlayerMessage();
        }

        /// <summary>
        /// Zero-byte body, pairing with the empty reader above.
        /// </summary>
        public static void _Write_AddPlayerMessage(NetworkWriter writer, AddPlayerMessage value)
        {
        }

        // SceneMessage
        public static SceneMessage _Read_SceneMessage(NetworkReader reader)
        {
            // Reads sceneName, then the operation byte, then customHandling, which is the exact
            // order _Write_SceneMessage emits them. C# evaluates object-initializer members in
            // textual order, so reordering these three lines would assign bytes to the wrong
            // fields.
            return new SceneMessage
            {
                sceneName = reader.ReadString(),
                sceneOperation = _Read_SceneOperation(reader),
                customHandling = reader.ReadBool()
            };
        }

        /// <summary>
        /// Separate reader for the enum so it can also be registered on its own as
        /// Reader&lt;SceneOperation&gt;.read.
        /// </summary>
        public static SceneOperation _Read_SceneOperation(NetworkReader reader)
        {
            // The byte is cast straight to the enum with no range check, so any byte value comes
            // back as a SceneOperation, whether or not the enum names it.
            return (SceneOperation)reader.ReadByte();
        }

        /// <summary>
        /// Defines the SceneMessage layout: a length-prefixed string, then a one-byte operation,
        /// then a bool.
        /// </summary>
        public static void _Write_SceneMessage(NetworkWriter writer, SceneMessage value)
        {
            writer.WriteString(value.sceneName);
            // Routed through _Write_SceneOperation so this field shares the one-byte encoding that
            // the standalone Writer<SceneOperation> entry uses.
            _Write_SceneOperation(writer, value.sceneOperation);
            writer.WriteBool(value.customHandling);
        }

        /// <summary>
        /// Counterpart of _Read_SceneOperation, and registered as
        /// Writer&lt;SceneOperation&gt;.write.
        /// </summary>
        public static void _Write_SceneOperation(NetworkWriter writer, SceneOperation value)
        {
            // Narrowing cast in an unchecked context: only values 0 through 255 round-trip,
            // because higher bits are dropped. For example, a value of 2 goes out as the single
            // byte 2 and is cast back to the same member.
            writer.WriteByte((byte)value);
        }

        // CommandMessage
        public static CommandMessage _Read_CommandMessage(NetworkReader reader)
        {
            // Four fields in fixed order: the object's uint netId, a one-byte componentIndex (so
            // indices 0 through 255 are addressable), a 16-bit functionHash, and the
            // length-prefixed payload that holds the call's arguments.
            return new CommandMessage
            {
                netId = reader.ReadUInt(),
                componentIndex = reader.ReadByte(),
                functionHash = reader.ReadUShort(),
                payload = reader.ReadBytesAndSizeSegment()
            };
        }

        /// <summary>
        /// Writes exactly the four fields _Read_CommandMessage expects, in the same order; the
        /// payload's size prefix is what lets the reader know where the arguments end.
        /// </summary>
        public static void _Write_CommandMessage(NetworkWriter writer, CommandMessage value)
        {
            // netId first, because the reader fills netId from the first four bytes it sees.
            writer.WriteUInt(value.netId);
            writer.WriteByte(value.componentIndex);
            writer.WriteUShort(value.functionHash);
            // WriteBytesAndSizeSegment writes a length before the bytes, so an empty segment still
            // costs the length prefix.
            writer.WriteBytesAndSizeSegment(value.payload);
        }

        // RpcMessage
        public static RpcMessage _Read_RpcMessage(NetworkReader reader)
        {
            // Same four-field layout as CommandMessage (uint, byte, ushort, sized payload); the
            // two differ only in message type, not in their byte shape.
            return new RpcMessage
            {
                netId = reader.ReadUInt(),
                componentIndex = reader.ReadByte(),
                functionHash = reader.ReadUShort(),
                payload = reader.ReadBytesAndSizeSegment()
            };
        }

        /// <summary>
        /// Write order matches _Read_RpcMessage field for field; keep both in step if either
        /// changes.
        /// </summary>
        public static void _Write_RpcMessage(NetworkWriter writer, RpcMessage value)
        {
            writer.WriteUInt(value.netId);
            writer.WriteByte(value.componentIndex);
            writer.WriteUShort(value.functionHash);
            writer.WriteBytesAndSizeSegment(value.payload);
        }

        // RpcBufferMessage
        public static RpcBufferMessage _Read_RpcBufferMessage(NetworkReader reader)
        {
            // The only field is a length-prefixed byte segment, so the whole message is its size
            // prefix followed by that many bytes.
            return new RpcBufferMessage
            {
                payload = reader.ReadBytesAndSizeSegment()
            };
        }

        /// <summary>
        /// Single sized segment, read back by _Read_RpcBufferMessage with ReadBytesAndSizeSegment.
        /// </summary>
        public static void _Write_RpcBufferMessage(NetworkWriter writer, RpcBufferMessage value)
        {
            writer.WriteBytesAndSizeSegment(value.payload);
        }

        // SpawnMessage
        public static SpawnMessage _Read_SpawnMessage(NetworkReader reader)
        {
            // Nine fields in fixed order: uint netId, two bools, a ulong sceneId, a uint assetId,
            // position, rotation, scale, then the sized payload. The reader must consume exactly
            // these so anything after the message in the buffer starts at the right byte.
            return new SpawnMessage
            {
                netId = reader.ReadUInt(),
                isLocalPlayer = reader.ReadBool(),
                isOwner = reader.ReadBool(),
                sceneId = reader.ReadULong(),
                assetId = reader.ReadUInt(),
                position = reader.ReadVector3(),
                rotation = reader.ReadQuaternion(),
                scale = reader.ReadVector3(),
                payload = reader.ReadBytesAndSizeSegment()
            };
        }

        /// <summary>
        /// Mirrors _Read_SpawnMessage exactly. Note that isLocalPlayer comes before isOwner here,
        /// while ChangeOwnerMessage uses the opposite order.
        /// </summary>
        public static void _Write_SpawnMessage(NetworkWriter writer, SpawnMessage value)
        {
            writer.WriteUInt(value.netId);
            writer.WriteBool(value.isLocalPlayer);
            writer.WriteBool(value.isOwner);
            // sceneId is a 64-bit value while assetId below is 32-bit; swapping their order would
            // shift every later field by four bytes.
            writer.WriteULong(value.sceneId);
            writer.WriteUInt(value.assetId);
            writer.WriteVector3(value.position);
            writer.WriteQuaternion(value.rotation);
            // Scale reuses the Vector3 encoding used for position.
            writer.WriteVector3(value.scale);
            writer.WriteBytesAndSizeSegment(value.payload);
        }

        // ChangeOwnerMessage
        public static ChangeOwnerMessage _Read_ChangeOwnerMessage(NetworkReader reader)
        {
            // Reads netId, then isOwner, then isLocalPlayer. This is the reverse of the bool order
            // in SpawnMessage, so copying code between the two needs care.
            return new ChangeOwnerMessage
            {
                netId = reader.ReadUInt(),
                isOwner = reader.ReadBool(),
                isLocalPlayer = reader.ReadBool()
            };
        }

        /// <summary>
        /// Writes isOwner before isLocalPlayer to match _Read_ChangeOwnerMessage; both bools are
        /// one byte each.
        /// </summary>
        public static void _Write_ChangeOwnerMessage(NetworkWriter writer, ChangeOwnerMessage value)
        {
            writer.WriteUInt(value.netId);
            writer.WriteBool(value.isOwner);
            writer.WriteBool(value.isLocalPlayer);
        }

        // ObjectSpawnStartedMessage
        public static ObjectSpawnStartedMessage _Read_ObjectSpawnStartedMessage(NetworkReader reader)
        {
            // No payload: the receiver gets a default ObjectSpawnStartedMessage without consuming
            // bytes.
            return new ObjectSpawnStartedMessage();
        }

        /// <summary>
        /// Writes nothing, paired with the reader above.
        /// </summary>
        public static void _Write_ObjectSpawnStartedMessage(NetworkWriter writer, ObjectSpawnStartedMessage value)
        {
        }

        // ObjectSpawnFinishedMessage
        public static ObjectSpawnFinishedMessage _Read_ObjectSpawnFinishedMessage(NetworkReader reader)
        {
            // Field-less, like ObjectSpawnStartedMessage; nothing is read.
            return new ObjectSpawnFinishedMessage();
        }

        /// <summary>
        /// Empty writer matching the empty reader.
        /// </summary>
        public static void _Write_ObjectSpawnFinishedMessage(NetworkWriter writer, ObjectSpawnFinishedMessage value)
        {
        }

        // ObjectDestroyMessage
        public static ObjectDestroyMessage _Read_ObjectDestroyMessage(NetworkReader reader)
        {
            // The message is just the target object's netId.
            return new ObjectDestroyMessage
            {
                netId = reader.ReadUInt()
            };
        }

        /// <summary>
        /// One uint and nothing else, so _Read_ObjectDestroyMessage reads exactly one uint.
        /// </summary>
        public static void _Write_ObjectDestroyMessage(NetworkWriter writer, ObjectDestroyMessage value)
        {
            writer.WriteUInt(value.netId);
        }

        // ObjectHideMessage
        public static ObjectHideMessage _Read_ObjectHideMessage(NetworkReader reader)
        {
            // Same single-netId shape as ObjectDestroyMessage; only the message type tells them
            // apart.
            return new ObjectHideMessage
            {
                netId = reader.ReadUInt()
            };
        }

        /// <summary>
        /// Writes the one uint that _Read_ObjectHideMessage reads.
        /// </summary>
        public static void _Write_ObjectHideMessage(NetworkWriter writer, ObjectHideMessage value)
        {
            writer.WriteUInt(value.netId);
        }

        // EntityStateMessage
        public static EntityStateMessage _Read_EntityStateMessage(NetworkReader reader)
        {
            // netId followed by a length-prefixed payload; the prefix tells the reader how many
            // bytes belong to this entity's state.
            return new EntityStateMessage
            {
                netId = reader.ReadUInt(),
                payload = reader.ReadBytesAndSizeSegment()
            };
        }

        /// <summary>
        /// Same two-field order the reader expects.
        /// </summary>
        public static void _Write_EntityStateMessage(NetworkWriter writer, EntityStateMessage value)
        {
            writer.WriteUInt(value.netId);
            writer.WriteBytesAndSizeSegment(value.payload);
        }

        // NetworkPingMessage
        public static NetworkPingMessage _Read_NetworkPingMessage(NetworkReader reader)
        {
            // One double carrying the sender's clock value.
            return new NetworkPingMessage
            {
                clientTime = reader.ReadDouble()
            };
        }

        /// <summary>
        /// Writes only clientTime; the pong below carries it back next to a second time value.
        /// </summary>
        public static void _Write_NetworkPingMessage(NetworkWriter writer, NetworkPingMessage value)
        {
            writer.WriteDouble(value.clientTime);
        }

        // NetworkPongMessage
        public static NetworkPongMessage _Read_NetworkPongMessage(NetworkReader reader)
        {
            // Reads clientTime first, then serverTime, which is the order
            // _Write_NetworkPongMessage uses. Swapping them would silently mix the two clocks,
            // since both are doubles.
            return new NetworkPongMessage
            {
                clientTime = reader.ReadDouble(),
                serverTime = reader.ReadDouble()
            };
        }

        /// <summary>
        /// clientTime comes first so it lines up with the field the ping sent.
        /// </summary>
        public static void _Write_NetworkPongMessage(NetworkWriter writer, NetworkPongMessage value)
        {
            writer.WriteDouble(value.clientTime);
            writer.WriteDouble(value.serverTime);
        }

        // Enum MapSize Serializer
        public static void WriteMapSize(NetworkWriter writer, MapSize value)
        {
            // MapSize is sent as its underlying int; ReadMapSize casts it back.
            writer.WriteInt((int)value);
        }
        // Enum MapShape Serializer
        public static void WriteMapShape(NetworkWriter writer, MapShape value)
        {
            // Same int encoding as MapSize; the field order in WriteMapData is what tells the two
            // apart.
            writer.WriteInt((int)value);
        }
        // Enum LandscapeType Serializer
        public static void WriteLandscapeType(NetworkWriter writer, LandscapeType value)
        {
            // LandscapeType also goes out as an int.
            writer.WriteInt((int)value);
        }
        /// <summary>
        /// Reads one int and casts it with no validation, so an int the enum does not name still
        /// becomes a MapSize value.
        /// </summary>
        public static MapSize ReadMapSize(NetworkReader reader)
        {
            // For example, an int 1 on the wire becomes (MapSize)1, whichever member that is.
            return (MapSize)reader.ReadInt();
        }
        /// <summary>
        /// One int, cast to MapShape; the counterpart is WriteMapShape.
        /// </summary>
        public static MapShape ReadMapShape(NetworkReader reader)
        {
            return (MapShape)reader.ReadInt();
        }
        /// <summary>
        /// One int, cast to LandscapeType; the counterpart is WriteLandscapeType.
        /// </summary>
        public static LandscapeType ReadLandscapeType(NetworkReader reader)
        {
            return (LandscapeType)reader.ReadInt();
        }

        // GameData Serializer
        public static void WriteGameData(NetworkWriter writer, GameData value)
        {
            // A null GameData costs a single false byte. ReadGameData checks this flag first and
            // returns null without reading any further field.
            if (value == null)
            {
                writer.WriteBool(false);
                return;
            }
            // A true flag means the full record follows in the order below, and ReadGameData must
            // read the fields in that same order.
            writer.WriteBool(true);
            // gameMode and gameOverState are plain ints with no presence flag of their own.
            WriteGameMode(writer, value.gameMode);
            WriteGameOverState(writer, value.gameOverState);
            // The players list writes a count and then each PlayerData through
            // Writer<PlayerData>.write, which InitReadWriters sets to WritePlayerData.
            WritePlayerDataList(writer, value.players);
            // mapData may be null; WriteMapData writes its own flag, so no extra check is needed
            // here.
            WriteMapData(writer, value.mapData);
            WriteBuiltBuildingList(writer, value.builtBuildings);
            WriteBuiltMergedBuildingList(writer, value.builtMergedBuildings);
            WriteBuiltExtraList(writer, value.builtExtras);
            // This is GameData's own newlyUnlockedBuildings. PlayerData has a field of the same
            // name, written separately inside WritePlayerData.
            WriteBuildingTypeList(writer, value.newlyUnlockedBuildings);
            // challengeData comes last, so a reader that stops early only loses this trailing
            // part; its own flag handles null.
            WriteChallengeData(writer, value.challengeData);
        }

        /// <summary>
        /// The enum is written as its int value and read back by ReadGameMode.
        /// </summary>
        public static void WriteGameMode(NetworkWriter writer, TerraScape.Gameplay.GameMode value)
        {
            writer.WriteInt((int)value);
        }

        /// <summary>
        /// Shared by GameData and PlayerData, which both carry a gameOverState.
        /// </summary>
        public static void WriteGameOverState(NetworkWriter writer, TerraScape.Gameplay.GameOverState value)
        {
            writer.WriteInt((int)value);
        }

        /// <summary>
        /// WriteList dispatches each element by type, so it depends on
        /// Writer&lt;PlayerData&gt;.write being assigned before it runs.
        /// </summary>
        public static void WritePlayerDataList(NetworkWriter writer, List<PlayerData> value)
        {
            writer.WriteList(value);
        }



        /// <summary>
        /// After the presence flag, writes 19 fields: seven scalar fields (playerId and six ints),
        /// then twelve nested values. The count and order must match ReadPlayerData exactly.
        /// </summary>
        public static void WritePlayerData(NetworkWriter writer, PlayerData value)
        {
            // A false flag alone marks a null slot, so a null entry inside the players list
            // survives the round trip as null.
            if (value == null)
            {
                writer.WriteBool(false);
                return;
            }
            writer.WriteBool(true);
            writer.WriteString(value.playerId);
            writer.WriteInt(value.currentPoints);
            writer.WriteInt(value.previousDeckThreshhold);
            // The deck thresholds go previous then current, while the keep levels below go current
            // then previous. Keep this irregular order when editing either side.
            writer.WriteInt(value.currentDeckThreshhold);
            writer.WriteInt(value.currentLevel);
            // currentKeepLevel precedes previousKeepLevel here and in ReadPlayerData.
            writer.WriteInt(value.currentKeepLevel);
            writer.WriteInt(value.previousKeepLevel);
            WriteDeckBuildingList(writer, value.currentSelectableBuildings);
            WriteCardStackList(writer, value.currentSelectableExtraCards);
            // currentSelectableDecks is a list of plain DeckType ints, with no per-element flag.
            WriteDeckTypeList(writer, value.currentSelectableDecks);
            // The player's own gameOverState, separate from the one on GameData.
            WriteGameOverState(writer, value.gameOverState);
            WriteDeckLevelList(writer, value.deckLevels);
            // Per-player newlyUnlockedBuildings, distinct from the GameData field of the same
            // name.
            WriteBuildingTypeList(writer, value.newlyUnlockedBuildings);
            WriteDeckTypeList(writer, value.newlyUnlockedDecks);
            // WriteGameStats writes no presence flag, and ReadGameStats always constructs a new
            // GameStats, so the receiver never gets null for this field.
            WriteGameStats(writer, value.gameStats);
            WriteNotificationEntryDataList(writer, value.notificationEntryDatas);
            // deckDeterministics and buildingDeterministics share one element format, two ints
            // each. Only their position, deck list first, distinguishes them on the wire.
            WriteDeterministicsList(writer, value.deckDeterministics);
            WriteDeterministicsList(writer, value.buildingDeterministics);
            // objectives comes last. Each element carries its own presence flag through
            // WriteObjectiveData.
            WriteObjectiveDataList(writer, value.objectives);
        }

        /// <summary>
        /// Elements go through Writer&lt;DeckBuilding&gt;.write, which is WriteDeckBuilding.
        /// </summary>
        public static void WriteDeckBuildingList(NetworkWriter writer, List<DeckBuilding> value)
        {
            writer.WriteList(value);
        }


        /// <summary>
        /// Each element leads with a flag, so a null DeckBuilding inside a list reads back as null
        /// at the same index.
        /// </summary>
        public static void WriteDeckBuilding(NetworkWriter writer, DeckBuilding value)
        {
            if (value == null)
            {
                writer.WriteBool(false);
                return;
            }
            writer.WriteBool(true);
            // buildingType as an int, then count as an int, which is the order ReadDeckBuilding
            // uses.
            WriteBuildingType(writer, value.buildingType);
            writer.WriteInt(value.count);
        }

        /// <summary>
        /// BuildingType is written as an int. The same helper serves DeckBuilding, BuildingCount,
        /// DemolishedBuildingCount, HexCellData and BuiltBuilding.
        /// </summary>
        public static void WriteBuildingType(NetworkWriter writer, BuildingType value)
        {
            writer.WriteInt((int)value);
        }



        /// <summary>
        /// Elements are handled by WriteCardStack through the Writer&lt;CardStack&gt; slot.
        /// </summary>
        public static void WriteCardStackList(NetworkWriter writer, List<CardStack> value)
        {
            writer.WriteList(value);
        }


        /// <summary>
        /// Flagged record of two ints: the card type, then the count.
        /// </summary>
        public static void WriteCardStack(NetworkWriter writer, CardStack value)
        {
            if (value == null)
            {
                writer.WriteBool(false);
                return;
            }
            writer.WriteBool(true);
            // cardType uses the ExtraCardType int encoding that HexCellData and BuiltExtra also
            // use.
            WriteExtraCardType(writer, value.cardType);
            writer.WriteInt(value.count);
        }

        /// <summary>
        /// One int per ExtraCardType value.
        /// </summary>
        public static void WriteExtraCardType(NetworkWriter writer, ExtraCardType value)
        {
            writer.WriteInt((int)value);
        }



        /// <summary>
        /// List of plain enums: each element is one int from WriteDeckType, with no presence flag.
        /// </summary>
        public static void WriteDeckTypeList(NetworkWriter writer, List<DeckType> value)
        {
            writer.WriteList(value);
        }

        /// <summary>
        /// DeckType as an int. It is reused for DeckLevel, DeckCount and the two DeckType lists in
        /// PlayerData.
        /// </summary>
        public static void WriteDeckType(NetworkWriter writer, DeckType value)
        {
            writer.WriteInt((int)value);
        }



        /// <summary>
        /// Elements use WriteDeckLevel, which adds a presence flag per entry.
        /// </summary>
        public static void WriteDeckLevelList(NetworkWriter writer, List<DeckLevel> value)
        {
            writer.WriteList(value);
        }


        /// <summary>
        /// Flag, then deckType, then level as an int; ReadDeckLevel mirrors this order.
        /// </summary>
        public static void WriteDeckLevel(NetworkWriter writer, DeckLevel value)
        {
            if (value == null)
            {
                writer.WriteBool(false);
                return;
            }
            writer.WriteBool(true);
            WriteDeckType(writer, value.deckType);
            writer.WriteInt(value.level);
        }



        /// <summary>
        /// Each BuildingType element is one int, with no flag.
        /// </summary>
        public static void WriteBuildingTypeList(NetworkWriter writer, List<BuildingType> value)
        {
            writer.WriteList(value);
        }



        /// <summary>
        /// No presence flag: the fixed header is playTime (float) plus two ints, followed by seven
        /// lists in the order ReadGameStats reads them.
        /// </summary>
        public static void WriteGameStats(NetworkWriter writer, GameStats value)
        {
            writer.WriteFloat(value.playTime);
            writer.WriteInt(value.highestBuildingPoints);
            writer.WriteInt(value.highestMedalValue);
            // The seven lists below each write a count and then their elements, and their order
            // here is their only marker on the wire.
            WriteBuildingCountList(writer, value.builtBuildings);
            WriteMergedBuildingCountList(writer, value.builtMergedBuildings);
            WriteExtraCountList(writer, value.builtExtras);
            WriteDeckCountList(writer, value.drawnDecks);
            WriteBuildingQualityList(writer, value.buildingQualities);
            WriteDestroyedFeatureCountList(writer, value.destroyedFeatures);
            WriteDemolishedBuildingCountList(writer, value.demolishedBuildings);
        }

        /// <summary>
        /// Elements use WriteBuildingCount through the Writer&lt;BuildingCount&gt; slot.
        /// </summary>
        public static void WriteBuildingCountList(NetworkWriter writer, List<BuildingCount> value)
        {
            writer.WriteList(value);
        }


        /// <summary>
        /// No presence flag. Each element is four int values: type, count, highestPoints,
        /// overallPoints. For example, three elements cost a count followed by twelve ints.
        /// </summary>
        public static void WriteBuildingCount(NetworkWriter writer, BuildingCount value)
        {
            WriteBuildingType(writer, value.buildingType);
            writer.WriteInt(value.count);
            writer.WriteInt(value.highestPoints);
            writer.WriteInt(value.overallPoints);
        }

        /// <summary>
        /// Elements use WriteMergedBuildingCount.
        /// </summary>
        public static void WriteMergedBuildingCountList(NetworkWriter writer, List<MergedBuildingCount> value)
        {
            writer.WriteList(value);
        }


        /// <summary>
        /// No flag. Each element is the merged type as an int plus a count.
        /// </summary>
        public static void WriteMergedBuildingCount(NetworkWriter writer, MergedBuildingCount value)
        {
            WriteMergedBuildingType(writer, value.buildingType);
            writer.WriteInt(value.count);
        }

        /// <summary>
        /// MergedBuildingType as an int, shared with HexCellData and BuiltMergedBuilding.
        /// </summary>
        public static void WriteMergedBuildingType(NetworkWriter writer, MergedBuildingType value)
        {
            writer.WriteInt((int)value);
        }

        /// <summary>
        /// Elements use WriteExtraCount.
        /// </summary>
        public static void WriteExtraCountList(NetworkWriter writer, List<ExtraCount> value)
        {
            writer.WriteList(value);
        }


        /// <summary>
        /// No flag. Each element is the extra's type followed by its count.
        /// </summary>
        public static void WriteExtraCount(NetworkWriter writer, ExtraCount value)
        {
            WriteExtraCardType(writer, value.extraType);
            writer.WriteInt(value.count);
        }

        /// <summary>
        /// Elements use WriteDeckCount.
        /// </summary>
        public static void WriteDeckCountList(NetworkWriter writer, List<DeckCount> value)
        {
            writer.WriteList(value);
        }


        /// <summary>
        /// No flag. Each element is three ints: deckType, count, overallPoints.
        /// </summary>
        public static void WriteDeckCount(NetworkWriter writer, DeckCount value)
        {
            WriteDeckType(writer, value.deckType);
            writer.WriteInt(value.count);
            writer.WriteInt(value.overallPoints);
        }

        /// <summary>
        /// Elements use WriteBuildingQuality.
        /// </summary>
        public static void WriteBuildingQualityList(NetworkWriter writer, List<BuildingQuality> value)
        {
            writer.WriteList(value);
        }


        /// <summary>
        /// No flag. Each element is the quality as an int, then its count.
        /// </summary>
        public static void WriteBuildingQuality(NetworkWriter writer, BuildingQuality value)
        {
            WritePointsQuality(writer, value.quality);
            writer.WriteInt(value.count);
        }

        /// <summary>
        /// PointsQuality as an int.
        /// </summary>
        public static void WritePointsQuality(NetworkWriter writer, PointsQuality value)
        {
            writer.WriteInt((int)value);
        }



        /// <summary>
        /// Elements use WriteDestroyedFeatureCount.
        /// </summary>
        public static void WriteDestroyedFeatureCountList(NetworkWriter writer, List<DestroyedFeatureCount> value)
        {
            writer.WriteList(value);
        }


        /// <summary>
        /// No flag. Each element is the feature as an int, then its count.
        /// </summary>
        public static void WriteDestroyedFeatureCount(NetworkWriter writer, DestroyedFeatureCount value)
        {
            WriteHexCellFeature(writer, value.featureType);
            writer.WriteInt(value.count);
        }

        /// <summary>
        /// HexCellFeature as an int. HexCellData uses it three times in a row.
        /// </summary>
        public static void WriteHexCellFeature(NetworkWriter writer, HexCellFeature value)
        {
            writer.WriteInt((int)value);
        }



        /// <summary>
        /// Elements use WriteDemolishedBuildingCount.
        /// </summary>
        public static void WriteDemolishedBuildingCountList(NetworkWriter writer, List<DemolishedBuildingCount> value)
        {
            writer.WriteList(value);
        }


        /// <summary>
        /// No flag. Each element is the building type, then its count.
        /// </summary>
        public static void WriteDemolishedBuildingCount(NetworkWriter writer, DemolishedBuildingCount value)
        {
            WriteBuildingType(writer, value.buildingType);
            writer.WriteInt(value.count);
        }



        /// <summary>
        /// Elements use WriteNotificationEntryData, which flags each entry.
        /// </summary>
        public static void WriteNotificationEntryDataList(NetworkWriter writer, List<NotificationEntryData> value)
        {
            writer.WriteList(value);
        }


        /// <summary>
        /// Flag, then notificationType, then messageLocaID as a string, then the locaParams array,
        /// matching ReadNotificationEntryData.
        /// </summary>
        public static void WriteNotificationEntryData(NetworkWriter writer, NotificationEntryData value)
        {
            if (value == null)
            {
                writer.WriteBool(false);
                return;
            }
            writer.WriteBool(true);
            WriteNotificationType(writer, value.notificationType);
            writer.WriteString(value.messageLocaID);
            // The array goes through WriteArray, which dispatches each LocaTag to WriteLocaTag.
            WriteLocaTagArray(writer, value.locaParams);
        }

        /// <summary>
        /// NotificationType is written as an int.
        /// </summary>
        public static void WriteNotificationType(NetworkWriter writer, TerraScape.Gameplay.NotificationType value)
        {
            writer.WriteInt((int)value);
        }

        /// <summary>
        /// WriteArray writes a count and then each element through Writer&lt;LocaTag&gt;.write.
        /// </summary>
        public static void WriteLocaTagArray(NetworkWriter writer, LocaTag[] value)
        {
            writer.WriteArray(value);
        }



        /// <summary>
        /// Flagged record: locaID string, type as an int, then color. A null tag inside the array
        /// reads back as null.
        /// </summary>
        public static void WriteLocaTag(NetworkWriter writer, LocaTag value)
        {
            if (value == null)
            {
                writer.WriteBool(false);
                return;
            }
            writer.WriteBool(true);
            writer.WriteString(value.locaID);
            WriteLocaTagType(writer, value.locaTagType);
            // color goes through the library's WriteColor, the same handler registered as
            // Writer<Color>.write.
            writer.WriteColor(value.color);
        }

        /// <summary>
        /// LocaTagType as an int.
        /// </summary>
        public static void WriteLocaTagType(NetworkWriter writer, LocaTagType value)
        {
            writer.WriteInt((int)value);
        }



        /// <summary>
        /// Elements use WriteDeterministics. The same writer serves both Deterministics lists in
        /// PlayerData.
        /// </summary>
        public static void WriteDeterministicsList(NetworkWriter writer, List<Deterministics> value)
        {
            writer.WriteList(value);
        }


        /// <summary>
        /// No flag. Each element is two ints, and enumValue is already an int, so unlike the other
        /// enum fields no cast is needed.
        /// </summary>
        public static void WriteDeterministics(NetworkWriter writer, Deterministics value)
        {
            writer.WriteInt(value.enumValue);
            writer.WriteInt(value.count);
        }



        /// <summary>
        /// Elements use WriteObjectiveData.
        /// </summary>
        public static void WriteObjectiveDataList(NetworkWriter writer, List<ObjectiveData> value)
        {
            writer.WriteList(value);
        }


        /// <summary>
        /// Flagged record: uniqueID string, state as an int, progress as an int.
        /// </summary>
        public static void WriteObjectiveData(NetworkWriter writer, ObjectiveData value)
        {
            if (value == null)
            {
                writer.WriteBool(false);
                return;
            }
            writer.WriteBool(true);
            writer.WriteString(value.uniqueID);
            WriteGameEventState(writer, value.state);
            writer.WriteInt(value.progress);
        }

        /// <summary>
        /// GameEventState as an int.
        /// </summary>
        public static void WriteGameEventState(NetworkWriter writer, GameEventState value)
        {
            writer.WriteInt((int)value);
        }



        /// <summary>
        /// Flagged record of ten fields. Timestamp and the cell list each carry their own null
        /// handling.
        /// </summary>
        public static void WriteMapData(NetworkWriter writer, MapData value)
        {
            if (value == null)
            {
                writer.WriteBool(false);
                return;
            }
            writer.WriteBool(true);
            // timestamp writes its own presence flag, so a MapData with a null timestamp still
            // writes the rest of its fields.
            WriteTimestamp(writer, value.timestamp);
            writer.WriteString(value.mapId);
            // seed is sent as a string, not a number, so ReadMapData reads it with ReadString.
            writer.WriteString(value.seed);
            WriteMapSize(writer, value.mapSize);
            WriteMapShape(writer, value.mapShape);
            WriteLandscapeType(writer, value.landscape);
            writer.WriteInt(value.elevationOffset);
            // Two floats, X before Y, in the order ReadMapData assigns them.
            writer.WriteFloat(value.normalizedCurveOffsetX);
            writer.WriteFloat(value.normalizedCurveOffsetY);
            // Only the cells in modifiedCellDatas are sent, each through WriteHexCellData.
            WriteHexCellDataList(writer, value.modifiedCellDatas);
        }

        public static void WriteTimestamp(NetworkWriter writer, Timestamp value)
        {
            if (value == null)
            {
                writer.WriteBool(false);
                return;
            }
            writer.WriteBool(true);
            WriteDateTime(writer, value.dateTime);
            writer.WriteString(value.dateTimeString);
        }

        public static void WriteDateTime(NetworkWriter writer, DateTime value)
        {
        }

        /// <summary>
        /// Elements use WriteHexCellData, which flags each cell.
        /// </summary>
        public static void WriteHexCellDataList(NetworkWriter writer, List<HexCellData> value)
        {
            writer.WriteList(value);
        }


        /// <summary>
        /// After the flag, writes 24 fields in fixed order. ReadHexCellData reads the same 24 in
        /// the same order, so any added field must be added at the same position on both sides.
        /// </summary>
        public static void WriteHexCellData(NetworkWriter writer, HexCellData value)
        {
            if (value == null)
            {
                writer.WriteBool(false);
                return;
            }
            writer.WriteBool(true);
            writer.WriteInt(value.cellNumber);
            writer.WriteInt(value.chunkNumber);
            writer.WriteInt(value.uOffset);
            // coordinates use the WriteMyType extension. Its counterpart,
            // NetworkReadWriteFunctions.ReadMyType, is what ReadHexCellData calls.
            writer.WriteMyType(value.coordinates);
            writer.WriteInt(value.elevation);
            writer.WriteInt(value.waterLevel);
            writer.WriteBool(value.isGhostCell);
            writer.WriteBool(value.isHalfOrThirdCell);
            // Both river flags and both river directions are always written, even when a flag is
            // false, so the cell's byte layout never depends on river state.
            writer.WriteBool(value.hasIncomingRiver);
            writer.WriteBool(value.hasOutgoingRiver);
            WriteHexDirection(writer, value.incomingRiver);
            WriteHexDirection(writer, value.outgoingRiver);
            writer.WriteColor(value.vertexColor);
            // Three HexCellBiome values in a row: biome, currentBiome, previewBiome. Position
            // alone distinguishes them.
            WriteHexCellBiome(writer, value.biome);
            WriteHexCellBiome(writer, value.currentBiome);
            WriteHexCellBiome(writer, value.previewBiome);
            WriteBuildingType(writer, value.buildingType);
            WriteMergedBuildingType(writer, value.mergedBuildingType);
            WriteExtraCardType(writer, value.extraType);
            // featureType, currentFeatureType and blockerType share the HexCellFeature encoding,
            // and their order is fixed.
            WriteHexCellFeature(writer, value.featureType);
            WriteHexCellFeature(writer, value.currentFeatureType);
            WriteHexCellFeature(writer, value.blockerType);
            writer.WriteBool(value.hasMountainRidge);
            // The transition array goes last, written by WriteArray as a count plus one int per
            // element.
            WriteHexCellTransitionArray(writer, value.transitionTypes);
        }

        /// <summary>
        /// HexDirection as an int. It is used for river directions and for
        /// BuiltMergedBuilding.directionRotation.
        /// </summary>
        public static void WriteHexDirection(NetworkWriter writer, HexDirection value)
        {
            writer.WriteInt((int)value);
        }

        /// <summary>
        /// HexCellBiome as an int.
        /// </summary>
        public static void WriteHexCellBiome(NetworkWriter writer, HexCellBiome value)
        {
            writer.WriteInt((int)value);
        }

        /// <summary>
        /// Elements go through Writer&lt;HexCellTransition&gt;.write, which is
        /// WriteHexCellTransition.
        /// </summary>
        public static void WriteHexCellTransitionArray(NetworkWriter writer, HexCellTransition[] value)
        {
            writer.WriteArray(value);
        }

        /// <summary>
        /// HexCellTransition as an int.
        /// </summary>
        public static void WriteHexCellTransition(NetworkWriter writer, HexCellTransition value)
        {
            writer.WriteInt((int)value);
        }



        /// <summary>
        /// Elements use WriteBuiltBuilding.
        /// </summary>
        public static void WriteBuiltBuildingList(NetworkWriter writer, List<BuiltBuilding> value)
        {
            writer.WriteList(value);
        }


        /// <summary>
        /// No presence flag. Two strings, the type, prefabIndex, rotation, coordinates and points,
        /// in the order ReadBuiltBuilding assigns them.
        /// </summary>
        public static void WriteBuiltBuilding(NetworkWriter writer, BuiltBuilding value)
        {
            writer.WriteString(value.playerId);
            writer.WriteString(value.buildingId);
            WriteBuildingType(writer, value.buildingType);
            writer.WriteInt(value.prefabIndex);
            // Rotation is its own enum, written as an int; BuiltExtra uses it too.
            WriteRotation(writer, value.rotation);
            // Coordinates use the same WriteMyType encoding as HexCellData.
            writer.WriteMyType(value.coordinates);
            writer.WriteInt(value.points);
        }

        public static void WriteRotation(NetworkWriter writer, Rotation value)
        {
            writer.WriteInt((int)value);
        }



        /// <summary>
        /// Elements use WriteBuiltMergedBuilding.
        /// </summary>
        public static void WriteBuiltMergedBuildingList(NetworkWriter writer, List<BuiltMergedBuilding> value)
        {
            writer.WriteList(value);
        }


        /// <summary>
        /// No flag. Unlike BuiltBuilding, the orientation here is a HexDirection rather than a
        /// Rotation, and the position field is centerCoordinates.
        /// </summary>
        public static void WriteBuiltMergedBuilding(NetworkWriter writer, BuiltMergedBuilding value)
        {
            writer.WriteString(value.playerId);
            writer.WriteString(value.mergedBuildingId);
            WriteMergedBuildingType(writer, value.buildingType);
            WriteHexDirection(writer, value.directionRotation);
            writer.WriteMyType(value.centerCoordinates);
        }

        /// <summary>
        /// Elements use WriteBuiltExtra.
        /// </summary>
        public static void WriteBuiltExtraList(NetworkWriter writer, List<BuiltExtra> value)
        {
            writer.WriteList(value);
        }


        /// <summary>
        /// No flag. Two strings, the extra type, rotation, then coordinates.
        /// </summary>
        public static void WriteBuiltExtra(NetworkWriter writer, BuiltExtra value)
        {
            writer.WriteString(value.playerId);
            writer.WriteString(value.extraId);
            WriteExtraCardType(writer, value.extraType);
            WriteRotation(writer, value.rotation);
            writer.WriteMyType(value.coordinates);
        }



        /// <summary>
        /// Flagged record. It reuses the DeckBuilding and CardStack list writers that PlayerData
        /// also uses, so a format change in either affects both records.
        /// </summary>
        public static void WriteChallengeData(NetworkWriter writer, ChallengeData value)
        {
            if (value == null)
            {
                writer.WriteBool(false);
                return;
            }
            writer.WriteBool(true);
            // The nested timestamp carries its own presence flag.
            WriteTimestamp(writer, value.timestamp);
            writer.WriteString(value.challengeId);
            WriteDeckBuildingList(writer, value.buildings);
            WriteCardStackList(writer, value.extras);
            WriteChallengeRankingList(writer, value.rankings);
        }



        /// <summary>
        /// Elements use WriteChallengeRanking.
        /// </summary>
        public static void WriteChallengeRankingList(NetworkWriter writer, List<ChallengeRanking> value)
        {
            writer.WriteList(value);
        }


        /// <summary>
        /// No flag. Each element is the ranking as an int followed by its points.
        /// </summary>
        public static void WriteChallengeRanking(NetworkWriter writer, ChallengeRanking value)
        {
            WriteMapRanking(writer, value.mapRanking);
            writer.WriteInt(value.points);
        }

        /// <summary>
        /// MapRanking as an int.
        /// </summary>
        public static void WriteMapRanking(NetworkWriter writer, MapRanking value)
        {
            writer.WriteInt((int)value);
        }

        /// <summary>
        /// Inverse of WriteGameData: reads the presence flag, then fills a new GameData field by
        /// field in the writer's order.
        /// </summary>
        public static GameData ReadGameData(NetworkReader reader)
        {
            // A false flag means the writer saw null. No other byte belongs to this record, so the
            // method returns at once.
            if (!reader.ReadBool())
            {
                return null;
            }
            GameData _gameData = new GameData();

            // gameMode and gameOverState come first, in that order, matching WriteGameData.
            _gameData.gameMode = ReadGameMode(reader);
            _gameData.gameOverState = ReadGameOverState(reader);
            // ReadList reads the count and then calls Reader<PlayerData>.read, which is
            // ReadPlayerData, once per element.
            _gameData.players = ReadPlayerDataList(reader);
            _gameData.mapData = ReadMapData(reader);
            _gameData.builtBuildings = ReadBuiltBuildingList(reader);
            _gameData.builtMergedBuildings = ReadBuiltMergedBuildingList(reader);
            _gameData.builtExtras = ReadBuiltExtraList(reader);
            _gameData.newlyUnlockedBuildings = ReadBuildingTypeList(reader);
            // challengeData is read last, mirroring its position as the final field on the writer
            // side.
            _gameData.challengeData = ReadChallengeData(reader);
            return _gameData;
        }

        /// <summary>
        /// Casts the int back to the gameplay GameMode, with no range check.
        /// </summary>
        public static TerraScape.Gameplay.GameMode ReadGameMode(NetworkReader reader)
        {
            return (TerraScape.Gameplay.GameMode)reader.ReadInt();
        }

        public static TerraScape.Gameplay.GameOverState ReadGameOverState(NetworkReader reader)
        {
            return (TerraScape.Gameplay.GameOverState)reader.ReadInt();
        }

        /// <summary>
        /// Depends on Reader&lt;PlayerData&gt;.read being assigned in InitReadWriters.
        /// </summary>
        public static List<PlayerData> ReadPlayerDataList(NetworkReader reader)
        {
            return reader.ReadList<PlayerData>();
        }


        /// <summary>
        /// Reads the flag and then the 19 fields WritePlayerData emits, in the same irregular order
        /// for the previous/current pairs.
        /// </summary>
        public static PlayerData ReadPlayerData(NetworkReader reader)
        {
            if (!reader.ReadBool())
            {
                return null;
            }
            PlayerData _playerData = new PlayerData();
            _playerData.playerId = reader.ReadString();
            _playerData.currentPoints = reader.ReadInt();
            // previousDeckThreshhold before currentDeckThreshhold, as written.
            _playerData.previousDeckThreshhold = reader.ReadInt();
            _playerData.currentDeckThreshhold = reader.ReadInt();
            _playerData.currentLevel = reader.ReadInt();
            // currentKeepLevel before previousKeepLevel, which is the reverse of the threshold
            // pair above.
            _playerData.currentKeepLevel = reader.ReadInt();
            _playerData.previousKeepLevel = reader.ReadInt();
            _playerData.currentSelectableBuildings = ReadDeckBuildingList(reader);
            _playerData.currentSelectableExtraCards = ReadCardStackList(reader);
            _playerData.currentSelectableDecks = ReadDeckTypeList(reader);
            _playerData.gameOverState = ReadGameOverState(reader);
            _playerData.deckLevels = ReadDeckLevelList(reader);
            _playerData.newlyUnlockedBuildings = ReadBuildingTypeList(reader);
            _playerData.newlyUnlockedDecks = ReadDeckTypeList(reader);
            // ReadGameStats reads no flag, so gameStats is always a fresh instance here.
            _playerData.gameStats = ReadGameStats(reader);
            _playerData.notificationEntryDatas = ReadNotificationEntryDataList(reader);
            // The deck list is read first, then the building list, matching the writer's order.
            _playerData.deckDeterministics = ReadDeterministicsList(reader);
            _playerData.buildingDeterministics = ReadDeterministicsList(reader);
            _playerData.objectives = ReadObjectiveDataList(reader);
            return _playerData;
        }

        /// <summary>
        /// Elements come from ReadDeckBuilding, which may return null for a flagged-out slot.
        /// </summary>
        public static List<DeckBuilding> ReadDeckBuildingList(NetworkReader reader)
        {
            return reader.ReadList<DeckBuilding>();
        }


        /// <summary>
        /// Inverse of WriteDeckBuilding: the flag, then buildingType and count.
        /// </summary>
        public static DeckBuilding ReadDeckBuilding(NetworkReader reader)
        {
            if (!reader.ReadBool())
            {
                return null;
            }
            DeckBuilding _deckBuilding = new DeckBuilding();
            _deckBuilding.buildingType = ReadBuildingType(reader);
            _deckBuilding.count = reader.ReadInt();
            return _deckBuilding;
        }

        /// <summary>
        /// Casts the int back to BuildingType, with no range check.
        /// </summary>
        public static BuildingType ReadBuildingType(NetworkReader reader)
        {
            return (BuildingType)reader.ReadInt();
        }


        /// <summary>
        /// Elements come from ReadCardStack.
        /// </summary>
        public static List<CardStack> ReadCardStackList(NetworkReader reader)
        {
            return reader.ReadList<CardStack>();
        }


        /// <summary>
        /// Inverse of WriteCardStack: the flag, then cardType and count.
        /// </summary>
        public static CardStack ReadCardStack(NetworkReader reader)
        {
            if (!reader.ReadBool())
            {
                return null;
            }
            CardStack _cardStack = new CardStack();
            _cardStack.cardType = ReadExtraCardType(reader);
            _cardStack.count = reader.ReadInt();
            return _cardStack;
        }

        /// <summary>
        /// Casts the int back to ExtraCardType.
        /// </summary>
        public static ExtraCardType ReadExtraCardType(NetworkReader reader)
        {
            return (ExtraCardType)reader.ReadInt();
        }


        /// <summary>
        /// Each element is one int cast by ReadDeckType; no per-element flag is read.
        /// </summary>
        public static List<DeckType> ReadDeckTypeList(NetworkReader reader)
        {
            return reader.ReadList<DeckType>();
        }

        public static DeckType ReadDeckType(NetworkReader reader)
        {
            return (DeckType)reader.ReadInt();
        }


        /// <summary>
        /// Elements come from ReadDeckLevel.
        /// </summary>
        public static List<DeckLevel> ReadDeckLevelList(NetworkReader reader)
        {
            return reader.ReadList<DeckLevel>();
        }


        /// <summary>
        /// Inverse of WriteDeckLevel: the flag, then deckType and level.
        /// </summary>
        public static DeckLevel ReadDeckLevel(NetworkReader reader)
        {
            if (!reader.ReadBool())
            {
                return null;
            }
            DeckLevel _deckLevel = new DeckLevel();
            _deckLevel.deckType = ReadDeckType(reader);
            _deckLevel.level = reader.ReadInt();
            return _deckLevel;
        }


        /// <summary>
        /// Each element is one int cast by ReadBuildingType.
        /// </summary>
        public static List<BuildingType> ReadBuildingTypeList(NetworkReader reader)
        {
            return reader.ReadList<BuildingType>();
        }


        /// <summary>
        /// No presence flag is read, because WriteGameStats writes none. The float and two ints
        /// come first, then seven lists in the writer's order.
        /// </summary>
        public static GameStats ReadGameStats(NetworkReader reader)
        {
            GameStats _gameStats = new GameStats();
            _gameStats.playTime = reader.ReadFloat();
            _gameStats.highestBuildingPoints = reader.ReadInt();
            _gameStats.highestMedalValue = reader.ReadInt();
            _gameStats.builtBuildings = ReadBuildingCountList(reader);
            _gameStats.builtMergedBuildings = ReadMergedBuildingCountList(reader);
            _gameStats.builtExtras = ReadExtraCountList(reader);
            _gameStats.drawnDecks = ReadDeckCountList(reader);
            _gameStats.buildingQualities = ReadBuildingQualityList(reader);
            _gameStats.destroyedFeatures = ReadDestroyedFeatureCountList(reader);
            _gameStats.demolishedBuildings = ReadDemolishedBuildingCountList(reader);
            return _gameStats;
        }

        /// <summary>
        /// Elements come from ReadBuildingCount.
        /// </summary>
        public static List<BuildingCount> ReadBuildingCountList(NetworkReader reader)
        {
            return reader.ReadList<BuildingCount>();
        }


        /// <summary>
        /// Reads four ints per element: type, count, highestPoints, overallPoints.
        /// </summary>
        public static BuildingCount ReadBuildingCount(NetworkReader reader)
        {
            BuildingCount _buildingCount = new BuildingCount();
            _buildingCount.buildingType = ReadBuildingType(reader);
            _buildingCount.count = reader.ReadInt();
            _buildingCount.highestPoints = reader.ReadInt();
            _buildingCount.overallPoints = reader.ReadInt();
            return _buildingCount;
        }

        /// <summary>
        /// Elements come from ReadMergedBuildingCount.
        /// </summary>
        public static List<MergedBuildingCount> ReadMergedBuildingCountList(NetworkReader reader)
        {
            return reader.ReadList<MergedBuildingCount>();
        }


        /// <summary>
        /// Reads two values: the merged type, then the count.
        /// </summary>
        public static MergedBuildingCount ReadMergedBuildingCount(NetworkReader reader)
        {
            MergedBuildingCount _mergedBuildingCount = new MergedBuildingCount();
            _mergedBuildingCount.buildingType = ReadMergedBuildingType(reader);
            _mergedBuildingCount.count = reader.ReadInt();
            return _mergedBuildingCount;
        }

        /// <summary>
        /// Casts the int back to MergedBuildingType.
        /// </summary>
        public static MergedBuildingType ReadMergedBuildingType(NetworkReader reader)
        {
            return (MergedBuildingType)reader.ReadInt();
        }

        /// <summary>
        /// Elements come from ReadExtraCount.
        /// </summary>
        public static List<ExtraCount> ReadExtraCountList(NetworkReader reader)
        {
            return reader.ReadList<ExtraCount>();
        }


        /// <summary>
        /// Reads extraType, then count.
        /// </summary>
        public static ExtraCount ReadExtraCount(NetworkReader reader)
        {
            ExtraCount _extraCount = new ExtraCount();
            _extraCount.extraType = ReadExtraCardType(reader);
            _extraCount.count = reader.ReadInt();
            return _extraCount;
        }

        /// <summary>
        /// Elements come from ReadDeckCount.
        /// </summary>
        public static List<DeckCount> ReadDeckCountList(NetworkReader reader)
        {
            return reader.ReadList<DeckCount>();
        }


        /// <summary>
        /// Reads three ints: deckType, count, overallPoints.
        /// </summary>
        public static DeckCount ReadDeckCount(NetworkReader reader)
        {
            DeckCount _deckCount = new DeckCount();
            _deckCount.deckType = ReadDeckType(reader);
            _deckCount.count = reader.ReadInt();
            _deckCount.overallPoints = reader.ReadInt();
            return _deckCount;
        }

        /// <summary>
        /// Elements come from ReadBuildingQuality.
        /// </summary>
        public static List<BuildingQuality> ReadBuildingQualityList(NetworkReader reader)
        {
            return reader.ReadList<BuildingQuality>();
        }


        /// <summary>
        /// Reads the quality, then the count.
        /// </summary>
        public static BuildingQuality ReadBuildingQuality(NetworkReader reader)
        {
            BuildingQuality _buildingQuality = new BuildingQuality();
            _buildingQuality.quality = ReadPointsQuality(reader);
            _buildingQuality.count = reader.ReadInt();
            return _buildingQuality;
        }

        /// <summary>
        /// Casts the int back to PointsQuality.
        /// </summary>
        public static PointsQuality ReadPointsQuality(NetworkReader reader)
        {
            return (PointsQuality)reader.ReadInt();
        }


        /// <summary>
        /// Elements come from ReadDestroyedFeatureCount.
        /// </summary>
        public static List<DestroyedFeatureCount> ReadDestroyedFeatureCountList(NetworkReader reader)
        {
            return reader.ReadList<DestroyedFeatureCount>();
        }


        /// <summary>
        /// Reads featureType, then count.
        /// </summary>
        public static DestroyedFeatureCount ReadDestroyedFeatureCount(NetworkReader reader)
        {
            DestroyedFeatureCount _destroyedFeatureCount = new DestroyedFeatureCount();
            _destroyedFeatureCount.featureType = ReadHexCellFeature(reader);
            _destroyedFeatureCount.count = reader.ReadInt();
            return _destroyedFeatureCount;
        }

        /// <summary>
        /// Casts the int back to HexCellFeature.
        /// </summary>
        public static HexCellFeature ReadHexCellFeature(NetworkReader reader)
        {
            return (HexCellFeature)reader.ReadInt();
        }


        /// <summary>
        /// Elements come from ReadDemolishedBuildingCount.
        /// </summary>
        public static List<DemolishedBuildingCount> ReadDemolishedBuildingCountList(NetworkReader reader)
        {
            return reader.ReadList<DemolishedBuildingCount>();
        }


        /// <summary>
        /// Reads buildingType, then count.
        /// </summary>
        public static DemolishedBuildingCount ReadDemolishedBuildingCount(NetworkReader reader)
        {
            DemolishedBuildingCount _demolishedBuildingCount = new DemolishedBuildingCount();
            _demolishedBuildingCount.buildingType = ReadBuildingType(reader);
            _demolishedBuildingCount.count = reader.ReadInt();
            return _demolishedBuildingCount;
        }


        /// <summary>
        /// Elements come from ReadNotificationEntryData.
        /// </summary>
        public static List<NotificationEntryData> ReadNotificationEntryDataList(NetworkReader reader)
        {
            return reader.ReadList<NotificationEntryData>();
        }


        /// <summary>
        /// Inverse of WriteNotificationEntryData: the flag, type, message id string, then the
        /// LocaTag array.
        /// </summary>
        public static NotificationEntryData ReadNotificationEntryData(NetworkReader reader)
        {
            if (!reader.ReadBool())
            {
                return null;
            }
            NotificationEntryData _notificationEntryData = new NotificationEntryData();
            _notificationEntryData.notificationType = ReadNotificationType(reader);
            _notificationEntryData.messageLocaID = reader.ReadString();
            _notificationEntryData.locaParams = ReadLocaTagArray(reader);
            return _notificationEntryData;
        }

        /// <summary>
        /// Casts the int back to the gameplay NotificationType.
        /// </summary>
        public static TerraScape.Gameplay.NotificationType ReadNotificationType(NetworkReader reader)
        {
            return (TerraScape.Gameplay.NotificationType)reader.ReadInt();
        }

        /// <summary>
        /// ReadArray reads the count and calls Reader&lt;LocaTag&gt;.read per element.
        /// </summary>
        public static LocaTag[] ReadLocaTagArray(NetworkReader reader)
        {
            return reader.ReadArray<LocaTag>();
        }


        /// <summary>
        /// Inverse of WriteLocaTag: the flag, locaID, type, then color.
        /// </summary>
        public static LocaTag ReadLocaTag(NetworkReader reader)
        {
            if (!reader.ReadBool())
            {
                return null;
            }
            LocaTag _locaTag = new LocaTag();
            _locaTag.locaID = reader.ReadString();
            _locaTag.locaTagType = ReadLocaTagType(reader);
            _locaTag.color = reader.ReadColor();
            return _locaTag;
        }

        /// <summary>
        /// Casts the int back to LocaTagType.
        /// </summary>
        public static LocaTagType ReadLocaTagType(NetworkReader reader)
        {
            return (LocaTagType)reader.ReadInt();
        }


        /// <summary>
        /// Elements come from ReadDeterministics. It is used for both Deterministics lists in
        /// PlayerData.
        /// </summary>
        public static List<Deterministics> ReadDeterministicsList(NetworkReader reader)
        {
            return reader.ReadList<Deterministics>();
        }


        /// <summary>
        /// Reads two ints with no cast, since enumValue is stored as an int.
        /// </summary>
        public static Deterministics ReadDeterministics(NetworkReader reader)
        {
            Deterministics _deterministics = new Deterministics();
            _deterministics.enumValue = reader.ReadInt();
            _deterministics.count = reader.ReadInt();
            return _deterministics;
        }


        /// <summary>
        /// Elements come from ReadObjectiveData.
        /// </summary>
        public static List<ObjectiveData> ReadObjectiveDataList(NetworkReader reader)
        {
            return reader.ReadList<ObjectiveData>();
        }


        /// <summary>
        /// Inverse of WriteObjectiveData: the flag, uniqueID, state, then progress.
        /// </summary>
        public static ObjectiveData ReadObjectiveData(NetworkReader reader)
        {
            if (!reader.ReadBool())
            {
                return null;
            }
            ObjectiveData _objectiveData = new ObjectiveData();
            _objectiveData.uniqueID = reader.ReadString();
            _objectiveData.state = ReadGameEventState(reader);
            _objectiveData.progress = reader.ReadInt();
            return _objectiveData;
        }

        /// <summary>
        /// Casts the int back to GameEventState.
        /// </summary>
        public static GameEventState ReadGameEventState(NetworkReader reader)
        {
            return (GameEventState)reader.ReadInt();
        }


        /// <summary>
        /// Inverse of WriteMapData: the flag, then ten fields in the same order.
        /// </summary>
        public static MapData ReadMapData(NetworkReader reader)
        {
            if (!reader.ReadBool())
            {
                return null;
            }
            MapData _mapData = new MapData();
            // ReadTimestamp checks its own flag, so timestamp can come back null while the rest of
            // MapData is filled.
            _mapData.timestamp = ReadTimestamp(reader);
            _mapData.mapId = reader.ReadString();
            _mapData.seed = reader.ReadString();
            _mapData.mapSize = ReadMapSize(reader);
            _mapData.mapShape = ReadMapShape(reader);
            _mapData.landscape = ReadLandscapeType(reader);
            _mapData.elevationOffset = reader.ReadInt();
            // X before Y, matching the writer.
            _mapData.normalizedCurveOffsetX = reader.ReadFloat();
            _mapData.normalizedCurveOffsetY = reader.ReadFloat();
            // Only the modified cells arrive, each read by ReadHexCellData.
            _mapData.modifiedCellDatas = ReadHexCellDataList(reader);
            return _mapData;
        }

        /// <summary>
        /// A false flag yields a null Timestamp, mirroring WriteTimestamp's null branch.
        /// </summary>
        public static Timestamp ReadTimestamp(NetworkReader reader)
        {
            if (!reader.ReadBool())
            {
                return null;
            }
            Timestamp _timestamp = new Timestamp();
            _timestamp.dateTime = ReadDateTime(reader);
            _timestamp.dateTimeString = reader.ReadString();
            return _timestamp;
        }

        public static DateTime ReadDateTime(NetworkReader reader)
        {
            return new DateTime();
        }

        /// <summary>
        /// Elements come from ReadHexCellData.
        /// </summary>
        public static List<HexCellData> ReadHexCellDataList(NetworkReader reader)
        {
            return reader.ReadList<HexCellData>();
        }


        /// <summary>
        /// Inverse of WriteHexCellData: the flag, then the same 24 fields in the same order.
        /// </summary>
        public static HexCellData ReadHexCellData(NetworkReader reader)
        {
            if (!reader.ReadBool())
            {
                return null;
            }
            HexCellData _hexCellData = new HexCellData();
            _hexCellData.cellNumber = reader.ReadInt();
            _hexCellData.chunkNumber = reader.ReadInt();
            _hexCellData.uOffset = reader.ReadInt();
            // Coordinates are read by NetworkReadWriteFunctions.ReadMyType, the counterpart of the
            // writer's WriteMyType call.
            _hexCellData.coordinates = NetworkReadWriteFunctions.ReadMyType(reader);
            _hexCellData.elevation = reader.ReadInt();
            _hexCellData.waterLevel = reader.ReadInt();
            _hexCellData.isGhostCell = reader.ReadBool();
            _hexCellData.isHalfOrThirdCell = reader.ReadBool();
            // Both river flags are read unconditionally, followed by both directions, because the
            // writer always emits all four.
            _hexCellData.hasIncomingRiver = reader.ReadBool();
            _hexCellData.hasOutgoingRiver = reader.ReadBool();
            _hexCellData.incomingRiver = ReadHexDirection(reader);
            _hexCellData.outgoingRiver = ReadHexDirection(reader);
            _hexCellData.vertexColor = reader.ReadColor();
            // Three HexCellBiome ints in writer order: biome, currentBiome, previewBiome.
            _hexCellData.biome = ReadHexCellBiome(reader);
            _hexCellData.currentBiome = ReadHexCellBiome(reader);
            _hexCellData.previewBiome = ReadHexCellBiome(reader);
            _hexCellData.buildingType = ReadBuildingType(reader);
            _hexCellData.mergedBuildingType = ReadMergedBuildingType(reader);
            _hexCellData.extraType = ReadExtraCardType(reader);
            // Three HexCellFeature ints: featureType, currentFeatureType, blockerType.
            _hexCellData.featureType = ReadHexCellFeature(reader);
            _hexCellData.currentFeatureType = ReadHexCellFeature(reader);
            _hexCellData.blockerType = ReadHexCellFeature(reader);
            _hexCellData.hasMountainRidge = reader.ReadBool();
            // The transition array is read last, as it was written.
            _hexCellData.transitionTypes = ReadHexCellTransitionArray(reader);
            return _hexCellData;
        }

        /// <summary>
        /// Casts the int back to HexDirection.
        /// </summary>
        public static HexDirection ReadHexDirection(NetworkReader reader)
        {
            return (HexDirection)reader.ReadInt();
        }

        /// <summary>
        /// Casts the int back to HexCellBiome.
        /// </summary>
        public static HexCellBiome ReadHexCellBiome(NetworkReader reader)
        {
            return (HexCellBiome)reader.ReadInt();
        }

        /// <summary>
        /// ReadArray reads the count and then one HexCellTransition per element through
        /// Reader&lt;HexCellTransition&gt;.read.
        /// </summary>
        public static HexCellTransition[] ReadHexCellTransitionArray(NetworkReader reader)
        {
            return reader.ReadArray<HexCellTransition>();
        }

        /// <summary>
        /// Casts the int back to HexCellTransition.
        /// </summary>
        public static HexCellTransition ReadHexCellTransition(NetworkReader reader)
        {
            return (HexCellTransition)reader.ReadInt();
        }


        /// <summary>
        /// Elements come from ReadBuiltBuilding.
        /// </summary>
        public static List<BuiltBuilding> ReadBuiltBuildingList(NetworkReader reader)
        {
            return reader.ReadList<BuiltBuilding>();
        }


        /// <summary>
        /// No flag is read, matching WriteBuiltBuilding, so each list element is always a
        /// constructed BuiltBuilding.
        /// </summary>
        public static BuiltBuilding ReadBuiltBuilding(NetworkReader reader)
        {
            BuiltBuilding _builtBuilding = new BuiltBuilding();
            _builtBuilding.playerId = reader.ReadString();
            _builtBuilding.buildingId = reader.ReadString();
            _builtBuilding.buildingType = ReadBuildingType(reader);
            _builtBuilding.prefabIndex = reader.ReadInt();
            _builtBuilding.rotation = ReadRotation(reader);
            // Coordinates use the same ReadMyType helper as HexCellData.
            _builtBuilding.coordinates = NetworkReadWriteFunctions.ReadMyType(reader);
            _builtBuilding.points = reader.ReadInt();
            return _builtBuilding;
        }

        /// <summary>
        /// Casts the int back to Rotation.
        /// </summary>
        public static Rotation ReadRotation(NetworkReader reader)
        {
            return (Rotation)reader.ReadInt();
        }


        /// <summary>
        /// Elements come from ReadBuiltMergedBuilding.
        /// </summary>
        public static List<BuiltMergedBuilding> ReadBuiltMergedBuildingList(NetworkReader reader)
        {
            return reader.ReadList<BuiltMergedBuilding>();
        }


        /// <summary>
        /// No flag. Reads two strings, the merged type, a HexDirection, then centerCoordinates.
        /// </summary>
        public static BuiltMergedBuilding ReadBuiltMergedBuilding(NetworkReader reader)
        {
            BuiltMergedBuilding _builtMergedBuilding = new BuiltMergedBuilding();
            _builtMergedBuilding.playerId = reader.ReadString();
            _builtMergedBuilding.mergedBuildingId = reader.ReadString();
            _builtMergedBuilding.buildingType = ReadMergedBuildingType(reader);
            _builtMergedBuilding.directionRotation = ReadHexDirection(reader);
            _builtMergedBuilding.centerCoordinates = NetworkReadWriteFunctions.ReadMyType(reader);
            return _builtMergedBuilding;
        }

        /// <summary>
        /// Elements come from ReadBuiltExtra.
        /// </summary>
        public static List<BuiltExtra> ReadBuiltExtraList(NetworkReader reader)
        {
            return reader.ReadList<BuiltExtra>();
        }


        /// <summary>
        /// No flag. Reads two strings, the extra type, rotation, then coordinates.
        /// </summary>
        public static BuiltExtra ReadBuiltExtra(NetworkReader reader)
        {
            BuiltExtra _builtExtra = new BuiltExtra();
            _builtExtra.playerId = reader.ReadString();
            _builtExtra.extraId = reader.ReadString();
            _builtExtra.extraType = ReadExtraCardType(reader);
            _builtExtra.rotation = ReadRotation(reader);
            _builtExtra.coordinates = NetworkReadWriteFunctions.ReadMyType(reader);
            return _builtExtra;
        }


        /// <summary>
        /// Inverse of WriteChallengeData: the flag, then timestamp, id, two card lists and
        /// rankings.
        /// </summary>
        public static ChallengeData ReadChallengeData(NetworkReader reader)
        {
            if (!reader.ReadBool())
            {
                return null;
            }
            ChallengeData _challengeData = new ChallengeData();
            _challengeData.timestamp = ReadTimestamp(reader);
            _challengeData.challengeId = reader.ReadString();
            // Reuses the DeckBuilding and CardStack list readers that PlayerData uses.
            _challengeData.buildings = ReadDeckBuildingList(reader);
            _challengeData.extras = ReadCardStackList(reader);
            _challengeData.rankings = ReadChallengeRankingList(reader);
            return _challengeData;
        }

        /// <summary>
        /// Elements come from ReadChallengeRanking.
        /// </summary>
        public static List<ChallengeRanking> ReadChallengeRankingList(NetworkReader reader)
        {
            return reader.ReadList<ChallengeRanking>();
        }


        /// <summary>
        /// No flag. Reads the mapRanking int, then points.
        /// </summary>
        public static ChallengeRanking ReadChallengeRanking(NetworkReader reader)
        {
            ChallengeRanking _challengeRanking = new ChallengeRanking();
            _challengeRanking.mapRanking = ReadMapRanking(reader);
            _challengeRanking.points = reader.ReadInt();
            return _challengeRanking;
        }

        /// <summary>
        /// Casts the int back to MapRanking.
        /// </summary>
        public static MapRanking ReadMapRanking(NetworkReader reader)
        {
            return (MapRanking)reader.ReadInt();
        }

        /// <summary>
        /// Scene is cast to int, so it travels like the other enums here and is read back by
        /// ReadScene.
        /// </summary>
        public static void WriteScene(NetworkWriter writer, Scene value)
        {
            writer.WriteInt((int)value);
        }

        /// <summary>
        /// Casts the int back to Scene, with no range check.
        /// </summary>
        public static Scene ReadScene(NetworkReader reader)
        {
            return (Scene)reader.ReadInt();
        }

        /// <summary>
        /// Each element goes through Writer&lt;NetworkPlayer&gt;.write, which InitReadWriters
        /// points at WriteNetworkBehaviour, so the list carries object references rather than
        /// player fields.
        /// </summary>
        public static void WriteNetworkPlayerList(NetworkWriter writer, List<NetworkPlayer> value)
        {
            writer.WriteList(value);
        }


        /// <summary>
        /// Each element is resolved through Reader&lt;NetworkPlayer&gt;.read, the generic
        /// ReadNetworkBehaviour&lt;NetworkPlayer&gt;.
        /// </summary>
        public static List<NetworkPlayer> ReadNetworkPlayerList(NetworkReader reader)
        {
            return reader.ReadList<NetworkPlayer>();
        }


        /// <summary>
        /// No presence flag. Six fields: two strings, the 64-bit steamId, the color, points, then
        /// isHost, matching ReadNetworkPlayerData.
        /// </summary>
        public static void WriteNetworkPlayerData(NetworkWriter writer, NetworkPlayer.NetworkPlayerData value)
        {
            writer.WriteString(value.playerId);
            writer.WriteString(value.playerName);
            // steamId is written as a full ulong, so it needs ReadULong on the reader side.
            writer.WriteULong(value.steamId);
            writer.WriteColor(value.playerColor);
            writer.WriteInt(value.points);
            writer.WriteBool(value.isHost);
        }


        /// <summary>
        /// Reads the six fields in writer order. The object initializer evaluates them top to
        /// bottom, which keeps the bytes aligned with the fields.
        /// </summary>
        public static NetworkPlayer.NetworkPlayerData ReadNetworkPlayerData(NetworkReader reader)
        {
            return new NetworkPlayer.NetworkPlayerData
            {
                playerId = reader.ReadString(),
                playerName = reader.ReadString(),
                steamId = reader.ReadULong(),
                playerColor = reader.ReadColor(),
                points = reader.ReadInt(),
                isHost = reader.ReadBool()
            };
        }

        /// <summary>
        /// BeforeSceneLoad makes Unity call this before the first scene's objects awaken, so every
        /// delegate slot is set before any networked component can serialize or deserialize.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        public static void InitReadWriters()
        {
            // Primitive and Unity built-in handlers come from the library's extension classes.
            // Assigning them here lets generic paths such as WriteList<T> and WriteArray<T> find
            // the element writer for these types as well.
            Writer<byte>.write = NetworkWriterExtensions.WriteByte;
            Writer<byte?>.write = NetworkWriterExtensions.WriteByteNullable;
            Writer<sbyte>.write = NetworkWriterExtensions.WriteSByte;
            Writer<sbyte?>.write = NetworkWriterExtensions.WriteSByteNullable;
            Writer<char>.write = NetworkWriterExtensions.WriteChar;
            Writer<char?>.write = NetworkWriterExtensions.WriteCharNullable;
            Writer<bool>.write = NetworkWriterExtensions.WriteBool;
            Writer<bool?>.write = NetworkWriterExtensions.WriteBoolNullable;
            Writer<short>.write = NetworkWriterExtensions.WriteShort;
            Writer<short?>.write = NetworkWriterExtensions.WriteShortNullable;
            Writer<ushort>.write = NetworkWriterExtensions.WriteUShort;
            Writer<ushort?>.write = NetworkWriterExtensions.WriteUShortNullable;
            Writer<int>.write = NetworkWriterExtensions.WriteInt;
            Writer<int?>.write = NetworkWriterExtensions.WriteIntNullable;
            Writer<uint>.write = NetworkWriterExtensions.WriteUInt;
            Writer<uint?>.write = NetworkWriterExtensions.WriteUIntNullable;
            Writer<long>.write = NetworkWriterExtensions.WriteLong;
            Writer<long?>.write = NetworkWriterExtensions.WriteLongNullable;
            Writer<ulong>.write = NetworkWriterExtensions.WriteULong;
            Writer<ulong?>.write = NetworkWriterExtensions.WriteULongNullable;
            Writer<float>.write = NetworkWriterExtensions.WriteFloat;
            Writer<float?>.write = NetworkWriterExtensions.WriteFloatNullable;
            Writer<double>.write = NetworkWriterExtensions.WriteDouble;
            Writer<double?>.write = NetworkWriterExtensions.WriteDoubleNullable;
            Writer<decimal>.write = NetworkWriterExtensions.WriteDecimal;
            Writer<decimal?>.write = NetworkWriterExtensions.WriteDecimalNullable;
            Writer<string>.write = NetworkWriterExtensions.WriteString;
            // The byte containers get two distinct handlers: a segment writer and an array writer.
            Writer<ArraySegment<byte>>.write = NetworkWriterExtensions.WriteBytesAndSizeSegment;
            Writer<byte[]>.write = NetworkWriterExtensions.WriteBytesAndSize;
            Writer<Vector2>.write = NetworkWriterExtensions.WriteVector2;
            Writer<Vector2?>.write = NetworkWriterExtensions.WriteVector2Nullable;
            Writer<Vector3>.write = NetworkWriterExtensions.WriteVector3;
            Writer<Vector3?>.write = NetworkWriterExtensions.WriteVector3Nullable;
            Writer<Vector4>.write = NetworkWriterExtensions.WriteVector4;
            Writer<Vector4?>.write = NetworkWriterExtensions.WriteVector4Nullable;
            Writer<Vector2Int>.write = NetworkWriterExtensions.WriteVector2Int;
            Writer<Vector2Int?>.write = NetworkWriterExtensions.WriteVector2IntNullable;
            Writer<Vector3Int>.write = NetworkWriterExtensions.WriteVector3Int;
            Writer<Vector3Int?>.write = NetworkWriterExtensions.WriteVector3IntNullable;
            Writer<Color>.write = NetworkWriterExtensions.WriteColor;
            Writer<Color?>.write = NetworkWriterExtensions.WriteColorNullable;
            Writer<Color32>.write = NetworkWriterExtensions.WriteColor32;
            Writer<Color32?>.write = NetworkWriterExtensions.WriteColor32Nullable;
            Writer<Quaternion>.write = NetworkWriterExtensions.WriteQuaternion;
            Writer<Quaternion?>.write = NetworkWriterExtensions.WriteQuaternionNullable;
            Writer<Rect>.write = NetworkWriterExtensions.WriteRect;
            Writer<Rect?>.write = NetworkWriterExtensions.WriteRectNullable;
            Writer<Plane>.write = NetworkWriterExtensions.WritePlane;
            Writer<Plane?>.write = NetworkWriterExtensions.WritePlaneNullable;
            Writer<Ray>.write = NetworkWriterExtensions.WriteRay;
            Writer<Ray?>.write = NetworkWriterExtensions.WriteRayNullable;
            Writer<Matrix4x4>.write = NetworkWriterExtensions.WriteMatrix4x4;
            Writer<Matrix4x4?>.write = NetworkWriterExtensions.WriteMatrix4x4Nullable;
            Writer<Guid>.write = NetworkWriterExtensions.WriteGuid;
            Writer<Guid?>.write = NetworkWriterExtensions.WriteGuidNullable;
            Writer<NetworkIdentity>.write = NetworkWriterExtensions.WriteNetworkIdentity;
            Writer<NetworkBehaviour>.write = NetworkWriterExtensions.WriteNetworkBehaviour;
            Writer<Transform>.write = NetworkWriterExtensions.WriteTransform;
            Writer<GameObject>.write = NetworkWriterExtensions.WriteGameObject;
            Writer<Uri>.write = NetworkWriterExtensions.WriteUri;
            Writer<Texture2D>.write = NetworkWriterExtensions.WriteTexture2D;
            Writer<Sprite>.write = NetworkWriterExtensions.WriteSprite;
            // Message writers. Each message type needs its Writer<T>.write slot assigned for the
            // library's generic send path to serialize it.
            Writer<TimeSnapshotMessage>.write = _Write_TimeSnapshotMessage;
            Writer<ReadyMessage>.write = _Write_ReadyMessage;
            Writer<NotReadyMessage>.write = _Write_NotReadyMessage;
            Writer<AddPlayerMessage>.write = _Write_AddPlayerMessage;
            Writer<SceneMessage>.write = _Write_SceneMessage;
            // SceneOperation is registered on its own as well as being used inside
            // _Write_SceneMessage.
            Writer<SceneOperation>.write = _Write_SceneOperation;
            Writer<CommandMessage>.write = _Write_CommandMessage;
            Writer<RpcMessage>.write = _Write_RpcMessage;
            Writer<RpcBufferMessage>.write = _Write_RpcBufferMessage;
            Writer<SpawnMessage>.write = _Write_SpawnMessage;
            Writer<ChangeOwnerMessage>.write = _Write_ChangeOwnerMessage;
            Writer<ObjectSpawnStartedMessage>.write = _Write_ObjectSpawnStartedMessage;
            Writer<ObjectSpawnFinishedMessage>.write = _Write_ObjectSpawnFinishedMessage;
            Writer<ObjectDestroyMessage>.write = _Write_ObjectDestroyMessage;
            Writer<ObjectHideMessage>.write = _Write_ObjectHideMessage;
            Writer<EntityStateMessage>.write = _Write_EntityStateMessage;
            Writer<NetworkPingMessage>.write = _Write_NetworkPingMessage;
            Writer<NetworkPongMessage>.write = _Write_NetworkPongMessage;
            // HexCoordinates uses the NetworkReadWriteFunctions pair, the same encoding
            // HexCellData and the built records use for their coordinates.
            Writer<HexCoordinates>.write = NetworkReadWriteFunctions.WriteMyType;
            Writer<MapSize>.write = WriteMapSize;
            Writer<MapShape>.write = WriteMapShape;
            Writer<LandscapeType>.write = WriteLandscapeType;
            // Every type reachable from GameData has its own slot below, because WriteList and
            // WriteArray find element writers by type at run time.
            Writer<GameData>.write = WriteGameData;
            Writer<TerraScape.Gameplay.GameMode>.write = WriteGameMode;
            Writer<TerraScape.Gameplay.GameOverState>.write = WriteGameOverState;
            Writer<List<PlayerData>>.write = WritePlayerDataList;
            Writer<PlayerData>.write = WritePlayerData;
            Writer<List<DeckBuilding>>.write = WriteDeckBuildingList;
            Writer<DeckBuilding>.write = WriteDeckBuilding;
            Writer<BuildingType>.write = WriteBuildingType;
            Writer<List<CardStack>>.write = WriteCardStackList;
            Writer<CardStack>.write = WriteCardStack;
            Writer<ExtraCardType>.write = WriteExtraCardType;
            Writer<List<DeckType>>.write = WriteDeckTypeList;
            Writer<DeckType>.write = WriteDeckType;
            Writer<List<DeckLevel>>.write = WriteDeckLevelList;
            Writer<DeckLevel>.write = WriteDeckLevel;
            Writer<List<BuildingType>>.write = WriteBuildingTypeList;
            Writer<GameStats>.write = WriteGameStats;
            Writer<List<BuildingCount>>.write = WriteBuildingCountList;
            Writer<BuildingCount>.write = WriteBuildingCount;
            Writer<List<MergedBuildingCount>>.write = WriteMergedBuildingCountList;
            Writer<MergedBuildingCount>.write = WriteMergedBuildingCount;
            Writer<MergedBuildingType>.write = WriteMergedBuildingType;
            Writer<List<ExtraCount>>.write = WriteExtraCountList;
            Writer<ExtraCount>.write = WriteExtraCount;
            Writer<List<DeckCount>>.write = WriteDeckCountList;
            Writer<DeckCount>.write = WriteDeckCount;
            Writer<List<BuildingQuality>>.write = WriteBuildingQualityList;
            Writer<BuildingQuality>.write = WriteBuildingQuality;
            Writer<PointsQuality>.write = WritePointsQuality;
            Writer<List<DestroyedFeatureCount>>.write = WriteDestroyedFeatureCountList;
            Writer<DestroyedFeatureCount>.write = WriteDestroyedFeatureCount;
            Writer<HexCellFeature>.write = WriteHexCellFeature;
            Writer<List<DemolishedBuildingCount>>.write = WriteDemolishedBuildingCountList;
            Writer<DemolishedBuildingCount>.write = WriteDemolishedBuildingCount;
            Writer<List<NotificationEntryData>>.write = WriteNotificationEntryDataList;
            Writer<NotificationEntryData>.write = WriteNotificationEntryData;
            Writer<TerraScape.Gameplay.NotificationType>.write = WriteNotificationType;
            Writer<LocaTag[]>.write = WriteLocaTagArray;
            Writer<LocaTag>.write = WriteLocaTag;
            Writer<LocaTagType>.write = WriteLocaTagType;
            Writer<List<Deterministics>>.write = WriteDeterministicsList;
            Writer<Deterministics>.write = WriteDeterministics;
            Writer<List<ObjectiveData>>.write = WriteObjectiveDataList;
            Writer<ObjectiveData>.write = WriteObjectiveData;
            Writer<GameEventState>.write = WriteGameEventState;
            Writer<MapData>.write = WriteMapData;
            Writer<Timestamp>.write = WriteTimestamp;
            Writer<DateTime>.write = WriteDateTime;
            Writer<List<HexCellData>>.write = WriteHexCellDataList;
            Writer<HexCellData>.write = WriteHexCellData;
            Writer<HexDirection>.write = WriteHexDirection;
            Writer<HexCellBiome>.write = WriteHexCellBiome;
            Writer<HexCellTransition[]>.write = WriteHexCellTransitionArray;
            Writer<HexCellTransition>.write = WriteHexCellTransition;
            Writer<List<BuiltBuilding>>.write = WriteBuiltBuildingList;
            Writer<BuiltBuilding>.write = WriteBuiltBuilding;
            Writer<Rotation>.write = WriteRotation;
            Writer<List<BuiltMergedBuilding>>.write = WriteBuiltMergedBuildingList;
            Writer<BuiltMergedBuilding>.write = WriteBuiltMergedBuilding;
            Writer<List<BuiltExtra>>.write = WriteBuiltExtraList;
            Writer<BuiltExtra>.write = WriteBuiltExtra;
            Writer<ChallengeData>.write = WriteChallengeData;
            Writer<List<ChallengeRanking>>.write = WriteChallengeRankingList;
            Writer<ChallengeRanking>.write = WriteChallengeRanking;
            Writer<MapRanking>.write = WriteMapRanking;
            // NetworkPlayer is written as a behaviour reference, not field by field; its player
            // data travels separately through the NetworkPlayerData entry below.
            Writer<NetworkPlayer>.write = NetworkWriterExtensions.WriteNetworkBehaviour;
            Writer<Scene>.write = WriteScene;
            Writer<List<NetworkPlayer>>.write = WriteNetworkPlayerList;
            // NetworkPlayer.NetworkPlayerData uses the flagless six-field writer defined above.
            Writer<NetworkPlayer.NetworkPlayerData>.write = WriteNetworkPlayerData;

            // The reader table mirrors the writer table: for each type, Reader<T>.read must
            // consume exactly the bytes Writer<T>.write produced.
            Reader<byte>.read = NetworkReaderExtensions.ReadByte;
            Reader<byte?>.read = NetworkReaderExtensions.ReadByteNullable;
            Reader<sbyte>.read = NetworkReaderExtensions.ReadSByte;
            Reader<sbyte?>.read = NetworkReaderExtensions.ReadSByteNullable;
            Reader<char>.read = NetworkReaderExtensions.ReadChar;
            Reader<char?>.read = NetworkReaderExtensions.ReadCharNullable;
            Reader<bool>.read = NetworkReaderExtensions.ReadBool;
            Reader<bool?>.read = NetworkReaderExtensions.ReadBoolNullable;
            Reader<short>.read = NetworkReaderExtensions.ReadShort;
            Reader<short?>.read = NetworkReaderExtensions.ReadShortNullable;
            Reader<ushort>.read = NetworkReaderExtensions.ReadUShort;
            Reader<ushort?>.read = NetworkReaderExtensions.ReadUShortNullable;
            Reader<int>.read = NetworkReaderExtensions.ReadInt;
            Reader<int?>.read = NetworkReaderExtensions.ReadIntNullable;
            Reader<uint>.read = NetworkReaderExtensions.ReadUInt;
            Reader<uint?>.read = NetworkReaderExtensions.ReadUIntNullable;
            Reader<long>.read = NetworkReaderExtensions.ReadLong;
            Reader<long?>.read = NetworkReaderExtensions.ReadLongNullable;
            Reader<ulong>.read = NetworkReaderExtensions.ReadULong;
            Reader<ulong?>.read = NetworkReaderExtensions.ReadULongNullable;
            Reader<float>.read = NetworkReaderExtensions.ReadFloat;
            Reader<float?>.read = NetworkReaderExtensions.ReadFloatNullable;
            Reader<double>.read = NetworkReaderExtensions.ReadDouble;
            Reader<double?>.read = NetworkReaderExtensions.ReadDoubleNullable;
            Reader<decimal>.read = NetworkReaderExtensions.ReadDecimal;
            Reader<decimal?>.read = NetworkReaderExtensions.ReadDecimalNullable;
            Reader<string>.read = NetworkReaderExtensions.ReadString;
            Reader<byte[]>.read = NetworkReaderExtensions.ReadBytesAndSize;
            Reader<ArraySegment<byte>>.read = NetworkReaderExtensions.ReadBytesAndSizeSegment;
            Reader<Vector2>.read = NetworkReaderExtensions.ReadVector2;
            Reader<Vector2?>.read = NetworkReaderExtensions.ReadVector2Nullable;
            Reader<Vector3>.read = NetworkReaderExtensions.ReadVector3;
            Reader<Vector3?>.read = NetworkReaderExtensions.ReadVector3Nullable;
            Reader<Vector4>.read = NetworkReaderExtensions.ReadVector4;
            Reader<Vector4?>.read = NetworkReaderExtensions.ReadVector4Nullable;
            Reader<Vector2Int>.read = NetworkReaderExtensions.ReadVector2Int;
            Reader<Vector2Int?>.read = NetworkReaderExtensions.ReadVector2IntNullable;
            Reader<Vector3Int>.read = NetworkReaderExtensions.ReadVector3Int;
            Reader<Vector3Int?>.read = NetworkReaderExtensions.ReadVector3IntNullable;
            Reader<Color>.read = NetworkReaderExtensions.ReadColor;
            Reader<Color?>.read = NetworkReaderExtensions.ReadColorNullable;
            Reader<Color32>.read = NetworkReaderExtensions.ReadColor32;
            Reader<Color32?>.read = NetworkReaderExtensions.ReadColor32Nullable;
            Reader<Quaternion>.read = NetworkReaderExtensions.ReadQuaternion;
            Reader<Quaternion?>.read = NetworkReaderExtensions.ReadQuaternionNullable;
            Reader<Rect>.read = NetworkReaderExtensions.ReadRect;
            Reader<Rect?>.read = NetworkReaderExtensions.ReadRectNullable;
            Reader<Plane>.read = NetworkReaderExtensions.ReadPlane;
            Reader<Plane?>.read = NetworkReaderExtensions.ReadPlaneNullable;
            Reader<Ray>.read = NetworkReaderExtensions.ReadRay;
            Reader<Ray?>.read = NetworkReaderExtensions.ReadRayNullable;
            Reader<Matrix4x4>.read = NetworkReaderExtensions.ReadMatrix4x4;
            Reader<Matrix4x4?>.read = NetworkReaderExtensions.ReadMatrix4x4Nullable;
            Reader<Guid>.read = NetworkReaderExtensions.ReadGuid;
            Reader<Guid?>.read = NetworkReaderExtensions.ReadGuidNullable;
            Reader<NetworkIdentity>.read = NetworkReaderExtensions.ReadNetworkIdentity;
            Reader<NetworkBehaviour>.read = NetworkReaderExtensions.ReadNetworkBehaviour;
            Reader<NetworkBehaviourSyncVar>.read = NetworkReaderExtensions.ReadNetworkBehaviourSyncVar;
            Reader<Transform>.read = NetworkReaderExtensions.ReadTransform;
            Reader<GameObject>.read = NetworkReaderExtensions.ReadGameObject;
            Reader<Uri>.read = NetworkReaderExtensions.ReadUri;
            Reader<Texture2D>.read = NetworkReaderExtensions.ReadTexture2D;
            Reader<Sprite>.read = NetworkReaderExtensions.ReadSprite;
            // Message readers, paired one to one with the message writers registered above.
            Reader<TimeSnapshotMessage>.read = _Read_TimeSnapshotMessage;
            Reader<ReadyMessage>.read = _Read_ReadyMessage;
            Reader<NotReadyMessage>.read = _Read_NotReadyMessage;
            Reader<AddPlayerMessage>.read = _Read_AddPlayerMessage;
            Reader<SceneMessage>.read = _Read_SceneMessage;
            Reader<SceneOperation>.read = _Read_SceneOperation;
            Reader<CommandMessage>.read = _Read_CommandMessage;
            Reader<RpcMessage>.read = _Read_RpcMessage;
            Reader<RpcBufferMessage>.read = _Read_RpcBufferMessage;
            Reader<SpawnMessage>.read = _Read_SpawnMessage;
            Reader<ChangeOwnerMessage>.read = _Read_ChangeOwnerMessage;
            Reader<ObjectSpawnStartedMessage>.read = _Read_ObjectSpawnStartedMessage;
            Reader<ObjectSpawnFinishedMessage>.read = _Read_ObjectSpawnFinishedMessage;
            Reader<ObjectDestroyMessage>.read = _Read_ObjectDestroyMessage;
            Reader<ObjectHideMessage>.read = _Read_ObjectHideMessage;
            Reader<EntityStateMessage>.read = _Read_EntityStateMessage;
            Reader<NetworkPingMessage>.read = _Read_NetworkPingMessage;
            Reader<NetworkPongMessage>.read = _Read_NetworkPongMessage;
            // Coordinates are read with NetworkReadWriteFunctions.ReadMyType, the counterpart of
            // the WriteMyType writer.
            Reader<HexCoordinates>.read = NetworkReadWriteFunctions.ReadMyType;
            Reader<MapSize>.read = ReadMapSize;
            Reader<MapShape>.read = ReadMapShape;
            Reader<LandscapeType>.read = ReadLandscapeType;
            // Game-state readers follow the same type list as the writers, so a nested list or
            // array can resolve every element type.
            Reader<GameData>.read = ReadGameData;
            Reader<TerraScape.Gameplay.GameMode>.read = ReadGameMode;
            Reader<TerraScape.Gameplay.GameOverState>.read = ReadGameOverState;
            Reader<List<PlayerData>>.read = ReadPlayerDataList;
            Reader<PlayerData>.read = ReadPlayerData;
            Reader<List<DeckBuilding>>.read = ReadDeckBuildingList;
            Reader<DeckBuilding>.read = ReadDeckBuilding;
            Reader<BuildingType>.read = ReadBuildingType;
            Reader<List<CardStack>>.read = ReadCardStackList;
            Reader<CardStack>.read = ReadCardStack;
            Reader<ExtraCardType>.read = ReadExtraCardType;
            Reader<List<DeckType>>.read = ReadDeckTypeList;
            Reader<DeckType>.read = ReadDeckType;
            Reader<List<DeckLevel>>.read = ReadDeckLevelList;
            Reader<DeckLevel>.read = ReadDeckLevel;
            Reader<List<BuildingType>>.read = ReadBuildingTypeList;
            Reader<GameStats>.read = ReadGameStats;
            Reader<List<BuildingCount>>.read = ReadBuildingCountList;
            Reader<BuildingCount>.read = ReadBuildingCount;
            Reader<List<MergedBuildingCount>>.read = ReadMergedBuildingCountList;
            Reader<MergedBuildingCount>.read = ReadMergedBuildingCount;
            Reader<MergedBuildingType>.read = ReadMergedBuildingType;
            Reader<List<ExtraCount>>.read = ReadExtraCountList;
            Reader<ExtraCount>.read = ReadExtraCount;
            Reader<List<DeckCount>>.read = ReadDeckCountList;
            Reader<DeckCount>.read = ReadDeckCount;
            Reader<List<BuildingQuality>>.read = ReadBuildingQualityList;
            Reader<BuildingQuality>.read = ReadBuildingQuality;
            Reader<PointsQuality>.read = ReadPointsQuality;
            Reader<List<DestroyedFeatureCount>>.read = ReadDestroyedFeatureCountList;
            Reader<DestroyedFeatureCount>.read = ReadDestroyedFeatureCount;
            Reader<HexCellFeature>.read = ReadHexCellFeature;
            Reader<List<DemolishedBuildingCount>>.read = ReadDemolishedBuildingCountList;
            Reader<DemolishedBuildingCount>.read = ReadDemolishedBuildingCount;
            Reader<List<NotificationEntryData>>.read = ReadNotificationEntryDataList;
            Reader<NotificationEntryData>.read = ReadNotificationEntryData;
            Reader<TerraScape.Gameplay.NotificationType>.read = ReadNotificationType;
            Reader<LocaTag[]>.read = ReadLocaTagArray;
            Reader<LocaTag>.read = ReadLocaTag;
            Reader<LocaTagType>.read = ReadLocaTagType;
            Reader<List<Deterministics>>.read = ReadDeterministicsList;
            Reader<Deterministics>.read = ReadDeterministics;
            Reader<List<ObjectiveData>>.read = ReadObjectiveDataList;
            Reader<ObjectiveData>.read = ReadObjectiveData;
            Reader<GameEventState>.read = ReadGameEventState;
            Reader<MapData>.read = ReadMapData;
            Reader<Timestamp>.read = ReadTimestamp;
            Reader<DateTime>.read = ReadDateTime;
            Reader<List<HexCellData>>.read = ReadHexCellDataList;
            Reader<HexCellData>.read = ReadHexCellData;
            Reader<HexDirection>.read = ReadHexDirection;
            Reader<HexCellBiome>.read = ReadHexCellBiome;
            Reader<HexCellTransition[]>.read = ReadHexCellTransitionArray;
            Reader<HexCellTransition>.read = ReadHexCellTransition;
            Reader<List<BuiltBuilding>>.read = ReadBuiltBuildingList;
            Reader<BuiltBuilding>.read = ReadBuiltBuilding;
            Reader<Rotation>.read = ReadRotation;
            Reader<List<BuiltMergedBuilding>>.read = ReadBuiltMergedBuildingList;
            Reader<BuiltMergedBuilding>.read = ReadBuiltMergedBuilding;
            Reader<List<BuiltExtra>>.read = ReadBuiltExtraList;
            Reader<BuiltExtra>.read = ReadBuiltExtra;
            Reader<ChallengeData>.read = ReadChallengeData;
            Reader<List<ChallengeRanking>>.read = ReadChallengeRankingList;
            Reader<ChallengeRanking>.read = ReadChallengeRanking;
            Reader<MapRanking>.read = ReadMapRanking;
            // Uses the generic ReadNetworkBehaviour<NetworkPlayer>, so the receiver gets a
            // reference typed as NetworkPlayer rather than a plain NetworkBehaviour.
            Reader<NetworkPlayer>.read = NetworkReaderExtensions.ReadNetworkBehaviour<NetworkPlayer>;
            Reader<Scene>.read = ReadScene;
            Reader<List<NetworkPlayer>>.read = ReadNetworkPlayerList;
            // Pairs with WriteNetworkPlayerData; both must keep the same six-field order.
            Reader<NetworkPlayer.NetworkPlayerData>.read = ReadNetworkPlayerData;
        }
    }
}
