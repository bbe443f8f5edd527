using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using SkiaSharp;
using Xunit;

namespace TransparentFont.Tests
{
    public class SaveTests : HostTest
    {
        static readonly string Output = Path.Combine(Path.GetTempPath(), "saved-" + Environment.ProcessId + ".jpg");

        // Save with the saved account: FunctionSetWindow, then the save dialog.
        FunctionSetWindow SaveWithAccount()
        {
            // The text has the same form that a successful login writes, which the login test
            // asserts, so the save goes past the login check to FunctionSetWindow.
            SaveAccount("username=alice;password=se&cret;");
            On(() => Click(page.hyperlinkButton2));
            // The window is polled for rather than read straight away, so the test does not depend
            // on when the click handler opens it.
            Until(() => Window<FunctionSetWindow>() != null);
            return Window<FunctionSetWindow>();
        }

        static string Account()
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            using (var reader = new StreamReader(store.OpenFile("Data.txt", FileMode.Open)))
            {
                return reader.ReadToEnd();
            }
        }

        static SKBitmap Saved() { return SKBitmap.Decode(Output); }

        /// <summary>
        /// Each channel may drift by up to 7 from 128, which allows for JPEG rounding of the plain
        /// grey background while a drawn mark still counts as not grey.
        /// </summary>
        static bool Grey(SKColor c) { return Math.Abs(c.Red - 128) < 8 && Math.Abs(c.Green - 128) < 8 && Math.Abs(c.Blue - 128) < 8; }

        [Fact]
        public void SaveDrawsTheWatermarkWhereItWasPlaced()
        {
            StartUnlocked();
            OpenPicture();
            var mark = Get<System.Windows.Shapes.Rectangle>("rectMark");
            // The drag covers (200, 150) on a display 800 wide for the 640-wide picture, which
            // scales by 0.8 to (160, 120) in the saved image. Pixel (164, 124) therefore falls
            // just inside the moved mark, while (4, 4) and (630, 470) stay bare.
            On(() => Raise(mark, "MouseLeftButtonDown", new MouseButtonEventArgs(new Point(5, 5))));
            On(() => Raise(mark, "MouseMove", new MouseEventArgs(new Point(205, 155))));
            FunctionSetWindow window = SaveWithAccount();
            Console.SetIn(new StringReader(Output + "\n"));
            On(() => Click(window.button1));
            using (SKBitmap saved = Saved())
            {
                Assert.Equal(640, saved.Width);
                Assert.Equal(480, saved.Height);
                Assert.False(Grey(saved.GetPixel(164, 124)));
                Assert.True(Grey(saved.GetPixel(4, 4)));
                Assert.True(Grey(saved.GetPixel(630, 470)));
            }

            // The diagonal style places its own mark, so a 240x200 block around the middle of the
            // picture is counted. More than 500 of its 48000 pixels must be marked, and the
            // dragged spot at (164, 124) must be grey again.
            On(() => page.radioButton3.IsChecked = true);
            window = SaveWithAccount();
            Console.SetIn(new StringReader(Output + "\n"));
            On(() => Click(window.button1));
            using (SKBitmap saved = Saved())
            {
                int marked = 0;
                for (int y = 140; y < 340; y++)
                {
                    for (int x = 220; x < 460; x++)
                    {
                        marked += Grey(saved.GetPixel(x, y)) ? 0 : 1;
                    }
                }
                Assert.True(marked > 500);
                Assert.True(Grey(saved.GetPixel(164, 124)));
            }

            On(() => page.radioButton1.IsChecked = true);
            mark = Get<System.Windows.Shapes.Rectangle>("rectMark");
            // A mouse-up on the mark makes it the one that slider1 turns, as
            // Slider1TurnsTheClickedWatermark shows. The mark is read again because changing the
            // style rebuilds it.
            On(() => Raise(mark, "MouseLeftButtonUp", new MouseButtonEventArgs(new Point(5, 5))));
            On(() => page.slider1.Value = 90);
            window = SaveWithAccount();
            Console.SetIn(new StringReader(Output + "\n"));
            On(() => Click(window.button1));
            using (SKBitmap saved = Saved())
            {
                // The 204x41 box, turned a quarter about its centre (262, 140), stands upright.
                Assert.True(Grey(saved.GetPixel(164, 124)));
                // Turned upright, the box spans x from about 241 to 283 and y from 38 to 242. So
                // (262, 50) lies inside it, while (164, 124), inside it before the turn, now lies
                // outside.
                Assert.False(Grey(saved.GetPixel(262, 50)));
            }
        }

