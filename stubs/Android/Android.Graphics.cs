// Stand-in for Mono.Android's Android.Graphics: Bitmap and BitmapFactory.DecodeByteArray, decoded
// with SkiaSharp, the called members only.
using SkiaSharp;

namespace Android.Graphics
{
    public sealed class Bitmap
    {
        internal Bitmap(SKBitmap image)
        {
            Image = image;
        }

        internal SKBitmap Image { get; }
    }

    public static class BitmapFactory
    {
        /// <summary>Null when the bytes are no image, as on Android.</summary>
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
        {
            SKBitmap image = SKBitmap.Decode(new System.ReadOnlySpan<byte>(data, offset, length));
            return image == null ? null : new Bitmap(image);
        }
    }
}
