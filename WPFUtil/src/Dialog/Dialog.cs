using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using WPFUtil.DBFieldSupport;
using WPFUtil.Enums;
using WPFUtil.PLRecalcableSupport;
using WPFUtil.QuerySaveResult;
using WPFUtil.Validation;

namespace WPFUtil.Dialog
{
	using DialogResult = WPFUtil.Enums.DialogResult;
	using QuerySaveResult = WPFUtil.QuerySaveResult.QuerySaveResult;

	/// <summary>
	/// Base window of the program's modal dialogs. ShowDialog(owner) shows it over the window of
	/// the control that opens it and answers the DialogResult that CloseDialog set; a dialog closed
	/// any other way (its close button) answers Cancel. The result is kept in _customDialogResult,
	/// which reads Closed until CloseDialog sets it. On Loaded it sets up combo dialogs, DB field
	/// bindings and the PLRecalcable change/recalc handlers, so derived dialogs only override the
	/// PL methods.
	/// </summary>
	public class Dialog : Window, IPLRecalcable, IDBFieldSupport, IValidateSupport, INotifyPropertyChanged
	{
		protected DBFieldSupportHelper dBFieldSupportHelper = new DBFieldSupportHelper();
		protected PLRecalcableHelper pLRecalcableHelper = new PLRecalcableHelper();

		protected DialogResult _customDialogResult = DialogResult.Closed;
		private bool _isLoadedCalled;

		public Dialog()
		{
			ShowInTaskbar = false;
			WindowStartupLocation = WindowStartupLocation.CenterOwner;
			Loaded += Dialog_Loaded;
		}

		/// <summary>
		/// The control the dialog was opened from; GetIPLRecalcableParent starts its search here.
		/// </summary>
		public ContentControl ParentControl { get; set; }

		/// <summary>
		/// A sub-dialog edits data of the form it was opened from: the form is asked before
		/// editing starts, and told when it does.
		/// </summary>
		public bool IsPLRecalcableSubDialog { get; set; }

		private bool _isModified;
		/// <summary>
		/// Set by PLChange when the user changes a field.
		/// </summary>
		public bool IsModified
		{
			get { return _isModified; }
			set
			{
				if (_isModified != value)
				{
					_isModified = value;
					OnPropertyChanged("IsModified");
				}
			}
		}

		/// <summary>
		/// The result set by CloseDialog; Closed until then.
		/// </summary>
		public new DialogResult DialogResult
		{
			get { return _customDialogResult; }
			set { _customDialogResult = value; }
		}

		private void Dialog_Loaded(object sender, RoutedEventArgs e)
		{
			if (_isLoadedCalled)
			{
				return;
			}
			_isLoadedCalled = true;
			SetupDialogSupport();
		}

		/// <summary>
		/// Runs once, when the dialog is first loaded, before the derived dialog's Loaded handlers.
		/// </summary>
		protected virtual void SetupDialogSupport()
		{
			DBFieldComboDialog.SetUpAllComboDialogs(this);
			dBFieldSupportHelper.SetupDBFieldSupport(this);
			pLRecalcableHelper.SetupStandardEventHandlers(this);
		}

		#region Show and close

		/// <summary>
		/// Shows the dialog modally over the window that holds owner (owner may be a window, a
		/// user control or null) and returns the result set by CloseDialog.
		/// </summary>
		public DialogResult ShowDialog(ContentControl owner)
		{
			ParentControl = owner;
			Window ownerWindow = owner as Window ?? (owner != null ? Window.GetWindow(owner) : null);
			if (ownerWindow == null && Application.Current != null && Application.Current.MainWindow != this)
			{
				Window main = Application.Current.MainWindow;
				if (main != null && main.IsLoaded)
				{
					ownerWindow = main;
				}
			}
			if (ownerWindow != null && ownerWindow != this && ownerWindow.IsLoaded)
			{
				Owner = ownerWindow;
			}
			else
			{
				WindowStartupLocation = WindowStartupLocation.CenterScreen;
			}
			_customDialogResult = DialogResult.Closed;
			base.ShowDialog();
			return _customDialogResult == DialogResult.Closed ? DialogResult.Cancel : _customDialogResult;
		}

