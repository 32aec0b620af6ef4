// Stand-in for UnityEngine's Texture and Texture2D (the engine cannot be had here): a texture holds its pixels on the
// CPU side, read and written with the engine's wrap and sampling rules; nothing is uploaded or drawn.
using System;

namespace UnityEngine
{
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }

    public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }

    public class Texture : Object
    {
        [SerializeField] internal int m_Width;
        [SerializeField] internal int m_Height;

        protected Texture() { }

        public virtual int width => m_Width;
        public virtual int height => m_Height;
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
    }

    public sealed class Texture2D : Texture
    {
        [SerializeField] Color[] m_Pixels = new Color[0];

        Texture2D() { }

        /// <summary>An RGBA32 texture (the default format): each channel is kept in 8 bits, as the engine stores it.</summary>
        public Texture2D(int width, int height)
        {
            if (width < 0 || height < 0) throw new ArgumentException("Texture2D dimensions must not be negative.");
            m_Width = width;
            m_Height = height;
            m_Pixels = new Color[width * height];
        }

        static Color Store(Color c) => new Color(Quantize(c.r), Quantize(c.g), Quantize(c.b), Quantize(c.a));

        static float Quantize(float v) => (byte)MathF.Round(Mathf.Clamp01(v) * 255f) / 255f;

        /// <summary>Out-of-range coordinates are clamped or repeated by the wrap mode.</summary>
        int Wrap(int i, int size)
        {
            switch (wrapMode)
            {
                case TextureWrapMode.Clamp:
                    return Math.Clamp(i, 0, size - 1);
                case TextureWrapMode.Mirror:
                {
                    int period = size * 2;
                    int m = ((i % period) + period) % period;
                    return m < size ? m : period - 1 - m;
                }
                case TextureWrapMode.MirrorOnce:
                {
                    int m = i < 0 ? -i - 1 : i;
                    return Math.Clamp(m, 0, size - 1);
                }
                default:
                    return ((i % size) + size) % size;
            }
        }

        public Color GetPixel(int x, int y)
        {
            if (m_Width == 0 || m_Height == 0) return Color.clear;
            return m_Pixels[Wrap(y, m_Height) * m_Width + Wrap(x, m_Width)];
        }

        /// <summary>Bilinear sample at normalized coordinates, pixel centers at (i + 0.5) / size.</summary>
        public Color GetPixelBilinear(float u, float v)
        {
            if (m_Width == 0 || m_Height == 0) return Color.clear;
            float x = u * m_Width - 0.5f, y = v * m_Height - 0.5f;
            int x0 = (int)MathF.Floor(x), y0 = (int)MathF.Floor(y);
            float fx = x - x0, fy = y - y0;
            Color c00 = GetPixel(x0, y0), c10 = GetPixel(x0 + 1, y0), c01 = GetPixel(x0, y0 + 1), c11 = GetPixel(x0 + 1, y0 + 1);
            return Color.Lerp(Color.Lerp(c00, c10, fx), Color.Lerp(c01, c11, fx), fy);
        }

        public void SetPixel(int x, int y, Color color)
        {
            // The engine ignores writes outside the texture.
            if (x < 0 || y < 0 || x >= m_Width || y >= m_Height) return;
            m_Pixels[y * m_Width + x] = Store(color);
        }

        public void SetPixels(Color[] colors)
        {
            if (colors == null) throw new ArgumentNullException(nameof(colors));
            if (colors.Length < m_Pixels.Length) throw new ArgumentException("Texture2D.SetPixels: size of data to be filled was larger than array passed in.");
            for (int i = 0; i < m_Pixels.Length; i++) m_Pixels[i] = Store(colors[i]);
        }

        public Color32[] GetPixels32()
        {
            var result = new Color32[m_Pixels.Length];
            for (int i = 0; i < result.Length; i++) result[i] = m_Pixels[i];
            return result;
        }

        public void SetPixels32(Color32[] colors)
        {
            if (colors == null) throw new ArgumentNullException(nameof(colors));
            if (colors.Length < m_Pixels.Length) throw new ArgumentException("Texture2D.SetPixels32: size of data to be filled was larger than array passed in.");
            for (int i = 0; i < m_Pixels.Length; i++) m_Pixels[i] = Store(colors[i]);
        }

        /// <summary>The engine would upload the pixels to the GPU here; the pixels read back are the ones already set.</summary>
        public void Apply() { }
    }
}
