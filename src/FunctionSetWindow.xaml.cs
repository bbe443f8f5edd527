/*
 * Collects save options for an image in a dialog: a file name, a JPEG quality, an optional custom
 * width and height, and whether to upload. The caller builds it with the image's width-to-height
 * ratio and reads the public fields after a true DialogResult. The Save button fills those fields
 * from the text boxes and check boxes. Cancel leaves them at their initial values.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace TransparentFont
{
    public partial class FunctionSetWindow : ChildWindow
    {
        public string strFinalName = "";        //最终文件名
        public int _iJPEGQuality = 100;         //JPEG质量
        public bool _bIsCustomSize = false;     //是否自定义大小
        public int iWidth = 0;
        public int iHeight = 0;
        public bool _bIsUpload = false;         //是否上传
        double _dbWH;                           //图片宽高比

        public FunctionSetWindow(double dbWH)
        {
            InitializeComponent();
            _dbWH = dbWH;
            TransparentFont.Resources.Strings strbinding = (Application.Current as App).strbinding;
            this.Title = strbinding.strSave;
            label1.Content = strbinding.strFileName;
            label2.Content = strbinding.strJPEGQuality;
            checkBox1.Content = strbinding.strCustomSize;
            label3.Content = strbinding.strWidth;
            label4.Content = strbinding.strHeight;
            checkBox2.Content = strbinding.strKeepAspectRatio;
            checkBox3.Content = strbinding.strUpload;
            button1.Content = strbinding.strSave;
        }

        //保持宽高比时,高度随宽度改变
        private void textBox3_TextChanged(object sender, TextChangedEventArgs e)
        {
            int iValue;
            // Only width edits drive the height, and only while checkBox2 is checked and the width
            // parses; a hand-typed height is not linked back to the width.
            if (checkBox2.IsChecked == true && int.TryParse(textBox3.Text, out iValue))
            {
                // The height is the width divided by the ratio, then rounded. With _dbWH 1.5 and a
                // width of 301, 301 / 1.5 gives 200.67, which Math.Round turns into 201.
                textBox4.Text = ((int)Math.Round(iValue / _dbWH)).ToString();
            }
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            strFinalName = textBox1.Text;
            // Convert.ToInt32 throws on text that is not a whole number; DialogResult is then
            // never set by this click.
            _iJPEGQuality = Convert.ToInt32(textBox2.Text);
            _bIsCustomSize = checkBox1.IsChecked == true;
            if (_bIsCustomSize)
            {
                // Width and height are read only when custom size is checked; otherwise they keep
                // 0 or the values from an earlier click.
                iWidth = Convert.ToInt32(textBox3.Text);
                iHeight = Convert.ToInt32(textBox4.Text);
            }
            _bIsUpload = checkBox3.IsChecked == true;
            this.DialogResult = true;
        }

        private void button2_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
