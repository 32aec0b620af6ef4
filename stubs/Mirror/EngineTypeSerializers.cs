// Stand-in for Mirror's writers and readers of engine types (the library cannot be had here): Vector3Int, Rect, Plane,
// Ray, Texture2D (its size and pixels) and Sprite (its texture, rectangle and pivot).
using UnityEngine;

namespace Mirror
{
    public static partial class NetworkWriterExtensions
    {
        public static void WriteVector3Int(this NetworkWriter writer, Vector3Int value) { WriteInt(writer, value.x); WriteInt(writer, value.y); WriteInt(writer, value.z); }
        public static void WriteVector3IntNullable(this NetworkWriter writer, Vector3Int? value) => WriteNullable(writer, value, WriteVector3Int);
        public static void WriteRect(this NetworkWriter writer, Rect value) { WriteFloat(writer, value.x); WriteFloat(writer, value.y); WriteFloat(writer, value.width); WriteFloat(writer, value.height); }
        public static void WriteRectNullable(this NetworkWriter writer, Rect? value) => WriteNullable(writer, value, WriteRect);
        public static void WritePlane(this NetworkWriter writer, Plane value) { WriteVector3(writer, value.normal); WriteFloat(writer, value.distance); }
        public static void WritePlaneNullable(this NetworkWriter writer, Plane? value) => WriteNullable(writer, value, WritePlane);
        public static void WriteRay(this NetworkWriter writer, Ray value) { WriteVector3(writer, value.origin); WriteVector3(writer, value.direction); }
        public static void WriteRayNullable(this NetworkWriter writer, Ray? value) => WriteNullable(writer, value, WriteRay);

        /// <summary>Width and height as shorts (width -1 for null), then every pixel as Color32.</summary>
        public static void WriteTexture2D(this NetworkWriter writer, Texture2D texture2D)
        {
            if (texture2D == null)
            {
                WriteShort(writer, -1);
                return;
            }
            // A width or height above 32767 throws OverflowException here, where Mirror's plain
            // cast wraps it.
            WriteShort(writer, checked((short)texture2D.width));
            WriteShort(writer, checked((short)texture2D.height));
            // The pixels go out with no count first, and ReadTexture2D reads width times height of
            // them back; Mirror's WriteArray puts a count first.
            foreach (Color32 pixel in texture2D.GetPixels32()) WriteColor32(writer, pixel);
        }

        /// <summary>The texture, the rectangle and the pivot relative to the rectangle (0..1); a null sprite is a null texture.</summary>
        public static void WriteSprite(this NetworkWriter writer, Sprite sprite)
        {
            if (sprite == null)
            {
                WriteTexture2D(writer, null);
                return;
            }
            Rect rect = sprite.rect;
            WriteTexture2D(writer, sprite.texture);
            WriteRect(writer, rect);
            // Mirror writes sprite.pivot as it is, in pixels; here pivot (32, 16) in a 64 by 64
            // rect goes out as (0.5, 0.25).
            WriteVector2(writer, new Vector2(rect.width != 0f ? sprite.pivot.x / rect.width : 0f, rect.height != 0f ? sprite.pivot.y / rect.height : 0f));
        }
    }

    public static partial class NetworkReaderExtensions
    {
        public static Vector3Int ReadVector3Int(this NetworkReader reader) => new Vector3Int(ReadInt(reader), ReadInt(reader), ReadInt(reader));
        public static Vector3Int? ReadVector3IntNullable(this NetworkReader reader) => ReadNullable(reader, ReadVector3Int);
        public static Rect ReadRect(this NetworkReader reader) => new Rect(ReadFloat(reader), ReadFloat(reader), ReadFloat(reader), ReadFloat(reader));
        public static Rect? ReadRectNullable(this NetworkReader reader) => ReadNullable(reader, ReadRect);
        public static Plane ReadPlane(this NetworkReader reader) => new Plane(ReadVector3(reader), ReadFloat(reader));
        public static Plane? ReadPlaneNullable(this NetworkReader reader) => ReadNullable(reader, ReadPlane);
        public static Ray ReadRay(this NetworkReader reader) => new Ray(ReadVector3(reader), ReadVector3(reader));
        public static Ray? ReadRayNullable(this NetworkReader reader) => ReadNullable(reader, ReadRay);

        public static Texture2D ReadTexture2D(this NetworkReader reader)
        {
            short width = ReadShort(reader);
            if (width == -1) return null;
            short height = ReadShort(reader);
            var pixels = new Color32[width * height];
            for (int i = 0; i < pixels.Length; i++) pixels[i] = ReadColor32(reader);
            var texture2D = new Texture2D(width, height);
            texture2D.SetPixels32(pixels);
            texture2D.Apply();
            return texture2D;
        }

        public static Sprite ReadSprite(this NetworkReader reader)
        {
            Texture2D texture = ReadTexture2D(reader);
            if (texture == null) return null;
            return Sprite.Create(texture, ReadRect(reader), ReadVector2(reader));
        }
    }
}
