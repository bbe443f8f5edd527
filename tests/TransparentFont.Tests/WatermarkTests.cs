/*
 * Checks the watermark rectangle on the canvas after the grey picture is opened. The rectangle is
 * rebuilt as a new object whenever the text, size, font, transparency or style changes. Dragging
 * moves it, slider1 turns the mark last clicked, and a canvas resize recomputes the display size.
 * Mark reads rectMark afresh on each access, so a reference kept in a local still points to the
 * old rectangle after a rebuild.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Xunit;

namespace TransparentFont.Tests
{
    public class WatermarkTests : HostTest
    {
        Rectangle Mark { get { return Get<Rectangle>("rectMark"); } }

        [Fact]
        public void OpenImageShowsThePictureAndAWatermark()
        {
            StartUnlocked();
            OpenPicture();
            Assert.EndsWith(".png", On(() => page.textBox1.Text));
            Assert.Equal(640, On(() => ((BitmapImage)page.DisplayBitmapCtrl.Source).PixelWidth));
            // The 640-pixel-wide picture is shown 800 wide, a scale of 1.25 from picture to
            // display.
            Assert.Equal(800, Get<double>("_iBitmapDisplayWidth"));
            Assert.Contains(Mark, On(() => page.canvas1.Children));
        }

        [Fact]
        public void EachSettingRebuildsTheWatermark()
        {
            StartUnlocked();
            OpenPicture();
            Rectangle first = Mark;
            On(() => page.textBox2.Text = "A much longer watermark");
            Assert.True(Mark.Width > first.Width);
            // A text change removes the old rectangle from the canvas rather than resizing it.
            Assert.DoesNotContain(first, On(() => page.canvas1.Children));

            double height = Mark.Height;
            On(() => page.comboBox1.SelectedIndex = 40);
            Assert.True(Mark.Height > height);

            Rectangle beforeFont = Mark;
            On(() => page.comboBox2.SelectedIndex = 4);
            Assert.NotSame(beforeFont, Mark);

            // Pixels holds ARGB ints, so shifting the unsigned value right by 24 leaves the alpha
            // byte, 0 to 255. It starts at 100 and follows slider2.
            int Alpha() { return (int)((uint)((WriteableBitmap)((ImageBrush)Mark.Fill).ImageSource).Pixels[0] >> 24); }
            Assert.Equal(100, On(Alpha));
            On(() => page.slider2.Value = 255);
            Assert.Equal(255, On(Alpha));

            On(() => page.radioButton3.IsChecked = true);
            // The diagonal style turns the mark by 32 degrees, and checking radioButton3 unchecks
            // radioButton1.
            Assert.Equal(32, ((RotateTransform)Mark.RenderTransform).Angle);
            Assert.False(On(() => page.radioButton1.IsChecked));
        }

        [Fact]
        public void DragMovesTheWatermark()
        {
            StartUnlocked();
            OpenPicture();
            Rectangle mark = Mark;
            On(() => Raise(mark, "MouseLeftButtonDown", new MouseButtonEventArgs(new Point(10, 10))));
            On(() => Raise(mark, "MouseMove", new MouseEventArgs(new Point(110, 60))));
            On(() => Raise(mark, "MouseLeftButtonUp", new MouseButtonEventArgs(new Point(110, 60))));
            // Moving the mouse from (10, 10) to (110, 60) shifts the mark by (100, 50) from the
            // top-left corner, and _iLeft keeps the new left.
            Assert.Equal(100.0, On(() => mark.GetValue(Canvas.LeftProperty)));
            Assert.Equal(50.0, On(() => mark.GetValue(Canvas.TopProperty)));
            Assert.Equal(100.0, Get<double>("_iLeft"));
            On(() => Raise(mark, "MouseMove", new MouseEventArgs(new Point(300, 300))));
            // After the button is released, mouse moves no longer drag the mark.
            Assert.Equal(100.0, On(() => mark.GetValue(Canvas.LeftProperty)));
        }

        [Fact]
        public void Slider1TurnsTheClickedWatermark()
        {
            StartUnlocked();
            OpenPicture();
            Rectangle mark = Mark;
            On(() => Raise(mark, "MouseLeftButtonUp", new MouseButtonEventArgs(new Point(10, 10))));
            On(() => page.slider1.Value = 45);
            var turn = (RotateTransform)mark.RenderTransform;
            Assert.Equal(45, turn.Angle);
            // The turn is about the mark's horizontal centre.
            Assert.Equal(mark.Width / 2, turn.CenterX);
        }

        [Fact]
        public void CanvasResizeRecomputesTheDisplayAndRebuildsTheDiagonalStyle()
        {
            StartUnlocked();
            OpenPicture();
            On(() => page.radioButton3.IsChecked = true);
            Rectangle before = Mark;
            On(() => Raise(page.canvas1, "SizeChanged", new SizeChangedEventArgs(new Size(400, 400))));
            // A 400x400 canvas fits the 640x480 picture to its width, so the height becomes 400 ×
            // 480 / 640 = 300. The diagonal style is then rebuilt as a new rectangle.
            Assert.Equal(400, Get<double>("_iBitmapDisplayWidth"));
            Assert.Equal(300, Get<double>("_iBitmapDisplayHeight"));
            Assert.NotSame(before, Mark);
        }
    }
}
