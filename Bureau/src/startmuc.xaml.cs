/*
 * Hosts the application's start page in a WebView2 control and gives it Refresh and Close
 * commands. The constructor starts an asynchronous WebView2 setup without waiting for it. The page
 * is loaded either at the end of that setup, if the control is already loaded, or by the Loaded
 * handler, which first checks that the WebView2 runtime is installed. Each page load, and Quit,
 * ends the WinINet browser session through InternetSetOption before going on. Command bindings are
 * added to or removed from the control and registered with the main window as command targets.
 */
using Bureau.BureauUtil;
using Bureau.UserControls;
using BureauInterop;
using BureauServer;
using System;
using System.Windows;
using Util.DataTypeExtension;
using Util.Diagnostics;
using WPFUtil.Command;
using WPFUtil.Enums;
using WPFUtil.MucSupport;
using WPFUtil.WindowSupport;

namespace Bureau
{
    /// <summary>
    /// Programblad
    /// </summary>
    public partial class StartMuc : MainUserControl
    {

        #region Communication

        //https://stackoverflow.com/questions/49521491/how-to-remove-session-cookies-of-the-webview-component
        //https://learn.microsoft.com/sv-se/microsoft-edge/webview2/how-to/set-cookies-and-urls-for-popups-and-redirects

        const int INTERNET_OPTION_END_BROWSER_SESSION = 42;

        /// <summary>
        /// This is a P/Invoke into WinINet. It is called here only with a null handle, a null
        /// buffer, zero length and the end-session option.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("wininet.dll", SetLastError = true)]
        private static extern bool InternetSetOption(IntPtr hInternet, int dwOption, IntPtr lpBuffer, int lpdwBufferLength);



        #endregion

        #region Constructors

        /// <summary>
        /// StartMuc
        /// </summary>
        public StartMuc()
        {
            try
            {
                InitializeComponent();

                // When the application is not running, construction stops after
                // InitializeComponent. No WebView2 setup starts and _hotBarItemName is left unset.
                if (App.IsRunning == false)
                    return;


                // This is an async void call that is not awaited, so the constructor continues at
                // once and the setup completes later.
                InitializeAsync();

                _hotBarItemName = "StartPage";
            }
            catch (Exception exc)
            {
                Debug.ExceptionAlert(exc);
                throw exc;
            }
        }



        //https://docs.microsoft.com/en-us/dotnet/api/microsoft.web.webview2.core.corewebview2.settings?view=webview2-1.0.1260.21
        //https://docs.microsoft.com/en-us/microsoft-edge/webview2/reference/dotnet/microsoft_web_webview2_core/corewebview2settings

        /// <summary>
        /// https://docs.microsoft.com/en-us/microsoft-edge/webview2/reference/winrt/microsoft_web_webview2_core/corewebview2environment/
        /// </summary>
        private async void InitializeAsync()
        {
            string appDataFolder = System.IO.Path.GetTempPath();
            string environmentFolder = System.IO.Path.Combine(appDataFolder, "Galbemex Bureau.WebView2");
            // The browser's user data folder is a fixed subfolder of the temp path. The null first
            // argument makes CreateAsync use the installed WebView2 runtime.
            Microsoft.Web.WebView2.Core.CoreWebView2Environment environment =
                await Microsoft.Web.WebView2.Core.CoreWebView2Environment.CreateAsync(null, environmentFolder);
            // CoreWebView2 stays null until this completes, which is why LoadPage checks it before
            // doing anything.
            await webView.EnsureCoreWebView2Async(environment);

            webView.CoreWebView2.Settings.IsScriptEnabled = true;  //Whether JavaScript execution is enabled or disabled for all the WebView2s created from the same CoreWebView2Environment and using the same profile.
            webView.CoreWebView2.Settings.AreDefaultScriptDialogsEnabled = true; //to allow JavaScript dialog to be displayed
            webView.CoreWebView2.Settings.IsStatusBarEnabled = false; //a status bar appears at the bottom of the window when a hyperlink is being previewed or a link is clicked
            webView.CoreWebView2.Settings.IsWebMessageEnabled = true;
            webView.CoreWebView2.Settings.IsZoomControlEnabled = false;
            webView.CoreWebView2.Settings.AreDevToolsEnabled = false; //Whether the user is allowed to open the WebView2 default DevTools window or not. 
            webView.CoreWebView2.Settings.AreDefaultContextMenusEnabled = true;//context menu (right mouse click) return when you click a link.
            // If Loaded already fired, its LoadPage call returned early because CoreWebView2 was
            // still null, so the page is loaded here. Otherwise StartMuc_Loaded will load it.
            if (IsLoaded)
                LoadPage();
        }

