// Runs TransparentFont through the Silverlight stand-in's host, as the plug-in would, with the
// gallery stand-in behind http_proxy. The user's clicks and mouse are raised on the elements.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SkiaSharp;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TransparentFont.Tests
{
    // The gallery stand-in, started once with the account alice:se&cret, whose '&' the sign-in query must escape.
    public sealed class Gallery : IDisposable
    {
        /// <summary>
        /// Uploads land in Store/NAME/FILENAME.jpg, where UploadStoresTheJpegAndShowsItsUrl reads
        /// them back. The process id keeps parallel test runs apart.
        /// </summary>
        public static readonly string Store = Path.Combine(Path.GetTempPath(), "gallery-" + Environment.ProcessId);
        public static readonly List<string> Log = new List<string>();
        readonly Process _process;

        public Gallery()
        {
            // AppContext.BaseDirectory ends with a separator, as in .../bin/Debug/net10.0/. The
            // first GetDirectoryName only strips that separator and the second yields
            // .../bin/Debug, so configuration is "Debug". Five "../" steps from net10.0 reach the
            // folder holding tests and stubs.
            string bin = AppContext.BaseDirectory, configuration = Path.GetFileName(Path.GetDirectoryName(Path.GetDirectoryName(bin)));
            string dll = Path.GetFullPath(Path.Combine(bin, "../../../../../stubs/WatermarkGallery/bin", configuration, "net10.0/WatermarkGallery.dll"));
            // Derives a port from 20000 to 39999 from the process id: process 45123 gives 20000 +
            // 5123 = 25123.
            int port = 20000 + Environment.ProcessId % 20000;
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, UseShellExecute = false };
            foreach (string arg in new[] { dll, "--urls", "http://127.0.0.1:" + port, "--account", "alice:se&cret", "--store", Store })
            {
                start.ArgumentList.Add(arg);
            }
            _process = Process.Start(start);
            var listening = new ManualResetEventSlim();
            // The handler is attached before BeginOutputReadLine, so no line is read before it can
            // be logged. A null e.Data marks the end of output and is logged as "".
            _process.OutputDataReceived += (sender, e) => { lock (Log) { Log.Add(e.Data ?? ""); } if (e.Data?.Contains("Now listening") == true) listening.Set(); };
            _process.BeginOutputReadLine();
            Assert.True(listening.Wait(30000), "the gallery stand-in did not start");
            Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + port);
        }

        /// <summary>
        /// xUnit disposes the collection fixture after every test of the "host" collection has run.
        /// </summary>
        public void Dispose() { _process.Kill(); }
    }

    [CollectionDefinition("host")]
    public class HostCollection : ICollectionFixture<Gallery> { }

    /// <summary>
    /// All derived test classes share one Gallery through this collection. With parallelization
    /// off, they run one after another against the single Silverlight host state.
    /// </summary>
    [Collection("host")]
    public abstract class HostTest
    {
        protected MainPage page;
        /// <summary>
        /// The picture is written once per process, the first time HostTest is used.
        /// </summary>
        protected static readonly string Picture = MakePicture();

        // A 640x480 mid-grey PNG.
        static string MakePicture()
        {
            string path = Path.Combine(Path.GetTempPath(), "photo-" + Environment.ProcessId + ".png");
            using (var bitmap = new SKBitmap(640, 480))
            {
                bitmap.Erase(new SKColor(128, 128, 128));
                using (var file = File.Create(path))
                {
                    bitmap.Encode(file, SKEncodedImageFormat.Png, 100);
                }
            }
            return path;
        }

        protected static T On<T>(Func<T> work)
        {
            // Work already on the dispatcher runs inline, because queuing it and waiting would
            // block the thread that has to run it.
            if (SynchronizationContext.Current == Deployment.Current.Dispatcher)
            {
                return work();
            }
            var done = new TaskCompletionSource<T>();
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                // An exception is moved into the task, so reading Result below throws it on the
                // test thread, wrapped in an AggregateException.
                try { done.SetResult(work()); } catch (Exception ex) { done.SetException(ex); }
            });
            Assert.True(done.Task.Wait(20000), "the dispatcher did not answer");
            return done.Task.Result;
        }

        protected static void On(Action work) { On(() => { work(); return 0; }); }

        protected static void Until(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            // Each check runs through On, so the condition reads UI state on the dispatcher. It is
            // polled every 50 ms for up to 20 s.
            while (!On(condition))
            {
                Assert.True(watch.ElapsedMilliseconds < 20000, "timed out");
                Thread.Sleep(50);
            }
        }

        // Starts the program through the host, as the plug-in does.
        protected MainPage Start()
        {
            // The host runs on a background thread so it cannot keep the test process alive. The
            // wait compares against the previous Application.Current, so it ends only when this
            // start's app has a root visual, even when an earlier test left one behind.
            Application old = Application.Current;
            new Thread(() => Silverlight.Host.Run(typeof(App).Assembly)) { IsBackground = true }.Start();
            Assert.True(SpinWait.SpinUntil(() => Application.Current != old && Application.Current.RootVisual != null, 20000));
            return page = On(() => (MainPage)Application.Current.RootVisual);
        }

        // Tests begin behind the licence check, which the gallery stand-in always refuses.
        protected void StartUnlocked()
        {
            Start();
            Set("_bIsUse", true);
        }

        protected void OpenPicture()
        {
            // The path is queued on Console.In before the click, from which the host's open dialog
            // takes its answer.
            Console.SetIn(new StringReader(Picture + "\n"));
            On(() => Click(page.hyperlinkButton1));
        }

        protected static FieldInfo FieldOf(Type type, string name)
        {
            // GetField with NonPublic does not return private fields declared on base classes, so
            // each base type is searched in turn. MissingFieldException is thrown when none has
            // the field.
            for (; type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (field != null)
                {
                    return field;
                }
            }
            throw new MissingFieldException(name);
        }

        protected T Get<T>(string name) { return On(() => (T)FieldOf(typeof(MainPage), name).GetValue(page)); }

        protected void Set(string name, object value) { On(() => FieldOf(typeof(MainPage), name).SetValue(page, value)); }

        /// <summary>
        /// Only non-public instance methods are found. An exception from the method arrives wrapped
        /// in a TargetInvocationException.
        /// </summary>
        protected void Call(string name, params object[] args) { On(() => typeof(MainPage).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(page, args)); }

        /// <summary>
        /// Calling the protected OnClick raises Click as a user click would. Callers wrap this in
        /// On so it runs on the dispatcher.
        /// </summary>
        protected static void Click(ButtonBase button) { typeof(ButtonBase).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(button, null); }

        // Raises an event of an element as the user's mouse or the layout would.
        protected static void Raise(object element, string name, EventArgs args) { ((Delegate)FieldOf(element.GetType(), name).GetValue(element))?.DynamicInvoke(element, args); }

        /// <summary>
        /// Yields the window of type T opened last in the host, or null when none is open. Tests
        /// poll it to see windows open and close.
        /// </summary>
        protected static T Window<T>() where T : ChildWindow { return On(() => Silverlight.Host.Windows.OfType<T>().LastOrDefault()); }

        /// <summary>
        /// A null text only deletes Data.txt, so the program finds no saved account.
        /// </summary>
        protected static void SaveAccount(string text)
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (store.FileExists("Data.txt"))
                {
                    store.DeleteFile("Data.txt");
                }
                if (text != null)
                {
                    using (var writer = new StreamWriter(store.CreateFile("Data.txt")))
                    {
                        writer.Write(text);
                    }
                }
            }
        }
    }
}
