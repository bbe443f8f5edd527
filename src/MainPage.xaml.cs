/*
 * Loads a JPEG or PNG picture, lays a text watermark over it on canvas1 and saves the combined
 * result as a JPEG, which can then be passed on for upload. After a picture loads,
 * ComputeImageShowSize derives the display size, the offsets and the pixel scale, and
 * CreateWaterMark renders the text into a bitmap-filled rectangle; each change to text, style,
 * font, size or opacity rebuilds that rectangle. Dragging updates shared position fields that
 * functionDialog_Closed maps back into full-resolution pixels. Saving first passes a web login
 * check in Connect, and success opens the settings dialog. Picture selection and saving do nothing
 * until FindTitle, fed by a page fetched on load, sets _bIsUse.
 */
using System;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.IO.IsolatedStorage;

using ViscomsoftImageExt;
using ViscomsoftImageExt.IO.Jpeg;
using System.Windows.Threading;

namespace TransparentFont
{
    public partial class MainPage : UserControl
    {
        /// <summary>
        /// Reads the message text kept on the App instance, so text that
        /// webClient_OpenReadCompleted2 stores there is what showMessageBox later displays.
        /// </summary>
        public string MessageContent
        {
            get
            {
                return (Application.Current as App)._AppMessageContent;
            }
        }

        /// <summary>
        /// The single watermark shape on canvas1; CreateWaterMark removes the old one before
        /// building a new one, so at most one mark built here is on the canvas.
        /// </summary>
        private System.Windows.Shapes.Rectangle rectMark;
        /// <summary>
        /// Selected style: 0 is light text on a dark backdrop, 1 is dark text on a light backdrop,
        /// 2 is light text with no backdrop, centred and tilted 32 degrees, with no drag handlers.
        /// </summary>
        private int WaterMarkType;
        private String _strWaterMark;//水印内容
        private int _fontSize;
        private string _fontStyle;
        /// <summary>
        /// Set once a picture has loaded; until then the change handlers only record settings and
        /// return, because there is nothing to place a mark on.
        /// </summary>
        private bool IsStart;
        /// <summary>
        /// True from mouse-down to mouse-up on the mark, so MouseMove only repositions during a
        /// drag.
        /// </summary>
        private bool IsDrop;
        /// <summary>
        /// Pointer position in canvas coordinates at mouse-down; together with leftPos and topPos
        /// it yields new position = start position + pointer delta.
        /// </summary>
        private double downPosX;
        private double downPosY;
        /// <summary>
        /// Target of the slider1 rotation. It is set to the mark on mouse-up, and it is a
        /// placeholder Rectangle after a picture loads so that slider2 changes are not skipped.
        /// </summary>
        Rectangle rectRotate;
        private string _strTitle = "";
        double leftPos;
        double topPos;
        BitmapImage bitmapOriginal;  //原始文件
        /// <summary>
        /// File name chosen in the settings dialog after CheckFinalName has reduced it to lowercase
        /// letters, digits and dashes.
        /// </summary>
        string _strFinalFileName = "";
        /// <summary>
        /// Gates picture selection and saving; only FindTitle sets it, after the page fetched on
        /// load is read.
        /// </summary>
        bool _bIsUse = false;
        /// <summary>
        /// Whether the webBrowser1 and webBrowser2 panels are shown; FindTitle decides it.
        /// </summary>
        bool _bIsDisplayAdver = true;

        double _iLeft;                  //记录需要添加的左边距离
        double _iTop;                   //记录需要添加的上端距离
        double _iLeftoffset;            //显示图片中与容器间的左偏移值(如果有)
        double _iTopoffset;             //显示图片中与容器间的上偏移值(如果有)

        double _iBitmapWidth = 0;       //原文件照片宽度
        double _iBitmapHeight = 0;      //原文件照片高度
        double _iCanvasWidth = 0;       //map最大宽度
        double _iCanvasHeight = 0;      //map最大高度    
        double _iBitmapDisplayWidth;    //显示图片的宽度
        double _iBitmapDisplayHeight;   //显示图片的高度
        /// <summary>
        /// Original pixels per displayed pixel, horizontally; for example, a 2000-pixel-wide
        /// picture shown 800 wide gives 2.5. _iRealTopoffset is the vertical counterpart.
        /// </summary>
        double _iRealLeftoffset;
        double _iRealTopoffset;
        /// <summary>
        /// Kept across rebuilds so that a style 0 or 1 mark recreated by CreateWaterMark reappears
        /// where it was last dragged.
        /// </summary>
        double _iMoveLeft = 0;          //用于鼠标移动时为了保存左边距离 
        double _iMoveTop = 0;           //用于鼠标移动时为了保存上边距离               
        bool _bIsNeedLogin = false;     //判断是否已经登陆
        DispatcherTimer _TimerShowMessage = new DispatcherTimer();   //消息提示后10秒弹出登陆窗口
        

