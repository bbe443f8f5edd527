using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Xunit;

namespace TransparentFont.Tests
{
    public class StartTests : HostTest
    {
        [Fact]
        public void HostStartsMainPageWithFontSizesAndFonts()
        {
            Start();
            // There are 52 font sizes with "44" preselected and 11 fonts, and the message box
            // starts hidden.
            Assert.Equal(52, On(() => page.comboBox1.Items.Count));
            Assert.Equal("44", On(() => page.comboBox1.SelectedItem));
            Assert.Equal(11, On(() => page.comboBox2.Items.Count));
            Assert.Equal(Visibility.Collapsed, On(() => page.StackMessageBox.Visibility));
        }

        [Theory]
        [InlineData("de-AT", "de-DE")]
        [InlineData("zh-HK", "zh-TW")]
        [InlineData("hr-HR", "hr-HR")]
        [InlineData("sv-SE", "en-US")]
        public void UICultureFollowsTheMachineCulture(string culture, string uiCulture)
        {
            // The default thread culture applies to threads created afterwards, so the host thread
            // from Start sees it. Resetting it in finally keeps the other tests on the machine
            // culture. For example, de-AT maps to de-DE, zh-HK to zh-TW, hr-HR is kept and sv-SE
            // falls back to en-US.
            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo(culture);
            try
            {
                Start();
                Assert.Equal(uiCulture, On(() => Thread.CurrentThread.CurrentUICulture.Name));
            }
            finally
            {
                CultureInfo.DefaultThreadCurrentCulture = null;
            }
        }

        [Fact]
        public void UnhandledErrorReachesTheHostPage()
        {
            Start();
            var page = new StringWriter();
            Console.SetError(TextWriter.Synchronized(page));
            // The exception is thrown on the dispatcher, outside any handler. The host page gets
            // it as a JavaScript Error on stderr, with the double quotes turned into single
            // quotes.
            On(() => Deployment.Current.Dispatcher.BeginInvoke(() => { throw new InvalidOperationException("broken \"quote\""); }));
            Until(() => page.ToString().Contains("throw new Error(\"Unhandled Error in Silverlight Application broken 'quote'"));
        }

        [Fact]
        public void PlainStartAsksForTheLicenceAndStaysLocked()
        {
            int seen;
            // Lines logged before this start are skipped, so only the licence request made by this
            // app instance counts.
            lock (Gallery.Log) { seen = Gallery.Log.Count; }
            Start();
            Assert.True(SpinWait.SpinUntil(() => { lock (Gallery.Log) { return Gallery.Log.Skip(seen).Any(l => l.Contains("Request finished") && l.Contains("/myoindex.php?pcode=watermark")); } }, 20000));
            var input = new StringReader(Picture + "\n");
            Console.SetIn(input);
            // While locked, opening does nothing: textBox1 stays empty and the queued path is
            // still unread afterwards.
            On(() => Click(page.hyperlinkButton1));
            Assert.Equal("", On(() => page.textBox1.Text));
            Assert.Equal(Picture, input.ReadLine());
        }

        [Theory]
        [InlineData("<title>Gallery</title>", false, Visibility.Collapsed)]
        [InlineData("<title>VISCOM</title>", true, Visibility.Visible)]
        [InlineData("<title>VISCOM0</title>", true, Visibility.Collapsed)]
        public void LicencePageSetsUseAndAdPanes(string licencePage, bool use, Visibility panes)
        {
            Start();
            // "Gallery" leaves the app locked with the panes hidden. "VISCOM" unlocks it and shows
            // the panes, while "VISCOM0" unlocks it with the panes hidden. None of the three opens
            // an Adver window.
            Call("FindTitle", licencePage);
            Assert.Equal(use, Get<bool>("_bIsUse"));
            Assert.Equal(panes, On(() => page.webBrowser1.Visibility));
            Assert.Null(Window<Adver>());
        }

        [Fact]
        public void AdverWindowShowsThePanesOnClosingUnlessItMayNeverClose()
        {
            Start();
            // "VISCOM2" opens Adver with the panes hidden, and closing it with button1 shows them.
            Call("FindTitle", "<title>VISCOM2</title>");
            Adver adver = Window<Adver>();
            Assert.Equal(Visibility.Collapsed, On(() => page.webBrowser2.Visibility));
            On(() => Click(adver.button1));
            Assert.Null(Window<Adver>());
            Assert.Equal(Visibility.Visible, On(() => page.webBrowser2.Visibility));

            Start();
            // With "VISCOM3" neither button1 nor Close removes the window, and the app stays
            // unlocked.
            Call("FindTitle", "<title>VISCOM3</title>");
            adver = Window<Adver>();
            On(() => Click(adver.button1));
            On(() => adver.Close());
            Assert.Same(adver, Window<Adver>());
            Assert.True(Get<bool>("_bIsUse"));
        }
    }
}
