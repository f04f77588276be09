// Shared by the printer SDK stand-ins: a bitmap packed one bit a pixel, most significant bit first,
// set where the pixel is opaque and dark.
using Android.Graphics;

internal static class Monochrome
{
    public static byte[] Pack(Bitmap bitmap, out int rowBytes)
    {
        rowBytes = (bitmap.Width + 7) / 8;
        var packed = new byte[rowBytes * bitmap.Height];
        for (var y = 0; y < bitmap.Height; y++)
        {
            for (var x = 0; x < bitmap.Width; x++)
            {
                var p = bitmap.GetPixel(x, y);
                var luminance = ((p >> 16 & 0xFF) * 299 + (p >> 8 & 0xFF) * 587 + (p & 0xFF) * 114) / 1000;
                if ((p >> 24 & 0xFF) >= 128 && luminance < 128)
                {
                    packed[y * rowBytes + x / 8] |= (byte)(0x80 >> (x % 8));
                }
            }
        }
        return packed;
    }
}