        //构造函数
        public MainPage()
        {
            // Must run first, because the combo boxes and the message panel used below come from
            // the XAML.
            InitializeComponent();
            //初始化变量
            _strWaterMark = "Water Mark";
            _fontStyle = "Portable User Interface";
            _fontSize = 25;
            //初始化combox字体
            for (int i = 6; i < 110; i = i + 2)
            {
                // Adds sizes 6, 8, ... up to 108 (52 entries). Index 19 selects 6 + 2 × 19 = 44;
                // its change handler returns early because IsStart is still false.
                comboBox1.Items.Add(i.ToString());
            }
            comboBox1.SelectedIndex = 19;
            //初始化combox字形
            string[] strfonts = new string[] {
                "Portable User Interface",
                "Arial",
                "Arial Black",
                "Comic Sans MS",
                "Courier New",
                "Georgia",
                "Lucida Sans Unicode",
                "Times New Roman",
                "Trebuchet MS",
                "Verdana",
                "Webdings" 
                };
            for (int i = 0; i < strfonts.Length; i++)
            {
                comboBox2.Items.Add(strfonts[i]);
            }
            // Also fires comboBox2_SelectionChanged, which returns at once because no picture is
            // loaded yet.
            comboBox2.SelectedIndex = 0;
            rectMark = null;

            //消息显示框不可见
            StackMessageBox.Visibility = Visibility.Collapsed;

            // Ten-second delay between showing the login message and opening the login dialog; the
            // tick handler stops the timer, so it fires once per Start.
            _TimerShowMessage.Interval = new TimeSpan(0, 0, 0, 10);
            _TimerShowMessage.Tick += new EventHandler(_TimerShowMessage_Tick);
        }

        //创建水印
        private void CreateWaterMark(int style, string strMark, int fontsize, string fontstyle, byte transparentVal)
        {
            //创建前初始化文本内容
            if (rectMark != null)
            {
                // Detaches the previous mark so that rebuilds replace it rather than stacking
                // copies.
                canvas1.Children.Remove(rectMark);
            }
            rectMark = new System.Windows.Shapes.Rectangle();
            // Style 2 renders text five times larger on pictures wider or taller than 1500 pixels
            // (a size of 44 becomes 220). Its shape is later shrunk by the display scale, so the
            // enlarged text covers more of the picture.
            if (style == 2)
            {
                if (_iBitmapWidth > 1500 || _iBitmapHeight > 1500)
                {
                    textBlockShow.FontSize = fontsize * 5;
                }
                else
                {
                    textBlockShow.FontSize = fontsize;
                }                
            }
            else
            {
                textBlockShow.FontSize = fontsize;
            }

            textBlockShow.Text = strMark;
            textBlockShow.FontFamily = new FontFamily(fontstyle);

            Rectangle rectDrawBack = new Rectangle();
            // The backdrop is padded 8 by 5 pixels beyond the measured text, but the target bitmap
            // below is only the text's own size.
            rectDrawBack.Width = (textBlockShow.ActualWidth + 8);
            rectDrawBack.Height = textBlockShow.ActualHeight + 5;

            if (style == 0) //风格1，文字透明，背景黑色
            {
                textBlockShow.Foreground = new SolidColorBrush(Color.FromArgb(transparentVal, 255, 255, 255));
                rectDrawBack.Fill = new SolidColorBrush(Color.FromArgb(transparentVal, 0, 0, 0));                                       
            }
            else if (style == 1) //风格2,文字黑色，背景透明
            {
                textBlockShow.Foreground = new SolidColorBrush(Color.FromArgb(transparentVal, 0, 0, 0));
                rectDrawBack.Fill = new SolidColorBrush(Color.FromArgb(transparentVal, 255, 255, 255));
            }
            else //风格3，文字透明，背景透明
            {
                textBlockShow.Foreground = new SolidColorBrush(Color.FromArgb(transparentVal, 255, 255, 255));
                rectDrawBack.Fill = new SolidColorBrush(Colors.Transparent);
            }
            // Bitmap sized to the text's measured size, truncated to whole pixels. The backdrop is
            // rendered before the text so the text lands on top.
            WriteableBitmap bitmapMarkImage = new WriteableBitmap((int)textBlockShow.ActualWidth, (int)textBlockShow.ActualHeight);
            bitmapMarkImage.Render(rectDrawBack, null);
            bitmapMarkImage.Invalidate();
            bitmapMarkImage.Render(textBlockShow, null);
            bitmapMarkImage.Invalidate();
            ImageBrush brush = new ImageBrush();
            brush.ImageSource = bitmapMarkImage;
            rectMark.Fill = brush;
            // For styles 0 and 1 the on-screen size equals the bitmap's pixel size.
            rectMark.Width = bitmapMarkImage.PixelWidth;
            rectMark.Height = bitmapMarkImage.PixelHeight;
            if (style == 2)
            {
                // Style 2 divides by the pixel scale to size the mark in display units; for
                // example, a 1000×50 bitmap at scale 2.5 becomes 400×20.
                rectMark.Width = bitmapMarkImage.PixelWidth / _iRealLeftoffset;
                rectMark.Height = bitmapMarkImage.PixelHeight / _iRealTopoffset;

                //计算放置位置
                double A = 32 * Math.PI / 180;
                // Shift equal to half a dimension times (1 − cos 32°), about 0.152 of the half;
                // for a width of 400 that is 200 × 0.152 ≈ 30.4. It nudges the centred mark to
                // account for the tilt.
                double sinWH = Math.Abs((rectMark.Width / 2 - Math.Abs(rectMark.Width / 2 * Math.Cos(A))));//高度用cose求错切部分的宽度
                double cosWH = Math.Abs((rectMark.Height / 2 - Math.Abs(rectMark.Height / 2 * Math.Cos(A)))); //高度的错切部分                

                // Position in original-picture pixels: canvas-centred left, minus the picture
                // offset, plus the shift, all times the scale. Canvas 800 wide, mark 400, offset
                // 0, shift 30.4, scale 2.5: (400 − 200 + 30.4) × 2.5 = 576. Saving uses these
                // values directly for style 2.
                _iLeft = (_iCanvasWidth / 2 - rectMark.Width / 2 - _iLeftoffset + sinWH) * _iRealLeftoffset;
                _iTop = (_iCanvasHeight / 2 - rectMark.Height / 2 - _iTopoffset + cosWH) * _iRealTopoffset;

                // On-screen placement uses Margin in canvas units without subtracting the picture
                // offset, unlike _iLeft and _iTop, which are in picture pixels.
                double marginLeft = _iCanvasWidth / 2 - rectMark.Width / 2 + sinWH;
                double marginTop = _iCanvasHeight / 2 - rectMark.Height / 2 + cosWH;

                rectMark.Margin = new Thickness(marginLeft, marginTop, 0, 0);

                // Rotates about the mark's own centre by 32 degrees, the same angle that saving
                // applies for style 2.
                RotateTransform transform = new RotateTransform();
                transform.Angle = 32;
                transform.CenterX = rectMark.Width / 2;
                transform.CenterY = rectMark.Height / 2;
                rectMark.RenderTransform = transform;
            }

            canvas1.Children.Add(rectMark);
            // Z-index 100 keeps the mark drawn above the picture.
            Canvas.SetZIndex(rectMark, 100);

            // Only styles 0 and 1 become draggable. They are restored to the last dragged
            // position, and here _iLeft and _iTop hold canvas coordinates, which
            // functionDialog_Closed converts differently from the style 2 values.
            if (style != 2)
            {
                rectMark.MouseLeftButtonDown += new MouseButtonEventHandler(rectMark_MouseLeftButtonDown);
                rectMark.MouseMove += new System.Windows.Input.MouseEventHandler(rectMark_MouseMove);
                rectMark.SetValue(Canvas.LeftProperty, _iMoveLeft);
                rectMark.SetValue(Canvas.TopProperty, _iMoveTop);
                _iLeft = _iMoveLeft;
                _iTop = _iMoveTop;
            }

            // Attached for every style, so clicking even a style 2 mark makes it the slider1
            // rotation target.
            rectMark.MouseLeftButtonUp += new MouseButtonEventHandler(rectMark_MouseLeftButtonUp);
            rectMark.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Only acts during a drag. Mouse capture from mouse-down keeps moves arriving even when
        /// the pointer leaves the mark.
        /// </summary>
        private void rectMark_MouseMove(object sender, MouseEventArgs e)
        {
            if (IsDrop)
            {
                double x, y;
                double moveX, moveY;
                x = e.GetPosition(this.canvas1).X;
                y = e.GetPosition(this.canvas1).Y;
                // New position is start + delta; for example, start left 20, pointer down at x
                // 100, now at x 130 gives left 50.
                moveX = x - downPosX;
                moveY = y - downPosY;
                ((FrameworkElement)sender).SetValue(Canvas.LeftProperty, (leftPos + moveX));
                ((FrameworkElement)sender).SetValue(Canvas.TopProperty, (topPos + moveY));
                // Style 2 keeps the picture-pixel _iLeft and _iTop computed in CreateWaterMark, so
                // only the other styles copy the canvas position here.
                if (WaterMarkType != 2)
                {
                    _iLeft = (double)((Rectangle)sender).GetValue(Canvas.LeftProperty);
                    _iTop = (double)((Rectangle)sender).GetValue(Canvas.TopProperty);
                }
                // Saved so that the next CreateWaterMark call puts a rebuilt mark back at this
                // spot.
                _iMoveLeft = (double)((FrameworkElement)sender).GetValue(Canvas.LeftProperty);
                _iMoveTop = (double)((FrameworkElement)sender).GetValue(Canvas.TopProperty);
            }
        }

        /// <summary>
        /// Ends the drag and makes this mark the shape that slider1 rotates.
        /// </summary>
        private void rectMark_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ((FrameworkElement)sender).ReleaseMouseCapture();
            IsDrop = false;
            rectRotate = (Rectangle)sender;
        }

