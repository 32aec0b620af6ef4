// Stand-in for Mirror's NetworkReader, Reader<T> and NetworkReaderExtensions (the library cannot be had here): reads back,
// byte for byte, what NetworkWriter wrote.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

namespace Mirror
{
    /// <summary>The reader of each type, filled by GeneratedNetworkCode.InitReadWriters.</summary>
    public static class Reader<T>
    {
        public static Func<NetworkReader, T> read;
    }

    /// <summary>Reads values front to back from a segment of bytes; reading past its end throws EndOfStreamException.</summary>
    public class NetworkReader
    {
        /// <summary>A list or array longer than this is refused as corrupt data.</summary>
        public const int AllocationLimit = 1024 * 1024 * 16;

        ArraySegment<byte> buffer;

        /// <summary>How many bytes were read so far.</summary>
        public int Position;

        public NetworkReader(ArraySegment<byte> segment) { buffer = segment; }

        public NetworkReader(byte[] bytes) { buffer = new ArraySegment<byte>(bytes); }

        public int Remaining => buffer.Count - Position;

        public int Capacity => buffer.Count;

        internal ReadOnlySpan<byte> Take(int count)
        {
            if (count < 0 || Remaining < count)
                throw new EndOfStreamException($"ReadBlittable<{count} bytes> not enough data in buffer to read {count} bytes: {ToString()}");
            ReadOnlySpan<byte> span = new ReadOnlySpan<byte>(buffer.Array, buffer.Offset + Position, count);
            Position += count;
            return span;
        }

        /// <summary>The next count bytes, without copying.</summary>
        public ArraySegment<byte> ReadBytesSegment(int count)
        {
            if (count < 0 || Remaining < count)
                throw new EndOfStreamException($"ReadBytesSegment can't read {count} bytes because it would read past the end of the stream. {ToString()}");
            var result = new ArraySegment<byte>(buffer.Array, buffer.Offset + Position, count);
            Position += count;
            return result;
        }

        /// <summary>Reads a value with the reader registered in Reader&lt;T&gt;.</summary>
        public T Read<T>()
        {
            Func<NetworkReader, T> readerDelegate = Reader<T>.read;
            if (readerDelegate == null)
            {
                Debug.LogError($"No reader found for {typeof(T)}. Use a type supported by Mirror or define a custom reader extension for {typeof(T)}.");
                return default;
            }
            return readerDelegate(this);
        }

        public override string ToString() => $"[{BitConverter.ToString(buffer.Array ?? new byte[0], buffer.Offset, buffer.Count)} @ {Position}/{Capacity}]";
    }

    public static partial class NetworkReaderExtensions
    {
        static readonly UTF8Encoding encoding = new UTF8Encoding(false, true);

        public static byte ReadByte(this NetworkReader reader) => reader.Take(1)[0];
        public static byte? ReadByteNullable(this NetworkReader reader) => ReadNullable(reader, ReadByte);
        public static sbyte ReadSByte(this NetworkReader reader) => (sbyte)reader.Take(1)[0];
        public static sbyte? ReadSByteNullable(this NetworkReader reader) => ReadNullable(reader, ReadSByte);
        public static char ReadChar(this NetworkReader reader) => (char)ReadUShort(reader);
        public static char? ReadCharNullable(this NetworkReader reader) => ReadNullable(reader, ReadChar);
        public static bool ReadBool(this NetworkReader reader) => reader.Take(1)[0] != 0;
        public static bool? ReadBoolNullable(this NetworkReader reader) => ReadNullable(reader, ReadBool);
        public static short ReadShort(this NetworkReader reader) => BinaryPrimitives.ReadInt16LittleEndian(reader.Take(2));
        public static short? ReadShortNullable(this NetworkReader reader) => ReadNullable(reader, ReadShort);
        public static ushort ReadUShort(this NetworkReader reader) => BinaryPrimitives.ReadUInt16LittleEndian(reader.Take(2));
        public static ushort? ReadUShortNullable(this NetworkReader reader) => ReadNullable(reader, ReadUShort);
        public static int ReadInt(this NetworkReader reader) => BinaryPrimitives.ReadInt32LittleEndian(reader.Take(4));
        public static int? ReadIntNullable(this NetworkReader reader) => ReadNullable(reader, ReadInt);
        public static uint ReadUInt(this NetworkReader reader) => BinaryPrimitives.ReadUInt32LittleEndian(reader.Take(4));
        public static uint? ReadUIntNullable(this NetworkReader reader) => ReadNullable(reader, ReadUInt);
        public static long ReadLong(this NetworkReader reader) => BinaryPrimitives.ReadInt64LittleEndian(reader.Take(8));
        public static long? ReadLongNullable(this NetworkReader reader) => ReadNullable(reader, ReadLong);
        public static ulong ReadULong(this NetworkReader reader) => BinaryPrimitives.ReadUInt64LittleEndian(reader.Take(8));
        public static ulong? ReadULongNullable(this NetworkReader reader) => ReadNullable(reader, ReadULong);
        public static float ReadFloat(this NetworkReader reader) => BinaryPrimitives.ReadSingleLittleEndian(reader.Take(4));
        public static float? ReadFloatNullable(this NetworkReader reader) => ReadNullable(reader, ReadFloat);
        public static double ReadDouble(this NetworkReader reader) => BinaryPrimitives.ReadDoubleLittleEndian(reader.Take(8));
        public static double? ReadDoubleNullable(this NetworkReader reader) => ReadNullable(reader, ReadDouble);

