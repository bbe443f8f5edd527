/*
 * Uploads a saved JPEG stream to a gallery upload URL and shows the reply. The constructor keeps
 * the stream and the credentials, and builds the file name by appending the seconds value with no
 * separator, so "photo" and 42 give "photo42". The upload button copies the whole stream, encodes
 * it as Base64 and posts that text, with the user name, password and file name in the query
 * string. On completion, the label and text box show either the returned text as the user's URL or
 * the error message.
 */
using System;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Controls;

namespace TransparentFont
{
    public partial class UploadImageWindow : ChildWindow
    {
        Stream _sd;                 //保存好的JPEG
        string _strFileName;
        string _strUserName;
        string _strPassword;

        public UploadImageWindow(int iSeconds, Stream sd, string strFinalFileName, string strUserName, string strPassword)
        {
            InitializeComponent();
            _sd = sd;
            //加上秒数,同名文件不互相覆盖
            _strFileName = strFinalFileName + iSeconds.ToString();
            _strUserName = strUserName;
            _strPassword = strPassword;
            TransparentFont.Resources.Strings strbinding = (Application.Current as App).strbinding;
            this.Title = strbinding.strUpload;
            button1.Content = strbinding.strUpload;
        }

        //上传到画廊,返回照片地址
        private void button1_Click(object sender, RoutedEventArgs e)
        {
            MemoryStream buffer = new MemoryStream();
            // CopyTo starts at the current position, so rewinding makes every click, including a
            // second one, send the whole stream.
            _sd.Position = 0;
            _sd.CopyTo(buffer);
            string strValue = string.Format("?username={0}&password={1}&filename={2}", Uri.EscapeDataString(_strUserName), Uri.EscapeDataString(_strPassword), Uri.EscapeDataString(_strFileName));
            string url = "http://www.watermark-gallery.example/social-galleries/index.php/upload/" + strValue;
            WebClient client = new WebClient();
            client.UploadStringCompleted += new UploadStringCompletedEventHandler(webClient_UploadStringCompleted);
            // The POST body is Base64 text, so every 3 bytes of JPEG become 4 characters.
            client.UploadStringAsync(new Uri(url, UriKind.Absolute), "POST", Convert.ToBase64String(buffer.ToArray()));
        }

        private void webClient_UploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            TransparentFont.Resources.Strings strbinding = (Application.Current as App).strbinding;
            if (e.Error == null)
            {
                label1.Content = strbinding.strUserURL;
                textBox1.Text = e.Result;
            }
            else
            {
                label1.Content = strbinding.strMessage;
                textBox1.Text = e.Error.Message;
            }
        }
    }
}