        [Fact]
        public void SaveOptionsSetTheSizeAndTheQuality()
        {
            StartUnlocked();
            OpenPicture();
            FunctionSetWindow window = SaveWithAccount();
            // With checkBox1 on, setting the width to 320 fills in the height at once as 320 × 480
            // / 640 = 240, before any save.
            On(() => window.checkBox1.IsChecked = true);
            On(() => window.textBox3.Text = "320");
            On(() => window.textBox2.Text = "50");
            Assert.Equal("240", On(() => window.textBox4.Text));
            Console.SetIn(new StringReader(Output + "\n"));
            On(() => Click(window.button1));
            using (SKBitmap saved = Saved())
            {
                Assert.Equal(320, saved.Width);
                Assert.Equal(240, saved.Height);
            }
            // Quantization tables of quality 100 hold only 1s.
            byte[] jpeg = File.ReadAllBytes(Output);
            // The scan starts past the two-byte start-of-image marker and looks for the FF DB
            // marker. After it come two length bytes and a precision/table byte, so table + 5 is
            // the first quantization value. That value is above 1 only if the quality of 50
            // reached the encoder.
            int table = 2;
            while (jpeg[table] != 0xFF || jpeg[table + 1] != 0xDB)
            {
                table++;
            }
            Assert.True(jpeg[table + 5] > 1);
        }

        [Fact]
        public void SaveWithoutAccountAsksForLoginAndLoginWritesIt()
        {
            StartUnlocked();
            // With no Data.txt the program has no saved account, so the save asks for a login
            // instead of opening FunctionSetWindow.
            SaveAccount(null);
            var host = new StringWriter();
            // The host writes its navigate commands to stdout from another thread, hence the
            // synchronized writer.
            Console.SetOut(TextWriter.Synchronized(host));
            DispatcherTimer timer = Get<DispatcherTimer>("_TimerShowMessage");
            // The message timer is sped up while the first message and the login window appear. It
            // is slowed to 10 s before later messages are read, so its tick cannot change them
            // first.
            On(() => timer.Interval = TimeSpan.FromMilliseconds(100));
            On(() => Click(page.hyperlinkButton2));
            Until(() => Window<Login>() != null);
            Assert.Equal("Please login first", On(() => page.MessageBoxEx.Text));
            Assert.Contains("navigate _blank http://www.watermark-gallery.example/social-galleries/index.php/signup", host.ToString());

            On(() => timer.Interval = TimeSpan.FromSeconds(10));
            Login login = Window<Login>();
            On(() => { login.textBox1.Text = "alice"; login.passwordBox1.Password = "wrong"; Click(login.button1); });
            Until(() => Window<Login>() == null);
            Assert.Equal("Login failed", On(() => page.MessageBoxEx.Text));
            // The file was deleted above, so reading "" shows that a failed login writes an empty
            // Data.txt rather than none.
            Assert.Equal("", Account());

            object box = On(() => page.StackMessageBox.Children[0]);
            // Releasing the mouse on the message box opens a new Login window, which is fetched
            // again below.
            On(() => Raise(box, "MouseLeftButtonUp", new MouseButtonEventArgs(new Point(0, 0))));
            login = Window<Login>();
            On(() => { login.textBox1.Text = "alice"; login.passwordBox1.Password = "se&cret"; Click(login.button1); });
            Until(() => Window<Login>() == null);
            Assert.Equal("Login successfull", On(() => page.MessageBoxEx.Text));
            Assert.Equal("username=alice;password=se&cret;", Account());
            // Only one navigate appears in all: the signup page opened on the first refusal, and
            // no further navigate follows the failed or the successful login.
            Assert.Single(Regex.Matches(host.ToString(), "navigate"));
        }

        [Fact]
        public void UploadStoresTheJpegAndShowsItsUrl()
        {
            StartUnlocked();
            OpenPicture();
            FunctionSetWindow window = SaveWithAccount();
            // checkBox3 makes the save go on to UploadImageWindow after writing Output.
            On(() => { window.textBox1.Text = "my photo"; window.checkBox3.IsChecked = true; });
            Console.SetIn(new StringReader(Output + "\n"));
            On(() => Click(window.button1));
            UploadImageWindow upload = Window<UploadImageWindow>();
            On(() => Click(upload.button1));
            Until(() => upload.textBox1.Text.Length > 0);
            string url = On(() => upload.textBox1.Text);
            Assert.StartsWith("http://www.watermark-gallery.example/social-galleries/alice/my-photo", url);
            Assert.Equal(File.ReadAllBytes(Output), File.ReadAllBytes(Path.Combine(Gallery.Store, "alice", url.Substring(url.LastIndexOf('/') + 1))));

            UploadImageWindow refused = On(() => new UploadImageWindow(1, new MemoryStream(new byte[] { 1 }), "x", "alice", "wrong"));
            On(() => Click(refused.button1));
            Until(() => refused.textBox1.Text.Length > 0);
            Assert.Equal("Message:", On(() => refused.label1.Content));
        }
    }
}
