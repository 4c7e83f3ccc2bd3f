/*
 * Tree view item that carries optional activity state: an activity id and year, a checked flag
 * that calls back into a delegate the owner supplies, and an active flag. Several read-only
 * properties combine that state with whether the current session uses the server database, giving
 * values that templates can bind for tooltip text, enabled state and visibility. It also registers
 * an IsInEditMode dependency property and exposes PropertyChanged, which is raised only when
 * OnPropertyChanged is called.
 */
#region Using Directives

using System;
using System.Windows;
using System.Windows.Controls;

#endregion

namespace Bureau.UserControls
{
    #region CustomTreeViewItemX

    /// <summary>
    /// TreeViewItem extended with Reko activity state.
    /// </summary>
    public class CustomTreeViewItemX : TreeViewItem, System.ComponentModel.INotifyPropertyChanged
    {
        public static readonly DependencyProperty IsInEditModeProperty;

        public Guid? RekoActivityId { get; set; }
        public short RekoYear { get; set; }
        /// <summary>
        /// True exactly when RekoActivityId has a value. The setter discards whatever is assigned.
        /// </summary>
        public bool IsRekoActivity 
        {
            get
            {
                return RekoActivityId.HasValue;
            }
            set
            {
            }
        }
        public delegate bool HandleRekoCheckedDelegate(CustomTreeViewItemX item);
        /// <summary>
        /// Optional callback that runs on every IsRekoChecked assignment, after the field is
        /// stored, and receives this item. It runs even when the value did not change.
        /// </summary>
        public HandleRekoCheckedDelegate HandleRekoCheckedMethod;
        private bool _isRekoChecked = false;
        public bool IsRekoChecked
        {
            get
            {
                return _isRekoChecked;
            }
            set
            {
                _isRekoChecked = value;
                if (HandleRekoCheckedMethod != null)
                {
                    HandleRekoCheckedMethod(this);
                }
            }
        }

        private bool _isRekoActive = true;

        public bool IsRekoActive
        {
            get
            {
                return _isRekoActive;
            }
            set
            {
                _isRekoActive = value;
            }
        }

        /// <summary>
        /// Returns one of two fixed texts depending on App.CurrentSession.ServerDatabase.
        /// ShowToolTipOnDisabled is true exactly in the non-server case.
        /// </summary>
        public string ToolTipText
        {
            get
            {
                if (App.CurrentSession.ServerDatabase)
                {
                    return "Klarmarkering av Rekomappen sätter motsvarande statuscell på bevakningslistor för Reko/Rex som klar.";
                }
                else
                {
                    return "Kan ej ändras i en utcheckad byrå.";
                }
            }
        }

        public bool ShowToolTipOnDisabled
        {
            get
            {
                return !App.CurrentSession.ServerDatabase;
            }
        }

        public bool IsRekoActiveAndNotCheckedOut
        {
            get
            {
                // Both conditions must hold. For example, IsRekoActive true with ServerDatabase
                // false gives false.
                return IsRekoActive && App.CurrentSession.ServerDatabase;
            }
        }

        /// <summary>
        /// Collapsed while IsRekoActive is true and Visible otherwise. The setter ignores the
        /// value.
        /// </summary>
        public Visibility IsRekoNotActiveTextVisibility
        {
            get
            {
                if (IsRekoActive)
                {
                    return Visibility.Collapsed;
                }

                return Visibility.Visible;
            }
            set
            {
            }
        }

        public bool IsInEditMode
        {
            get { return (bool)GetValue(IsInEditModeProperty); }
            set { SetValue(IsInEditModeProperty, value); }
        }

        static CustomTreeViewItemX()
        {
            // Registers IsInEditMode as an attached property owned by this type, with default
            // false and no change callback. The IsInEditMode wrapper reads and writes it on this
            // instance.
            IsInEditModeProperty = DependencyProperty.RegisterAttached(
            "IsInEditMode", typeof (bool), typeof (CustomTreeViewItemX),
            new FrameworkPropertyMetadata((PropertyChangedCallback)null));
        }


        #region INotifyPropertyChanged
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the given name when anyone has subscribed. No property in
        /// this class calls it, so code that changes state shown through bindings must call it.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
    #endregion CustomTreeViewItemX
}
