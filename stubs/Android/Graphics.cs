// Stand-in for the Android platform (host): bitmaps of ARGB pixels; decoding is handed on to StbImageSharp.
using System;
using StbImageSharp;

namespace Android.Graphics
{
    public class Bitmap
    {
        private readonly int[] pixels;

        public Bitmap(int width, int height, int[] pixels)
        {
            Width = width;
            Height = height;
            this.pixels = pixels;
        }

        public int Width { get; }
        public int Height { get; }

        /// <summary>The pixel at x, y as ARGB.</summary>
        public int GetPixel(int x, int y)
        {
            return pixels[y * Width + x];
        }

        /// <summary>Nearest-neighbour scaling; filter is accepted and not used.</summary>
        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
        {
            var scaled = new int[dstWidth * dstHeight];
            for (var y = 0; y < dstHeight; y++)
            {
                for (var x = 0; x < dstWidth; x++)
                {
                    scaled[y * dstWidth + x] = src.GetPixel((int)((long)x * src.Width / dstWidth), (int)((long)y * src.Height / dstHeight));
                }
            }
            return new Bitmap(dstWidth, dstHeight, scaled);
        }
    }

    public static class BitmapFactory
    {
        /// <summary>Decodes PNG, JPEG, BMP or GIF bytes; null where they are no image.</summary>
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
        {
            ImageResult image;
            try
            {
                image = ImageResult.FromMemory(new ArraySegment<byte>(data, offset, length).ToArray(), ColorComponents.RedGreenBlueAlpha);
            }
            catch (Exception)
            {
                return null;
            }
            var pixels = new int[image.Width * image.Height];
            for (var i = 0; i < pixels.Length; i++)
            {
                var d = image.Data;
                pixels[i] = d[i * 4 + 3] << 24 | d[i * 4] << 16 | d[i * 4 + 1] << 8 | d[i * 4 + 2];
            }
            return new Bitmap(image.Width, image.Height, pixels);
        }
    }
}
