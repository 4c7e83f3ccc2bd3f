/*
 * Keeps a most-recently-used list of main views and shows one at a time in the MUCcontent host.
 * Views are created on first request, reused afterwards, and moved to the end of the list whenever
 * they are switched to. Leaving or closing a view first asks it whether it may close, and a cancel
 * keeps it shown. Event and command wiring has two layers: one set for the view's lifetime and one
 * set only while it is active. The hotbar tree selection is kept in step with the shown view.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Bureau.UserControls;
using WPFUtil.Cursor;
using System.Windows.Input;
using System.Collections.Generic;
using Util.Diagnostics;

namespace Bureau
{
    public partial class MucContentControl : UserControl
    {
        /// <summary>
        /// Ordered oldest to newest use, so the last entry is the view to fall back to after the
        /// active one closes.
        /// </summary>
        List<MainUserControl> views;

        public MucContentControl()
        {
            try
            {
                InitializeComponent();

                // When App.IsRunning is false, the constructor returns after InitializeComponent
                // and views stays null.
                if (!App.IsRunning)
                    return;

                views = new List<MainUserControl>();
            }
            catch (Exception e)
            {
                Debug.ExceptionAlert(e);
                throw e;
            }
        }

        private MainUserControl Find(Type mucType)
        {
            // Matches the exact runtime type, so a subclass of mucType does not count as a match.
            foreach (MainUserControl muc in views)
                if (muc.GetType().Equals(mucType))
                    return muc;

            return null;
        }

        public static bool IsMucOpen(Type mucType)
        {
            ApplicationMainWindow amw = (ApplicationMainWindow)Application.Current.MainWindow;
            // Returns false when there is no main window.
            return amw != null && amw.mucContentControl.Find(mucType) != null;
        }

        public void SwitchContent(ApplicationMainWindow amw, Type mucType)
        {
            // Ignores requests made while ActivateMuc is running, such as those raised by its
            // hotbar selection changes.
            if (duringActivateMuc)
                return;

            using (new WaitCursor())
            {
                MainUserControl newMuc = null;

                newMuc = Find(mucType);

                if (newMuc == null)
                {
                    // Needs a public parameterless constructor; a type that is not a
                    // MainUserControl yields null and is not stored.
                    newMuc = Activator.CreateInstance(mucType) as MainUserControl;

                    if (newMuc != null)
                    {
                        views.Add(newMuc);
                        AddMucCreateEventsAndCommandBindings(amw, newMuc);
                    }
                }
                else
                {
                    // Moves the reused view to the end, e.g. switching to A in [A, B, C] gives [B,
                    // C, A].
                    views.Remove(newMuc);
                    views.Add(newMuc);
                }

                SwitchContent(amw, GetActiveMuc(), newMuc);
            }
        }

        void SwitchContent(ApplicationMainWindow amw, MainUserControl oldMuc, MainUserControl newMuc)
        {
            if (oldMuc != null && oldMuc == newMuc)
            {
                // The same view is requested again, so no save query is made and only its
                // activation state and hotbar selection are reasserted.
                ActivateMuc(amw, newMuc);
                return;
            }

            if (oldMuc != null)
            {
                // Asks the outgoing view whether it can be left; a cancel stops the switch before
                // anything changes.
                if (QueryCloseOrHideMuc(oldMuc).IsCanceled)
                {
                    ActivateMuc(amw, oldMuc); // activate once again to reassert state
                    return;
                }

                oldMuc.IsActive = false;
            }

            // newMuc may be null here, so it is reset only when a view was found or created.
            if (newMuc != null)
                newMuc.ActivateMucInfo = null;

            MUCcontent.Content = newMuc;

            if (newMuc != null)
                ActivateMuc(amw, newMuc);

            // With no new view to show, the old view is marked active again, which also stops its
            // bindings from being removed below.
            if (newMuc == null && oldMuc != null)
                ActivateMuc(amw, oldMuc);

            if (newMuc != null)
                AddMucEventsAndCommandBindingsOnActivation(amw, newMuc);

            // Only a view left inactive loses its activation bindings; a reactivated old view
            // keeps them.
            if (oldMuc != null && !oldMuc.IsActive)
                RemoveMucEventsAndCommandBindingsOnDeactivation(amw, oldMuc);

            // Makes WPF re-evaluate CanExecute, because the active command bindings have changed.
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Connects the window and the view in both directions while the view is active;
        /// RemoveMucEventsAndCommandBindingsOnDeactivation must undo exactly these steps.
        /// </summary>
        private static void AddMucEventsAndCommandBindingsOnActivation(ApplicationMainWindow amw, MainUserControl newMuc)
        {
            newMuc.MucExecuteAmwAction += new WPFUtil.Events.ExecuteAmwActionRoutedEventHandler(amw.ActionHandler);
            amw.AmwExecuteMucAction += new WPFUtil.Events.ExecuteMucActionRoutedEventHandler(newMuc.ExecuteCommand);
            newMuc.HandleCustomCommandBindings(true);
            newMuc.HandleCustomEventSetupOnActivation(true);
        }

        private static void RemoveMucEventsAndCommandBindingsOnDeactivation(ApplicationMainWindow amw, MainUserControl muc)
        {
            muc.MucExecuteAmwAction -= amw.ActionHandler;
            amw.AmwExecuteMucAction -= muc.ExecuteCommand;
            muc.HandleCustomCommandBindings(false);
            muc.HandleCustomEventSetupOnActivation(false);
        }

        /// <summary>
        /// Lifetime wiring, made once when the view is created and undone only when it is closed.
        /// </summary>
        private static void AddMucCreateEventsAndCommandBindings(ApplicationMainWindow amw, MainUserControl newMuc)
        {
            newMuc.HandleCustomEventSetup(true);
        }

        private static void RemoveMucCreateEventsAndCommandBindings(ApplicationMainWindow amw, MainUserControl muc)
        {
            muc.HandleCustomEventSetup(false);
        }

        private bool duringActivateMuc = false;

        private void ActivateMuc(ApplicationMainWindow amw, MainUserControl newMuc)
        {
            if (duringActivateMuc)
                return;

            // The flag covers the hotbar selection changes below, so callbacks they trigger return
            // early.
            duringActivateMuc = true;

            if (!newMuc.IsActive)
            {
                newMuc.IsActive = true;
            }

            if (newMuc.HotBarItemName != null)
            {
                // The hotbar item is found by the view's HotBarItemName; if no item has that name,
                // the current selection is left unchanged.
                TreeViewItem newItem = amw.tvHotbarMenu.FindName(newMuc.HotBarItemName) as TreeViewItem;
                TreeViewItem oldItem = amw.tvHotbarMenu.SelectedItem as TreeViewItem;

                if (oldItem != null && newItem != oldItem && oldItem.IsSelected)
                    oldItem.IsSelected = false;

                if (newItem != null && !newItem.IsSelected)
                    newItem.IsSelected = true;
            }

            amw.mucContentControl.Focusable = false;

            duringActivateMuc = false;
        }

        void CloseMuc(ApplicationMainWindow amw, MainUserControl muc)
        {
            int _tmp;

            _tmp = Trace.PerformanceTestStart("CloseMuc()");

            int _tmp2 = Trace.PerformanceTestStart("CloseMuc() GetActiveMuc");
            Trace.PerformanceTestStop(_tmp2);

            _tmp2 = Trace.PerformanceTestStart("CloseMuc() QueryCloseOrHideMuc");

            // Whether the view was shown must be read before it is closed, since that decides
            // whether another view has to take its place.
            bool isActive = muc == GetActiveMuc();
            if (QueryCloseOrHideMuc(muc).IsCanceled)
                return;

            Trace.PerformanceTestStop(_tmp2);


            _tmp2 = Trace.PerformanceTestStart("CloseMuc() Closing");
            // From here the view is treated as closed: it is dropped from the list and loses its
            // lifetime bindings.
            muc.Closing();
            Trace.PerformanceTestStop(_tmp2);

            _tmp2 = Trace.PerformanceTestStart("CloseMuc() Remove");
            views.Remove(muc);
            Trace.PerformanceTestStop(_tmp2);

            _tmp2 = Trace.PerformanceTestStart("CloseMuc() RemoveMucCreateEventsAndCommandBindings");
            RemoveMucCreateEventsAndCommandBindings(amw, muc);
            Trace.PerformanceTestStop(_tmp2);

            if (isActive)
            {
                _tmp2 = Trace.PerformanceTestStart("CloseMuc() RemoveMucEventsAndCommandBindingsOnDeactivation");
                RemoveMucEventsAndCommandBindingsOnDeactivation(amw, muc);
                Trace.PerformanceTestStop(_tmp2);

                if (views.Count > 0)
                {
                    _tmp2 = Trace.PerformanceTestStart("CloseMuc() SwitchContent");
                    // Falls back to the most recently used remaining view, e.g. closing C in [A,
                    // B, C] shows B. Passing null as the old view skips a second save query.
                    SwitchContent(amw, null, views[views.Count - 1]);
                    Trace.PerformanceTestStop(_tmp2);
                }
                else
                {
                    _tmp2 = Trace.PerformanceTestStart("CloseMuc() hotbaren");
                    // No views are left, so the host is emptied, the hotbar selection is cleared
                    // and focus goes to the content control itself.
                    MUCcontent.Content = null;

                    object oldItem = amw.tvHotbarMenu.SelectedItem;
                    if (oldItem is TreeViewItem)
                        ((TreeViewItem)oldItem).IsSelected = false;

                    amw.mucContentControl.Focusable = true;
                    amw.mucContentControl.Focus();
                    Trace.PerformanceTestStop(_tmp2);
                }
            }

            Trace.PerformanceTestStop(_tmp);
        }

        public void CloseMuc(ApplicationMainWindow amw, Type mucType)
        {
            MainUserControl muc = Find(mucType);

            // Asking to close a type that is not open does nothing.
            if (muc == null)
                return;

            CloseMuc(amw, muc);
        }

        public void CloseActive(ApplicationMainWindow amw)
        {
            MainUserControl muc = GetActiveMuc();
            if (muc == null)
                return;
            CloseMuc(amw, muc);
        }

        public MainUserControl GetActiveMuc()
        {
            if (MUCcontent.Content == null) return null;

            // Content that is not a MainUserControl is reported as no active view.
            return MUCcontent.Content as MainUserControl;
        }

        public void CloseAllMucs()
        {
            // Each close can be cancelled by the user; a cancelled close leaves the same view
            // active, so this loop stops when the active view does not change.
            ApplicationMainWindow amw = (ApplicationMainWindow)Application.Current.MainWindow;

            if (amw != null)
            {
                MainUserControl activeMuc;
                // Closing the active view normally brings the next most recent view forward, so
                // the loop works through the list from newest to oldest.
                while ((activeMuc = GetActiveMuc()) != null)
                {
                    CloseActive(amw);
                    if (GetActiveMuc() == activeMuc)
                        break;
                }
            }
        }
        private WPFUtil.QuerySaveResult.QuerySaveResult QueryCloseOrHideMuc(MainUserControl muc)
        {
            // A null view needs no question and counts as OK and not cancelled.
            WPFUtil.QuerySaveResult.QuerySaveResult querySaveResult = new WPFUtil.QuerySaveResult.QuerySaveResult(WPFUtil.Enums.QuerySaveAnswer.OK, false);
            if (muc == null)
            {
                querySaveResult.QuerySaveAnswer = WPFUtil.Enums.QuerySaveAnswer.OK;
                return querySaveResult;
            }

            // The view must implement IPLRecalcable, otherwise this cast throws
            // InvalidCastException. Its answer, including IsCanceled, is returned unchanged.
            querySaveResult = ((WPFUtil.PLRecalcableSupport.IPLRecalcable)muc).PLQuerySave();

            return querySaveResult;
        }
    }
}