        private void LoadPage()
        {
            try
            {
                if (webView.CoreWebView2 == null)
                    return;

                // The session is ended before every navigation, so each load and refresh starts
                // afresh.
                InternetSetOption(IntPtr.Zero, INTERNET_OPTION_END_BROWSER_SESSION, IntPtr.Zero, 0); //Delete all cookies

                string loadingurl = OnlineUtil.GetMyPageLoadingUrl();
                // When a loading URL is configured it is assigned first. The main page URL is then
                // assigned as well, so Source ends on the main page.
                if (loadingurl.IsEmpty() == false)
                {
                    webView.Source = new Uri(loadingurl);
                }

                string startsidaURL = OnlineUtil.GetMyPageUrl();
                webView.Source = new Uri(startsidaURL);
            }
            catch (Exception exc)
            {
                // Failures are reported but not rethrown. A malformed URL makes the Uri
                // constructor throw, leaving Source as it was.
                Debug.ExceptionAlert(exc);
            }
        }

        private void StartMuc_Loaded(object sender, RoutedEventArgs e)
        {
            if (App.IsRunning == false)
                return;


            string version;
            try
            {
                // An empty version string, whether returned or set after the runtime-not-found
                // exception, is treated as a missing runtime, and the page is then not loaded from
                // this handler.
                version = Microsoft.Web.WebView2.Core.CoreWebView2Environment.GetAvailableBrowserVersionString();
            }
            catch (Microsoft.Web.WebView2.Core.WebView2RuntimeNotFoundException)
            {
                version = string.Empty;
            }

            if (version.IsEmpty())
            {
                WPFUtil.Message.Message.Error("WebView2 Runtime saknas på datorn. Installera om Galbemex Byråstöd.");
                return;
            }

            LoadPage();

            FocusSupport.SetFocusToFirstTabStop(this);
        }
        #endregion

        #region Wpf
        /// <summary>
        /// HandleCustomCommandBindings
        /// </summary>
        public override void HandleCustomCommandBindings(bool add)
        {
            // Each call adds or removes both bindings as a pair, then lets the base class handle
            // its own.
            HandleCustomCommandBinding(new CustomCommandBinding(this, CustomCommands.Refresh, HandleRefreshExecuted, HandleRefreshCanExecute), add);
            HandleCustomCommandBinding(new CustomCommandBinding(this, CustomCommands.Close, HandleCloseExecuted, HandleCloseCanExecute), add);

            base.HandleCustomCommandBindings(add);
        }

        /// <summary>
        /// HandleCustomCommandBinding
        /// </summary>
        protected void HandleCustomCommandBinding(CustomCommandBinding commandBinding, bool add)
        {
            // Bindings are matched with Equals. An equal binding already present is removed when
            // add is false and left alone when add is true. Either way the method returns before
            // the main window's command target is touched.
            foreach (System.Windows.Input.CommandBinding item in CommandBindings)
            {
                if (item is CustomCommandBinding)
                {
                    CustomCommandBinding cb = item as CustomCommandBinding;
                    if (cb.Equals(commandBinding))
                    {
                        if (add == false)
                            CommandBindings.Remove(cb);

                        return;
                    }
                }

            }

            // This is reached only when no equal binding exists. The main window target is then
            // set or cleared according to add, even when nothing was removed.
            if (add == true)
                CommandBindings.Add(commandBinding);

            ApplicationMainWindow mw = Application.Current.MainWindow as ApplicationMainWindow;

            mw.SetInputElementCommandTarget(commandBinding.Command, this, add);
        }

        #region Refresh

        /// <summary>
        /// HandleRefreshExecuted
        /// </summary>
        protected virtual void HandleRefreshExecuted(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            // Refreshing goes through LoadPage, so it also ends the browser session again.
            RefreshPage();
            e.Handled = true;
        }

        /// <summary>
        /// Refresh page
        /// </summary>
        public void RefreshPage()
        {
            LoadPage();
        }

        /// <summary>
        /// HandleRefreshCanExecute
        /// </summary>
        protected virtual void HandleRefreshCanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
        #endregion

        #region Close

        /// <summary>
        /// HandleCloseExecuted
        /// </summary>
        private void HandleCloseExecuted(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            Quit();
            e.Handled = true;
        }

        /// <summary>
        /// HandleCloseCanExecute
        /// </summary>
        private void HandleCloseCanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            // Close is always reported as unavailable, so command routing does not call
            // HandleCloseExecuted through this binding.
            e.CanExecute = false;
        }

        #endregion

        #endregion


        #region Quit

        /// <summary>
        /// Quit program
        /// </summary>
        protected void Quit()
        {
            // The browser session is ended before the main window is asked to close.
            InternetSetOption(IntPtr.Zero, INTERNET_OPTION_END_BROWSER_SESSION, IntPtr.Zero, 0); //Delete all cookies

            base.MucOnRaiseExecuteAmwAction(MainWindowAction.CloseMainWindow);
        }
        #endregion
    }
}
