// Stand-in for Silverlight's System.Windows: the application, the element base classes and the
// .xaml loader (Application.LoadComponent). Plain property holders, no layout, styles or bindings.
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml.Linq;

namespace System.Windows
{
    public enum Visibility { Visible, Collapsed }

    public struct Point
    {
        public Point(double x, double y) { X = x; Y = y; }
        public double X { get; set; }
        public double Y { get; set; }
    }

    public struct Size
    {
        public Size(double width, double height) { Width = width; Height = height; }
        public double Width { get; set; }
        public double Height { get; set; }
    }

    public struct Thickness
    {
        public Thickness(double left, double top, double right, double bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
        public double Left, Top, Right, Bottom;
    }

    public class RoutedEventArgs : EventArgs { }
    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class RoutedPropertyChangedEventArgs<T> : RoutedEventArgs
    {
        public RoutedPropertyChangedEventArgs(T oldValue, T newValue) { OldValue = oldValue; NewValue = newValue; }
        public T OldValue { get; private set; }
        public T NewValue { get; private set; }
    }
    public delegate void RoutedPropertyChangedEventHandler<T>(object sender, RoutedPropertyChangedEventArgs<T> e);

    public class SizeChangedEventArgs : RoutedEventArgs
    {
        public SizeChangedEventArgs(Size newSize) { NewSize = newSize; }
        public Size NewSize { get; private set; }
    }
    public delegate void SizeChangedEventHandler(object sender, SizeChangedEventArgs e);

    public class StartupEventArgs : EventArgs { }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception ex) { ExceptionObject = ex; }
        public Exception ExceptionObject { get; private set; }
        public bool Handled { get; set; }
    }

    public class Deployment
    {
        public static Deployment Current { get; internal set; }
        public Dispatcher Dispatcher { get; internal set; }
    }

    public class Application
    {
        public Application() { Current = this; }
        public static Application Current { get; private set; }
        public UIElement RootVisual { get; set; }
        public event EventHandler<StartupEventArgs> Startup;
        public event EventHandler Exit;
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        internal void OnStartup() { Startup?.Invoke(this, new StartupEventArgs()); }

        // What the plug-in does with an exception that nothing caught: the application may handle it.
        internal static void OnUnhandledException(Exception ex)
        {
            var args = new ApplicationUnhandledExceptionEventArgs(ex);
            Current?.UnhandledException?.Invoke(Current, args);
            if (!args.Handled)
            {
                Console.Error.WriteLine("Unhandled: " + ex);
            }
        }

        // Builds the element tree of an embedded .xaml page onto its component, as the generated
        // InitializeComponent asks (uri "/Assembly;component/Path.xaml").
        public static void LoadComponent(object component, Uri resourceLocator)
        {
            string uri = resourceLocator.OriginalString;
            string path = uri.Substring(uri.IndexOf(";component/") + ";component/".Length);
            using (var stream = component.GetType().Assembly.GetManifestResourceStream(path))
            {
                var names = new Dictionary<string, object>();
                Build(component, XElement.Load(stream), component, names);
                if (component is FrameworkElement)
                {
                    ((FrameworkElement)component).names = names;
                }
            }
        }

        static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";

        static void Build(object target, XElement node, object component, Dictionary<string, object> names)
        {
            foreach (XAttribute a in node.Attributes())
            {
                if (a.Name == X + "Name")
                {
                    names[a.Value] = target;
                }
                // Attached properties such as Canvas.Left and other namespaced attributes are
                // skipped here, while Silverlight's parser sets them.
                if (a.Name.Namespace != XNamespace.None || a.Name.LocalName.Contains('.'))
                {
                    continue;
                }
                var ev = target.GetType().GetEvent(a.Name.LocalName);
                var prop = target.GetType().GetProperty(a.Name.LocalName);
                if (ev != null)
                {
                    ev.AddEventHandler(target, Delegate.CreateDelegate(ev.EventHandlerType, component, a.Value));
                }
                else if (prop != null && prop.CanWrite)
                {
                    // Only enum, string, object and primitive properties are set. Attributes for
                    // other types, such as Margin or a brush, are skipped without error, while
                    // Silverlight converts them or fails to load the page.
                    Type type = Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType;
                    if (type.IsEnum)
                    {
                        prop.SetValue(target, Enum.Parse(type, a.Value));
                    }
                    else if (type == typeof(object) || type == typeof(string) || type.IsPrimitive)
                    {
                        prop.SetValue(target, type == typeof(object) ? a.Value : Convert.ChangeType(a.Value, type, CultureInfo.InvariantCulture));
                    }
                }
            }
            foreach (XElement child in node.Elements())
            {
                // Property elements such as Grid.RowDefinitions are skipped entirely here, while
                // Silverlight applies them.
                if (child.Name.LocalName.Contains('.'))
                {
                    continue;
                }
                // Names resolve only in System.Windows.Controls, so markup holding a Rectangle
                // throws here; Silverlight resolves it through its namespace mappings.
                var element = (UIElement)Activator.CreateInstance(typeof(UIElement).Assembly.GetType("System.Windows.Controls." + child.Name.LocalName, true));
                Build(element, child, component, names);
                if (target is Panel)
                {
                    ((Panel)target).Children.Add(element);
                }
                else
                {
                    target.GetType().GetProperty(target is Border ? "Child" : "Content").SetValue(target, element);
                }
            }
        }
    }

    public sealed class DependencyProperty
    {
        internal DependencyProperty(object defaultValue) { DefaultValue = defaultValue; }
        internal object DefaultValue { get; private set; }
    }

    public class DependencyObject
    {
        readonly Dictionary<DependencyProperty, object> _values = new Dictionary<DependencyProperty, object>();

        public void SetValue(DependencyProperty dp, object value) { _values[dp] = value; }

        public object GetValue(DependencyProperty dp)
        {
            object value;
            return _values.TryGetValue(dp, out value) ? value : dp.DefaultValue;
        }
    }

    public class UIElement : DependencyObject
    {
        public Visibility Visibility { get; set; }
        public Transform RenderTransform { get; set; }
        public event MouseButtonEventHandler MouseLeftButtonDown;
        public event MouseButtonEventHandler MouseLeftButtonUp;
        public event MouseEventHandler MouseMove;
        /// <summary>
        /// Always true, and nothing is captured; in Silverlight, capture can fail and return false,
        /// and a captured element keeps getting mouse events outside its bounds.
        /// </summary>
        public bool CaptureMouse() { return true; }
        public void ReleaseMouseCapture() { }
    }

    public class FrameworkElement : UIElement
    {
        internal Dictionary<string, object> names;
        public double Width { get; set; } = double.NaN;
        public double Height { get; set; } = double.NaN;
        public Thickness Margin { get; set; }
        /// <summary>
        /// With no layout pass, this is just the set Width, or 0 when unset; in Silverlight it is
        /// the size layout arrived at.
        /// </summary>
        public virtual double ActualWidth { get { return double.IsNaN(Width) ? 0 : Width; } }
        public virtual double ActualHeight { get { return double.IsNaN(Height) ? 0 : Height; } }
        public event RoutedEventHandler Loaded;
        public event SizeChangedEventHandler SizeChanged;

        public object FindName(string name)
        {
            object element = null;
            names?.TryGetValue(name, out element);
            return element;
        }

        internal void OnLoaded() { Loaded?.Invoke(this, new RoutedEventArgs()); }
        internal void OnSizeChanged(Size size) { SizeChanged?.Invoke(this, new SizeChangedEventArgs(size)); }
    }
}
