/*
 * Non-modal help window that shows help pages in a frame. The user can only hide it, not close it,
 * so one instance can be shown again later. Navigate first checks that the target is reachable: by
 * an HTTP request for web pages, or by a file-exists test for file links. On any failure it falls
 * back to a local offline help page with the same topic id, and if that page fails too, an error
 * message is shown. Only ForceClose really closes the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using System.Windows.Shapes;
using System.Net;
using Util.DataTypeExtension;
using Util.Diagnostics;

namespace WPFUtil.CommonDialogs {
    /// <summary>
    /// Interaction logic for HelpDialog.xaml
    /// </summary>
    public partial class HelpDialog : Window {
        private bool _isOnScreen = false;
        private bool _isLoadedCalled = false;

        private bool isDuringForceClose = false;

        public bool IsOnScreen {
            set { this._isOnScreen = value;  }
            get { return this._isOnScreen; }
        }

        /// <summary>
        /// Read once in the constructor, so it has to be set before the dialog is created.
        /// </summary>
        public static Window IfHelpIsActiveThisShouldBeOwner { get; set; }

        public HelpDialog() {
            InitializeComponent();

            this.Title = "Hjälp om " + Util.Assembly.AssemblyInfo.EntryAssemblyProduct;
            this.ShowActivated = false;
            this.ShowInTaskbar = false;

            this.Icon = Application.Current.MainWindow.Icon;

            this.Owner = HelpDialog.IfHelpIsActiveThisShouldBeOwner;

            this.WindowStyle = System.Windows.WindowStyle.ToolWindow;

            this.PageFrame.Navigated += new System.Windows.Navigation.NavigatedEventHandler(PageFrame_Navigated);
            this.PageFrame.Navigating += new NavigatingCancelEventHandler(PageFrame_Navigating);

            this.IsVisibleChanged += this.HelpDialog_IsVisibleChanged;
        }

        void HelpDialog_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) {
            if ((bool)e.NewValue) {
                this.IsOnScreen = true;
            }
        }

        private void HelpDialog_Loaded(object sender, System.Windows.RoutedEventArgs e) {
            // Positioning happens only on the first load; later loads leave a window the user has
            // moved where it is.
            if (!this._isLoadedCalled) {
                // The help window's right edge is aligned with the main window's, and it is
                // centred vertically on it. With main Left 100, ActualWidth 1000, Top 50,
                // ActualHeight 800 and a 300 by 400 help window, Left is 800 and Top is 250.
                this.Left = Application.Current.MainWindow.Left + Application.Current.MainWindow.ActualWidth - this.Width;
                this.Top = Application.Current.MainWindow.Top + (Application.Current.MainWindow.ActualHeight - this.Height) / 2 ;
                this._isLoadedCalled = true;
            }

            this.IsOnScreen = true;
        }

        public delegate bool UseOnlineHelpDelegate();

        /// <summary>
        /// Must be set before the first Navigate, which calls it directly. When it returns false,
        /// any uri containing "http:" goes straight to offline help.
        /// </summary>
        public static UseOnlineHelpDelegate UseOnlineHelpMethodDelegate { get; set; }

        // implementation

        public void Navigate(string uri) {
            // test if on-line help, test if on-line help works and redirect if not
            if (!HelpDialog.UseOnlineHelpMethodDelegate() && uri.IndexOf("http:") >= 0) {
                this.ShowOfflineHelpWhenError(uri);
                return;
            }

            try {
                try {
                    bool ok = true;
                    using (new WPFUtil.Cursor.WaitCursor()) {
                        if (uri.IndexOf("file://") < 0) {
                            // test if on-line help response is OK
                            HttpWebRequest aRequest = (HttpWebRequest)HttpWebRequest.Create(uri);
                            HttpWebResponse aResponse = null;
                            if (aRequest != null) aResponse = (HttpWebResponse)aRequest.GetResponse();
                            if (aResponse != null && aResponse.StatusCode == HttpStatusCode.OK) {
                                ok = true;
                            } else {
                                ok = false;
                            }
                            if (aResponse != null) aResponse.Close();
                        } else {
                            // test if off-line help file exists
                            string fileName = uri;
                            if (uri.IndexOf("#") >= 0) fileName = fileName.SubstringSafe(0, uri.IndexOf("#"));
                            fileName = fileName.Replace("file://", "");
                            if (!System.IO.File.Exists(fileName)) ok = false;
                        }
                        if (ok) {
                            try {
                                this.PageFrame.Navigate(new Uri(uri));
                            } catch {
                                this.ShowOfflineHelpWhenError(uri);
                            }
                        } else {
                            this.ShowOfflineHelpWhenError(uri);
                        }
                    }
                } catch {
                    this.ShowOfflineHelpWhenError(uri);
                }
            } catch {
                //unknown help uri means that no help can be shown
            }
        }

        void PageFrame_Navigated(object sender, System.Windows.Navigation.NavigationEventArgs e) {
        }

        void PageFrame_Navigating(object sender, NavigatingCancelEventArgs e) {
        }

        private void ShowOfflineHelpWhenError(string originalUri) {
            try {
                // A uri that already points at the fallback page means offline help failed too.
                // This ends the Navigate, fallback, Navigate cycle with an error message instead
                // of another retry.
                if (originalUri.IndexOf("OfflineHelp\\Default_CSH.htm") < 0) {
                    // an error occured, show offline help
                    string id = string.Empty;
                    if (originalUri.IndexOf("#") >= 0) {
                        // The topic id is everything after the first '#', so "...#1234" gives
                        // "1234". With no '#', the id stays empty.
                        id = originalUri.Substring(originalUri.IndexOf("#") + 1);
                    }
                    this.ShowOfflineHelp(id);
                } else {
                    // not even offline help OK, show error message
                    WPFUtil.Message.Message.Error("Hjälpsystemet hittades inte.");
                }
            } catch (Exception e) {
                Util.Diagnostics.Debug.ExceptionAlert(e);
            }
        }

        private void ShowOfflineHelp(string id) {
            // just use a fallback file from the Default_CSH.htm file (including topic ID)
            try {
                // The fallback page is looked for in an OfflineHelp folder beside the entry
                // assembly, and the helper combines its url with the topic id. Any failure here
                // shows nothing.
                string assemblyPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
                assemblyPath = assemblyPath.AppendToResult(@"OfflineHelp\Default_CSH.htm", @"\");
                string url = "file://" + assemblyPath;
                string uri = WPFUtil.WindowSupport.HelpSupport.GetHelpFileUrl(url, id);
                this.Navigate(uri);
            } catch { 
            }
        }

        public void ChangeTopMost(bool mainWindowActive) {
            // This only ever hides the window, and only when the main window is not visible.
            if (!Application.Current.MainWindow.IsVisible) {
                this.Hide();
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
            // Hiding and cancelling keeps the instance alive for reuse; IsOnScreen goes false so
            // callers can tell the window was dismissed.
            if (!this.isDuringForceClose) {
                // just hide and let the owner decide if messageBox is no longer active
                this.IsOnScreen = false;
                this.Hide();
                e.Cancel = true; // cancels the close operation
            }
        }

        internal void ForceClose() {
            // do this to allow the owner to close the dialog
            this.isDuringForceClose = true;

            // Close raises Closing synchronously, so the handler sees the flag and lets the close
            // go through. The flag is reset afterwards.
            this.Close();

            this.isDuringForceClose = false;
        }
    }
}
