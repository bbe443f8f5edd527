/*
 * Checks a user name and password against a gallery login URL, sending both escaped in the query
 * string and reading the reply asynchronously. A reply body of exactly "success" saves the account
 * to Data.txt in isolated storage, sets the App's message text to the success string and clears
 * _bIsNeedResetLogin. An error or any other body sets the failure text and the flag. Either way,
 * MessageBoxChange is raised so a listener can show App._AppMessageContent, and the dialog closes
 * with DialogResult true only on success.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Net;
using System.Windows;
using System.Windows.Controls;

namespace TransparentFont
{
    public partial class Login : ChildWindow
    {
        /// <summary>
        /// Starts true, so a dialog closed before any reply still reads as needing another login.
        /// </summary>
        public bool _bIsNeedResetLogin = true;     //登陆失败时需要重新登陆
        public event EventHandler<EventArgs> MessageBoxChange;

        public Login()
        {
            InitializeComponent();
            TransparentFont.Resources.Strings strbinding = (Application.Current as App).strbinding;
            this.Title = strbinding.strLogin;
            label1.Content = strbinding.strUserName;
            label2.Content = strbinding.strPassword;
            button1.Content = strbinding.strLogin;
        }

        //检查账号,与MainPage.Connect同一地址
        private void button1_Click(object sender, RoutedEventArgs e)
        {
            string strValue = string.Format("?username={0}&password={1}", Uri.EscapeDataString(textBox1.Text), Uri.EscapeDataString(passwordBox1.Password));
            string url = "http://www.watermark-gallery.example/social-galleries/index.php/login2/" + strValue;
            WebClient client = new WebClient();
            client.OpenReadCompleted += new OpenReadCompletedEventHandler(webClient_OpenReadCompleted);
            client.OpenReadAsync(new Uri(url, UriKind.Absolute));
        }

        private void webClient_OpenReadCompleted(object sender, OpenReadCompletedEventArgs e)
        {
            App app = Application.Current as App;
            if (e.Error == null && new StreamReader(e.Result).ReadToEnd() == "success")
            {
                //保存账号,格式与MainPage.hyperlinkButton2_Click读取的一致
                using (IsolatedStorageFile myIsoStore = IsolatedStorageFile.GetUserStoreForApplication())
                using (StreamWriter writer = new StreamWriter(new IsolatedStorageFileStream("Data.txt", FileMode.Create, myIsoStore)))
                {
                    // The file is opened with FileMode.Create, so this replaces any earlier saved
                    // account; only the latest successful login is kept.
                    writer.Write("username=" + textBox1.Text + ";password=" + passwordBox1.Password + ";");
                }
                app._AppMessageContent = app.strbinding.strLoginSuccess;
                _bIsNeedResetLogin = false;
            }
            else
            {
                app._AppMessageContent = app.strbinding.strLoginFailed;
                _bIsNeedResetLogin = true;
            }
            if (MessageBoxChange != null)
            {
                MessageBoxChange(this, EventArgs.Empty);
            }
            this.DialogResult = !_bIsNeedResetLogin;
        }
    }
}
