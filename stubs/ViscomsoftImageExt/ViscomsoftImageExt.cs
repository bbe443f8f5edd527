// Stand-in for the maker's ViscomsoftImageExt imaging library: the members TransparentFont calls,
// encoding a WriteableBitmap's pixels as JPEG through SkiaSharp.
using System;
using System.IO;
using System.Windows.Media.Imaging;
using SkiaSharp;

namespace ViscomsoftImageExt
{
    public class ExtendedImage
    {
        internal readonly WriteableBitmap bitmap;
        internal ExtendedImage(WriteableBitmap bitmap) { this.bitmap = bitmap; }
    }

    public static class WriteableBitmapExtensions
    {
        public static ExtendedImage ToImage(this WriteableBitmap bitmap) { return new ExtendedImage(bitmap); }
    }
}

namespace ViscomsoftImageExt.IO.Jpeg
{
    public class JpegEncoder
    {
        // 1 to 100.
        public int Quality { get; set; } = 100;

        public void Encode(ExtendedImage image, Stream stream)
        {
            using (SKImage skImage = image.bitmap.ToSKImage())
            using (SKData data = skImage.Encode(SKEncodedImageFormat.Jpeg, Quality))
            {
                data.SaveTo(stream);
            }
        }

        // Base64 of the JPEG.
        public string EncodeToString(WriteableBitmap bitmap)
        {
            var stream = new MemoryStream();
            Encode(bitmap.ToImage(), stream);
            return Convert.ToBase64String(stream.ToArray());
        }
    }
}
