/*
 * Query dialog whose OK button stays disabled until a once-per-second countdown has run out; the
 * countdown starts when the window loads. While the dialog is open, the mouse override cursor is
 * forced to an arrow. The previous override is saved on load and put back by the OK and Cancel
 * handlers, or by the Closed handler when neither button was used.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using WPFUtil.Dialog;
using WPFUtil.Enums;

namespace WPFUtil.CommonDialogs {
    /// <summary>
    /// Interaction logic for CountDownQueryDialog.xaml
    /// </summary>
    public partial class CountDownQueryDialog : WPFUtil.Dialog.Dialog {
        private int CountDownSeconds { get; set; }
        private System.Windows.Input.Cursor OldCursor { get; set; }

        public CountDownQueryDialog(string queryText, string title, int countDownSeconds) {
            InitializeComponent();

            this.countDownQueryText.Text = queryText;
            this.Title = title;
            this.CountDownSeconds = countDownSeconds;

            // The starting count is shown at once, since the first tick only comes one second
            // after load.
            this.countDownSecondsLeft.Text = countDownSeconds.ToString();
        }

        private void CountDownQueryDialog_Loaded(object sender, RoutedEventArgs e) {
            DispatcherTimer timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(1);
            timer.Tick += this.timer_Tick;
            timer.Start();

            try {
                // A failure while swapping the cursor is swallowed, so the countdown still runs.
                this.OldCursor = Mouse.OverrideCursor;
                Mouse.OverrideCursor = Cursors.Arrow;
            } catch { }
        }

        private void timer_Tick(object sender, EventArgs e) {
            // The count is checked before it is lowered. With 3 seconds, the ticks show 2, 1 and
            // 0, and the fourth tick enables OK and stops the timer. A start of 0 or less enables
            // OK on the first tick.
            if (this.CountDownSeconds <= 0) {
                this.countDownQueryOK.IsEnabled = true;
                ((DispatcherTimer)sender).Stop();
            } else {
                this.CountDownSeconds--;
            }
            this.countDownSecondsLeft.Text = this.CountDownSeconds.ToString();
        }

        /// <summary>
        /// Closing by the window frame or Alt+F4 passes neither button, so the saved cursor is put
        /// back here; the buttons set a result and restore it themselves.
        /// </summary>
        private void CountDownQueryDialog_Closed(object sender, EventArgs e) {
            if (this.DialogResult == WPFUtil.Enums.DialogResult.Closed)
                Mouse.OverrideCursor = this.OldCursor;
        }

        private void countDownQueryCancel_Click(object sender, RoutedEventArgs e) {
            Mouse.OverrideCursor = this.OldCursor;
            this.OldCursor = null;
            this.CloseDialog(WPFUtil.Enums.DialogResult.Cancel);
        }

        private void countDownQueryOK_Click(object sender, RoutedEventArgs e) {
            Mouse.OverrideCursor = this.OldCursor;
            this.OldCursor = null;
            this.CloseDialog(WPFUtil.Enums.DialogResult.OK);
        }
    }
}
