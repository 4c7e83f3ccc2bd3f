using System;

using System.Windows;
using System.Windows.Controls;
using Util.Assembly;
using Util.CommonDialogSupport;
using Util.DataTypeExtension;
using WPFUtil.Command;
using System.Windows.Threading;
using System.Threading;
using Util.Diagnostics;
using WPFUtil.Message;
using WPFUtil.WindowSupport;
using WPFUtil.Dialog;

namespace WPFUtil.CommonDialogs {
    /// <summary>
    /// Interaction logic for ProgressDialog.xaml
    /// </summary>
    public partial class ProgressDialog : WPFUtil.Dialog.Dialog, IProgressContext {
        private Window _centerReference = null;

        public enum ThreadingType {
            UseBackgroundThread,
            UseUIThread,
            // Other names the callers use: work on its own thread, or on the window's (UI)
            // thread, where the client DLL's transaction API is called too.
            OtherThread = UseBackgroundThread,
            OneThread = UseUIThread,
            LongWindowDispatcher = UseUIThread,
            TransAPI = UseUIThread,
        }

        /// <summary>
        /// Without a threading type, the work runs on the UI thread inside Loaded, which blocks the
        /// dialog's own updates until the work returns.
        /// </summary>
        public ProgressDialog(ProgressWorkerDelegate workDelegate) : this(workDelegate, ThreadingType.UseUIThread) {
        }

        public ProgressDialog(ProgressWorkerDelegate workDelegate, ThreadingType threadingType) : this(workDelegate, threadingType, null, -1) {
        }

        /// <summary>
        /// A progressWidth of -1 keeps the width set in XAML. Exceptions are reported and then
        /// thrown again to the caller.
        /// </summary>
        public ProgressDialog(ProgressWorkerDelegate workDelegate, ThreadingType threadingType, Window centerReference,  int progressWidth) {
            try {
                CenterReference = centerReference;

                this.InitializeComponent();

                if (progressWidth != -1) {
                    this.Progress.Width = progressWidth;
                }

                this.progressCancel.Click += this.Handle_ProgressCancel_Click;
                this.Threading = threadingType;
                this.WorkDelegate = workDelegate;
                this.progressCancel.IsEnabled = true;
            } catch (Exception e) {
                Debug.ExceptionAlert(e);
                throw e;
            }
        }

        public Window CenterReference {
            get { return this._centerReference; }
            set { this._centerReference = value; }
        }

        private ThreadingType Threading { get; set; }
        /// <summary>
        /// Set only by the cancel button; the worker has to poll it, because nothing stops the work
        /// directly.
        /// </summary>
        public bool Canceled { get; private set; }
        private ProgressWorkerDelegate WorkDelegate { get; set; }

        #region public

        // Note: These are examples of Methods in the Context. The Context can
        // expose other kinds of methods and properties if needed.

        public void UpdateProgress(double progress) {
            // Note: Do not assume this code is executing on the UI thread.
            // The Dispatcher object is the main dispatcher for the thread that the 
            // objet was created on.  
            // Execute a piece of code on the UI thread
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new SendOrPostCallback((c) => {
                this.Progress.SetValue(ProgressBar.ValueProperty, progress);
            }), null);
        }

        public void UpdateStatus(string status) {
            // Note: Do not assume this code is executing on the UI thread.
            // The Dispatcher object is the main dispatcher for the thread that the 
            // objet was created on.  
            // Execute a piece of code on the UI thread
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new SendOrPostCallback((c) => {
                this.StatusText.SetValue(TextBlock.TextProperty, status);
            }), null);
        }

        public void Finish() {
            // Note: Do not assume this code is executing on the UI thread.
            // The Dispatcher object is the main dispatcher for the thread that the 
            // objet was created on.  
            // Execute a piece of code on the UI thread
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new SendOrPostCallback((c) => {
                // Finish routes through Cancel_Click on the UI thread. Background priority lets
                // progress updates queued earlier run before the dialog closes.
                this.Cancel_Click(this, new RoutedEventArgs());
            }), null);
        }

        public void MessageError(string errorMessage) {
            Message.Message.Error(errorMessage);
        }

        public void MessageErrorMethod(string errorMessage) {
            Message.Message.Error(errorMessage);
        }

        #endregion

        #region event handlers

        #region Window_Loaded

        /// <summary>
        /// Centres on CenterReference first, otherwise on Owner; with neither, the window keeps its
        /// default placement. It uses ActualWidth and ActualHeight, so it needs the sizes that
        /// exist once the window has loaded.
        /// </summary>
        private void ProgressDialog_Loaded(object sender, RoutedEventArgs e) {
            if (this.CenterReference != null) {
                this.Top = this.CenterReference.Top + this.CenterReference.ActualHeight / 2 - this.ActualHeight / 2;
                this.Left = this.CenterReference.Left + this.CenterReference.ActualWidth / 2 - this.ActualWidth / 2;
            } else if (this.Owner != null) {
                this.Top = this.Owner.Top + this.Owner.ActualHeight / 2 - this.ActualHeight / 2;
                this.Left = this.Owner.Left + this.Owner.ActualWidth / 2 - this.ActualWidth / 2;
            }

            if (this.WorkDelegate != null) {
                if (this.Threading == ThreadingType.UseBackgroundThread) {
                    // The background thread is not a background thread in the thread-pool sense,
                    // so the process waits for it to end; the worker must report through the
                    // context methods, which marshal to the UI thread.
                    Thread t = new Thread(new ThreadStart(this.StartWork));
                    t.Start();
                } else {
                    this.StartWork();
                }
            }
        }

        private void StartWork() {
            this.WorkDelegate(this);
        }

        #endregion

        #region user interface

        private void Handle_ProgressCancel_Click(object sender, RoutedEventArgs e) {
            this.Canceled = true;
            this.progressCancel.IsEnabled = false;
        }

        #endregion

        #endregion
    }
}
