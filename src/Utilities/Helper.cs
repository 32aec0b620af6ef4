using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace TerraScape.Utilities
{
    /// <summary>
    /// Small helpers used all over the game: random rolls on the engine's generator (so a seeded
    /// map repeats), file paths and saving in the persistent data folder, ids and layout rebuilds.
    /// </summary>
    public static class Helper
    {
        private const string indentationStr = "    ";
        private const string locaIdPrefix = "ui_";
        private const string tooltipLocaIdAppendix = "_tooltip";

        #region Random
        /// <summary>
        /// Both ends inclusive, e.g. (0.9, 1.05) can give 0.9 and 1.05.
        /// </summary>
        public static float RandomRange(float min, float max)
        {
            return UnityEngine.Random.Range(min, max);
        }

        /// <summary>
        /// The upper bound is exclusive, so (0, list.Count) gives a valid index.
        /// </summary>
        public static int RandomRange(int min, int max)
        {
            return UnityEngine.Random.Range(min, max);
        }

        /// <summary>
        /// Like RandomRange(min, max), but never returns exclude unless it is the only value left,
        /// e.g. so the same clip is not played twice in a row.
        /// </summary>
        public static int RandomRange(int min, int max, int exclude)
        {
            if (max - min <= 1 || exclude < min || exclude >= max)
            {
                return RandomRange(min, max);
            }

            // One value fewer is drawn and the values from exclude on are moved up by one.
            int value = UnityEngine.Random.Range(min, max - 1);
            return value >= exclude ? value + 1 : value;
        }

        /// <summary>
        /// chance is 0..1: 0 never gives true, 1 always does.
        /// </summary>
        public static bool ChanceNormalizedToBool(float chance)
        {
            if (chance <= 0f)
            {
                return false;
            }

            return UnityEngine.Random.value < chance || chance >= 1f;
        }

        /// <summary>
        /// percentage is 0..100: 0 never gives true, 100 always does.
        /// </summary>
        public static bool ChancePercentageToBool(float percentage)
        {
            return ChanceNormalizedToBool(percentage / 100f);
        }

        /// <summary>
        /// A new map seed: a positive number as text, drawn from the engine's generator.
        /// </summary>
        public static string GenerateRandomSeed()
        {
            return UnityEngine.Random.Range(1, int.MaxValue).ToString();
        }

        /// <summary>
        /// A globally unique id, e.g. for built buildings and extras.
        /// </summary>
        public static string GetUniqueId()
        {
            return Guid.NewGuid().ToString();
        }
        #endregion

        #region Strings
        /// <summary>
        /// Four spaces per level of indentation.
        /// </summary>
        public static string GetIndentationStr(int indentation)
        {
            StringBuilder builder = new StringBuilder();
            for (int i = 0; i < indentation; i++)
            {
                builder.Append(indentationStr);
            }
            return builder.ToString();
        }

        /// <summary>
        /// The loca id of an enum value: "ui_", the type name and the value name, each in lower
        /// snake case, e.g. MapSize.Medium gives "ui_map_size_medium" and GREEN_TOP "..._green_top".
        /// </summary>
        public static string ToLocaId(this Enum value)
        {
            return locaIdPrefix + ToSnakeCase(value.GetType().Name) + "_" + ToSnakeCase(value.ToString());
        }

        /// <summary>
        /// The loca id of the tooltip for an enum value: its loca id with "_tooltip" appended.
        /// </summary>
        public static string ToTooltipLocaId(this Enum value)
        {
            return ToLocaId(value) + tooltipLocaIdAppendix;
        }

        /// <summary>
        /// "MostPointsBuilding" gives "most_points_building"; names already in upper snake case
        /// only lose their capitals. Loca ids must not hold spaces, since a space separates ids.
        /// </summary>
        private static string ToSnakeCase(string name)
        {
            StringBuilder builder = new StringBuilder();
            for (int i = 0; i < name.Length; i++)
            {
                char c = name[i];
                if (char.IsUpper(c) && i > 0 && (char.IsLower(name[i - 1]) || char.IsDigit(name[i - 1])))
                {
                    builder.Append('_');
                }
                builder.Append(c == ' ' ? '_' : char.ToLowerInvariant(c));
            }
            return builder.ToString();
        }
        #endregion

        #region Paths
        /// <summary>
        /// The file saveName + appendix in directory, e.g. (persistentDataPath, "highscores",
        /// ".save") gives ".../highscores.save".
        /// </summary>
        public static string FilenameToPath(string directory, string saveName, string appendix)
        {
            return Path.Combine(directory, saveName + appendix);
        }

        /// <summary>
        /// The file name of a path with its extension, e.g. "Assets/Maps/island.mapsave.json" gives
        /// "island.mapsave.json".
        /// </summary>
        public static string PathToFilename(string path)
        {
            return Path.GetFileName(path);
        }
        #endregion

        #region Json
        /// <summary>
        /// Writes data as JSON through JsonUtility; the callback gets whether the file was written.
        /// A missing folder is created.
        /// </summary>
        public static void SaveAsJson<T>(T data, string path, bool prettyPrint = false, Action<bool> callback = null)
        {
            bool success;
            try
            {
                string json = JsonUtility.ToJson(data, prettyPrint);
                WriteFile(path, Encoding.UTF8.GetBytes(json));
                success = true;
            }
            catch (Exception e)
            {
                Debug.LogError("Saving " + path + " failed: " + e.Message);
                success = false;
            }

            callback?.Invoke(success);
        }

        /// <summary>
        /// Reads a JSON file written by SaveAsJson. Returns the data and passes it to
        /// callbackSuccess; a missing or unreadable file returns null and calls callbackFailure.
        /// </summary>
        public static T ReadFromJson<T>(string path, Action<T> callbackSuccess = null, Action callbackFailure = null) where T : class
        {
            T data = null;
            if (File.Exists(path))
            {
                try
                {
                    data = JsonUtility.FromJson<T>(File.ReadAllText(path, Encoding.UTF8));
                }
                catch (Exception e)
                {
                    Debug.LogError("Reading " + path + " failed: " + e.Message);
                    data = null;
                }
            }

            if (data == null)
            {
                callbackFailure?.Invoke();
                return null;
            }

            callbackSuccess?.Invoke(data);
            return data;
        }
        #endregion

        #region Binary
        private const int binaryFormatVersion = 1;

        /// <summary>
        /// Writes data in a compact binary form (see WriteBinaryValue); the callback gets whether
        /// the file was written. The fields kept are those the engine's serializer keeps.
        /// </summary>
        public static void SaveAsBinary<T>(T data, string path, bool compress = false, Action<bool> callback = null)
        {
            bool success;
            try
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    using (BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8, true))
                    {
                        writer.Write(binaryFormatVersion);
                        WriteBinaryValue(writer, typeof(T), data);
                    }

                    byte[] bytes = stream.ToArray();
                    if (compress)
                    {
                        bytes = Compress(bytes);
                    }
                    WriteFile(path, bytes);
                }
                success = true;
            }
            catch (Exception e)
            {
                Debug.LogError("Saving " + path + " failed: " + e.Message);
                success = false;
            }

            callback?.Invoke(success);
        }

        /// <summary>
        /// Reads a file written by SaveAsBinary (compressed or not). Returns the data and passes it
        /// to callbackSuccess; a missing or unreadable file returns null and calls callbackFailure.
        /// </summary>
        public static T ReadFromBinary<T>(string path, Action<T> callbackSuccess = null, Action callbackFailure = null) where T : class
        {
            T data = null;
            if (File.Exists(path))
            {
                try
                {
                    byte[] bytes = File.ReadAllBytes(path);
                    if (IsCompressed(bytes))
                    {
                        bytes = Decompress(bytes);
                    }

                    using (BinaryReader reader = new BinaryReader(new MemoryStream(bytes), Encoding.UTF8))
                    {
                        int version = reader.ReadInt32();
                        if (version != binaryFormatVersion)
                        {
                            throw new InvalidDataException("unknown format version " + version);
                        }
                        data = (T)ReadBinaryValue(reader, typeof(T));
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError("Reading " + path + " failed: " + e.Message);
                    data = null;
                }
            }

            if (data == null)
            {
                callbackFailure?.Invoke();
                return null;
            }

            callbackSuccess?.Invoke(data);
            return data;
        }

        private static void WriteFile(string path, byte[] bytes)
        {
            string directory = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }

            // Written next to the file first, so a failed write leaves the old save intact.
            string tempPath = path + ".tmp";
            File.WriteAllBytes(tempPath, bytes);
            File.Move(tempPath, path, true);
        }

        private static byte[] Compress(byte[] bytes)
        {
            using (MemoryStream output = new MemoryStream())
            {
                using (System.IO.Compression.GZipStream gzip = new System.IO.Compression.GZipStream(output, System.IO.Compression.CompressionLevel.Optimal, true))
                {
                    gzip.Write(bytes, 0, bytes.Length);
                }
                return output.ToArray();
            }
        }

        private static bool IsCompressed(byte[] bytes)
        {
            // The two bytes every gzip stream starts with; the plain form starts with the version.
            return bytes.Length > 2 && bytes[0] == 0x1f && bytes[1] == 0x8b;
        }

        private static byte[] Decompress(byte[] bytes)
        {
            using (System.IO.Compression.GZipStream gzip = new System.IO.Compression.GZipStream(new MemoryStream(bytes), System.IO.Compression.CompressionMode.Decompress))
            using (MemoryStream output = new MemoryStream())
            {
                gzip.CopyTo(output);
                return output.ToArray();
            }
        }

        /// <summary>
        /// Values are written by their declared type: numbers, bools, chars, strings and enums as
        /// themselves, lists and arrays as a count and their items, and serializable classes and
        /// structs as their serialized fields (public or [SerializeField], not static, not
        /// [NonSerialized]), each under its name and length, so fields added or removed later are
        /// skipped or left at their defaults when an older file is read. Class values carry a flag
        /// for null.
        /// </summary>
        private static void WriteBinaryValue(BinaryWriter writer, Type type, object value)
        {
            if (type.IsEnum)
            {
                writer.Write(Convert.ToInt64(value));
            }
            else if (type == typeof(bool)) writer.Write((bool)value);
            else if (type == typeof(byte)) writer.Write((byte)value);
            else if (type == typeof(sbyte)) writer.Write((sbyte)value);
            else if (type == typeof(short)) writer.Write((short)value);
            else if (type == typeof(ushort)) writer.Write((ushort)value);
            else if (type == typeof(int)) writer.Write((int)value);
            else if (type == typeof(uint)) writer.Write((uint)value);
            else if (type == typeof(long)) writer.Write((long)value);
            else if (type == typeof(ulong)) writer.Write((ulong)value);
            else if (type == typeof(float)) writer.Write((float)value);
            else if (type == typeof(double)) writer.Write((double)value);
            else if (type == typeof(char)) writer.Write((char)value);
            else if (type == typeof(string))
            {
                writer.Write(value != null);
                if (value != null)
                {
                    writer.Write((string)value);
                }
            }
            else if (type.IsArray || IsList(type))
            {
                writer.Write(value != null);
                if (value == null)
                {
                    return;
                }

                Type itemType = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                IList list = (IList)value;
                writer.Write(list.Count);
                for (int i = 0; i < list.Count; i++)
                {
                    WriteBinaryValue(writer, itemType, list[i]);
                }
            }
            else if (IsSerializableObject(type))
            {
                if (!type.IsValueType)
                {
                    writer.Write(value != null);
                    if (value == null)
                    {
                        return;
                    }
                }

                List<FieldInfo> fields = GetSerializedFields(type);
                writer.Write(fields.Count);
                foreach (FieldInfo field in fields)
                {
                    using (MemoryStream fieldStream = new MemoryStream())
                    {
                        using (BinaryWriter fieldWriter = new BinaryWriter(fieldStream, Encoding.UTF8, true))
                        {
                            WriteBinaryValue(fieldWriter, field.FieldType, field.GetValue(value));
                        }
                        writer.Write(field.Name);
                        writer.Write((int)fieldStream.Length);
                        writer.Write(fieldStream.ToArray());
                    }
                }
            }
            else
            {
                throw new NotSupportedException("cannot write a value of type " + type.FullName);
            }
        }

        private static object ReadBinaryValue(BinaryReader reader, Type type)
        {
            if (type.IsEnum)
            {
                return Enum.ToObject(type, reader.ReadInt64());
            }
            if (type == typeof(bool)) return reader.ReadBoolean();
            if (type == typeof(byte)) return reader.ReadByte();
            if (type == typeof(sbyte)) return reader.ReadSByte();
            if (type == typeof(short)) return reader.ReadInt16();
            if (type == typeof(ushort)) return reader.ReadUInt16();
            if (type == typeof(int)) return reader.ReadInt32();
            if (type == typeof(uint)) return reader.ReadUInt32();
            if (type == typeof(long)) return reader.ReadInt64();
            if (type == typeof(ulong)) return reader.ReadUInt64();
            if (type == typeof(float)) return reader.ReadSingle();
            if (type == typeof(double)) return reader.ReadDouble();
            if (type == typeof(char)) return reader.ReadChar();
            if (type == typeof(string))
            {
                return reader.ReadBoolean() ? reader.ReadString() : null;
            }
            if (type.IsArray || IsList(type))
            {
                if (!reader.ReadBoolean())
                {
                    return null;
                }

                Type itemType = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                int count = reader.ReadInt32();
                IList list = type.IsArray ? Array.CreateInstance(itemType, count) : (IList)Activator.CreateInstance(type);
                for (int i = 0; i < count; i++)
                {
                    object item = ReadBinaryValue(reader, itemType);
                    if (type.IsArray)
                    {
                        list[i] = item;
                    }
                    else
                    {
                        list.Add(item);
                    }
                }
                return list;
            }
            if (IsSerializableObject(type))
            {
                if (!type.IsValueType && !reader.ReadBoolean())
                {
                    return null;
                }

                // Created through its constructor, so fields missing from the file keep their
                // initial values.
                object value = Activator.CreateInstance(type, true);
                List<FieldInfo> fields = GetSerializedFields(type);
                int fieldCount = reader.ReadInt32();
                for (int i = 0; i < fieldCount; i++)
                {
                    string name = reader.ReadString();
                    int length = reader.ReadInt32();
                    byte[] bytes = reader.ReadBytes(length);
                    FieldInfo field = fields.Find(x => x.Name == name);
                    if (field == null)
                    {
                        continue;
                    }

                    using (BinaryReader fieldReader = new BinaryReader(new MemoryStream(bytes), Encoding.UTF8))
                    {
                        field.SetValue(value, ReadBinaryValue(fieldReader, field.FieldType));
                    }
                }
                return value;
            }

            throw new NotSupportedException("cannot read a value of type " + type.FullName);
        }

        private static bool IsList(Type type)
        {
            return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>);
        }

        private static bool IsSerializableObject(Type type)
        {
            return !type.IsAbstract && !type.IsPrimitive && !typeof(UnityEngine.Object).IsAssignableFrom(type)
                   && !typeof(Delegate).IsAssignableFrom(type) && type.IsDefined(typeof(SerializableAttribute), false);
        }

        private static List<FieldInfo> GetSerializedFields(Type type)
        {
            List<FieldInfo> fields = new List<FieldInfo>();
            // Base class fields first, as the engine orders them.
            List<Type> hierarchy = new List<Type>();
            for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
            {
                hierarchy.Insert(0, t);
            }

            foreach (Type t in hierarchy)
            {
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsInitOnly || field.IsDefined(typeof(NonSerializedAttribute), false))
                    {
                        continue;
                    }
                    if (!field.IsPublic && !field.IsDefined(typeof(SerializeField), false))
                    {
                        continue;
                    }
                    if (!IsWritableType(field.FieldType))
                    {
                        continue;
                    }
                    fields.Add(field);
                }
            }
            return fields;
        }

        private static bool IsWritableType(Type type)
        {
            if (type.IsEnum || type.IsPrimitive || type == typeof(string))
            {
                return true;
            }
            if (type.IsArray)
            {
                return type.GetArrayRank() == 1 && IsWritableType(type.GetElementType());
            }
            if (IsList(type))
            {
                return IsWritableType(type.GetGenericArguments()[0]);
            }
            return IsSerializableObject(type);
        }
        #endregion

        #region Layout
        /// <summary>
        /// Rebuilds the layout of rectTransform at once, so sizes are right in the same frame.
        /// </summary>
        public static void ForceRebuildLayout(this RectTransform rectTransform)
        {
            if (rectTransform != null)
            {
                LayoutRebuilder.ForceRebuildLayoutImmediate(rectTransform);
            }
        }

        /// <summary>
        /// Rebuilds each layout in list order, e.g. children before the parents that fit them.
        /// </summary>
        public static void ForceRebuildLayouts(List<RectTransform> rectTransforms)
        {
            if (rectTransforms == null)
            {
                return;
            }

            for (int i = 0; i < rectTransforms.Count; i++)
            {
                ForceRebuildLayout(rectTransforms[i]);
            }
        }
        #endregion
    }
}
