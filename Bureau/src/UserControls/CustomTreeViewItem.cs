/*
 * Tree view item that can carry an ICommand, with an optional parameter and target, and keeps its
 * IsEnabled in step with that command. Assigning Command fires CommandChanged, which moves the
 * CanExecuteChanged subscription from the old command to the new one. Each time the command raises
 * that event, the item asks CanExecute again and writes the answer into IsEnabled. ExecuteCommand
 * runs the command on demand and routes a RoutedCommand through CommandTarget.
 */
#region Using Directives

using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Diagnostics;
using Util.Diagnostics;
using Bureau.KlientDLL;
using WPFUtil;

#endregion

namespace Bureau.UserControls
{
    #region CustomTreeViewItem

    /// <summary>
    /// TreeViewItem with ICommand support.
    /// </summary>
    public class CustomTreeViewItem : TreeViewItem
    {
        public CustomTreeViewItem()
            : base()
        {
            // The Selected handler has an empty body, so selecting an item does not run Command
            // here; the command runs only when ExecuteCommand is called.
            this.Selected += Handle_CustomTreeViewItem_Selected;
        }


        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        /// <summary>
        /// CommandChanged is the change callback, so every assignment, including one made through a
        /// binding, rewires the CanExecuteChanged subscription. The default value is null.
        /// </summary>
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof(ICommand), typeof(CustomTreeViewItem), new PropertyMetadata(null, CommandChanged));

        public IInputElement CommandTarget
        {
            get { return (IInputElement)GetValue(CommandTargetProperty); }
            set { SetValue(CommandTargetProperty, value); }
        }

        public static readonly DependencyProperty CommandTargetProperty =
            DependencyProperty.Register("CommandTarget", typeof(IInputElement), typeof(CustomTreeViewItem), new PropertyMetadata(null));

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        public static readonly DependencyProperty CommandParameterProperty =
            DependencyProperty.Register("CommandParameter", typeof(object), typeof(CustomTreeViewItem), new PropertyMetadata(null));


        #region DependencyProperty CommandProperty

        /// <summary>
        /// This static callback, required by the dependency-property system, passes the old and new
        /// values to the instance whose Command changed.
        /// </summary>
        private static void CommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ci = (CustomTreeViewItem)d;

            ci.HookUpCommand((ICommand)e.OldValue, (ICommand)e.NewValue);
        }

        /// <summary>
        /// Holds the delegate most recently created for the new command. It is assigned even when
        /// the new command is null.
        /// </summary>
        private EventHandler canExecuteChangedHandler;

        /// <summary>
        /// Detaches from the old command before attaching to the new one, so switching commands
        /// leaves one live subscription from this item. A null old value skips the detach, and a
        /// null new value attaches nothing.
        /// </summary>
        private void HookUpCommand(ICommand oldCommand, ICommand newCommand)
        {
            if (oldCommand != null)
            {
                this.RemoveCommand(oldCommand, newCommand);
            }
            this.AddCommand(oldCommand, newCommand);
        }

        private void RemoveCommand(ICommand oldCommand, ICommand newCommand)
        {
            // A new delegate for the same instance and method compares equal to the one added
            // earlier, so -= removes that subscription.
            EventHandler handler = new EventHandler(this.CanExecuteChanged);
            oldCommand.CanExecuteChanged -= handler;
        }

        private void AddCommand(ICommand oldCommand, ICommand newCommand)
        {
            EventHandler handler = new EventHandler(this.CanExecuteChanged);
            canExecuteChangedHandler = handler;
            if (newCommand != null)
            {
                newCommand.CanExecuteChanged += canExecuteChangedHandler;
            }
        }

        /// <summary>
        /// Returns without touching IsEnabled while there is no application or main window. A
        /// RoutedCommand is asked with both the parameter and CommandTarget, and any other command
        /// with the parameter only. A SqlException is rethrown to whoever raised the event. Other
        /// exceptions are reported through ExceptionAlert and swallowed, and IsEnabled keeps its
        /// previous value.
        /// </summary>
        private void CanExecuteChanged(object sender, EventArgs e)
        {
            try
            {
                if (System.Windows.Application.Current == null || System.Windows.Application.Current.MainWindow == null)
                {
                    return;
                }

                if (this.Command != null)
                {
                    RoutedCommand command = this.Command as RoutedCommand;
                    if (command != null)
                    {
                         this.IsEnabled = command.CanExecute(this.CommandParameter, this.CommandTarget);
                    }
                    else
                    {
                        this.IsEnabled = Command.CanExecute(this.CommandParameter);
                    }
                }
            }
            catch (System.Data.SqlClient.SqlException sqle)
            {
                // e.g. SQL Error [15841] [State 1] [Severity 11] and the message text
                // is translated from SQL Server Error 15405
                // (the application role is not activated)
                // when that role is needed for certain things in the rights system...
                throw sqle;
            }
            catch (Exception ex)
            {
                Util.Diagnostics.Debug.ExceptionAlert(ex);            
            }
        }
        #endregion

        private void Handle_CustomTreeViewItem_Selected(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Does nothing when Command is null. CanExecute is not checked, so the command runs even
        /// while IsEnabled is false. For a RoutedCommand, an AbortUserActionException is swallowed;
        /// for any other ICommand, exceptions reach the caller.
        /// </summary>
        public void ExecuteCommand()
        {
            if (this.Command != null)
            {
                RoutedCommand command = this.Command as RoutedCommand;
                if (command != null)
                {
                    try
                    {
                        command.Execute(this.CommandParameter, this.CommandTarget);
                    }
                    catch (AbortUserActionException)
                    {
                        // Ignored.
                    }
                }
                else
                {
                    Command.Execute(this.CommandParameter);
                }
            }
        }
    }
    #endregion CustomTreeViewItem
}
