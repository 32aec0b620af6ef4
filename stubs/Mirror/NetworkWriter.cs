// Stand-in for Mirror's NetworkWriter, Writer<T> and NetworkWriterExtensions (the library cannot be had here): values are
// really written as bytes, primitives little-endian, strings as UTF-8 with a length prefix.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Mirror
{
    /// <summary>The writer of each type, filled by GeneratedNetworkCode.InitReadWriters.</summary>
    public static class Writer<T>
    {
        public static Action<NetworkWriter, T> write;
    }

    /// <summary>A growing byte buffer that values are written into, front to back.</summary>
    public class NetworkWriter
    {
        /// <summary>Strings longer than this (in UTF-8 bytes) cannot be written: the length prefix is a ushort.</summary>
        public const int MaxStringLength = ushort.MaxValue - 1;

        byte[] buffer = new byte[1500];

        /// <summary>How many bytes were written so far.</summary>
        public int Position;

        internal Span<byte> Take(int count)
        {
            if (Position + count > buffer.Length) Array.Resize(ref buffer, Math.Max(buffer.Length * 2, Position + count));
            Span<byte> span = new Span<byte>(buffer, Position, count);
            Position += count;
            return span;
        }

        public void WriteBytes(byte[] array, int offset, int count)
        {
            new ReadOnlySpan<byte>(array, offset, count).CopyTo(Take(count));
        }

        /// <summary>Writes a value with the writer registered in Writer&lt;T&gt;.</summary>
        public void Write<T>(T value)
        {
            Action<NetworkWriter, T> writeDelegate = Writer<T>.write;
            if (writeDelegate == null)
            {
                Debug.LogError($"No writer found for {typeof(T)}. Use a type supported by Mirror or define a custom writer extension for {typeof(T)}.");
                return;
            }
            writeDelegate(this, value);
        }

        public byte[] ToArray() => new ReadOnlySpan<byte>(buffer, 0, Position).ToArray();

        public ArraySegment<byte> ToArraySegment() => new ArraySegment<byte>(buffer, 0, Position);

        public override string ToString() => BitConverter.ToString(buffer, 0, Position);
    }

    public static partial class NetworkWriterExtensions
    {
        static readonly UTF8Encoding encoding = new UTF8Encoding(false, true);

        public static void WriteByte(this NetworkWriter writer, byte value) => writer.Take(1)[0] = value;
        public static void WriteByteNullable(this NetworkWriter writer, byte? value) => WriteNullable(writer, value, WriteByte);
        public static void WriteSByte(this NetworkWriter writer, sbyte value) => writer.Take(1)[0] = (byte)value;
        public static void WriteSByteNullable(this NetworkWriter writer, sbyte? value) => WriteNullable(writer, value, WriteSByte);
        public static void WriteChar(this NetworkWriter writer, char value) => WriteUShort(writer, value);
        public static void WriteCharNullable(this NetworkWriter writer, char? value) => WriteNullable(writer, value, WriteChar);
        public static void WriteBool(this NetworkWriter writer, bool value) => writer.Take(1)[0] = (byte)(value ? 1 : 0);
        public static void WriteBoolNullable(this NetworkWriter writer, bool? value) => WriteNullable(writer, value, WriteBool);
        public static void WriteShort(this NetworkWriter writer, short value) => BinaryPrimitives.WriteInt16LittleEndian(writer.Take(2), value);
        public static void WriteShortNullable(this NetworkWriter writer, short? value) => WriteNullable(writer, value, WriteShort);
        public static void WriteUShort(this NetworkWriter writer, ushort value) => BinaryPrimitives.WriteUInt16LittleEndian(writer.Take(2), value);
        public static void WriteUShortNullable(this NetworkWriter writer, ushort? value) => WriteNullable(writer, value, WriteUShort);
        public static void WriteInt(this NetworkWriter writer, int value) => BinaryPrimitives.WriteInt32LittleEndian(writer.Take(4), value);
        public static void WriteIntNullable(this NetworkWriter writer, int? value) => WriteNullable(writer, value, WriteInt);
        public static void WriteUInt(this NetworkWriter writer, uint value) => BinaryPrimitives.WriteUInt32LittleEndian(writer.Take(4), value);
        public static void WriteUIntNullable(this NetworkWriter writer, uint? value) => WriteNullable(writer, value, WriteUInt);
        public static void WriteLong(this NetworkWriter writer, long value) => BinaryPrimitives.WriteInt64LittleEndian(writer.Take(8), value);
        public static void WriteLongNullable(this NetworkWriter writer, long? value) => WriteNullable(writer, value, WriteLong);
        public static void WriteULong(this NetworkWriter writer, ulong value) => BinaryPrimitives.WriteUInt64LittleEndian(writer.Take(8), value);
        public static void WriteULongNullable(this NetworkWriter writer, ulong? value) => WriteNullable(writer, value, WriteULong);
        public static void WriteFloat(this NetworkWriter writer, float value) => BinaryPrimitives.WriteSingleLittleEndian(writer.Take(4), value);
        public static void WriteFloatNullable(this NetworkWriter writer, float? value) => WriteNullable(writer, value, WriteFloat);
        public static void WriteDouble(this NetworkWriter writer, double value) => BinaryPrimitives.WriteDoubleLittleEndian(writer.Take(8), value);
        public static void WriteDoubleNullable(this NetworkWriter writer, double? value) => WriteNullable(writer, value, WriteDouble);

        /// <summary>The four 32-bit parts of the decimal (low, middle, high, flags).</summary>
        public static void WriteDecimal(this NetworkWriter writer, decimal value)
        {
            foreach (int part in decimal.GetBits(value)) WriteInt(writer, part);
        }

        public static void WriteDecimalNullable(this NetworkWriter writer, decimal? value) => WriteNullable(writer, value, WriteDecimal);

        /// <summary>A ushort prefix of the UTF-8 byte count plus one (0 for null), then the bytes.</summary>
        public static void WriteString(this NetworkWriter writer, string value)
        {
            if (value == null)
            {
                WriteUShort(writer, 0);
                return;
            }
            int size = encoding.GetByteCount(value);
            if (size > NetworkWriter.MaxStringLength)
                throw new IndexOutOfRangeException($"NetworkWriter.WriteString - Value too long: {size} bytes. Limit: {NetworkWriter.MaxStringLength} bytes");
            WriteUShort(writer, checked((ushort)(size + 1)));
            encoding.GetBytes(value, writer.Take(size));
        }

        /// <summary>A uint prefix of the byte count plus one (0 for null), then the bytes.</summary>
        public static void WriteBytesAndSize(this NetworkWriter writer, byte[] buffer, int offset, int count)
        {
            if (buffer == null)
            {
                WriteUInt(writer, 0u);
                return;
            }
            WriteUInt(writer, checked((uint)count) + 1u);
            writer.WriteBytes(buffer, offset, count);
        }

        public static void WriteBytesAndSize(this NetworkWriter writer, byte[] buffer) => WriteBytesAndSize(writer, buffer, 0, buffer != null ? buffer.Length : 0);

        public static void WriteBytesAndSizeSegment(this NetworkWriter writer, ArraySegment<byte> buffer) => WriteBytesAndSize(writer, buffer.Array, buffer.Offset, buffer.Count);

        public static void WriteVector2(this NetworkWriter writer, Vector2 value) { WriteFloat(writer, value.x); WriteFloat(writer, value.y); }
        public static void WriteVector2Nullable(this NetworkWriter writer, Vector2? value) => WriteNullable(writer, value, WriteVector2);
        public static void WriteVector3(this NetworkWriter writer, Vector3 value) { WriteFloat(writer, value.x); WriteFloat(writer, value.y); WriteFloat(writer, value.z); }
        public static void WriteVector3Nullable(this NetworkWriter writer, Vector3? value) => WriteNullable(writer, value, WriteVector3);
        public static void WriteVector4(this NetworkWriter writer, Vector4 value) { WriteFloat(writer, value.x); WriteFloat(writer, value.y); WriteFloat(writer, value.z); WriteFloat(writer, value.w); }
        public static void WriteVector4Nullable(this NetworkWriter writer, Vector4? value) => WriteNullable(writer, value, WriteVector4);
        public static void WriteVector2Int(this NetworkWriter writer, Vector2Int value) { WriteInt(writer, value.x); WriteInt(writer, value.y); }
        public static void WriteVector2IntNullable(this NetworkWriter writer, Vector2Int? value) => WriteNullable(writer, value, WriteVector2Int);
        public static void WriteColor(this NetworkWriter writer, Color value) { WriteFloat(writer, value.r); WriteFloat(writer, value.g); WriteFloat(writer, value.b); WriteFloat(writer, value.a); }
        public static void WriteColorNullable(this NetworkWriter writer, Color? value) => WriteNullable(writer, value, WriteColor);
        public static void WriteColor32(this NetworkWriter writer, Color32 value) { WriteByte(writer, value.r); WriteByte(writer, value.g); WriteByte(writer, value.b); WriteByte(writer, value.a); }
        public static void WriteColor32Nullable(this NetworkWriter writer, Color32? value) => WriteNullable(writer, value, WriteColor32);
        public static void WriteQuaternion(this NetworkWriter writer, Quaternion value) { WriteFloat(writer, value.x); WriteFloat(writer, value.y); WriteFloat(writer, value.z); WriteFloat(writer, value.w); }
        public static void WriteQuaternionNullable(this NetworkWriter writer, Quaternion? value) => WriteNullable(writer, value, WriteQuaternion);

        /// <summary>Row by row: m00, m01, m02, m03, m10, ...</summary>
        public static void WriteMatrix4x4(this NetworkWriter writer, Matrix4x4 value)
        {
            for (int row = 0; row < 4; row++)
                for (int column = 0; column < 4; column++)
                    WriteFloat(writer, value[row, column]);
        }

        public static void WriteMatrix4x4Nullable(this NetworkWriter writer, Matrix4x4? value) => WriteNullable(writer, value, WriteMatrix4x4);

        public static void WriteGuid(this NetworkWriter writer, Guid value) => value.TryWriteBytes(writer.Take(16));
        public static void WriteGuidNullable(this NetworkWriter writer, Guid? value) => WriteNullable(writer, value, WriteGuid);

        /// <summary>The netId, 0 for none.</summary>
        public static void WriteNetworkIdentity(this NetworkWriter writer, NetworkIdentity value)
        {
            if (value == null)
            {
                WriteUInt(writer, 0);
                return;
            }
            WriteUInt(writer, value.netId);
        }

        /// <summary>The netId of its object and, if that is not 0, the component's index on the object.</summary>
        public static void WriteNetworkBehaviour(this NetworkWriter writer, NetworkBehaviour value)
        {
            if (value == null || value.netIdentity == null)
            {
                WriteUInt(writer, 0);
                return;
            }
            WriteUInt(writer, value.netId);
            if (value.netId != 0) WriteByte(writer, value.ComponentIndex);
        }

        /// <summary>The netId of the object the transform belongs to.</summary>
        public static void WriteTransform(this NetworkWriter writer, Transform value)
        {
            if (value == null)
            {
                WriteUInt(writer, 0);
                return;
            }
            NetworkIdentity identity = value.GetComponent<NetworkIdentity>();
            if (identity == null)
            {
                Debug.LogWarning($"NetworkWriter {value} has no NetworkIdentity");
                WriteUInt(writer, 0);
                return;
            }
            WriteUInt(writer, identity.netId);
        }

        /// <summary>The netId of the object's NetworkIdentity.</summary>
        public static void WriteGameObject(this NetworkWriter writer, GameObject value)
        {
            if (value == null)
            {
                WriteUInt(writer, 0);
                return;
            }
            NetworkIdentity identity = value.GetComponent<NetworkIdentity>();
            if (identity == null)
            {
                Debug.LogWarning($"NetworkWriter {value} has no NetworkIdentity");
                WriteUInt(writer, 0);
                return;
            }
            WriteUInt(writer, identity.netId);
        }

        public static void WriteUri(this NetworkWriter writer, Uri value) => WriteString(writer, value?.ToString());

        /// <summary>The length (-1 for null), then each element through Writer&lt;T&gt;.</summary>
        public static void WriteList<T>(this NetworkWriter writer, List<T> list)
        {
            if (list == null)
            {
                WriteInt(writer, -1);
                return;
            }
            WriteInt(writer, list.Count);
            for (int i = 0; i < list.Count; i++) writer.Write(list[i]);
        }

        /// <summary>The length (-1 for null), then each element through Writer&lt;T&gt;.</summary>
        public static void WriteArray<T>(this NetworkWriter writer, T[] array)
        {
            if (array == null)
            {
                WriteInt(writer, -1);
                return;
            }
            WriteInt(writer, array.Length);
            for (int i = 0; i < array.Length; i++) writer.Write(array[i]);
        }

        /// <summary>A presence flag, then the value.</summary>
        static void WriteNullable<T>(NetworkWriter writer, T? value, Action<NetworkWriter, T> write) where T : struct
        {
            WriteBool(writer, value.HasValue);
            if (value.HasValue) write(writer, value.Value);
        }
    }
}
