/*
 * Sets up a Silverlight application whose constructor wires the startup, exit and
 * unhandled-exception handlers before loading the XAML. At startup the thread's formatting culture
 * is reduced to one of a fixed set of UI cultures, with US English as the fallback, and only then
 * is MainPage made the root visual. Unhandled exceptions raised without a debugger attached are
 * marked handled so the app keeps running. Their message and stack trace are then queued to be
 * thrown as a JavaScript error in the hosting page.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Globalization;
using System.Threading;
using TransparentFont.Resources;

namespace TransparentFont
{
    public partial class App : Application
    {
        public App()
        {
            this.Startup += this.Application_Startup;
            this.Exit += this.Application_Exit;
            this.UnhandledException += this.Application_UnhandledException;

            InitializeComponent();
        }

        public string _AppMessageContent { get; set; }

        public TransparentFont.Resources.Strings strbinding = new TransparentFont.Resources.Strings();

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // The lowercased name drives the matching below; for example "de-AT" becomes "de-at",
            // whose "de" prefix selects de-de.
            string cultureCode = Thread.CurrentThread.CurrentCulture.Name.ToLower();

            // An empty name, as for the invariant culture, skips the whole block and leaves the UI
            // culture unchanged.
            if (cultureCode.Length > 0)
            {
                if (cultureCode.Substring(0, 2) == "de")
                {
                    CultureInfo specificCulture = new CultureInfo("de-de");
                    Thread.CurrentThread.CurrentUICulture = specificCulture;
                }
                else if (cultureCode.Substring(0, 2) == "fr")
                {
                    CultureInfo specificCulture = new CultureInfo("fr-fr");
                    Thread.CurrentThread.CurrentUICulture = specificCulture;
                }
                else if (cultureCode.Substring(0, 2) == "es")
                {
                    CultureInfo specificCulture = new CultureInfo("es-es");
                    Thread.CurrentThread.CurrentUICulture = specificCulture;
                }
                else if (cultureCode.Substring(0, 2) == "pt")
                {
                    CultureInfo specificCulture = new CultureInfo("pt-pt");
                    Thread.CurrentThread.CurrentUICulture = specificCulture;
                }
                else if (cultureCode.Substring(0, 2) == "tr")
                {
                    CultureInfo specificCulture = new CultureInfo("tr-tr");
                    Thread.CurrentThread.CurrentUICulture = specificCulture;
                }
                else if (cultureCode.Substring(0, 2) == "hr")
                {
                    CultureInfo specificCulture = new CultureInfo("hr-hr");
                    Thread.CurrentThread.CurrentUICulture = specificCulture;
                }
                else if (cultureCode.Substring(0, 2) == "ru")
                {
                    CultureInfo specificCulture = new CultureInfo("ru-ru");
                    Thread.CurrentThread.CurrentUICulture = specificCulture;
                }
                else if (cultureCode == "zh-cn")
                {
                    CultureInfo specificCulture = new CultureInfo("zh-cn");
                    Thread.CurrentThread.CurrentUICulture = specificCulture;
                }
                else if ((cultureCode == "zh-tw") || (cultureCode == "zh-hk"))
                {
                    CultureInfo specificCulture = new CultureInfo("zh-tw");
                    Thread.CurrentThread.CurrentUICulture = specificCulture;
                }
                else
                {
                    CultureInfo specificCulture = new CultureInfo("en-us");
                    Thread.CurrentThread.CurrentUICulture = specificCulture;
                }
            }

            // Created only after the UI culture is set, so the page is built under the chosen
            // culture.
            this.RootVisual = new MainPage();
        }

        private void Application_Exit(object sender, EventArgs e)
        {
        }

        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            // With a debugger attached the exception is left unhandled.
            if (!System.Diagnostics.Debugger.IsAttached)
            {
                // NOTE: This will allow the application to continue running after an exception has been thrown
                // but not handled. 
                e.Handled = true;
                // Reporting is deferred through the dispatcher rather than done inside the
                // handler.
                Deployment.Current.Dispatcher.BeginInvoke(delegate { ReportErrorToDOM(e); });
            }
        }

        private void ReportErrorToDOM(ApplicationUnhandledExceptionEventArgs e)
        {
            try
            {
                string errorMsg = e.ExceptionObject.Message + e.ExceptionObject.StackTrace;
                // Backslashes are doubled first so the later \n escapes are not doubled again,
                // double quotes become single quotes so they cannot end the script string, and
                // "\r\n" is replaced before "\r" so a CRLF pair yields one \n, not two.
                errorMsg = errorMsg.Replace(@"\", @"\\").Replace('"', '\'').Replace("\r\n", @"\n").Replace("\r", @"\n").Replace("\n", @"\n");

                // The escaped text sits inside a JavaScript string literal, and any failure while
                // evaluating the script is swallowed by the empty catch.
                System.Windows.Browser.HtmlPage.Window.Eval("throw new Error(\"Unhandled Error in Silverlight Application " + errorMsg + "\");");
            }
            catch (Exception)
            {
            }
        }
    }
}