		/// <summary>
		/// Shows the dialog modally over a window of another program (ownerHandle), for example the
		/// client program that asked for it; the result is left in _customDialogResult.
		/// </summary>
		public void ShowDialog(IntPtr ownerHandle)
		{
			new WindowInteropHelper(this).Owner = ownerHandle;
			WindowStartupLocation = ownerHandle != IntPtr.Zero ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen;
			_customDialogResult = DialogResult.Closed;
			base.ShowDialog();
		}

		/// <summary>
		/// Closes the dialog with the given result.
		/// </summary>
		public void CloseDialog(DialogResult dialogResult)
		{
			_customDialogResult = dialogResult;
			Close();
		}

		/// <summary>
		/// Closes the dialog as Cancel, whatever was changed in it (the data it edits is gone).
		/// </summary>
		public void ForceClose()
		{
			CloseDialog(DialogResult.Cancel);
		}

		/// <summary>
		/// Handler for the dialogs' Cancel buttons.
		/// </summary>
		public void Cancel_Click(object sender, RoutedEventArgs e)
		{
			CloseDialog(DialogResult.Cancel);
		}

		#endregion

		#region PLRecalcable support

		/// <summary>
		/// The nearest IPLRecalcable at or above the control the dialog was opened from, else at
		/// or above child's logical parent; null when there is none.
		/// </summary>
		public IPLRecalcable GetIPLRecalcableParent(FrameworkElement child)
		{
			FrameworkElement current = child == this ? ParentControl : child?.Parent as FrameworkElement;
			while (current != null)
			{
				if (current is IPLRecalcable && current != this)
				{
					return current as IPLRecalcable;
				}
				current = (current.Parent ?? LogicalTreeHelper.GetParent(current)) as FrameworkElement;
			}
			return null;
		}

		public void Handle_DataGridCell_PreviewMouseLeftButtonDown_SCE(object sender, MouseButtonEventArgs e)
		{
			pLRecalcableHelper.Handle_DataGridCell_PreviewMouseLeftButtonDown_SCE(sender, e);
		}

		/// <summary>
		/// A sub-dialog may change data only when the form it was opened from allows it.
		/// </summary>
		public virtual bool PLQueryChange(object sender, RoutedEventArgs e)
		{
			if (IsPLRecalcableSubDialog)
			{
				IPLRecalcable parent = GetIPLRecalcableParent(this);
				if (parent != null)
				{
					return parent.PLQueryChange(sender, e);
				}
			}
			return true;
		}

		public virtual void PLChange(object sender, RoutedEventArgs e)
		{
			IsModified = true;
		}

		public virtual void PLRecalc(object sender, EventArgs e)
		{
		}

		public virtual QuerySaveResult PLQuerySave()
		{
			return new QuerySaveResult(PLDataModified() ? QuerySaveAnswer.Yes : QuerySaveAnswer.No, false);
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
			return IsModified;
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

		/// <summary>
		/// A sub-dialog starts editing in the form it was opened from.
		/// </summary>
		public virtual void PLStartEditing(object sender, RoutedEventArgs e)
		{
			if (IsPLRecalcableSubDialog)
			{
				IPLRecalcable parent = GetIPLRecalcableParent(this);
				if (parent != null)
				{
					parent.PLStartEditing(sender, e);
				}
			}
		}

		#endregion

		#region Help

		/// <summary>
		/// The help path of a control in the dialog; a dialog may rewrite it.
		/// </summary>
		public virtual string GetHelpPath(string helpPath)
		{
			return helpPath;
		}

		/// <summary>
		/// The help id of a control in the dialog; a dialog may replace it.
		/// </summary>
		public virtual int GetHelpId(int helpId)
		{
			return helpId;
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
			return ShowErrorDlg(Title, header);
		}

		#endregion

		#region IDBFieldSupport

		public short? DBFieldTableId { get; set; }

		public object DBFieldDataContext { get; set; }

		private string _dBFieldDataContextSubPath = string.Empty;
		public string DBFieldDataContextSubPath
		{
			get { return _dBFieldDataContextSubPath; }
			set { _dBFieldDataContextSubPath = value; }
		}

		public virtual void DBFieldSetupBindingsCallback(FrameworkElement fwe)
		{
			dBFieldSupportHelper.DBFieldSetupBindingsCallback(fwe);
		}

		#endregion

		#region INotifyPropertyChanged

		public event PropertyChangedEventHandler PropertyChanged;

		public void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		#endregion
	}
}
