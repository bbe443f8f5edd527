// Stand-in for Silverlight's controls, shapes, input, file dialogs and HtmlPage: property holders
// that raise the events TransparentFont handles. The host's user is standard input and output.
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows.Media;
using SkiaSharp;

namespace System.Windows.Controls
{
    public class SelectionChangedEventArgs : RoutedEventArgs { }
    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);
    public class TextChangedEventArgs : RoutedEventArgs { }
    public delegate void TextChangedEventHandler(object sender, TextChangedEventArgs e);

    public class Control : FrameworkElement { }
    public class ContentControl : Control { public object Content { get; set; } }
    public class UserControl : Control { public UIElement Content { get; set; } }
    public class Label : ContentControl { }
    public class WebBrowser : FrameworkElement { }
    public class Border : FrameworkElement { public UIElement Child { get; set; } }
    public class Panel : FrameworkElement { public List<UIElement> Children { get; } = new List<UIElement>(); }
    public class Grid : Panel { }
    public class StackPanel : Panel { }

    public class Canvas : Panel
    {
        public static readonly DependencyProperty LeftProperty = new DependencyProperty(0.0);
        public static readonly DependencyProperty TopProperty = new DependencyProperty(0.0);
        public static readonly DependencyProperty ZIndexProperty = new DependencyProperty(0);
        public static void SetZIndex(UIElement element, int value) { element.SetValue(ZIndexProperty, value); }
    }

    public class Image : FrameworkElement
    {
        public ImageSource Source { get; set; }
        public Stretch Stretch { get; set; } = Stretch.Uniform;
    }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; } = "";
        public double FontSize { get; set; } = 11;
        public FontFamily FontFamily { get; set; } = new FontFamily("Portable User Interface");
        public Brush Foreground { get; set; } = new SolidColorBrush(Colors.Black);
        // Measured at once from the text and font, as Silverlight measures a TextBlock.
        public override double ActualWidth { get { using (var font = Font()) { return font.MeasureText(Text); } } }
        public override double ActualHeight { get { using (var font = Font()) { return font.Spacing; } } }
        internal SKFont Font() { return new SKFont(SKTypeface.FromFamilyName(FontFamily.Source) ?? SKTypeface.Default, (float)FontSize); }
    }

    public class TextBox : Control
    {
        string _text = "";
        public event TextChangedEventHandler TextChanged;
        public string Text
        {
            get { return _text; }
            set { _text = value; TextChanged?.Invoke(this, new TextChangedEventArgs()); }
        }
    }

    public class PasswordBox : Control { public string Password { get; set; } = ""; }

    public class ComboBox : Control
    {
        int _selectedIndex = -1;
        public List<object> Items { get; } = new List<object>();
        public event SelectionChangedEventHandler SelectionChanged;
        public object SelectedItem { get { return _selectedIndex < 0 ? null : Items[_selectedIndex]; } }
        public int SelectedIndex
        {
            get { return _selectedIndex; }
            // Raises SelectionChanged on every set, even when the index is unchanged, and stores
            // any index unchecked; Silverlight raises the event only when the selection actually
            // changes.
            set { _selectedIndex = value; SelectionChanged?.Invoke(this, new SelectionChangedEventArgs()); }
        }
    }

    public class Slider : Control
    {
        double _value;
        public double Minimum { get; set; }
        public double Maximum { get; set; } = 10;
        public event RoutedPropertyChangedEventHandler<double> ValueChanged;
        public double Value
        {
            get { return _value; }
            set
            {
                double old = _value;
                // The value is not clamped to Minimum and Maximum here, whereas Silverlight's
                // Slider coerces Value into that range.
                _value = value;
                if (old != value)
                {
                    ValueChanged?.Invoke(this, new RoutedPropertyChangedEventArgs<double>(old, value));
                }
            }
        }
    }

    public class ButtonBase : ContentControl
    {
        public event RoutedEventHandler Click;
        protected virtual void OnClick() { Click?.Invoke(this, new RoutedEventArgs()); }
    }

    public class Button : ButtonBase { }

    public class HyperlinkButton : ButtonBase
    {
        public Uri NavigateUri { get; set; }
        public string TargetName { get; set; }

        // The host opens the link: one line on standard output.
        protected override void OnClick()
        {
            base.OnClick();
            if (NavigateUri != null)
            {
                Console.Out.WriteLine("navigate " + TargetName + " " + NavigateUri);
            }
        }
    }

    public class ToggleButton : ButtonBase
    {
        bool? _isChecked = false;
        public event RoutedEventHandler Checked;
        public bool? IsChecked
        {
            get { return _isChecked; }
            set
            {
                // Only Checked is raised, and only on a change to true; Silverlight also raises
                // Unchecked and Indeterminate.
                bool raise = value == true && _isChecked != true;
                _isChecked = value;
                if (raise)
                {
                    Checked?.Invoke(this, new RoutedEventArgs());
                }
            }
        }
    }

    public class CheckBox : ToggleButton { }
    public class RadioButton : ToggleButton { }

    // Open, not modal; the host keeps the open windows. DialogResult closes it; Closing can cancel.
    public class ChildWindow : ContentControl
    {
        bool? _dialogResult;
        public string Title { get; set; }
        public event EventHandler<CancelEventArgs> Closing;
        public event EventHandler Closed;

        public bool? DialogResult
        {
            get { return _dialogResult; }
            set { _dialogResult = value; Close(); }
        }

        public void Show() { Silverlight.Host.Windows.Add(this); }

        public void Close()
        {
            var args = new CancelEventArgs();
            Closing?.Invoke(this, args);
            if (!args.Cancel && Silverlight.Host.Windows.Remove(this))
            {
                Closed?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    // The host's file dialog: a line on standard input names the file; an empty line or the end cancels.
    public class OpenFileDialog
    {
        public string Filter { get; set; }
        public bool Multiselect { get; set; }
        public FileInfo File { get; private set; }

        public bool? ShowDialog()
        {
            // Reads a line at any time; Silverlight throws a SecurityException unless the dialog
            // is shown from a user-initiated event.
            string line = Console.In.ReadLine();
            File = string.IsNullOrEmpty(line) ? null : new FileInfo(line);
            return File != null;
        }
    }

    public class SaveFileDialog
    {
        string _path;
        public string Filter { get; set; }

        public bool? ShowDialog()
        {
            _path = Console.In.ReadLine();
            return !string.IsNullOrEmpty(_path);
        }

        public Stream OpenFile() { return System.IO.File.Create(_path); }
    }
}

namespace System.Windows.Shapes
{
    public class Shape : FrameworkElement { public Brush Fill { get; set; } }
    public class Rectangle : Shape { }
}

namespace System.Windows.Input
{
    public class MouseEventArgs : RoutedEventArgs
    {
        readonly Point _position;
        public MouseEventArgs(Point position) { _position = position; }
        // The host's pointer positions are given in the coordinates of the element asked about.
        public Point GetPosition(UIElement relativeTo) { return _position; }
    }

    public class MouseButtonEventArgs : MouseEventArgs
    {
        public MouseButtonEventArgs(Point position) : base(position) { }
    }

    public delegate void MouseEventHandler(object sender, MouseEventArgs e);
    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);
}

namespace System.Windows.Browser
{
    // The hosting page is standard error: a script given to Eval is written there.
    public class HtmlWindow
    {
        public object Eval(string code)
        {
            Console.Error.WriteLine(code);
            // Always null here; Silverlight evaluates the script and returns its result.
            return null;
        }
    }

    public static class HtmlPage
    {
        public static HtmlWindow Window { get; } = new HtmlWindow();
    }
}