        public static decimal ReadDecimal(this NetworkReader reader)
        {
            var parts = new int[4];
            for (int i = 0; i < 4; i++) parts[i] = ReadInt(reader);
            return new decimal(parts);
        }

        public static decimal? ReadDecimalNullable(this NetworkReader reader) => ReadNullable(reader, ReadDecimal);

        public static string ReadString(this NetworkReader reader)
        {
            ushort size = ReadUShort(reader);
            if (size == 0) return null;
            int realSize = size - 1;
            if (realSize > NetworkWriter.MaxStringLength)
                throw new EndOfStreamException($"NetworkReader.ReadString - Value too long: {realSize} bytes. Limit is: {NetworkWriter.MaxStringLength} bytes");
            return encoding.GetString(reader.Take(realSize));
        }

        public static byte[] ReadBytesAndSize(this NetworkReader reader)
        {
            uint count = ReadUInt(reader);
            return count == 0 ? null : reader.Take(checked((int)(count - 1u))).ToArray();
        }

        public static ArraySegment<byte> ReadBytesAndSizeSegment(this NetworkReader reader)
        {
            uint count = ReadUInt(reader);
            return count == 0 ? default : reader.ReadBytesSegment(checked((int)(count - 1u)));
        }

        public static Vector2 ReadVector2(this NetworkReader reader) => new Vector2(ReadFloat(reader), ReadFloat(reader));
        public static Vector2? ReadVector2Nullable(this NetworkReader reader) => ReadNullable(reader, ReadVector2);
        public static Vector3 ReadVector3(this NetworkReader reader) => new Vector3(ReadFloat(reader), ReadFloat(reader), ReadFloat(reader));
        public static Vector3? ReadVector3Nullable(this NetworkReader reader) => ReadNullable(reader, ReadVector3);
        public static Vector4 ReadVector4(this NetworkReader reader) => new Vector4(ReadFloat(reader), ReadFloat(reader), ReadFloat(reader), ReadFloat(reader));
        public static Vector4? ReadVector4Nullable(this NetworkReader reader) => ReadNullable(reader, ReadVector4);
        public static Vector2Int ReadVector2Int(this NetworkReader reader) => new Vector2Int(ReadInt(reader), ReadInt(reader));
        public static Vector2Int? ReadVector2IntNullable(this NetworkReader reader) => ReadNullable(reader, ReadVector2Int);
        public static Color ReadColor(this NetworkReader reader) => new Color(ReadFloat(reader), ReadFloat(reader), ReadFloat(reader), ReadFloat(reader));
        public static Color? ReadColorNullable(this NetworkReader reader) => ReadNullable(reader, ReadColor);
        public static Color32 ReadColor32(this NetworkReader reader) => new Color32(ReadByte(reader), ReadByte(reader), ReadByte(reader), ReadByte(reader));
        public static Color32? ReadColor32Nullable(this NetworkReader reader) => ReadNullable(reader, ReadColor32);
        public static Quaternion ReadQuaternion(this NetworkReader reader) => new Quaternion(ReadFloat(reader), ReadFloat(reader), ReadFloat(reader), ReadFloat(reader));
        public static Quaternion? ReadQuaternionNullable(this NetworkReader reader) => ReadNullable(reader, ReadQuaternion);

