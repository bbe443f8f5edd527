/*
 * Shows a dialog titled with the application name, whose OK button closes it with a true
 * DialogResult. While _bForeverNotClose is set, the Closing handler cancels every close request,
 * including the one the OK button makes.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace TransparentFont
{
    public partial class Adver : ChildWindow
    {
        public bool _bForeverNotClose = false;     //为真时广告窗口不能关闭

        public Adver()
        {
            InitializeComponent();
            TransparentFont.Resources.Strings strbinding = (Application.Current as App).strbinding;
            this.Title = strbinding.strApplicationName;
            button1.Content = strbinding.strOK;
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void ChildWindow_Closing(object sender, CancelEventArgs e)
        {
            if (_bForeverNotClose)
            {
                e.Cancel = true;
            }
        }
    }
}
