// Stand-in for the Silverlight plug-in: loads the application's assembly, creates its App, raises
// Startup, gives the root visual a fixed size and runs the dispatcher.
// Usage: Silverlight path/to/TransparentFont.dll
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Silverlight
{
    public static class Host
    {
        static readonly Size Size = new Size(800, 600);

        // The ChildWindows that are open, the newest last.
        public static List<ChildWindow> Windows { get; } = new List<ChildWindow>();

        static void Main(string[] args)
        {
            Run(Assembly.LoadFrom(Path.GetFullPath(args[0])));
        }

        // Does not return: the dispatcher runs on the calling thread.
        public static void Run(Assembly application)
        {
            var dispatcher = new Dispatcher();
            Windows.Clear();
            Deployment.Current = new Deployment { Dispatcher = dispatcher };
            dispatcher.BeginInvoke(() =>
            {
                var app = (Application)Activator.CreateInstance(application.GetTypes().First(t => t.IsSubclassOf(typeof(Application))));
                app.OnStartup();
                foreach (FrameworkElement element in Tree(app.RootVisual).OfType<FrameworkElement>())
                {
                    element.OnSizeChanged(Size);
                    element.OnLoaded();
                }
            });
            dispatcher.Run();
        }

        static IEnumerable<object> Tree(object element)
        {
            IEnumerable<object> children = element is Panel ? ((Panel)element).Children
                : element is Border ? new object[] { ((Border)element).Child }
                : element is UserControl ? new object[] { ((UserControl)element).Content }
                : element is ContentControl ? new[] { ((ContentControl)element).Content }
                : new object[0];
            return new[] { element }.Concat(children.Where(c => c != null).SelectMany(Tree));
        }
    }
}