        public static Matrix4x4 ReadMatrix4x4(this NetworkReader reader)
        {
            var value = new Matrix4x4();
            for (int row = 0; row < 4; row++)
                for (int column = 0; column < 4; column++)
                    value[row, column] = ReadFloat(reader);
            return value;
        }

        public static Matrix4x4? ReadMatrix4x4Nullable(this NetworkReader reader) => ReadNullable(reader, ReadMatrix4x4);

        public static Guid ReadGuid(this NetworkReader reader) => new Guid(reader.Take(16));
        public static Guid? ReadGuidNullable(this NetworkReader reader) => ReadNullable(reader, ReadGuid);

        /// <summary>The spawned object with the netId read, or null (0, or not spawned here).</summary>
        public static NetworkIdentity ReadNetworkIdentity(this NetworkReader reader)
        {
            uint netId = ReadUInt(reader);
            return netId == 0 ? null : NetworkIdentity.FindSpawned(netId);
        }

        public static NetworkBehaviour ReadNetworkBehaviour(this NetworkReader reader)
        {
            uint netId = ReadUInt(reader);
            if (netId == 0) return null;
            byte componentIndex = ReadByte(reader);
            NetworkIdentity identity = NetworkIdentity.FindSpawned(netId);
            if (identity == null) return null;
            NetworkBehaviour[] behaviours = identity.NetworkBehaviours;
            // A component index past the end gives null in this stub; Mirror indexes
            // NetworkBehaviours directly, which throws IndexOutOfRangeException.
            return componentIndex < behaviours.Length ? behaviours[componentIndex] : null;
        }

        public static T ReadNetworkBehaviour<T>(this NetworkReader reader) where T : NetworkBehaviour => ReadNetworkBehaviour(reader) as T;

        /// <summary>The netId and component index of a NetworkBehaviour, as they were written.</summary>
        public static NetworkBehaviourSyncVar ReadNetworkBehaviourSyncVar(this NetworkReader reader)
        {
            uint netId = ReadUInt(reader);
            byte componentIndex = 0;
            if (netId != 0) componentIndex = ReadByte(reader);
            return new NetworkBehaviourSyncVar(netId, componentIndex);
        }

        public static Transform ReadTransform(this NetworkReader reader)
        {
            NetworkIdentity identity = ReadNetworkIdentity(reader);
            return identity != null ? identity.transform : null;
        }

        public static GameObject ReadGameObject(this NetworkReader reader)
        {
            NetworkIdentity identity = ReadNetworkIdentity(reader);
            return identity != null ? identity.gameObject : null;
        }

        public static Uri ReadUri(this NetworkReader reader)
        {
            string uriString = ReadString(reader);
            return string.IsNullOrWhiteSpace(uriString) ? null : new Uri(uriString);
        }

        public static List<T> ReadList<T>(this NetworkReader reader)
        {
            int length = ReadInt(reader);
            if (length < 0) return null;
            if (length > NetworkReader.AllocationLimit) throw new EndOfStreamException($"NetworkReader attempted to allocate {length} items, which is larger than the allowed limit of {NetworkReader.AllocationLimit}.");
            var result = new List<T>(Math.Min(length, reader.Remaining));
            for (int i = 0; i < length; i++) result.Add(reader.Read<T>());
            return result;
        }

        public static T[] ReadArray<T>(this NetworkReader reader)
        {
            int length = ReadInt(reader);
            if (length < 0) return null;
            if (length > NetworkReader.AllocationLimit) throw new EndOfStreamException($"NetworkReader attempted to allocate {length} items, which is larger than the allowed limit of {NetworkReader.AllocationLimit}.");
            var result = new T[length];
            for (int i = 0; i < length; i++) result[i] = reader.Read<T>();
            return result;
        }

        static T? ReadNullable<T>(NetworkReader reader, Func<NetworkReader, T> read) where T : struct
            => ReadBool(reader) ? read(reader) : default(T?);
    }
}