        private void rectMark_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The start position is the mark's current Canvas.Left and Canvas.Top, which
            // CreateWaterMark seeded from _iMoveLeft and _iMoveTop.
            leftPos = (double)((FrameworkElement)sender).GetValue(Canvas.LeftProperty);
            topPos = (double)((FrameworkElement)sender).GetValue(Canvas.TopProperty);
            ((FrameworkElement)sender).CaptureMouse();
            downPosX = e.GetPosition(this.canvas1).X;
            downPosY = e.GetPosition(this.canvas1).Y;
            IsDrop = true;
        }

        //字体角度改变时触发
        private void slider1_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Replaces, rather than adds to, any earlier transform, so for a style 2 mark the
            // 32-degree tilt gives way to the slider angle. When saving, styles 0 and 1 pick this
            // angle up from RenderTransform, while style 2 always uses 32.
            if (rectRotate != null)
            {
                RotateTransform transform = new RotateTransform();
                transform.Angle = e.NewValue;
                transform.CenterX = rectRotate.Width / 2;
                transform.CenterY = rectRotate.Height / 2;
                rectRotate.RenderTransform = transform;
            }
        }

        private void button3_Click(object sender, RoutedEventArgs e)
        {

        }

        private void button4_Click(object sender, RoutedEventArgs e)
        {

        }

        //字体大小改变时触发
        private void comboBox1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Before a picture loads, changes are only kept by the control itself.
            if (!IsStart)
            {
                return;
            }
            // Like the other change handlers, this re-reads text, size and font from the controls
            // instead of relying on the fields, so the rebuilt mark always matches the current UI.
            _strWaterMark = textBox2.Text;
            _fontSize = Convert.ToInt32(comboBox1.SelectedItem);
            _fontStyle = (string)comboBox2.SelectedItem;
            CreateWaterMark(WaterMarkType, _strWaterMark, _fontSize, _fontStyle, Convert.ToByte(slider2.Value));
        }

        //选择图片
        private void hyperlinkButton1_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing until FindTitle has enabled use.
            if (!_bIsUse)
            {
                return;
            }
            OpenFileDialog fileinfo = new OpenFileDialog();
            fileinfo.Filter = "JPEG Files(*.jpg)|*.jpg|Png Files(*.png)|*.png";
            fileinfo.Multiselect = false;
            if (fileinfo.ShowDialog() == true)
            {
                System.IO.Stream stream = fileinfo.File.OpenRead();
                bitmapOriginal = new BitmapImage();
                bitmapOriginal.SetSource(stream);
                stream.Close();
                // Order matters: ComputeImageShowSize needs these dimensions plus the canvas size
                // recorded by canvas1_SizeChanged, and CreateWaterMark then uses the scale and
                // offsets it produced.
                _iBitmapWidth = bitmapOriginal.PixelWidth;
                _iBitmapHeight = bitmapOriginal.PixelHeight;
                ComputeImageShowSize();
                DisplayBitmapCtrl.Source = bitmapOriginal;
                textBox1.Text = fileinfo.File.Name;
                _strWaterMark = textBox2.Text;
                _fontSize = Convert.ToInt32(comboBox1.SelectedItem);
                _fontStyle = (string)comboBox2.SelectedItem;
                CreateWaterMark(WaterMarkType, _strWaterMark, _fontSize, _fontStyle, Convert.ToByte(slider2.Value));

                // Set after the first mark is built, so that later control changes rebuild it.
                IsStart = true;
                // Placeholder so that slider2_ValueChanged, which requires a non-null target,
                // rebuilds the mark. Until the real mark is clicked, slider1 rotates this
                // off-canvas shape.
                rectRotate = new Rectangle();

            }
        }

        //计算图片显示大小
        private void ComputeImageShowSize()
        {
            // Fits the picture inside the canvas with its aspect ratio kept. Width is tried first,
            // then height if the width fit is too tall. Canvas 800×600 and picture 2000×1000:
            // ratio 2.5, height 400 fits, display 800×400.
            double divisor = 0;
            double _iProportionW = _iBitmapWidth / _iCanvasWidth;

            _iBitmapDisplayWidth = _iCanvasWidth;
            _iBitmapDisplayHeight = _iBitmapHeight / _iProportionW;

            //当实际图片的高度大于控件高度时，确定显示图片的宽度
            if ((_iBitmapHeight / _iProportionW) >= _iCanvasHeight)
            {
                // Picture 1000×2000 on 800×600: the width fit gives height 1600 ≥ 600, so divisor
                // 3.33 and display 300×600.
                divisor = _iBitmapHeight / _iCanvasHeight;
                _iBitmapDisplayHeight = _iCanvasHeight;
                _iBitmapDisplayWidth = _iBitmapWidth / divisor;
            }
            //计算偏移量
            _iLeftoffset = (_iCanvasWidth - _iBitmapDisplayWidth) / 2;
            // Offsets are half the unused space on each side (for 800×400 in 800×600 that is 0 and
            // 100), and the scales are original over displayed size (2.5 in both directions
            // there).
            _iTopoffset = (_iCanvasHeight - _iBitmapDisplayHeight) / 2;
            _iRealLeftoffset = _iBitmapWidth / _iBitmapDisplayWidth;
            _iRealTopoffset = _iBitmapHeight / _iBitmapDisplayHeight;
        }

        //单选框状态改变,这是风格1
        private void radioButton1_Checked(object sender, RoutedEventArgs e)
        {
            // The style is recorded before the IsStart check, so a choice made before loading a
            // picture is used for the first mark.
            WaterMarkType = 0;
            if (!IsStart)
            {
                return;
            }
            radioButton3.IsChecked = false;
            radioButton2.IsChecked = false;
            _strWaterMark = textBox2.Text;
            _fontSize = Convert.ToInt32(comboBox1.SelectedItem);
            _fontStyle = (string)comboBox2.SelectedItem;
            CreateWaterMark(WaterMarkType, _strWaterMark, _fontSize, _fontStyle, Convert.ToByte(slider2.Value));

        }



        //单选框状态改变,这是风格2
        private void radioButton2_Checked(object sender, RoutedEventArgs e)
        {
            // Clears the other two style buttons so only one shows as selected.
            radioButton1.IsChecked = false;
            radioButton3.IsChecked = false;
            WaterMarkType = 1;
            if (!IsStart)
            {
                return;
            }
            _strWaterMark = textBox2.Text;
            _fontSize = Convert.ToInt32(comboBox1.SelectedItem);
            _fontStyle = (string)comboBox2.SelectedItem;
            CreateWaterMark(WaterMarkType, _strWaterMark, _fontSize, _fontStyle, Convert.ToByte(slider2.Value));
        }

        //单选框状态改变，这是风格3
        private void radioButton3_Checked(object sender, RoutedEventArgs e)
        {
            // Style 2 rebuilds the mark centred and tilted, with no drag handlers.
            radioButton1.IsChecked = false;
            radioButton2.IsChecked = false;
            WaterMarkType = 2;
            if (!IsStart)
            {
                return;
            }
            _strWaterMark = textBox2.Text;
            _fontSize = Convert.ToInt32(comboBox1.SelectedItem);
            _fontStyle = (string)comboBox2.SelectedItem;
            CreateWaterMark(WaterMarkType, _strWaterMark, _fontSize, _fontStyle, Convert.ToByte(slider2.Value));

        }

        //硬登录入口
        public void Connect(string strUserName, string strUserPassword)//建立一个异步对象
        {
            // Username and password are escaped into a query string appended to the login address.
            // The reply arrives asynchronously in webClient_OpenReadCompleted2.
            string strValue;
            strValue = string.Format("?username={0}&password={1}", Uri.EscapeDataString(strUserName), Uri.EscapeDataString(strUserPassword));

            string url = "http://www.watermark-gallery.example/social-galleries/index.php/login2/" + strValue;
            WebClient client = new WebClient();
            client.OpenReadCompleted += new OpenReadCompletedEventHandler(webClient_OpenReadCompleted2);
            client.OpenReadAsync(new Uri(url, UriKind.Absolute));
        }

        /// <summary>
        /// On a request error nothing happens. A body of exactly "success" opens the save settings.
        /// Any other reply marks login as needed and either shows the stored need-login message
        /// (the first time) or opens the login dialog directly.
        /// </summary>
        private void webClient_OpenReadCompleted2(object sender, OpenReadCompletedEventArgs e)        
        {
            if (e.Error == null)
            {
                StreamReader stream = new StreamReader(e.Result);
                String strValue = stream.ReadToEnd();
                stream.Close();
                if (strValue == "success")
                {
                    SaveSource();
                }
                else
                {
                    _bIsNeedLogin = true;
                    if (_bIsConnectHttp)
                    {
                        (Application.Current as App)._AppMessageContent = (Application.Current as App).strbinding.strNeedLogin;
                        showMessageBox(MessageContent);
                    }
                    else
                    {
                        ShowLoginUI();
                    }
                }
            }
        }

        //储存保存需要的文件
        private void SaveSource()
        {
            // Passes the picture's width-to-height ratio (2000×1000 gives 2.0) to the settings
            // dialog. The Closed handler then performs the save.
            double dbWH = _iBitmapWidth / _iBitmapHeight;
            FunctionSetWindow functionDialog = new FunctionSetWindow(dbWH);
            functionDialog.Show();
            functionDialog.Closed += new EventHandler(functionDialog_Closed);
        }

        //回调函数
        private void loginDialog_Closed(object sender, EventArgs args)
        {
            // Only an explicit true result clears the need to log in; false or null keep it set.
            bool? b = (sender as Login).DialogResult;
            if (b.HasValue && b.Value == true)
            {
                _bIsNeedLogin = false;
            }
            else
            {
                _bIsNeedLogin = true;
            }
        }

        #region MessageBox:for login you may want to news
        /// <summary>
        /// Clicking the message hides it early and stops the timer, so the tick does not open a
        /// second login dialog.
        /// </summary>
        private void Border_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            //点击登陆框
            _TimerShowMessage.Stop();
            StackMessageBox.Visibility = Visibility.Collapsed;
            ShowLoginUI();
        }

        //弹出登陆框
        private void ShowLoginUI()
        {
            // Only acts when login is needed. The first time, it also opens the signup page in a
            // new window and clears _bIsConnectHttp, so later failures skip the message and go
            // straight to the login dialog.
            if (_bIsNeedLogin)
            {
                if (_bIsConnectHttp)
                {
                    _bIsConnectHttp = false;
                    MyHyperlinkButton hyperlink = new MyHyperlinkButton();                                        
                    hyperlink.NavigateUri = new Uri("http://www.watermark-gallery.example/social-galleries/index.php/signup");
                    hyperlink.TargetName = "_blank";
                    hyperlink.ClickMe();
                }
                Login loginDialog = new Login();
                // Lets the login dialog update the need-login flag and show the shared message
                // with its countdown.
                loginDialog.MessageBoxChange += new EventHandler<EventArgs>(loginDialog_MessageBoxChange);
                loginDialog.Show();
                loginDialog.Closed += new EventHandler(loginDialog_Closed);
            }
        }

        //10秒消息提示后触发
        private void _TimerShowMessage_Tick(object sender, EventArgs e)
        {
            // Stops the timer first so the dialog opens only once per message.
            _TimerShowMessage.Stop();
            StackMessageBox.Visibility = Visibility.Collapsed;
            ShowLoginUI();
        }

        /// <summary>
        /// Takes the dialog's own need-login state, then shows the message and starts the
        /// ten-second countdown again.
        /// </summary>
        private void loginDialog_MessageBoxChange(object sender, EventArgs e)
        {
            _bIsNeedLogin = ((Login)sender)._bIsNeedResetLogin;

            showMessageBox(MessageContent);
        }

        private void showMessageBox(string strValue)
        {
            // Starts the countdown that ends in _TimerShowMessage_Tick opening the login dialog.
            _TimerShowMessage.Start();
            StackMessageBox.Visibility = Visibility.Visible;
            MessageBoxEx.Text = strValue;
        }
        #endregion


        //点击左侧soical效果按钮
        private void hyperlinkButton2_Click(object sender, RoutedEventArgs e)
        {
            // Starts the save flow: stored credentials are read from Data.txt in isolated storage,
            // and Connect checks them with the server.
            if (!_bIsUse)
            {
                return;
            }
            // OpenOrCreate means a first run gets an empty file, which falls into the too-short
            // branch below.
            using (IsolatedStorageFile myIsoStore = IsolatedStorageFile.GetUserStoreForApplication())
            {
                System.IO.IsolatedStorage.IsolatedStorageFileStream myIsoStream = new IsolatedStorageFileStream("Data.txt", System.IO.FileMode.OpenOrCreate, myIsoStore);

                StreamReader reader = new StreamReader(myIsoStream);
                string strValue = reader.ReadToEnd();

                // Each stored value is read after a 9-character prefix and ends at ';'. For
                // example, "123456789alice;123456789secret;" yields user "alice" and password
                // "secret". Text of 9 characters or fewer counts as having no credentials.
                if (strValue.Length > 9)
                {
                    int iIndex = strValue.IndexOf(';');
                    if (iIndex != -1)
                    {
                        // Updates the user name as soon as the first ';' is found, even if the
                        // password part turns out to be missing.
                        strUserName = strValue.Substring(9, iIndex - 9);
                        string strTempValue = strValue.Substring(iIndex + 1);
                        int iIndex2 = strTempValue.IndexOf(';');
                        if (iIndex2 != -1)
                        {
                            // Only when both parts are found are both fields refreshed. Control
                            // then leaves the using block and reaches the Connect call at the end.
                            strPassword = strTempValue.Substring(9, iIndex2 - 9);
                            myIsoStream.Dispose();
                            myIsoStream.Close();
                            myIsoStore.Dispose();
                        }
                        else
                        {
                            Connect(strUserName, strPassword);
                            myIsoStream.Dispose();
                            myIsoStream.Close();
                            myIsoStore.Dispose();
                            return;
                        }
                    }
                    else
                    {
                        Connect(strUserName, strPassword);
                        myIsoStream.Dispose();
                        myIsoStream.Close();
                        myIsoStore.Dispose();
                        return;
                    }
                }
                else
                {
                    // In every other case Connect runs with whatever the fields already hold,
                    // initially empty strings.
                    Connect(strUserName, strPassword);
                    myIsoStream.Dispose();
                    myIsoStream.Close();
                    myIsoStore.Dispose();
                    return;
                }
            }

            Connect(strUserName, strPassword);
        }
        
        /// <summary>
        /// Credentials last read from storage; they are sent by Connect and handed to
        /// UploadImageWindow after saving.
        /// </summary>
        private string strUserName = "";
        private string strPassword = "";
        /// <summary>
        /// True until ShowLoginUI first opens the signup page; it selects between showing the
        /// message and opening the login dialog.
        /// </summary>
        private bool _bIsConnectHttp = true;

        
        //save local file        
        private void functionDialog_Closed(object sender, EventArgs e)
        {
            // Only a confirmed settings dialog leads to saving.
            bool? b = ((FunctionSetWindow)sender).DialogResult;
            if (b.HasValue && b.Value == true)     //设置照片时使用
            {
                _strFinalFileName = ((FunctionSetWindow)sender).strFinalName;
                _strFinalFileName = CheckFinalName(_strFinalFileName);
                int iJPEGQuality = ((FunctionSetWindow)sender)._iJPEGQuality;
                int iImageWidth = ((FunctionSetWindow)sender).iWidth;
                int iImageHeight = ((FunctionSetWindow)sender).iHeight;
                bool bIsUpload = ((FunctionSetWindow)sender)._bIsUpload;
                // Without a loaded picture there is nothing to save.
                if (bitmapOriginal == null)
                {
                    return;
                }
                SaveFileDialog dialog = new SaveFileDialog();
                dialog.Filter = "Jpeg File(*.jpg)|*.jpg";
                if (dialog.ShowDialog() == true)
                {
                    Stream stream = dialog.OpenFile();
                    JpegEncoder jpgEncoder = new JpegEncoder();
                    jpgEncoder.Quality = iJPEGQuality;
                    // Draws onto a bitmap built from the original picture at full resolution, not
                    // the on-screen copy.
                    WriteableBitmap writableBitmap = new WriteableBitmap(new Image() { Source = bitmapOriginal }, null);
                    writableBitmap.Invalidate();
                    TransformGroup transformGroup = new TransformGroup();

                    // Temporarily scales the mark to original-picture pixels; for example, a
                    // 300×60 mark at scale 2.5 becomes 750×150. It is scaled back after encoding.
                    rectMark.Width = rectMark.Width * _iRealLeftoffset;
                    rectMark.Height = rectMark.Height * _iRealTopoffset;

                    //计算放置位置
                    double A = 32 * Math.PI / 180;
                    // Shift recomputed at the enlarged size. Styles 0 and 1 then set it to zero,
                    // so it only feeds the style 2 path.
                    double sinWH = Math.Abs((rectMark.Width / 2 - Math.Abs(rectMark.Width / 2 * Math.Cos(A))));//高度用cose求错切部分的宽度
                    double cosWH = Math.Abs((rectMark.Height / 2 - Math.Abs(rectMark.Height / 2 * Math.Cos(A)))); //高度的错切部分                

                    TranslateTransform tt = new TranslateTransform();

                    // Style 2 already stores its position in picture pixels, so it only needs the
                    // 32-degree rotation about the enlarged centre, followed by a move to _iLeft
                    // and _iTop.
                    if (WaterMarkType == 2)
                    {
                        cosWH = Math.Abs((rectMark.Height / 2 * Math.Sin(A)));
                        //使用矩阵实现旋转功能，如果直接rectMark旋转，会导致消失的问题
                        RotateTransform transform = new RotateTransform();
                        transform.Angle = 32;
                        transform.CenterX = rectMark.Width / 2;
                        transform.CenterY = rectMark.Height / 2;
                        transformGroup.Children.Add(transform);

                        tt.X = _iLeft;
                        tt.Y = _iTop;
                    }
                    else
                    {
                        // Styles 0 and 1 carry no tilt shift.
                        sinWH = 0;
                        cosWH = 0;
                        //slider1的旋转
                        if (rectMark.RenderTransform is RotateTransform)
                        {
                            // Copies the slider1 angle but centres it on the enlarged size, so the
                            // rotation matches what was on screen.
                            RotateTransform transform = new RotateTransform();
                            transform.Angle = ((RotateTransform)rectMark.RenderTransform).Angle;
                            transform.CenterX = rectMark.Width / 2;
                            transform.CenterY = rectMark.Height / 2;
                            transformGroup.Children.Add(transform);
                        }
                        // Converts the canvas position to picture pixels. Mark at canvas (150,
                        // 120), offsets (0, 100), scale 2.5: (150 × 2.5, 20 × 2.5) = (375, 50).
                        tt.X = (_iLeft - _iLeftoffset) * _iRealLeftoffset + sinWH;
                        tt.Y = (_iTop - _iTopoffset) * _iRealTopoffset - cosWH;
                    }
                    // The translate comes after the rotation in the group, so the mark turns about
                    // its own centre before it is moved into place.
                    transformGroup.Children.Add(tt);

                    // Stamps the mark onto the full-resolution picture.
                    writableBitmap.Render(rectMark, transformGroup);

                    writableBitmap.Invalidate();
                    WriteableBitmap writableBitmap1 = null;
                    // A custom size stretches the marked picture with Fill into the requested
                    // width and height, so the aspect ratio can change; otherwise the
                    // original-size bitmap is encoded as is.
                    if (((FunctionSetWindow)sender)._bIsCustomSize)
                    {
                        Image image = new Image();
                        image.Width = iImageWidth;
                        image.Height = iImageHeight;

                        image.Stretch = Stretch.Fill;
                        image.Source = writableBitmap;
                        writableBitmap1 = new WriteableBitmap(iImageWidth, iImageHeight);
                        writableBitmap1.Render(image, null);
                        writableBitmap1.Invalidate();
                    }
                    else
                    {
                        writableBitmap1 = writableBitmap;
                        writableBitmap1.Invalidate();
                    }
                    // Converts to the image library's type so the JPEG encoder can write it at the
                    // chosen quality.
                    ViscomsoftImageExt.ExtendedImage finalImage = writableBitmap1.ToImage();

                    jpgEncoder.Encode(finalImage, stream);
                    stream.Close();

                    // Restores the on-screen size so the canvas mark keeps its display dimensions
                    // after the save.
                    rectMark.Width = rectMark.Width / _iRealLeftoffset;
                    rectMark.Height = rectMark.Height / _iRealTopoffset;

                    // The current seconds value is passed to the upload window along with the
                    // image.
                    int iSeconds = DateTime.Now.Second;
                    //截止了硬登录可以复制链接处
                    JpegEncoder encoder = new JpegEncoder();


                    // Encodes the same final bitmap again to a Base64 string and decodes it into
                    // bytes held in memory. The upload window gets that stream only when the user
                    // asked for an upload.
                    string strValue = encoder.EncodeToString(writableBitmap1);
                    byte[] buffer = Convert.FromBase64String(strValue);
                    Stream sd = new System.IO.MemoryStream(buffer);

                    if ((sd != null) && (sd.Length > 0))
                    {
                        if (bIsUpload)
                        {
                            UploadImageWindow uploadImage = new UploadImageWindow(iSeconds, sd, _strFinalFileName, strUserName, strPassword);
                            uploadImage.Show();
                        }
                    }
                    //完结硬登录可以复制链接处
                }
            }
        }

        private void textBox2_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Every keystroke rebuilds the mark with the new text.
            if (!IsStart)
            {
                return;
            }
            _strWaterMark = textBox2.Text;
            _fontSize = Convert.ToInt32(comboBox1.SelectedItem);

            _fontStyle = (string)comboBox2.SelectedItem;
            CreateWaterMark(WaterMarkType, _strWaterMark, _fontSize, _fontStyle, Convert.ToByte(slider2.Value));
        }

        private void comboBox2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!IsStart)
            {
                return;
            }
            _strWaterMark = textBox2.Text;
            _fontSize = Convert.ToInt32(comboBox1.SelectedItem);
            _fontStyle = (string)comboBox2.SelectedItem;
            CreateWaterMark(WaterMarkType, _strWaterMark, _fontSize, _fontStyle, Convert.ToByte(slider2.Value));
        }

        /// <summary>
        /// The slider value becomes the alpha of both the text and the backdrop brush; the cast
        /// truncates, while the other handlers' Convert.ToByte rounds.
        /// </summary>
        private void slider2_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!IsStart)
            {
                return;
            }
            // rectRotate is non-null from the first picture load onward, so after loading this
            // check always passes.
            if (rectRotate != null)
            {
                _strWaterMark = textBox2.Text;
                _fontSize = Convert.ToInt32(comboBox1.SelectedItem);
                _fontStyle = (string)comboBox2.SelectedItem;
                CreateWaterMark(WaterMarkType, _strWaterMark, _fontSize, _fontStyle, (byte)e.NewValue);
            }
        }

        private void canvas1_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The canvas size is recorded even before a picture exists, because
            // ComputeImageShowSize divides by it when a picture loads.
            _iCanvasWidth = e.NewSize.Width;
            _iCanvasHeight = e.NewSize.Height;

            // With a picture loaded, scale and offsets are recomputed for the new size.
            if (_iBitmapWidth != 0 && _iBitmapHeight != 0)
            {
                ComputeImageShowSize();
                // Only style 2 is rebuilt, since its placement is derived from the canvas centre;
                // styles 0 and 1 keep their Canvas.Left and Canvas.Top.
                if (WaterMarkType == 2)
                {
                    _strWaterMark = textBox2.Text;
                    _fontSize = Convert.ToInt32(comboBox1.SelectedItem);
                    _fontStyle = (string)comboBox2.SelectedItem;
                    CreateWaterMark(WaterMarkType, _strWaterMark, _fontSize, _fontStyle, Convert.ToByte(slider2.Value));
                }
            }
        }

        private void LayoutRoot_Loaded(object sender, RoutedEventArgs e)
        {
            // Fetches a page on load whose text decides, in FindTitle, whether the tools are
            // enabled and whether the browser panels and ad window are shown.
            string url = "http://www.watermark-gallery.example/myoindex.php?pcode=watermark";
            WebClient client = new WebClient();
            client.OpenReadCompleted += new OpenReadCompletedEventHandler(webClient_OpenReadCompleted);
            client.OpenReadAsync(new Uri(url, UriKind.Absolute));
        }

        private void webClient_OpenReadCompleted(object sender, OpenReadCompletedEventArgs e)
        {
            // On a request error FindTitle never runs, so _bIsUse stays false and picture
            // selection and saving stay disabled.
            if (e.Error == null)
            {
                StreamReader stream = new StreamReader(e.Result);
                String strValue = stream.ReadToEnd();
                FindTitle(strValue);
            }
        }

        private void FindTitle(string strValue)
        {
            // Builds the text up one character at a time and checks its last 7 characters against
            // five tokens: a six-letter word followed by '<', '0', '1', '2' or '3'. The first
            // match decides and the loop stops.
            int i = strValue.Length;
            string strTempValue = "";
            _strTitle = "";
            for (int j = 0; j < i; j++)
            {
                strTempValue = strTempValue + strValue.Substring(j, 1);
                int itempValueLen = strTempValue.Length;
                string strTileValue = "";
                if (strTempValue.Length > 7)
                {
                    // Because the length must exceed 7, a token at the very start of the text is
                    // not matched; it needs at least one character before it.
                    strTileValue = strTempValue.Substring(itempValueLen - 7, 7);
                }
                if (strTileValue == "VISCOM<")
                {
                    _strTitle = "VISCOM";
                }
                else if (strTileValue == "VISCOM0")
                {
                    _strTitle = "VISCOM0";
                }
                else if (strTileValue == "VISCOM1")
                {
                    _strTitle = "VISCOM1";
                }
                else if (strTileValue == "VISCOM2")
                {
                    _strTitle = "VISCOM2";
                }
                else if (strTileValue == "VISCOM3")
                {
                    _strTitle = "VISCOM3";
                }
                // Only a match sets _strTitle, since each token is 6 or 7 characters. Without a
                // match, nothing below runs.
                if (_strTitle.Length > 5)
                {
                    if (_strTitle == "VISCOM")
                    {
                        _bIsUse = true;
                    }
                    else if (_strTitle == "VISCOM0")
                    {
                        _bIsDisplayAdver = false;
                        _bIsUse = true;
                    }
                    else if (_strTitle == "VISCOM1")
                    {
                        _bIsUse = true;
                        _bIsDisplayAdver = true;
                    }
                    else if (_strTitle == "VISCOM2")
                    {
                        _bIsDisplayAdver = true;
                        _bIsUse = true;
                    }
                    else if (_strTitle == "VISCOM3")
                    {
                        _bIsDisplayAdver = true;
                        _bIsUse = true;
                    }
                    else
                    {
                        _bIsUse = false;
                    }

                    // Tokens ending in '<' and '1' show the browser panels now, '0' hides them,
                    // and '2' and '3' leave them to adver_Closed.
                    if (_bIsDisplayAdver)
                    {
                        if (_strTitle != "VISCOM2" && _strTitle != "VISCOM3")
                        {
                            this.webBrowser1.Visibility = Visibility.Visible;
                            this.webBrowser2.Visibility = Visibility.Visible;
                        }
                    }
                    else
                    {
                        this.webBrowser1.Visibility = Visibility.Collapsed;
                        this.webBrowser2.Visibility = Visibility.Collapsed;
                    }

                    // Tokens ending in '2' and '3' open the ad window; for '3' it is flagged with
                    // _bForeverNotClose. Closing the window shows the panels.
                    if (_strTitle == "VISCOM2")
                    {

                        Adver win = new Adver();
                        win.Show();
                        win.Closed += new EventHandler(adver_Closed);
                    }
                    if (_strTitle == "VISCOM3")
                    {
                        Adver win = new Adver();
                        win.Show();
                        win._bForeverNotClose = true;
                        win.Closed += new EventHandler(adver_Closed);
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Shows both browser panels once the ad window closes.
        /// </summary>
        private void adver_Closed(object sender, EventArgs args)
        {
            this.webBrowser1.Visibility = Visibility.Visible;
            this.webBrowser2.Visibility = Visibility.Visible;
        }

        //判断字符串是否有非数字部分
        private bool IsCheckNumber(char char1)
        {
            // Character codes 48–57 are the ASCII digits '0' to '9'.
            int iChar = Convert.ToInt32(char1);
            if (iChar >= 48 && iChar <= 57)
            {
                return true;
            }
            return false;

        }

        private bool IsCheckLetter(char char1)
        {
            // Codes 97–122 are only the lowercase ASCII letters, which is why CheckFinalName
            // lowercases the name first.
            int iChar = Convert.ToInt32(char1);
            if (iChar >= 97 && iChar <= 122)
            {
                return true;
            }
            return false;
        }

        //检测最终保留的文件名是否符合规则
        private string CheckFinalName(string FinalName)
        {
            // Keeps at most 20 characters, lowercased; then every character that is not an ASCII
            // digit or lowercase letter becomes '-'. "My Photo_2.JPG" becomes "my-photo-2-jpg".
            string strValue = "";
            if (FinalName.Length > 20)
            {
                strValue = FinalName.Substring(0, 20).ToLower();
            }
            else
            {
                strValue = FinalName.ToLower();
            }
            int iLength = strValue.Length;
            string strFinalName = "";
            // Accented letters such as 'é' fall outside 97–122 and also turn into '-'. The length
            // never changes after truncation, so the result is at most 20 characters.
            for (int i = 0; i < iLength; i++)
            {
                char char1 = Convert.ToChar(strValue.Substring(i, 1));
                if (IsCheckNumber(char1))
                {
                    strFinalName = strFinalName + strValue.Substring(i, 1);
                }
                else if (IsCheckLetter(char1))
                {
                    strFinalName = strFinalName + strValue.Substring(i, 1);
                }
                else
                {
                    strFinalName = strFinalName + "-";
                }
            }
            return strFinalName;
        }
    }
}
