// Stand-in for Silverlight's System.Windows.Media and Media.Imaging: brushes, transforms and
// bitmaps. BitmapImage decodes and WriteableBitmap really draws, through SkiaSharp. Pixels are
// premultiplied ARGB32, as in Silverlight.
using System.Collections.Generic;
using System.IO;
using System.Windows.Controls;
using System.Windows.Shapes;
using SkiaSharp;

namespace System.Windows.Media
{
    public struct Color
    {
        public byte A, R, G, B;
        public static Color FromArgb(byte a, byte r, byte g, byte b) { return new Color { A = a, R = r, G = g, B = b }; }
    }

    public static class Colors
    {
        public static Color Transparent { get { return Color.FromArgb(0, 255, 255, 255); } }
        public static Color Black { get { return Color.FromArgb(255, 0, 0, 0); } }
    }

    public class FontFamily
    {
        public FontFamily(string familyName) { Source = familyName; }
        public string Source { get; private set; }
    }

    public enum Stretch { None, Fill, Uniform, UniformToFill }

    public abstract class Brush { }

    public class SolidColorBrush : Brush
    {
        public SolidColorBrush(Color color) { Color = color; }
        public Color Color { get; set; }
    }

    public class ImageBrush : Brush { public ImageSource ImageSource { get; set; } }

    public abstract class ImageSource { }

    public abstract class Transform { internal abstract SKMatrix Matrix { get; } }

    public class RotateTransform : Transform
    {
        public double Angle { get; set; }
        public double CenterX { get; set; }
        public double CenterY { get; set; }
        internal override SKMatrix Matrix { get { return SKMatrix.CreateRotationDegrees((float)Angle, (float)CenterX, (float)CenterY); } }
    }

    public class TranslateTransform : Transform
    {
        public double X { get; set; }
        public double Y { get; set; }
        internal override SKMatrix Matrix { get { return SKMatrix.CreateTranslation((float)X, (float)Y); } }
    }

    // The children apply in order: the first one first.
    public class TransformGroup : Transform
    {
        public List<Transform> Children { get; } = new List<Transform>();
        internal override SKMatrix Matrix
        {
            get
            {
                SKMatrix matrix = SKMatrix.Identity;
                foreach (Transform child in Children)
                {
                    matrix = matrix.PostConcat(child.Matrix);
                }
                return matrix;
            }
        }
    }
}

namespace System.Windows.Media.Imaging
{
    public abstract class BitmapSource : ImageSource
    {
        internal int[] pixels = new int[0];
        public int PixelWidth { get; private set; }
        public int PixelHeight { get; private set; }

        internal void Allocate(int width, int height)
        {
            PixelWidth = width;
            PixelHeight = height;
            pixels = new int[width * height];
        }

        internal SKImageInfo Info { get { return new SKImageInfo(PixelWidth, PixelHeight, SKColorType.Bgra8888, SKAlphaType.Premul); } }

        internal unsafe SKImage ToSKImage()
        {
            fixed (int* p = pixels)
            {
                return SKImage.FromPixelCopy(Info, (IntPtr)p, PixelWidth * 4);
            }
        }

        // Draws onto the pixels themselves.
        internal unsafe void Draw(Action<SKCanvas> draw)
        {
            if (pixels.Length == 0)
            {
                return;
            }
            fixed (int* p = pixels)
            {
                using (var surface = SKSurface.Create(Info, (IntPtr)p, PixelWidth * 4))
                {
                    draw(surface.Canvas);
                }
            }
        }
    }

    public class BitmapImage : BitmapSource
    {
        // JPEG and PNG.
        public void SetSource(Stream streamSource)
        {
            using (var decoded = SKImage.FromEncodedData(streamSource))
            {
                Allocate(decoded.Width, decoded.Height);
                Draw(canvas => canvas.DrawImage(decoded, 0, 0, SKSamplingOptions.Default));
            }
        }
    }

    public class WriteableBitmap : BitmapSource
    {
        public WriteableBitmap(int pixelWidth, int pixelHeight) { Allocate(pixelWidth, pixelHeight); }

        public WriteableBitmap(UIElement element, Transform transform)
        {
            Size size = SizeOf(element);
            Allocate((int)size.Width, (int)size.Height);
            Render(element, transform);
        }

        public int[] Pixels { get { return pixels; } }

        /// <summary>
        /// Empty here, because Render and Draw write straight into Pixels. In Silverlight,
        /// Invalidate is what makes changes to Pixels and earlier Render calls appear in the
        /// bitmap.
        /// </summary>
        public void Invalidate() { }

        // Draws the element at the origin under the transform given; the element's own
        // RenderTransform and Canvas position are not applied.
        public void Render(UIElement element, Transform transform)
        {
            // Draws at once here, while Silverlight applies Render only after Invalidate is
            // called.
            Size size = SizeOf(element);
            var rect = SKRect.Create((float)size.Width, (float)size.Height);
            // Only a Shape's fill, an Image's source or a TextBlock's text is drawn, and children
            // of panels are not; Silverlight renders the element's whole visual tree.
            Brush fill = element is Shape shape ? shape.Fill : null;
            var source = (fill is ImageBrush brush ? brush.ImageSource : (element as Image)?.Source) as BitmapSource;
            Draw(canvas =>
            {
                canvas.SetMatrix(transform == null ? SKMatrix.Identity : transform.Matrix);
                if (fill is SolidColorBrush solid)
                {
                    using (var paint = new SKPaint { Color = ToSKColor(solid.Color) })
                    {
                        canvas.DrawRect(rect, paint);
                    }
                }
                if (source != null)
                {
                    using (SKImage image = source.ToSKImage())
                    {
                        canvas.DrawImage(image, rect, new SKSamplingOptions(SKFilterMode.Linear));
                    }
                }
                if (element is TextBlock text && text.Foreground is SolidColorBrush foreground)
                {
                    using (SKFont font = text.Font())
                    using (var paint = new SKPaint { Color = ToSKColor(foreground.Color), IsAntialias = true })
                    {
                        canvas.DrawText(text.Text, 0, -font.Metrics.Ascent, SKTextAlign.Left, font, paint);
                    }
                }
            });
        }

        static SKColor ToSKColor(Color c) { return new SKColor(c.R, c.G, c.B, c.A); }

        // An element without a size of its own takes its image's size.
        static Size SizeOf(UIElement element)
        {
            var fe = (FrameworkElement)element;
            var source = (element as Image)?.Source as BitmapSource;
            return new Size(double.IsNaN(fe.Width) && source != null ? source.PixelWidth : fe.ActualWidth,
                double.IsNaN(fe.Height) && source != null ? source.PixelHeight : fe.ActualHeight);
        }
    }
}
