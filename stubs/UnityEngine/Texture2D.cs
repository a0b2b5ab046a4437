// Stand-in for Unity's Texture2D: pixels kept in memory (row 0 at the bottom, repeat wrap,
// bilinear sampling at pixel centres); JPG encoding is handed to SkiaSharp.
using SkiaSharp;

namespace UnityEngine
{
    public enum TextureFormat
    {
        RGB24 = 3,
        RGBA32 = 4
    }

    public class Texture2D : Object
    {
        private readonly Color[] pixels;

        /// <summary>
        /// The mipChain argument is ignored in this stub, while Unity allocates mipmap levels when
        /// it is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            format = textureFormat;
            pixels = new Color[width * height];
        }

        public int width { get; }

        public int height { get; }

        public TextureFormat format { get; }

        public Color GetPixel(int x, int y)
        {
            x = ((x % width) + width) % width;
            y = ((y % height) + height) % height;
            return pixels[y * width + x];
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && x < width && y >= 0 && y < height)
                pixels[y * width + x] = color;
        }

        public Color GetPixelBilinear(float u, float v)
        {
            float x = u * width - 0.5f;
            float y = v * height - 0.5f;
            int x0 = Mathf.FloorToInt(x);
            int y0 = Mathf.FloorToInt(y);
            Color bottom = Color.Lerp(GetPixel(x0, y0), GetPixel(x0 + 1, y0), x - x0);
            Color top = Color.Lerp(GetPixel(x0, y0 + 1), GetPixel(x0 + 1, y0 + 1), x - x0);
            return Color.Lerp(bottom, top, y - y0);
        }

        /// <summary>
        /// Empty in this stub, since pixels live only in memory; Unity's Apply uploads the changed
        /// pixels to the GPU.
        /// </summary>
        public void Apply()
        {
        }

        public byte[] EncodeToJPG(int quality)
        {
            using (var bitmap = new SKBitmap(width, height, SKColorType.Rgba8888, SKAlphaType.Unpremul))
            {
                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        Color c = GetPixel(x, y);
                        bitmap.SetPixel(x, height - 1 - y, new SKColor(ToByte(c.r), ToByte(c.g), ToByte(c.b), ToByte(c.a)));
                    }
                }
                using (SKData data = bitmap.Encode(SKEncodedImageFormat.Jpeg, quality))
                    return data.ToArray();
            }
        }

        private static byte ToByte(float f)
        {
            return (byte)Mathf.RoundToInt(Mathf.Clamp01(f) * 255);
        }
    }
}
