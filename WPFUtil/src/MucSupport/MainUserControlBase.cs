using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WPFUtil.DBFieldSupport;
using WPFUtil.Enums;
using WPFUtil.Events;
using WPFUtil.PLRecalcableSupport;
using WPFUtil.Validation;

namespace WPFUtil.MucSupport
{
	using QuerySaveResult = WPFUtil.QuerySaveResult.QuerySaveResult;

	/// <summary>
	/// Base of the main user controls ("mucs"), the views the main window shows one at a time or a
	/// MucPopUpWindow shows as a dialog. The main window activates and deactivates a muc (IsActive),
	/// binds its commands (HandleCustomCommandBindings) and sends it actions (ExecuteCommand); the
	/// muc asks the main window to act through the MucExecuteAmwAction routed event. The PL methods
	/// are stubs for the derived views.
	/// </summary>
	public class MainUserControlBase : UserControl, IPLRecalcable, IValidateSupport, INotifyPropertyChanged
	{
		public static readonly RoutedEvent MucExecuteAmwActionEvent =
			EventManager.RegisterRoutedEvent("MucExecuteAmwAction", RoutingStrategy.Bubble,
				typeof(ExecuteAmwActionRoutedEventHandler), typeof(MainUserControlBase));

		public static readonly RoutedEvent MucExecuteMucActionEvent =
			EventManager.RegisterRoutedEvent("MucExecuteMucAction", RoutingStrategy.Bubble,
				typeof(ExecuteMucActionRoutedEventHandler), typeof(MainUserControlBase));

		// Helper fields that do the work of DB field binding and recalc handling for views that
		// set them up (SetupDBFieldSupport, SetupStandardEventHandlers).
		protected DBFieldSupportHelper dBFieldSupportHelper = new DBFieldSupportHelper();
		protected PLRecalcableHelper pLRecalcableHelper = new PLRecalcableHelper();

		public MainUserControlBase()
		{
		}

		/// <summary>
		/// Asks the main window to act (close this view, set the status bar, ...).
		/// </summary>
		public event ExecuteAmwActionRoutedEventHandler MucExecuteAmwAction
		{
			add { AddHandler(MucExecuteAmwActionEvent, value); }
			remove { RemoveHandler(MucExecuteAmwActionEvent, value); }
		}

		/// <summary>
		/// Actions a view raises for itself; the views that handle them subscribe ExecuteCommand.
		/// </summary>
		public event ExecuteMucActionRoutedEventHandler MucExecuteMucAction
		{
			add { AddHandler(MucExecuteMucActionEvent, value); }
			remove { RemoveHandler(MucExecuteMucActionEvent, value); }
		}

		protected void MucOnRaiseExecuteAmwAction(MainWindowAction action)
		{
			RaiseEvent(new ExecuteAmwActionRoutedEventArgs(MucExecuteAmwActionEvent, this, action));
		}

		protected void MucOnRaiseExecuteMucAction(MainContentAction action, object data)
		{
			RaiseEvent(new ExecuteMucActionRoutedEventArgs(MucExecuteMucActionEvent, this, action, data));
		}

		/// <summary>
		/// True while the view is the one shown in the main window.
		/// </summary>
		public bool IsActive { get; set; }

		/// <summary>
		/// Name of the hotbar menu item that the main window selects when the view is activated;
		/// null for views without one. Views set it in their constructor.
		/// </summary>
		protected string _hotBarItemName;

		public string HotBarItemName
		{
			get { return _hotBarItemName; }
			set { _hotBarItemName = value; }
		}

		/// <summary>
		/// What to show on the next activation; consumed by the view.
		/// </summary>
		public ActivateMucInfo ActivateMucInfo { get; set; }

		/// <summary>
		/// The pop-up window that shows the view as a dialog; null in the main window.
		/// </summary>
		public MucPopUpWindow ContainerMucPopUpWindow { get; set; }

		/// <summary>
		/// True when the view is shown as a dialog in a MucPopUpWindow.
		/// </summary>
		public bool IsModalDialog
		{
			get { return ContainerMucPopUpWindow != null; }
		}

		/// <summary>
		/// Handles an action sent by the main window or raised by the view. The base does nothing.
		/// </summary>
		public virtual void ExecuteCommand(object sender, ExecuteMucActionRoutedEventArgs e)
		{
		}

		/// <summary>
		/// Adds (or removes) the view's command bindings on activation (deactivation).
		/// </summary>
		public virtual void HandleCustomCommandBindings(bool add)
		{
		}

		/// <summary>
		/// Event setup made once, when the view is created, and undone when it is closed.
		/// </summary>
		public virtual void HandleCustomEventSetup(bool add)
		{
		}

		/// <summary>
		/// Event setup made on each activation and undone on deactivation.
		/// </summary>
		public virtual void HandleCustomEventSetupOnActivation(bool add)
		{
		}

		/// <summary>
		/// Called when the view is closed, after the save question.
		/// </summary>
		public virtual void Closing()
		{
		}

		/// <summary>
		/// Activation hook for controlling focus etc.
		/// </summary>
		public virtual void Activate()
		{
		}

		/// <summary>
		/// The help path of a control in the view; a view may rewrite it.
		/// </summary>
		public virtual string GetHelpPath(string helpPath)
		{
			return helpPath;
		}

		/// <summary>
		/// The help id of a control in the view; a view may replace it.
		/// </summary>
		public virtual int GetHelpId(int helpId)
		{
			return helpId;
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		#region IPLRecalcable

		public virtual bool PLQueryChange(object sender, RoutedEventArgs e)
		{
			return true;
		}

		public virtual void PLChange(object sender, RoutedEventArgs e)
		{
		}

		public virtual void PLRecalc(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// A view without data to save lets the caller go on.
		/// </summary>
		public virtual QuerySaveResult PLQuerySave()
		{
			return new QuerySaveResult(QuerySaveAnswer.OK, false);
		}

		public virtual bool UsesQuerySave()
		{
			return false;
		}

		public virtual void PLValidate(object sender, EventArgs e)
		{
		}

		public virtual bool PLDataModified()
		{
			return false;
		}

		public virtual bool PLDataExist()
		{
			return true;
		}

		public virtual void PLInformNoDataExist()
		{
		}

		public virtual bool PLIsListSuc()
		{
			return false;
		}

		public virtual void PLStartEditing(object sender, RoutedEventArgs e)
		{
		}

		#endregion

		#region IValidateSupport

		public virtual bool HasError()
		{
			return false;
		}

		public virtual string GetErrorTexts(bool addLineNumbers)
		{
			return string.Empty;
		}

		/// <summary>
		/// Shows the errors, if any, and answers whether there were errors.
		/// </summary>
		public virtual bool ShowErrorDlg(string title, string header)
		{
			if (!HasError())
			{
				return false;
			}
			WPFUtil.Message.Message.Error(header + "\n\n" + GetErrorTexts(true), title);
			return true;
		}

		public virtual bool ShowErrorDlg(string header)
		{
			return ShowErrorDlg(WPFUtil.Message.Default.Title, header);
		}

		#endregion
	}
}
