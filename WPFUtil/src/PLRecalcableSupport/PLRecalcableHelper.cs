/*
 * Attaches a fixed set of keyboard, mouse, focus, command and DataGrid handlers to the supported
 * controls in a content control's logical tree, and routes user edits through a query-change,
 * change and recalc sequence on that control's IPLRecalcable interface. SetupStandardEventHandlers
 * must run first: it stores the content control and walks its tree, choosing handlers by control
 * type. Before an edit, handlers record the control's current value (text, password, checked state
 * or grid cell) in shared fields and ask PLQueryChangeInternal for permission, cancelling the
 * input when refused. Afterwards, comparing against that record decides whether PLChangeInternal
 * and PLRecalcInternal run. Typed keys are filtered per data type by turning them into characters
 * through Win32 ToUnicode, and static helpers cover DataGrid sorting and visual tree searches.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using Util.Diagnostics;
using Util.DataTypeExtension;
using WPFUtil.Message;
using WPFUtil.VirtualKeyboard;
using WPFUtil.DataGrid;
using WPFUtil.Cursor;
using WPFUtil.DBFieldSupport;
using WPFUtil.WindowSupport;
using DataTypeEnum = WPFUtil.DBFieldSupport.DataTypeEnum;

namespace WPFUtil.PLRecalcableSupport
{
	using DataGrid = System.Windows.Controls.DataGrid;
	using Message = WPFUtil.Message.Message;
	using VirtualKeyboard = WPFUtil.VirtualKeyboard.VirtualKeyboard;

	/// <summary>
	/// One instance serves one content control. The value records further down are shared by every
	/// control it wires, so at any moment they hold the value of whichever control last got focus,
	/// a key down, a mouse press or a cell edit.
	/// </summary>
	public class PLRecalcableHelper
	{
		/// <summary>
		/// Static, so it is shared by all instances. When setup tracing is on, it grows by one '#'
		/// per recursion level and shrinks again on the way out, so its length equals the current
		/// depth.
		/// </summary>
		private static string _setupLevel = string.Empty;
		/// <summary>
		/// Both trace flags start false and are never set in this class, so the trace branches stay
		/// off unless they are changed here.
		/// </summary>
		private static bool _doTraceSetup = false;
		private static bool _doTraceEvent = false;

		/// <summary>
		/// Assigned once by SetupStandardEventHandlers. HandlePreviewLostKeyboardFocusEvent reads
		/// it to ask UsesQuerySave.
		/// </summary>
		private ContentControl _contentControl;
		/// <summary>
		/// The same object as the content control, typed as the interface. It stays null until
		/// setup, and every PL*Internal method returns early while it is null.
		/// </summary>
		private IPLRecalcable _plRecalcable;
		/// <summary>
		/// Gates the TraceKeyEvent calls in the key handlers. It stays false unless assigned.
		/// </summary>
		private bool TraceKeyEvents;
		/// <summary>
		/// Makes SetupStandardEventHandlers run only once per instance.
		/// </summary>
		private bool _isSetupStandardEventHandlersCalled;
		/// <summary>
		/// Cleared just before each PLQueryChangeInternal call in the key-down and mouse handlers,
		/// and set by Handle_LostKeyboardFocusEvent. If it is true after the query returns,
		/// keyboard focus left the control during the query, and the handlers then apply the check
		/// toggle themselves.
		/// </summary>
		private bool pLQueryChangeLostFocus;
		/// <summary>
		/// While true, the mouse up/down handler returns at once without recording or querying
		/// anything.
		/// </summary>
		private bool bStopMouseUp;

		public PLRecalcableHelper()
		{
			_isSetupStandardEventHandlersCalled = false;
		}

		#region Trace util

		/// <summary>
		/// Conditional("DEBUG") removes every call to this method from non-DEBUG builds. The body
		/// only tests the flag.
		/// </summary>
		[Conditional("DEBUG")]
		public void TraceKeyEvent(string eventFn, KeyEventArgs e)
		{
			if (!TraceKeyEvents)
			{
				return;
			}
		}

		/// <summary>
		/// Also removed from non-DEBUG builds. When tracing is on, it appends the sender's text to
		/// its local copy of str.
		/// </summary>
		[Conditional("DEBUG")]
		public void TraceEvent(string str, object sender)
		{
			if (!_doTraceEvent)
			{
				return;
			}
			if (sender != null)
			{
				str = str + " sender=" + sender.ToString();
			}
		}

		#endregion Trace util

		#region Event setup

		/// <summary>
		/// Wires an element that is added after setup with the same handlers. The scope starts as
		/// null, so only Scope_ names inside fwe itself set a scope. Calling it twice on the same
		/// element subscribes each handler twice, because += does not check for duplicates.
		/// </summary>
		public void AppendStandardEventhandlers(FrameworkElement fwe)
		{
			SetupStandardEventHandlersHelper(fwe, true, null);
		}

		// This is very similar to PLRecalcableSupportUtilities.SetupStandardEventHandlers but
		// is used when appending fwe to already setup plrecalcable.
		private void SetupStandardEventHandlersHelper(FrameworkElement fwe, bool addEvent, string currentScope)
		{
			// A null element is ignored. datePicker_PreviewGotKeyboardFocusFirstTime depends on
			// this when a DatePicker has no TextBox in its template.
			if (fwe == null)
			{
				return;
			}
			if (_doTraceSetup)
			{
				_setupLevel = _setupLevel + "#";
			}
			// Only the first matching branch runs, so branch order decides the setup when an
			// element passes more than one test. PasswordBox goes through the text box setup as a
			// plain Control. Elements of other types get no handlers of their own, but their
			// children are still visited.
			if (fwe is TextBox || fwe is PasswordBox)
			{
				SetupTextBoxStandardEventHandlers(fwe, addEvent);
			}
			else if (fwe is CheckBox)
			{
				SetupCheckBoxStandardEventHandlers(fwe, addEvent);
			}
			else if (fwe is RadioButton)
			{
				SetupRadioButtonStandardEventHandlers(fwe, addEvent);
			}
			else if (fwe is DBFieldComboDialog && DBFieldComboDialog.IsUsedAsComboDialog(fwe))
			{
				SetupDBFieldComboDialogStandardEventHandlers(fwe, addEvent);
			}
			else if (fwe is ComboBox)
			{
				SetupComboBoxStandardEventHandlers(fwe, addEvent);
			}
			else if (fwe is DataGrid)
			{
				SetupDataGridStandardEventHandlers(fwe, addEvent);
			}
			else if (fwe is DatePicker)
			{
				SetupDatePickerStandardEventHandlers(fwe, addEvent, currentScope);
			}
			else if (fwe is Expander)
			{
				SetupExpanderStandardEventHandlers(fwe, addEvent);
			}
			else if (fwe is TabItem)
			{
				SetupTabItemStandardEventHandlers(fwe, addEvent);
			}
			// An element named "Selection" or starting with "Scope_" becomes the scope for its
			// descendants. For example, a panel named Scope_Header passes "Scope_Header" down to
			// everything below it. The check runs after the type dispatch, so a DatePicker
			// carrying such a name does not pass its own name to its Loaded setup.
			if (fwe.Name.StartsWith("Scope_") || fwe.Name.Equals("Selection"))
			{
				currentScope = fwe.Name;
			}
			// An IScopeSupport element whose scope is already set keeps it. Because recursion
			// passes down the latest name found, the innermost named ancestor wins.
			if (currentScope != null)
			{
				if (fwe is WPFUtil.DBFieldSupport.IScopeSupport)
				{
					if ((fwe as WPFUtil.DBFieldSupport.IScopeSupport).GetScope() == null)
					{
						(fwe as WPFUtil.DBFieldSupport.IScopeSupport).SetScope(currentScope);
					}
				}
			}
			// The walk follows the logical tree. Children that implement IPLRecalcable, and
			// everything beneath them, are skipped, and so are children that are not
			// FrameworkElements.
			foreach (object obj in LogicalTreeHelper.GetChildren(fwe))
			{
				if (obj is FrameworkElement && !(obj is IPLRecalcable))
				{
					SetupStandardEventHandlersHelper(obj as FrameworkElement, addEvent, currentScope);
				}
			}
			// Removes the '#' added on entry, which restores the depth after this subtree is done.
			if (_doTraceSetup)
			{
				_setupLevel = _setupLevel.Substring(0, _setupLevel.Length - 1);
			}
		}

		/// <summary>
		/// With addEvent true every handler is subscribed; with false the same set is removed, so
		/// any change to one branch must also be made to the other.
		/// </summary>
		private void SetupTextBoxStandardEventHandlers(FrameworkElement fwe, bool addEvent)
		{
			Control tbb = fwe as Control;
			if (addEvent)
			{
				tbb.PreviewKeyDown += Handle_PreviewEnterKeyDownEvent;
			}
			else
			{
				tbb.PreviewKeyDown -= Handle_PreviewEnterKeyDownEvent;
			}
			if (addEvent)
			{
				// Handle_PreviewEnterKeyDownEvent is subscribed first and so runs first. When it
				// moves focus on Enter and marks the event handled, WPF skips this second handler
				// on the same element, so Enter never reaches the modification check.
				tbb.PreviewKeyDown += Handle_PreviewKeyDownEvent;
			}
			else
			{
				tbb.PreviewKeyDown -= Handle_PreviewKeyDownEvent;
			}
			if (addEvent)
			{
				tbb.PreviewKeyUp += Handle_PreviewKeyUpEvent;
			}
			else
			{
				tbb.PreviewKeyUp -= Handle_PreviewKeyUpEvent;
			}
			if (addEvent)
			{
				tbb.PreviewLostKeyboardFocus += HandlePreviewLostKeyboardFocusEvent;
			}
			else
			{
				tbb.PreviewLostKeyboardFocus -= HandlePreviewLostKeyboardFocusEvent;
			}
			if (addEvent)
			{
				tbb.LostKeyboardFocus += Handle_LostKeyboardFocusEvent;
			}
			else
			{
				tbb.LostKeyboardFocus -= Handle_LostKeyboardFocusEvent;
			}
			if (addEvent)
			{
				// handledEventsToo is true, so the handler sees commands that the TextBox has
				// already marked handled. RemoveHandler works with a new delegate because
				// delegates compare equal by target and method.
				tbb.AddHandler(CommandManager.PreviewExecutedEvent, new ExecutedRoutedEventHandler(Handle_PreviewExecutedEvent), true);
			}
			else
			{
				tbb.RemoveHandler(CommandManager.PreviewExecutedEvent, new ExecutedRoutedEventHandler(Handle_PreviewExecutedEvent));
			}
			if (addEvent)
			{
				tbb.KeyDown += Handle_KeyDownEvent;
			}
			else
			{
				tbb.KeyDown -= Handle_KeyDownEvent;
			}
			if (addEvent)
			{
				tbb.KeyUp += Handle_KeyUpEvent;
			}
			else
			{
				tbb.KeyUp -= Handle_KeyUpEvent;
			}
			if (addEvent)
			{
				// Handle_ExecutedEvent acts only when e.Handled is true, meaning the TextBox
				// carried out the command. handledEventsToo is what lets it receive those events
				// at all.
				tbb.AddHandler(CommandManager.ExecutedEvent, new ExecutedRoutedEventHandler(Handle_ExecutedEvent), true);
			}
			else
			{
				tbb.RemoveHandler(CommandManager.ExecutedEvent, new ExecutedRoutedEventHandler(Handle_ExecutedEvent));
			}
			if (addEvent)
			{
				tbb.GotFocus += Handle_GotFocusEvent;
			}
			else
			{
				tbb.GotFocus -= Handle_GotFocusEvent;
			}
			if (addEvent)
			{
				tbb.LostFocus += Handle_LostFocusEvent;
			}
			else
			{
				tbb.LostFocus -= Handle_LostFocusEvent;
			}
		}

		private void SetupCheckBoxStandardEventHandlers(FrameworkElement fwe, bool addEvent)
		{
			// A CheckBox gets no GotFocus handler. Its value is recorded by the key-down and mouse
			// handlers before Click compares against it.
			CheckBox cb = fwe as CheckBox;
			if (addEvent)
			{
				cb.PreviewKeyDown += Handle_PreviewEnterKeyDownEvent;
			}
			else
			{
				cb.PreviewKeyDown -= Handle_PreviewEnterKeyDownEvent;
			}
			if (addEvent)
			{
				cb.PreviewKeyDown += Handle_PreviewKeyDownEvent;
			}
			else
			{
				cb.PreviewKeyDown -= Handle_PreviewKeyDownEvent;
			}
			if (addEvent)
			{
				// Preview mouse up arrives before the Click raised on release, so _buttonValue
				// holds the state from before the toggle.
				cb.PreviewMouseLeftButtonUp += Handle_PreviewMouseLeftButtonUpEvent;
			}
			else
			{
				cb.PreviewMouseLeftButtonUp -= Handle_PreviewMouseLeftButtonUpEvent;
			}
			if (addEvent)
			{
				cb.LostKeyboardFocus += Handle_LostKeyboardFocusEvent;
			}
			else
			{
				cb.LostKeyboardFocus -= Handle_LostKeyboardFocusEvent;
			}
			if (addEvent)
			{
				cb.Click += Handle_ClickEvent;
			}
			else
			{
				cb.Click -= Handle_ClickEvent;
			}
		}

		private void SetupRadioButtonStandardEventHandlers(FrameworkElement fwe, bool addEvent)
		{
			// Same handler set as for a CheckBox.
			RadioButton rb = fwe as RadioButton;
			if (addEvent)
			{
				rb.PreviewKeyDown += Handle_PreviewEnterKeyDownEvent;
			}
			else
			{
				rb.PreviewKeyDown -= Handle_PreviewEnterKeyDownEvent;
			}
			if (addEvent)
			{
				rb.PreviewKeyDown += Handle_PreviewKeyDownEvent;
			}
			else
			{
				rb.PreviewKeyDown -= Handle_PreviewKeyDownEvent;
			}
			if (addEvent)
			{
				rb.PreviewMouseLeftButtonUp += Handle_PreviewMouseLeftButtonUpEvent;
			}
			else
			{
				rb.PreviewMouseLeftButtonUp -= Handle_PreviewMouseLeftButtonUpEvent;
			}
			if (addEvent)
			{
				rb.LostKeyboardFocus += Handle_LostKeyboardFocusEvent;
			}
			else
			{
				rb.LostKeyboardFocus -= Handle_LostKeyboardFocusEvent;
			}
			if (addEvent)
			{
				rb.Click += Handle_ClickEvent;
			}
			else
			{
				rb.Click -= Handle_ClickEvent;
			}
		}

		private void SetupDBFieldComboDialogStandardEventHandlers(FrameworkElement fwe, bool addEvent)
		{
			DBFieldComboDialog dialog = fwe as DBFieldComboDialog;
			// Hands this helper to the dialog. The dialog itself gets only the key-down pair; its
			// inner TextBox gets the text handlers, except PreviewKeyUp and the lost-focus pair.
			// If the dialog has no such TextBox, only the key-down pair is wired.
			dialog.SetupPLRecalcableHelper(this);
			if (addEvent)
			{
				dialog.PreviewKeyDown += Handle_PreviewEnterKeyDownEvent;
			}
			else
			{
				dialog.PreviewKeyDown -= Handle_PreviewEnterKeyDownEvent;
			}
			if (addEvent)
			{
				dialog.PreviewKeyDown += Handle_PreviewKeyDownEvent;
			}
			else
			{
				dialog.PreviewKeyDown -= Handle_PreviewKeyDownEvent;
			}
			TextBox tb = dialog.GetComboDialogTextBox();
			if (tb != null)
			{
				if (addEvent)
				{
					tb.AddHandler(CommandManager.PreviewExecutedEvent, new ExecutedRoutedEventHandler(Handle_PreviewExecutedEvent), true);
				}
				else
				{
					tb.RemoveHandler(CommandManager.PreviewExecutedEvent, new ExecutedRoutedEventHandler(Handle_PreviewExecutedEvent));
				}
				if (addEvent)
				{
					tb.KeyDown += Handle_KeyDownEvent;
				}
				else
				{
					tb.KeyDown -= Handle_KeyDownEvent;
				}
				if (addEvent)
				{
					tb.KeyUp += Handle_KeyUpEvent;
				}
				else
				{
					tb.KeyUp -= Handle_KeyUpEvent;
				}
				if (addEvent)
				{
					tb.AddHandler(CommandManager.ExecutedEvent, new ExecutedRoutedEventHandler(Handle_ExecutedEvent), true);
				}
				else
				{
					tb.RemoveHandler(CommandManager.ExecutedEvent, new ExecutedRoutedEventHandler(Handle_ExecutedEvent));
				}
				if (addEvent)
				{
					tb.GotFocus += Handle_GotFocusEvent;
				}
				else
				{
					tb.GotFocus -= Handle_GotFocusEvent;
				}
				if (addEvent)
				{
					tb.LostFocus += Handle_LostFocusEvent;
				}
				else
				{
					tb.LostFocus -= Handle_LostFocusEvent;
				}
			}
		}

		private void SetupComboBoxStandardEventHandlers(FrameworkElement fwe, bool addEvent)
		{
			// Mouse down rather than mouse up is used here, so the text is recorded and the query
			// asked before the dropdown can change the selection.
			ComboBox cb = fwe as ComboBox;
			if (addEvent)
			{
				cb.PreviewKeyDown += Handle_PreviewEnterKeyDownEvent;
			}
			else
			{
				cb.PreviewKeyDown -= Handle_PreviewEnterKeyDownEvent;
			}
			if (addEvent)
			{
				cb.PreviewKeyDown += Handle_PreviewKeyDownEvent;
			}
			else
			{
				cb.PreviewKeyDown -= Handle_PreviewKeyDownEvent;
			}
			if (addEvent)
			{
				cb.PreviewMouseLeftButtonDown += Handle_PreviewMouseLeftButtonDownEvent;
			}
			else
			{
				cb.PreviewMouseLeftButtonDown -= Handle_PreviewMouseLeftButtonDownEvent;
			}
			if (addEvent)
			{
				cb.PreviewMouseMove += Handle_PreviewMouseMoveEvent;
			}
			else
			{
				cb.PreviewMouseMove -= Handle_PreviewMouseMoveEvent;
			}
			if (addEvent)
			{
				cb.PreviewMouseWheel += Handle_PreviewMouseWheelEvent;
			}
			else
			{
				cb.PreviewMouseWheel -= Handle_PreviewMouseWheelEvent;
			}
			if (addEvent)
			{
				cb.LostKeyboardFocus += Handle_LostKeyboardFocusEvent;
			}
			else
			{
				cb.LostKeyboardFocus -= Handle_LostKeyboardFocusEvent;
			}
			// IsEditable is read at the moment of each call, both when adding and when removing,
			// so the KeyUp subscription follows its value at those two moments only.
			if (cb.IsEditable)
			{
				if (addEvent)
				{
					cb.KeyUp += Handle_KeyUpEvent;
				}
				else
				{
					cb.KeyUp -= Handle_KeyUpEvent;
				}
			}
			if (addEvent)
			{
				cb.SelectionChanged += Handle_SelectionChangedEvent;
			}
			else
			{
				cb.SelectionChanged -= Handle_SelectionChangedEvent;
			}
			if (addEvent)
			{
				cb.GotFocus += Handle_GotFocusEvent;
			}
			else
			{
				cb.GotFocus -= Handle_GotFocusEvent;
			}
			if (addEvent)
			{
				cb.LostFocus += Handle_LostFocusEvent;
			}
			else
			{
				cb.LostFocus -= Handle_LostFocusEvent;
			}
		}

		private void SetupDataGridStandardEventHandlers(FrameworkElement fwe, bool addEvent)
		{
			// A grid gets no GotFocus or KeyDown handler. Edits are tracked through
			// _gridEditingElement, which PreparingCellForEdit sets and CellEditEnding clears.
			DataGrid dg = fwe as DataGrid;
			if (addEvent)
			{
				dg.PreviewKeyDown += Handle_PreviewEnterKeyDownEvent;
			}
			else
			{
				dg.PreviewKeyDown -= Handle_PreviewEnterKeyDownEvent;
			}
			if (addEvent)
			{
				dg.PreviewKeyDown += Handle_PreviewKeyDownEvent;
			}
			else
			{
				dg.PreviewKeyDown -= Handle_PreviewKeyDownEvent;
			}
			if (addEvent)
			{
				dg.PreviewMouseWheel += Handle_PreviewMouseWheelEvent;
			}
			else
			{
				dg.PreviewMouseWheel -= Handle_PreviewMouseWheelEvent;
			}
			if (addEvent)
			{
				dg.AddHandler(CommandManager.PreviewExecutedEvent, new ExecutedRoutedEventHandler(Handle_PreviewExecutedEvent), true);
			}
			else
			{
				dg.RemoveHandler(CommandManager.PreviewExecutedEvent, new ExecutedRoutedEventHandler(Handle_PreviewExecutedEvent));
			}
			if (addEvent)
			{
				dg.KeyUp += Handle_KeyUpEvent;
			}
			else
			{
				dg.KeyUp -= Handle_KeyUpEvent;
			}
			if (addEvent)
			{
				dg.AddHandler(CommandManager.ExecutedEvent, new ExecutedRoutedEventHandler(Handle_ExecutedEvent), true);
			}
			else
			{
				dg.RemoveHandler(CommandManager.ExecutedEvent, new ExecutedRoutedEventHandler(Handle_ExecutedEvent));
			}
			if (addEvent)
			{
				dg.PreparingCellForEdit += Handle_PreparingCellForEditEvent;
			}
			else
			{
				dg.PreparingCellForEdit -= Handle_PreparingCellForEditEvent;
			}
			if (addEvent)
			{
				dg.BeginningEdit += Handle_BeginningEditEvent;
			}
			else
			{
				dg.BeginningEdit -= Handle_BeginningEditEvent;
			}
			if (addEvent)
			{
				dg.CellEditEnding += Handle_CellEditEndingEvent;
			}
			else
			{
				dg.CellEditEnding -= Handle_CellEditEndingEvent;
			}
			if (addEvent)
			{
				dg.MouseUp += Handle_MouseUpEvent;
			}
			else
			{
				dg.MouseUp -= Handle_MouseUpEvent;
			}
			if (addEvent)
			{
				// Mouse down goes to a handler that queries only when the pointer is over a
				// CheckBox, while mouse up goes to the general handler that checks the current
				// column.
				dg.PreviewMouseLeftButtonDown += Handle_CheckBox_PreviewMouseLeftButtonDownEvent;
			}
			else
			{
				dg.PreviewMouseLeftButtonDown -= Handle_CheckBox_PreviewMouseLeftButtonDownEvent;
			}
			if (addEvent)
			{
				dg.PreviewMouseLeftButtonUp += Handle_PreviewMouseLeftButtonUpEvent;
			}
			else
			{
				dg.PreviewMouseLeftButtonUp -= Handle_PreviewMouseLeftButtonUpEvent;
			}
			if (addEvent)
			{
				dg.Sorting += Handle_DataGridSortingEvent;
			}
			else
			{
				dg.Sorting -= Handle_DataGridSortingEvent;
			}
		}

		/// <summary>
		/// Holds the scope captured at setup for each DatePicker until its Loaded event.
		/// </summary>
		private Dictionary<FrameworkElement, string> scopeDictionary = new Dictionary<FrameworkElement, string>();
		/// <summary>
		/// Real wiring waits for Loaded, because the TextBox searched for in the DatePicker's
		/// visual tree may not exist before then. addEvent is not consulted: Loaded is always
		/// subscribed. Dictionary.Add throws if the same DatePicker is set up twice with a scope.
		/// </summary>
		private void SetupDatePickerStandardEventHandlers(FrameworkElement fwe, bool addEvent, string currentScope)
		{
			fwe.Loaded += datePicker_Loaded;
			if (currentScope != null)
			{
				scopeDictionary.Add(fwe, currentScope);
			}
		}

		void datePicker_Loaded(object sender, RoutedEventArgs e)
		{
			DatePicker dp = sender as DatePicker;
			if (dp != null)
			{
				// Unsubscribes at once, so a later reload does not wire the handlers a second
				// time. With no stored scope, an empty one is used.
				dp.Loaded -= datePicker_Loaded;
				string currentScope;
				if (!scopeDictionary.TryGetValue(dp, out currentScope))
				{
					currentScope = string.Empty;
				}
				SetupDatePickerStandardEventHandlersSub(dp, true, currentScope);
			}
		}

		/// <summary>
		/// The DatePicker itself gets three preview handlers. Its template TextBox then gets the
		/// full text box set through the main helper, scope included.
		/// </summary>
		private void SetupDatePickerStandardEventHandlersSub(FrameworkElement fwe, bool addEvent, string currentScope)
		{
			if (fwe is DatePicker)
			{
				DatePicker dp = fwe as DatePicker;
				if (addEvent)
				{
					dp.PreviewMouseLeftButtonDown += DatePicker_PreviewMouseLeftButtonDown;
				}
				else
				{
					dp.PreviewMouseLeftButtonDown -= DatePicker_PreviewMouseLeftButtonDown;
				}
				if (addEvent)
				{
					dp.SelectedDateChanged += DatePicker_SelectedDateChanged;
				}
				else
				{
					dp.SelectedDateChanged -= DatePicker_SelectedDateChanged;
				}
				if (addEvent)
				{
					dp.PreviewLostKeyboardFocus += DatePicker_PreviewLostKeyboardFocus;
				}
				else
				{
					dp.PreviewLostKeyboardFocus -= DatePicker_PreviewLostKeyboardFocus;
				}
			}
			TextBox tb = FindTextBoxInVisualTree(fwe);
			if (tb != null)
			{
				SetupStandardEventHandlersHelper(tb, addEvent, currentScope);
			}
			else
			{
				// If the template TextBox is not yet built, the search is tried again on first
				// keyboard focus. This happens only when adding, because there is nothing to
				// remove yet.
				if (addEvent)
				{
					fwe.PreviewGotKeyboardFocus += datePicker_PreviewGotKeyboardFocusFirstTime;
				}
			}
		}

		/// <summary>
		/// Unsubscribes after one attempt. If the TextBox is still missing, the helper returns on
		/// the null and no further attempt is made.
		/// </summary>
		void datePicker_PreviewGotKeyboardFocusFirstTime(object sender, KeyboardFocusChangedEventArgs e)
		{
			if (sender is DatePicker)
			{
				TextBox tb = FindTextBoxInVisualTree(sender as DatePicker);
				SetupStandardEventHandlersHelper(tb, true, "");
				(sender as DatePicker).PreviewGotKeyboardFocus -= datePicker_PreviewGotKeyboardFocusFirstTime;
			}
		}

		void DatePicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
		{
			// A new date triggers change and then recalc, and only when PLDataModified returns
			// true.
			if (_plRecalcable.PLDataModified())
			{
				PLChangeInternal(sender, e);
				PLRecalcInternal(sender, e);
			}
		}

		private void DatePicker_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// In the shared handler, the DatePicker branch records the template TextBox's text
			// before asking the query.
			Handle_PreviewMouseLeftButtonDownEvent(sender, e);
		}

		private void DatePicker_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			HandlePreviewLostKeyboardFocusEvent(sender, e);
		}

		private void SetupExpanderStandardEventHandlers(FrameworkElement fwe, bool addEvent)
		{
			// An Expander only gets keyboard expand/collapse and Enter handling.
			Expander exp = fwe as Expander;
			if (addEvent)
			{
				exp.PreviewKeyDown += Handle_ExpanderPreviewKeyDownEvent;
			}
			else
			{
				exp.PreviewKeyDown -= Handle_ExpanderPreviewKeyDownEvent;
			}
		}

		private void SetupTabItemStandardEventHandlers(FrameworkElement fwe, bool addEvent)
		{
			TabItem ti = fwe as TabItem;
			if (addEvent)
			{
				ti.IsKeyboardFocusWithinChanged += Handle_TabItem_IsKeyboardFocusWithinChanged;
			}
			else
			{
				ti.IsKeyboardFocusWithinChanged -= Handle_TabItem_IsKeyboardFocusWithinChanged;
			}
		}

		private void Handle_TabItem_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
		}

		#endregion Event setup

		#region Initialization

		/*********************************************************************
		 * Must be called by extended PLRecalcable...
		 * 
		 * The alternative is to manually setup the standard PLRecalcable functionality,
		 * using this file as an example of how its done!
		 *********************************************************************/
		public void SetupStandardEventHandlers(ContentControl contentControl)
		{
			// Only the first call has any effect, even if a later call passes a different control.
			if (_isSetupStandardEventHandlersCalled)
			{
				return;
			}

			if (!(contentControl is IPLRecalcable))
			{
				throw new Exception("SetupStandardEventHandlers called with non-IPLRecalcable content control");
			}

			_contentControl = contentControl;
			_plRecalcable = contentControl as IPLRecalcable;

			// The flag is set only after the walk finishes. If the walk throws, for example on a
			// duplicate DatePicker key, a later call walks again and adds handlers a second time.
			SetupStandardEventHandlersHelper(contentControl, true, null);

			_isSetupStandardEventHandlersCalled = true;
		}

		#endregion

		#region Event handlers

		/// <summary>
		/// Makes Enter act like Tab. It is skipped for a CalendarDayButton source, for a ComboBox
		/// with its dropdown open, and for a TextBox with AcceptsReturn or a Button, which keep
		/// Enter for themselves. Marking the event handled stops the control from seeing Enter.
		/// </summary>
		private void Handle_PreviewEnterKeyDownEvent(object sender, KeyEventArgs e)
		{
			if (sender is Control)
			{
				Control c = sender as Control;
				bool isTextBoxWithReturn = c is TextBox && (c as TextBox).AcceptsReturn;
				bool isButton = c is Button;
				if (e.Key == Key.Return)
				{
					if (e.OriginalSource is CalendarDayButton)
					{
						return;
					}
					if (!(c is ComboBox) || !(c as ComboBox).IsDropDownOpen)
					{
						if (!isTextBoxWithReturn && !isButton)
						{
							// A combo dialog moves focus with its own method. Any other control
							// uses the general next-tab-stop step.
							if (DBFieldComboDialog.IsUsedAsComboDialog(c))
							{
								(c as DBFieldComboDialog).SetFocusToTabStopAfterComboDialog();
								e.Handled = true;
							}
							else
							{
								// For the grid named customerDataGrid, focus moves on from the
								// focused element inside the grid rather than from the grid
								// itself.
								if (sender is DataGrid && Keyboard.FocusedElement is Control && (sender as DataGrid).Name.Equals("customerDataGrid"))
								{
									c = Keyboard.FocusedElement as Control;
								}
								c.SetFocusToNextTabStop();
								e.Handled = true;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Acts only when the Expander is the source itself, not one of its children.
		/// </summary>
		private void Handle_ExpanderPreviewKeyDownEvent(object sender, KeyEventArgs e)
		{
			if (sender is Expander && e.Source is Expander)
			{
				Expander exp = sender as Expander;
				// Key state is read from Keyboard rather than e.Key, because while Alt is held WPF
				// reports e.Key as Key.System and puts the real key in SystemKey.
				bool isAltModifier = Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt);
				if (isAltModifier && Keyboard.IsKeyDown(Key.Down))
				{
					exp.IsExpanded = true;
				}
				else if (isAltModifier && Keyboard.IsKeyDown(Key.Up))
				{
					exp.IsExpanded = false;
				}
				// Enter without Shift expands the Expander, moves focus to the first tab stop
				// after it and consumes the key.
				if (e.Key == Key.Return && !Keyboard.IsKeyDown(Key.LeftShift) && !Keyboard.IsKeyDown(Key.RightShift))
				{
					exp.IsExpanded = true;
					exp.SetFocusToFirstTabStopAfterObject();
					e.Handled = true;
				}
			}
		}

		/// <summary>
		/// Returns the editor of the grid cell currently being edited, or null when no edit is in
		/// progress.
		/// </summary>
		public FrameworkElement fix_GetGridEditingElement()
		{
			return _gridEditingElement;
		}

		/// <summary>
		/// Lets outside code register a ComboBox cell editor, together with its data type for key
		/// filtering and its starting text for the change comparison. The handlers wired here are
		/// removed again in Handle_CellEditEndingEvent.
		/// </summary>
		public void fix_SetGridEditingElementComboBox(FrameworkElement e, DataTypeEnum dataType, string text)
		{
			_gridEditingElement = e;
			_specificDataType = dataType;
			_comboBoxText = text;
			SetupStandardEventHandlersHelper(_gridEditingElement, true, null);
		}

		/// <summary>
		/// This data type applies to the next PreparingCellForEdit only, which copies it into
		/// _specificDataType and resets it.
		/// </summary>
		public void fix_SetSpecificDataType(DataTypeEnum dataType)
		{
			_fixSpecificDataType = dataType;
		}

		/// <summary>
		/// Works in two phases. On key down it records the control's value and predicts from the
		/// key and the control's state whether the key will change it. On key up it reports whether
		/// the value now differs from that record. Senders of other types return false. A
		/// DBFieldComboDialog is handled through its inner TextBox.
		/// </summary>
		public bool IsModifyingKey(object sender, Key key, bool keyDown)
		{
			TextBox tb = null;
			PasswordBox pb = null;
			ComboBox cb = null;
			CheckBox chb = null;
			RadioButton rb = null;
			DataGrid dg = null;
			if (sender is TextBox)
			{
				tb = sender as TextBox;
			}
			else if (sender is DBFieldComboDialog)
			{
				tb = (sender as DBFieldComboDialog).GetComboDialogTextBox();
			}
			else if (sender is PasswordBox)
			{
				pb = sender as PasswordBox;
			}
			else if (sender is ComboBox)
			{
				cb = sender as ComboBox;
			}
			else if (sender is CheckBox)
			{
				chb = sender as CheckBox;
			}
			else if (sender is RadioButton)
			{
				rb = sender as RadioButton;
			}
			else if (sender is DataGrid)
			{
				dg = sender as DataGrid;
			}
			else
			{
				return false;
			}

			if (keyDown)
			{
				if (tb != null)
				{
					// Tab never overwrites the text record, so a Tab key up compares against the
					// value recorded at the last non-Tab key down or focus.
					if (key != Key.Tab)
					{
						_textBoxText = tb.Text;
					}
				}
				else if (pb != null)
				{
					if (key != Key.Tab)
					{
						_passwordBoxText = pb.Password;
					}
				}
				else if (cb != null)
				{
					if (key != Key.Tab)
					{
						_comboBoxText = cb.Text;
					}
				}
				else if (chb != null)
				{
					// Check states are recorded for every key, because only Space can change them.
					_buttonValue = chb.IsChecked;
				}
				else if (rb != null)
				{
					_buttonValue = rb.IsChecked;
				}
				else if (dg != null)
				{
					// In a grid the record comes from the current cell editor. With no editor,
					// nothing is recorded.
					if (_gridEditingElement is TextBox)
					{
						if (key != Key.Tab)
						{
							_gridCellText = (_gridEditingElement as TextBox).Text;
						}
					}
					else if (_gridEditingElement is ComboBox)
					{
						if (key != Key.Tab)
						{
							_gridCellText = (_gridEditingElement as ComboBox).Text;
						}
					}
					else if (_gridEditingElement is CheckBox)
					{
						_gridCellValue = (_gridEditingElement as CheckBox).IsChecked;
					}
				}
			}

			if (!keyDown)
			{
				if (tb != null)
				{
					// Example: the record holds "12" and the user types 3, so the key up sees
					// "123", which differs, and the result is true. A null record also counts as
					// different, because a string never equals null.
					return !(tb.Text.Equals(_textBoxText));
				}
				else if (pb != null)
				{
					return !(pb.Password.Equals(_passwordBoxText));
				}
				else if (cb != null)
				{
					return !(cb.Text.Equals(_comboBoxText));
				}
				else if (chb != null)
				{
					return !(_buttonValue.Equals(chb.IsChecked));
				}
				else if (rb != null)
				{
					return !(_buttonValue.Equals(rb.IsChecked));
				}
				else if (dg != null)
				{
					// A grid with no editor, or with an editor of another type, falls through to
					// false.
					if (_gridEditingElement is TextBox)
					{
						return !((_gridEditingElement as TextBox).Text.Equals(_gridCellText));
					}
					else if (_gridEditingElement is ComboBox)
					{
						return !((_gridEditingElement as ComboBox).Text.Equals(_gridCellText));
					}
					else if (_gridEditingElement is CheckBox)
					{
						bool? b = (_gridEditingElement as CheckBox).IsChecked;
						return !(b.Equals(_gridCellValue));
					}
				}
			}
			else
			{
				// Key-down prediction. textControl covers text, password, combo and grid senders.
				// ctrl means right Ctrl, or left Ctrl without right Alt, so AltGr, which Windows
				// sends as LeftCtrl plus RightAlt, does not count as Ctrl. refreshMod makes
				// character keys count only without Ctrl.
				bool textControl = tb != null || pb != null || cb != null || dg != null;
				if (textControl)
				{
					bool ctrl = Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.RightAlt) || Keyboard.IsKeyDown(Key.RightCtrl);
					bool refreshMod = textControl && !ctrl;
					switch (key)
					{
						// These keys never count as modifying.
						case Key.None:                                         /* None is also "Dead" keys in some keyboard layouts */
						case Key.Cancel:
						case Key.ImeProcessed:
						case Key.System:
						case Key.OemAttn:
						case Key.OemFinish:
						case Key.OemCopy:
						case Key.OemAuto:
						case Key.OemEnlw:
						case Key.OemBackTab:

						case Key.Attn:
						case Key.CrSel:
						case Key.ExSel:
						case Key.EraseEof:
						case Key.Play:
						case Key.Zoom:
						case Key.NoName:
						case Key.Pa1:
						case Key.OemClear:
							break;

						// Backspace counts only if it has something to delete. Example: in "abc"
						// with the caret at 0 and no selection, the result is false; with the
						// caret at 2, it is true. A password box always counts. An editable combo
						// uses its inner TextBox. A grid counts when a row is selected.
						case Key.Back:
							if (tb != null && tb.Text != null)
							{
								return tb.Text.Length > 0 && (tb.SelectionLength != 0 || tb.SelectionStart != 0);
							}
							else if (pb != null && pb.Password != null)
							{
								return true;
							}
							else if (cb != null && cb.IsEditable && cb.Text != null && cb.Text.Length > 0)
							{
								TextBox textBox = FindComboBoxTextBox(cb);
								if (textBox != null)
								{
									return textBox.SelectionLength != 0 || textBox.SelectionStart != 0;
								}
							}
							else if (dg != null && dg.SelectedItem != null)
							{
								return textControl;
							}
							break;

						// Enter counts only when it picks an item from an open dropdown.
						case Key.Return:
							if (cb != null && cb.IsDropDownOpen)
							{
								return true;
							}
							break;

						case Key.Space:
							return true;

						// Page Up and Page Down, Ctrl+Home and Ctrl+End, and Up and Down count in
						// a grid. Up and Down also count in a combo whose dropdown is closed.
						case Key.Prior:
							if (dg != null)
							{
								return true;
							}
							break;

						case Key.Next:
							if (dg != null)
							{
								return true;
							}
							break;

						case Key.End:
							if (dg != null && ctrl)
							{
								return true;
							}
							break;

						case Key.Home:
							if (dg != null && ctrl)
							{
								return true;
							}
							break;

						case Key.Up:
							if ((cb != null && !cb.IsDropDownOpen || dg != null))
							{
								return true;
							}
							break;

						case Key.Down:
							if ((cb != null && !cb.IsDropDownOpen || dg != null))
							{
								return true;
							}
							break;

						// Delete counts only if it has something to delete. Example: in "abc" with
						// the caret at 3 and no selection, the result is false. In a grid, a
						// TextBox editor follows the same rule; otherwise a selected row counts
						// when CanUserDeleteRows is set.
						case Key.Delete:
							if (tb != null && tb.Text != null)
							{
								return tb.Text.Length > 0 && (tb.SelectionLength != 0 || tb.SelectionStart < tb.Text.Length);
							}
							else if (pb != null && pb.Password != null)
							{
								return true;
							}
							else if (cb != null && cb.IsEditable && cb.Text != null && cb.Text.Length > 0)
							{
								TextBox textBox = FindComboBoxTextBox(cb);
								if (textBox != null)
								{
									return textBox.SelectionLength != 0 || textBox.SelectionStart < textBox.Text.Length;
								}
							}
							else if (dg != null)
							{
								if (_gridEditingElement is TextBox && _gridEditingElement is TextBox)
								{
									TextBox textBox = _gridEditingElement as TextBox;
									return textBox.Text.Length > 0 && (textBox.SelectionLength != 0 || textBox.SelectionStart < textBox.Text.Length);
								}
								else if (dg.SelectedItem != null && dg.CanUserDeleteRows)
								{
									return true;
								}
							}
							break;

						// Character keys count only without Ctrl. V, X and Z return textControl,
						// so Ctrl+V, Ctrl+X and Ctrl+Z still count, while Ctrl+Y does not.
						case Key.D0:
							return refreshMod;
						case Key.D1:
							return refreshMod;
						case Key.D2:
							return refreshMod;
						case Key.D3:
							return refreshMod;
						case Key.D4:
							return refreshMod;
						case Key.D5:
							return refreshMod;
						case Key.D6:
							return refreshMod;
						case Key.D7:
							return refreshMod;
						case Key.D8:
							return refreshMod;
						case Key.D9:
							return refreshMod;

						case Key.A:
							return refreshMod;
						case Key.B:
							return refreshMod;
						case Key.C:
							return refreshMod;
						case Key.D:
							return refreshMod;
						case Key.E:
							return refreshMod;
						case Key.F:
							return refreshMod;
						case Key.G:
							return refreshMod;
						case Key.H:
							return refreshMod;
						case Key.I:
							return refreshMod;
						case Key.J:
							return refreshMod;
						case Key.K:
							return refreshMod;
						case Key.L:
							return refreshMod;
						case Key.M:
							return refreshMod;
						case Key.N:
							return refreshMod;
						case Key.O:
							return refreshMod;
						case Key.P:
							return refreshMod;
						case Key.Q:
							return refreshMod;
						case Key.R:
							return refreshMod;
						case Key.S:
							return refreshMod;
						case Key.T:
							return refreshMod;
						case Key.U:
							return refreshMod;
						case Key.V:
							return textControl; // ctrl + V = paste
						case Key.W:
							return refreshMod;
						case Key.X:
							return textControl; // ctrl + X = cut
						case Key.Y:
							return refreshMod;
						case Key.Z:
							return textControl; // ctrl + Z = undo

						case Key.NumPad0:
							return refreshMod;
						case Key.NumPad1:
							return refreshMod;
						case Key.NumPad2:
							return refreshMod;
						case Key.NumPad3:
							return refreshMod;
						case Key.NumPad4:
							return refreshMod;
						case Key.NumPad5:
							return refreshMod;
						case Key.NumPad6:
							return refreshMod;
						case Key.NumPad7:
							return refreshMod;
						case Key.NumPad8:
							return refreshMod;
						case Key.NumPad9:
							return refreshMod;
						case Key.Multiply:
							return refreshMod;
						case Key.Add:
							return refreshMod;
						case Key.Subtract:
							return refreshMod;
						case Key.Decimal:
							return refreshMod;
						case Key.Divide:
							return refreshMod;

						case Key.Oem1:
							return refreshMod;
						case Key.OemPlus:
							return refreshMod;
						case Key.OemComma:
							return refreshMod;
						case Key.OemMinus:
							return refreshMod;
						case Key.OemPeriod:
							return refreshMod;
						case Key.Oem2:
							return refreshMod;
						case Key.Oem3:
							return refreshMod;
						case Key.Oem4:
							return refreshMod;
						case Key.Oem5:
							return refreshMod;
						case Key.Oem6:
							return refreshMod;
						case Key.Oem7:
							return refreshMod;
						case Key.Oem102:
							return refreshMod;
					}
				}
				else if (chb != null)
				{
					// Space always toggles a CheckBox. For a RadioButton it counts only when the
					// button is unchecked, because checking it again changes nothing.
					if (key == Key.Space)
						return true;
				}
				else if (rb != null)
				{
					if (key == Key.Space && rb.IsChecked != null && rb.IsChecked == false)
						return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Searches logical children first and falls back to the combo dialog's own text box, or
		/// to a combo box's templated text box.
		/// </summary>
		private TextBox FindComboBoxTextBox(FrameworkElement fwe)
		{
			// Depth-first search of the logical tree that returns the first TextBox found.
			foreach (object child in LogicalTreeHelper.GetChildren(fwe))
			{
				if (child is TextBox)
				{
					return child as TextBox;
				}
				else if (child is FrameworkElement)
				{
					TextBox tb = FindComboBoxTextBox(child as FrameworkElement);
					if (tb != null)
					{
						return tb;
					}
				}
			}
			if (fwe is DBFieldComboDialog)
			{
				return (fwe as DBFieldComboDialog).GetComboDialogTextBox();
			}
			if (fwe is ComboBox)
			{
				return FindTextBoxInVisualTree(fwe);
			}
			return null;
		}

		/// <summary>
		/// Depth-first search of the visual tree that returns the first TextBox below fwe, not fwe
		/// itself. A child that is not a FrameworkElement becomes null in the recursive call, so
		/// its subtree is not searched.
		/// </summary>
		public static TextBox FindTextBoxInVisualTree(FrameworkElement fwe)
		{
			if (fwe == null)
			{
				return null;
			}
			DependencyObject child;
			for (int i = 0; i < VisualTreeHelper.GetChildrenCount(fwe); i++)
			{
				child = VisualTreeHelper.GetChild(fwe, i);
				if (child != null)
				{
					if (child is TextBox)
					{
						return child as TextBox;
					}
					TextBox tb = FindTextBoxInVisualTree(child as FrameworkElement);
					if (tb != null)
					{
						return tb;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Starts with the element itself and climbs visual parents. It returns null for a null
		/// element or when a parent is not a UIElement.
		/// </summary>
		public static T FindVisualParent<T>(UIElement element)
			where T : UIElement
		{
			UIElement parent = element;
			while (parent != null)
			{
				T correctlyTyped = parent as T;
				if (correctlyTyped != null)
				{
					return correctlyTyped;
				}
				parent = VisualTreeHelper.GetParent(parent) as UIElement;
			}
			return null;
		}

		public void Handle_DataGridCell_PreviewMouseLeftButtonDown_SCE(object sender, MouseButtonEventArgs e)
		{
			// Forwards to ExtDataGrid and passes this helper along.
			ExtDataGrid.Handle_DataGridCell_PreviewMouseLeftButtonDown_SCE(sender, e, this);
		}

		public void fix_Handle_PreviewKeyDownEvent(object sender, KeyEventArgs e)
		{
			// Public entry to the private key-down handler for callers outside this class.
			Handle_PreviewKeyDownEvent(sender, e);
		}

		#region KEY FIX
		/// <summary>
		/// Filters typed keys by the field's data type. Ctrl shortcuts, Back, Insert, Delete and
		/// Up, Down, Page Up and Page Down always pass. Only TextBox senders are filtered; any
		/// other sender returns true.
		/// </summary>
		public bool IsKeyValidInput(object sender, KeyEventArgs e)
		{
			TextBox tb = null;
			string Text = null;
			if (sender is TextBox)
			{
				tb = sender as TextBox;
				Text = tb.Text;
			}
			// From Handle_PreviewKeyDownEvent, only keys that IsModifyingKey reports as modifying
			// reach here. That is why Tab, Enter and Left/Right need no entry in the list below.
			if (tb != null)
			{
				bool ctrl = (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)) && !Keyboard.IsKeyDown(Key.RightAlt);
				if (ctrl)
				{
					return true;
				}
				switch (e.Key)
				{
					case Key.Back:
					case Key.Insert:
					case Key.Delete:
					case Key.Up:
					case Key.Down:
					case Key.Prior:
					case Key.Next:
						return true;
				}
				// A DBFieldTextBox uses its own data type; any other TextBox uses the grid edit's
				// type. Example: in a Numeric0 field, 'a' translates to 'a', which is neither '-'
				// nor a digit, so the result is false and the key is swallowed.
				DataTypeEnum dataType = GetDataTypeFromSender(sender);
				if (dataType == DataTypeEnum.Numeric2 || dataType == DataTypeEnum.Numeric6)
				{
					if (!IsValidKeyForDecimalString(e))
					{
						return false;
					}
				}

				else if (dataType == DataTypeEnum.Numeric0 || dataType == DataTypeEnum.Int)
				{
					if (!IsValidKeyForIntString(e))
					{
						return false;
					}
				}
				else if (dataType == DataTypeEnum.OrgNo || dataType == DataTypeEnum.PersNo)
				{
					if (!IsValidKeyForOrgNoOrPersNoString(Text, e))
					{
						return false;
					}
				}
				else if (dataType == DataTypeEnum.Date)
				{
					if (!IsValidKeyForDateString(e))
					{
						return false;
					}
				}
				else if (dataType == DataTypeEnum.Default)
				{
					// A DatePickerTextBox with no data type still gets the date rule.
					if (sender is DatePickerTextBox)
					{
						if (!IsValidKeyForDateString(e))
						{
							return false;
						}
					}
				}
			}
			return true;
		}

		private DataTypeEnum GetDataTypeFromSender(object sender)
		{
			DataTypeEnum dataType = DataTypeEnum.Default;
			if (sender is DBFieldTextBox)
			{
				dataType = (sender as DBFieldTextBox).GetDBFieldTextBoxDataType();
			}
			// Not a DBFieldTextBox, use a specific data type if one is set...
			else if (_specificDataType != DataTypeEnum.Default)
			{
				dataType = _specificDataType;
			}
			return dataType;
		}

		/// <summary>
		/// Maps the WPF Key to a virtual key and then to a character under the current keyboard
		/// state, so Shift and the active layout affect the result. Keys with no character give
		/// '\0'.
		/// </summary>
		public static char KeyEventArgsToChar(KeyEventArgs e)
		{
			return GetChar(KeyInterop.VirtualKeyFromKey(e.Key));
		}

		private static char GetChar(int vk)
		{
			// GetKeyboardState fills one byte per virtual key, which is why the buffer has 256
			// entries.
			byte[] vkBuffer = new byte[256];

			bool retVal = NativeMethods.GetKeyboardState(vkBuffer);

			uint scanCode = NativeMethods.MapVirtualKey((uint)vk, NativeMethods.MapType.MAPVK_VK_TO_VSC);

			StringBuilder result = new StringBuilder(2);

			char ch = '\0';
			// ToUnicode returns how many characters it wrote: 1 means one character, -1 a dead
			// key, 0 none. Larger counts keep only the first character. For -1 and 0 the result
			// stays '\0'.
			switch (NativeMethods.ToUnicode((uint)vk, scanCode, vkBuffer, result, result.Capacity, 0))
			{
				case 1:
					ch = result[0];
					break;
				case -1:
					break;
				case 0:
					break;
				default:
					ch = result[0];
					break;
			}
			return ch;
		}

		/// <summary>
		/// user32 P/Invoke declarations. MapType holds the uMapType values; this class passes only
		/// MAPVK_VK_TO_VSC.
		/// </summary>
		public class NativeMethods
		{
			#region Const values

			public class MapType
			{
				public const uint MAPVK_VK_TO_VSC = (0x00);
				public const uint MAPVK_VSC_TO_VK = (0x01);
				public const uint MAPVK_VK_TO_CHAR = (0x02);
				public const uint MAPVK_VSC_TO_VK_EX = (0x03);
				public const uint MAPVK_VK_TO_VSC_EX = (0x04);
			}

			#endregion Const values

			#region User32

			//-----------------------------------------------
			// user32.dll
			//-----------------------------------------------
			[DllImport("user32.dll")]
			public static extern uint MapVirtualKey(uint uCode, uint uMapType);

			[DllImport("user32.dll")]
			public static extern bool GetKeyboardState(byte[] lpKeyState);

			[DllImport("user32.dll")]
			public static extern int ToUnicode(
				uint wVirtKey,
				uint wScanCode,
				byte[] lpKeyState,
				[Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pwszBuff,
				int cchBuff,
				uint wFlags);

			#endregion User 32
		}
		/// <summary>
		/// Only the ASCII digits '0' to '9' pass.
		/// </summary>
		private static bool IsNumericKey(char c)
		{
			if (c < '0' || c > '9')
			{
				return false;
			}
			return true;
		}

		private static bool IsValidKeyForIntString(KeyEventArgs e)
		{
			return IsValidKeyForIntString(KeyEventArgsToChar(e));
		}

		/// <summary>
		/// '-' passes regardless of where the caret is or how many are already present, because
		/// only the key is checked, not its position.
		/// </summary>
		private static bool IsValidKeyForIntString(char c)
		{
			if (c == '-')
			{
				return true;
			}
			return IsNumericKey(c);
		}

		/// <summary>
		/// The decimal and group separators come from the current culture. string.Contains(char) is
		/// the LINQ overload here.
		/// </summary>
		private static bool IsValidKeyForDecimalString(KeyEventArgs e)
		{
			NumberFormatInfo nfi = NumberFormatInfo.CurrentInfo;
			char c = KeyEventArgsToChar(e);
			if (nfi.NumberDecimalSeparator.Contains(c) || nfi.NumberGroupSeparator.Contains(c))
			{
				return true;
			}
			if (c == '-')
			{
				return true;
			}
			return IsNumericKey(c);
		}

		/// <summary>
		/// A '+' or '-' is allowed only if the text has neither yet. Example: "551231" followed by
		/// '-' is true; "551231-" followed by '+' is false.
		/// </summary>
		public static bool IsValidKeyForOrgNoOrPersNoString(string Text, KeyEventArgs e)
		{
			char c = KeyEventArgsToChar(e);
			if (c == '+' || c == '-')
			{
				return !(Text.Contains('-') || Text.Contains('+'));
			}
			return IsNumericKey(c);
		}

		/// <summary>
		/// Unlike the public overload, this one accepts any number of '+' and '-'.
		/// </summary>
		private static bool IsValidKeyForOrgNoOrPersNoString(KeyEventArgs e)
		{
			char c = KeyEventArgsToChar(e);
			if (c == '+' || c == '-')
			{
				return true;
			}
			return IsNumericKey(c);
		}

		public static bool IsValidKeyForDateString(KeyEventArgs e)
		{
			return IsValidKeyForDateString(KeyEventArgsToChar(e));
		}

		/// <summary>
		/// Digits or any character of the current culture's date separator pass.
		/// </summary>
		public static bool IsValidKeyForDateString(char c)
		{
			if (DateTimeFormatInfo.CurrentInfo.DateSeparator.Contains(c))
			{
				return true;
			}
			return IsNumericKey(c);
		}

		public static bool IsValidKeyForDateTextBox(KeyEventArgs e)
		{
			char c = KeyEventArgsToChar(e);
			// Keys that translate to a control character or to nothing ('\0'), such as Backspace
			// or the arrow keys, always pass.
			if (c < ' ')
			{
				return true;
			}
			else if (!IsValidKeyForDateString(c))
			{
				return false;
			}
			return true;
		}

		public static bool IsValidKeyForIntTextBox(KeyEventArgs e)
		{
			char c = KeyEventArgsToChar(e);
			if (c < ' ')
			{
				return true;
			}
			else if (!IsValidKeyForIntString(c))
			{
				return false;
			}
			return true;
		}		 

		#endregion KEY FIX

		/// <summary>
		/// Key-down path. It decides whether the key modifies the value, filters it by data type,
		/// and asks the query before the control sees it. Marking the event handled cancels the
		/// key.
		/// </summary>
		private void Handle_PreviewKeyDownEvent(object sender, KeyEventArgs e)
		{
			if (TraceKeyEvents)
			{
				TraceKeyEvent("PK>", e);
			}
			bool keyDown = e.IsDown;
			// While the virtual keyboard is sending a key, its IsDown replaces the event's own.
			if (VirtualKeyboard.CurrentVirtualKeyboard.Key != Key.None)
			{
				keyDown = VirtualKeyboard.CurrentVirtualKeyboard.IsDown;
			}

			object checkSender = sender;
			// For the grid named CheckListDataGrid, the TextBox that raised the key is checked
			// instead of the grid.
			if (sender is DataGrid && e.OriginalSource is TextBox)
			{
				if ((sender as DataGrid).Name.Equals("CheckListDataGrid"))
				{
					checkSender = e.OriginalSource;
				}
			}
			bool isModKey = IsModifyingKey(checkSender, e.Key, keyDown);
			// Cleared right before the query, so a true value afterwards means focus was lost
			// during the query.
			pLQueryChangeLostFocus = false;
			if (sender is DataGrid)
			{
				if (isModKey && _gridEditingElement != null)
				{
					if (!IsKeyValidInput(_gridEditingElement, e))
					{
						e.Handled = true;
						return;
					}
				}
				if (isModKey)
				{
					bool isListSuc = _plRecalcable.PLIsListSuc();
					// With PLIsListSuc true, only a canceled PLQuerySave blocks the key. Otherwise
					// a refused query blocks it.
					if (isListSuc && _plRecalcable.PLQuerySave().IsCanceled || (!isListSuc && !PLQueryChangeInternal(sender, e)))
					{
						e.Handled = true;
						return;
					}
				}
			}
			else
			{
				if (isModKey)
				{
					if (!IsKeyValidInput(checkSender, e))
					{
						e.Handled = true;
						return;
					}
				}
				if (isModKey)
				{
					if (!PLQueryChangeInternal(sender, e))
					{
						e.Handled = true;
						return;
					}
				}
				// If focus was lost during the query, Space is applied by hand: the check state
				// flips (null stays null), change and recalc run, and the key is consumed.
				if (pLQueryChangeLostFocus && sender is CheckBox)
				{
					CheckBox ssb = sender as CheckBox;
					if (e.Key == Key.Space)
					{
						ssb.IsChecked = ((ssb.IsChecked == null) ? (null as bool?) : !ssb.IsChecked);
						PLChangeInternal(sender, e);
						PLRecalcInternal(sender, e);
						e.Handled = true;
					}
				}
			}
		}

		private void Handle_PreviewKeyUpEvent(object sender, KeyEventArgs e)
		{
			if (TraceKeyEvents)
			{
				TraceKeyEvent("PK^", e);
			}
		}

		/// <summary>
		/// Only cut, paste, delete, redo and undo go further. The text is recorded first so that
		/// Handle_ExecutedEvent can compare against it, and a refused query marks the event
		/// handled, which stops the command.
		/// </summary>
		private void Handle_PreviewExecutedEvent(object sender, ExecutedRoutedEventArgs e)
		{
			if (e.Command == ApplicationCommands.Cut)
			{
			}
			else if (e.Command == ApplicationCommands.Paste)
			{
			}
			else if (e.Command == ApplicationCommands.Delete)
			{
			}
			else if (e.Command == ApplicationCommands.Redo)
			{
			}
			else if (e.Command == ApplicationCommands.Undo)
			{
			}
			else
			{
				return;
			}
			bool needsPLQueryChange = false;
			if (sender is TextBox)
			{
				TextBox tb = sender as TextBox;
				_textBoxText = tb.Text;
				needsPLQueryChange = true;
			}
			else if (sender is PasswordBox)
			{
				PasswordBox tb = sender as PasswordBox;
				_passwordBoxText = tb.Password;
				needsPLQueryChange = true;
			}
			else if (sender is DataGrid)
			{
				if (_gridEditingElement is TextBox)
				{
					_gridCellText = (_gridEditingElement as TextBox).Text;
				}
				else if (_gridEditingElement is ComboBox)
				{
					_gridCellText = (_gridEditingElement as ComboBox).Text;
				}
				needsPLQueryChange = true;
			}
			if (needsPLQueryChange && !PLQueryChangeInternal(sender, e))
			{
				e.Handled = true;
			}
		}

		public void fix_Handle_PreviewMouseLeftButtonUpEvent(object sender, MouseButtonEventArgs e)
		{
			Handle_PreviewMouseLeftButtonUpEvent(sender, e);
		}

		private void Handle_CheckBox_PreviewMouseLeftButtonDownEvent(object sender, MouseButtonEventArgs e)
		{
			// Queries only when the element under the mouse lies inside a CheckBox, so clicks on
			// other cells are not queried here.
			if (FindVisualParent<CheckBox>(Mouse.DirectlyOver as UIElement) != null)
			{
				if (!PLQueryChangeInternal(sender, e))
				{
					e.Handled = true;
				}
			}
		}

		private void Handle_PreviewMouseLeftButtonDownEvent(object sender, MouseButtonEventArgs e)
		{
			Handle_PreviewMouseLeftButtonUpOrDownEvent(sender, e);
		}

		private void Handle_PreviewMouseLeftButtonUpEvent(object sender, MouseButtonEventArgs e)
		{
			Handle_PreviewMouseLeftButtonUpOrDownEvent(sender, e);
		}

		/// <summary>
		/// Shared by preview mouse down and up. It records the value, asks the query for controls
		/// that would change, and cancels the click on refusal.
		/// </summary>
		private void Handle_PreviewMouseLeftButtonUpOrDownEvent(object sender, MouseButtonEventArgs e)
		{
			if (bStopMouseUp)
			{
				return;
			}
			bool needsPLQueryChange = false;
			if (sender is CheckBox)
			{
				CheckBox cb = sender as CheckBox;
				_buttonValue = cb.IsChecked;
				needsPLQueryChange = true;
			}
			else if (sender is RadioButton)
			{
				RadioButton rb = sender as RadioButton;
				_buttonValue = rb.IsChecked;
				// Clicking a RadioButton is queried only while it is unchecked.
				if (rb.IsChecked != null && rb.IsChecked == false)
				{
					needsPLQueryChange = true;
				}
			}
			else if (sender is ComboBox)
			{
				ComboBox cb = sender as ComboBox;
				_comboBoxText = cb.Text;
				needsPLQueryChange = true;
			}
			else if (sender is DataGrid)
			{
				DataGrid dg = sender as DataGrid;
				// With PLIsListSuc true, a canceled PLQuerySave marks the event handled, but the
				// column checks below still run.
				if (_plRecalcable.PLIsListSuc())
				{
					if (_plRecalcable.PLQuerySave().IsCanceled)
					{
						e.Handled = true;
					}
				}
				if (dg.CurrentCell.Column is DataGridCheckBoxColumn)
				{
					needsPLQueryChange = true;
				}
				else if (dg.CurrentCell.Column is DataGridComboBoxColumn)
				{
					needsPLQueryChange = true;
				}
			}
			else if (sender is DatePicker)
			{
				TextBox tb = FindTextBoxInVisualTree(sender as DatePicker);
				_textBoxText = tb.Text;
				needsPLQueryChange = true;
			}
			// Cleared right before the query, so a true value afterwards means focus was lost
			// during the query.
			pLQueryChangeLostFocus = false;
			if (needsPLQueryChange && !PLQueryChangeInternal(sender, e))
			{
				e.Handled = true;
				if (sender is RadioButton)
				{
					(sender as RadioButton).ReleaseMouseCapture();
				}
				if (sender is CheckBox)
				{
					(sender as CheckBox).ReleaseMouseCapture();
				}
				if (sender is ComboBox)
				{
					// A Handled flag is not enough to stop a ComboBox selection here, so this
					// throws AbortUserActionException instead, after setting Handled.
					throw new AbortUserActionException(
						"PLRecalcableHelper.Handle_PreviewMouseLeftButtonUpOrDownEvent says 'do not select item'."
						);
				}
			}
			else if (pLQueryChangeLostFocus)
			{
				// If focus was lost during the query, the toggle is applied by hand (null stays
				// null), then change and recalc run and the event is marked handled.
				if (sender is CheckBox)
				{
					CheckBox ssb = sender as CheckBox;
					ssb.IsChecked = ((ssb.IsChecked == null) ? (null as bool?) : !ssb.IsChecked);
					PLChangeInternal(sender, e);
					PLRecalcInternal(sender, e);
					e.Handled = true;
				}
				else if (sender is RadioButton)
				{
					RadioButton ssb = sender as RadioButton;
					ssb.IsChecked = ((ssb.IsChecked == null) ? (null as bool?) : !ssb.IsChecked);
					PLChangeInternal(sender, e);
					PLRecalcInternal(sender, e);
					e.Handled = true;
				}
			}
			pLQueryChangeLostFocus = false;
			// This calls the click handler right away. _buttonValue was just recorded, so the call
			// raises change only for a CheckBox whose parent is a DataGridCell. The real Click
			// that follows also runs the handler.
			if (!e.Handled && sender is CheckBox)
			{
				Handle_ClickEvent(sender, e);
			}
		}

		/// <summary>
		/// Static, so it is shared by every instance. It is set when focus is about to leave a
		/// control whose IPLRecalcable uses query save, and cleared by the two methods below.
		/// </summary>
		private static bool _pendingQuerySave = false;

		public static void SetQuerySaveMayBeNeeded()
		{
			_pendingQuerySave = true;
		}

		public static void SetQuerySaveIsNotNeeded()
		{
			_pendingQuerySave = false;
		}

		public static void SetQuerySaveDone()
		{
			_pendingQuerySave = false;
		}

		public static void CheckQuerySaveDone()
		{
		}

		/// <summary>
		/// Validates a field before focus leaves it. Numeric fields must pass IsValidDecimal, and
		/// date text must parse. OrgNo and PersNo checks build no message. When a message is built,
		/// the user is asked OK or Cancel, with Cancel as the default.
		/// </summary>
		private void HandlePreviewLostKeyboardFocusEvent(object sender, KeyboardFocusChangedEventArgs e)
		{
			if (_contentControl is IPLRecalcable)
			{
				if ((_contentControl as IPLRecalcable).UsesQuerySave())
				{
					SetQuerySaveMayBeNeeded();
				}
			}
			string extra = null;
			// Appended to any error message to form the OK/Cancel question.
			string query = "\r\n\r\nFortsätta ändå?";
			if (sender is DBFieldTextBox)
			{
				DBFieldTextBox fieldTextBox = sender as DBFieldTextBox;
				bool isEmpty = fieldTextBox.Text.IsEmpty();
				DataTypeEnum dataType = fieldTextBox.GetDBFieldTextBoxDataType();
				switch (dataType)
				{
					case DataTypeEnum.Numeric0:
					case DataTypeEnum.Numeric2:
					case DataTypeEnum.Numeric6:
						if (!isEmpty)
						{
							if (!fieldTextBox.Text.IsValidDecimal())
							{
								extra = "Felaktigt tal angivet '" + fieldTextBox.Text + "'.";
							}
						}
						break;
					case DataTypeEnum.OrgNo:
						if (!isEmpty)
						{
							if (!fieldTextBox.Text.IsOrgNo())
							{
							}
						}
						break;
					case DataTypeEnum.PersNo:
						if (!isEmpty)
						{
							if (!fieldTextBox.Text.IsPersonalNo())
							{
							}
						}
						break;
				}
			}
			else if (sender is DatePickerTextBox)
			{
				DatePickerTextBox dptb = sender as DatePickerTextBox;
				DateTime? dateTime = null;
				if (!dptb.Text.IsEmpty())
				{
					if (!dptb.Text.TryParseDateTime(out dateTime))
					{
						extra = "Felaktigt datum angivet '" + dptb.Text + "'." + "\n\nAnge datum i formatet ÅÅMMDD.";
					}
				}
			}
			if (extra != null)
			{
				if (Message.Query(extra + query, MessageBoxButton.OKCancel, MessageBoxResult.Cancel) == MessageBoxResult.Cancel)
				{
					// Cancel throws AbortUserActionException to stop focus from leaving the field,
					// per its message.
					throw new AbortUserActionException(
						"PLRecalcableHelper.HandlePreviewLostKeyboardFocusEvent says error and 'stay in textbox'."
						);
				}
			}
		}

		private void Handle_LostKeyboardFocusEvent(object sender, KeyboardFocusChangedEventArgs e)
		{
			// Read after a query to tell whether the query took focus away from the control.
			pLQueryChangeLostFocus = true;
		}

		private void Handle_PreviewMouseMoveEvent(object sender, MouseEventArgs e)
		{
		}

		private void Handle_PreviewMouseWheelEvent(object sender, MouseWheelEventArgs e)
		{
			if (sender is ComboBox)
			{
				// The wheel changes a ComboBox only while it has keyboard focus and the query
				// accepts. Otherwise the event is marked handled.
				if (Keyboard.FocusedElement != (sender as ComboBox) || !PLQueryChangeInternal(sender, e))
				{
					e.Handled = true;
				}
			}
		}

		private void Handle_KeyDownEvent(object sender, KeyEventArgs e)
		{
			if (TraceKeyEvents)
			{
				TraceKeyEvent("K>", e);
			}
		}

		/// <summary>
		/// Key-up path. keyDown is normally false here, so IsModifyingKey compares against the
		/// key-down record. A changed value gets auto characters added and then a change. Recalc
		/// waits for LostFocus.
		/// </summary>
		private void Handle_KeyUpEvent(object sender, KeyEventArgs e)
		{
			if (TraceKeyEvents)
			{
				TraceKeyEvent("K^", e);
			}
			bool keyDown = e.IsDown;
			if (VirtualKeyboard.CurrentVirtualKeyboard.Key != Key.None)
			{
				keyDown = VirtualKeyboard.CurrentVirtualKeyboard.IsDown;
			}

			object checkSender = sender;
			if (sender is DataGrid && e.OriginalSource is TextBox)
			{
				if ((sender as DataGrid).Name.Equals("CheckListDataGrid"))
				{
					checkSender = e.OriginalSource;
				}
			}

			if (IsModifyingKey(checkSender, e.Key, keyDown))
			{
				AddAutoCharacters(sender, e);

				PLChangeInternal(sender, e);
			}
		}

		/// <summary>
		/// When a DBFieldTextBox of OrgNo or PersNo type holds exactly six characters with no '-',
		/// and the caret sits after them and the key was not Back or Delete, a '-' is appended
		/// unless the first two digits are 18 to 20. Example: "551231" becomes "551231-" with the
		/// caret at 7; "191231" is left unchanged.
		/// </summary>
		public static void AddAutoCharacters(object sender, KeyEventArgs e)
		{
			if (sender is DBFieldTextBox)
			{
				DBFieldTextBox dbftb = sender as DBFieldTextBox;
				if (dbftb.DataType == DataTypeEnum.OrgNo || dbftb.DataType == DataTypeEnum.PersNo)
				{
					int year;
					if (dbftb.Text.Length == 6 && !dbftb.Text.Contains('-') && e.Key != Key.Back && e.Key != Key.Delete)
					{
						if (dbftb.SelectionStart == 6)
						{
							if (int.TryParse(dbftb.Text.Substring(0, 2), out year))
							{
								if (year < 18 || year > 20)
								{
									dbftb.Text += "-";
									dbftb.SelectionStart = 7;
								}
							}
						}
					}
				}
			}
		}

		private void Handle_ExecutedEvent(object sender, ExecutedRoutedEventArgs e)
		{
			if (e.Command == ApplicationCommands.Cut)
			{
			}
			else if (e.Command == ApplicationCommands.Paste)
			{
			}
			else if (e.Command == ApplicationCommands.Delete)
			{
			}
			else if (e.Command == ApplicationCommands.Redo)
			{
			}
			else if (e.Command == ApplicationCommands.Undo)
			{
			}
			else
			{
				return;
			}
			bool needsPLChange = false;
			if (sender is TextBox)
			{
				TextBox tb = sender as TextBox;
				// Raises change only when the control has carried out the command (Handled) and
				// the text differs from the record made in the preview handler.
				if (e.Handled && !tb.Text.Equals(_textBoxText))
				{
					needsPLChange = true;
				}
			}
			else if (sender is PasswordBox)
			{
				PasswordBox tb = sender as PasswordBox;
				if (e.Handled && !tb.Password.Equals(_passwordBoxText))
				{
					needsPLChange = true;
				}
			}
			else if (sender is DataGrid)
			{
				string gridCellText = null;
				if (_gridEditingElement is TextBox)
				{
					gridCellText = (_gridEditingElement as TextBox).Text;
				}
				else if (_gridEditingElement is ComboBox)
				{
					gridCellText = (_gridEditingElement as ComboBox).Text;
				}
				if (e.Handled && gridCellText != null && !gridCellText.Equals(_gridCellText))
				{
					needsPLChange = true;
				}
			}
			if (needsPLChange)
			{
				PLChangeInternal(sender, e);
			}
		}

		/// <summary>
		/// Compares the check state with the record made before the click. A CheckBox inside a
		/// DataGridCell always counts as changed. Unlike text edits, change and recalc run together
		/// right away.
		/// </summary>
		private void Handle_ClickEvent(object sender, RoutedEventArgs e)
		{
			bool needsPLChange = false;
			if (sender is CheckBox)
			{
				CheckBox cb = sender as CheckBox;
				needsPLChange = !_buttonValue.Equals(cb.IsChecked);
				if (!needsPLChange && cb.Parent != null && cb.Parent is DataGridCell)
				{
					needsPLChange = true;
				}
			}
			else if (sender is RadioButton)
			{
				RadioButton rb = sender as RadioButton;
				needsPLChange = !_buttonValue.Equals(rb.IsChecked);
			}
			if (needsPLChange)
			{
				PLChangeInternal(sender, e);
				PLRecalcInternal(sender, e);
			}
		}

		private void Handle_MouseUpEvent(object sender, MouseButtonEventArgs e)
		{
		}

		private void Handle_SelectionChangedEvent(object sender, SelectionChangedEventArgs e)
		{
			// Runs only when PLDataModified returns true. Recalc runs at once only for a ComboBox.
			if (this._plRecalcable != null && _plRecalcable.PLDataModified())
			{
				PLChangeInternal(sender, e);
				if (sender is ComboBox)
				{
					PLRecalcInternal(sender, e);
				}
			}
		}

		/// <summary>
		/// Stores the new cell editor and applies the one-shot data type. A CheckBox editor is
		/// wired and its value after the starting click or Space is predicted, so that Click
		/// compares against it.
		/// </summary>
		private void Handle_PreparingCellForEditEvent(object sender, DataGridPreparingCellForEditEventArgs e)
		{
			_gridEditingElement = e.EditingElement;
			_specificDataType = _fixSpecificDataType;
			_fixSpecificDataType = DataTypeEnum.Default;
			if (_gridEditingElement is CheckBox)
			{
				SetupStandardEventHandlersHelper(_gridEditingElement, true, null);
				if (_gridEditingElement is CheckBox)
				{
					CheckBox cb = _gridEditingElement as CheckBox;
					MouseButtonEventArgs mbargs = e.EditingEventArgs as MouseButtonEventArgs;
					KeyEventArgs keyargs = e.EditingEventArgs as KeyEventArgs;
					if (
						 mbargs != null && mbargs.ChangedButton == MouseButton.Left &&
						 mbargs.ButtonState == MouseButtonState.Pressed &&
						 cb.InputHitTest(mbargs.GetPosition(cb)) != null
						 ||
						 keyargs != null && (keyargs.KeyStates & KeyStates.Down) == KeyStates.Down &&
						 keyargs.Key == Key.Space
						)
					{
						// Predicted cycle for a three-state box: null becomes true, false becomes
						// null, true becomes false. A two-state box simply flips. If editing did
						// not start with a left press on the box or with Space, the previous
						// prediction is kept.
						if (cb.IsThreeState)
						{
							if (cb.IsChecked == null)
							{
								_gridCellValue = true;
							}
							else if (cb.IsChecked == false)
							{
								_gridCellValue = null;
							}
							else
							{
								_gridCellValue = false;
							}
						}
						else
						{
							_gridCellValue = ((cb.IsChecked == null) ? (null as bool?) : !cb.IsChecked);
						}
					}
					_buttonValue = _gridCellValue;
				}
				else if (_gridEditingElement != null)
				{
					SetupStandardEventHandlersHelper(_gridEditingElement, true, null);
				}
			}
			// Text and combo editors record their starting text for the CellEditEnding comparison.
			// They are not wired here.
			if (_gridEditingElement is TextBox)
			{
				TextBox tb = _gridEditingElement as TextBox;
				_gridCellText = tb.Text;
			}
			else if (_gridEditingElement is ComboBox)
			{
				ComboBox cb = _gridEditingElement as ComboBox;
				_gridCellText = cb.Text;
			}
		}

		private void Handle_BeginningEditEvent(object sender, DataGridBeginningEditEventArgs e)
		{
		}

		/// <summary>
		/// Unwires the editor, compares its text with the record and recalcs on a difference. It
		/// then clears the editor and the data type. A CheckBox editor is not compared here,
		/// because its Click handles the change.
		/// </summary>
		private void Handle_CellEditEndingEvent(object sender, DataGridCellEditEndingEventArgs e)
		{
			if (sender is DataGrid)
			{
				bool isFieldModified = false;
				if (_gridEditingElement == null)
				{
					return;
				}
				SetupStandardEventHandlersHelper(_gridEditingElement, false, null);
				if (e.EditingElement is TextBox)
				{
					TextBox tb = e.EditingElement as TextBox;
					if (tb.Text != null && !tb.Text.Equals(_gridCellText))
					{
						isFieldModified = true;
					}
				}
				else if (e.EditingElement is ComboBox)
				{
					ComboBox cb = e.EditingElement as ComboBox;
					if (cb.Text != null && !cb.Text.Equals(_gridCellText))
					{
						isFieldModified = true;
					}
				}
				if (isFieldModified)
				{
					PLRecalcInternal(sender, e);
				}
				_gridEditingElement = null;
				_specificDataType = DataTypeEnum.Default;
			}
		}

		/// <summary>
		/// Set by PLChangeInternal. It is cleared on GotFocus and after every recalc, so a text
		/// edit causes one recalc when focus leaves.
		/// </summary>
		private bool controlContentChanged = false;
		/// <summary>
		/// Check state recorded before a key or click. Handle_ClickEvent compares against it.
		/// </summary>
		private bool? _buttonValue = null;
		private string _textBoxText = null;
		private string _passwordBoxText = null;
		private string _comboBoxText = null;
		private string _gridCellText = null;
		private bool? _gridCellValue = null;
		/// <summary>
		/// Non-null only between PreparingCellForEdit and CellEditEnding, or after outside
		/// registration.
		/// </summary>
		private FrameworkElement _gridEditingElement = null;
		private DataTypeEnum _specificDataType = DataTypeEnum.Default;
		private DataTypeEnum _fixSpecificDataType = DataTypeEnum.Default; // specific dataType used label (no dbfield)

		/// <summary>
		/// Resets the change flag and records the value. A single-line TextBox selects all and
		/// scrolls to the start. A wrapping TextBox moves the caret to the end only when no mouse
		/// button is down, so a click keeps its caret position.
		/// </summary>
		private void Handle_GotFocusEvent(object sender, RoutedEventArgs e)
		{
			/* Remember: Programmatically set default values	
			 * does not perform recalc because no query change 
			 * is done when setting value programmatically
			 */
			controlContentChanged = false;
			if (sender is TextBox)
			{
				TextBox tb = sender as TextBox;
				_textBoxText = tb.Text;
				int txtLen = tb.Text.Length;
				if (tb.TextWrapping.Equals(TextWrapping.NoWrap))
				{
					tb.SelectionStart = 0;
					tb.SelectionLength = txtLen;
					tb.ScrollToHome();
				}
				else
				{
					if (Mouse.LeftButton != MouseButtonState.Pressed && Mouse.RightButton != MouseButtonState.Pressed)
					{
						tb.SelectionStart = txtLen;
						tb.SelectionLength = txtLen;
						tb.ScrollToEnd();
					}
				}
				return;
			}
			else if (sender is PasswordBox)
			{
				PasswordBox tb = sender as PasswordBox;
				_passwordBoxText = tb.Password;
			}
			else if (sender is ComboBox)
			{
				ComboBox cb = sender as ComboBox;
				_comboBoxText = cb.Text;
			}
		}

		/// <summary>
		/// A text, password or combo control that changed since focus recalcs once when focus
		/// leaves.
		/// </summary>
		private void Handle_LostFocusEvent(object sender, RoutedEventArgs e)
		{
			bool needsRecalc = false;
			if (sender is TextBox || sender is PasswordBox)
			{
				if (controlContentChanged)
				{
					needsRecalc = true;
				}
			}
			else if (sender is ComboBox && (sender as ComboBox).Text != null && controlContentChanged)
			{
				needsRecalc = true;
			}
			if (needsRecalc)
			{
				PLRecalcInternal(sender, e);
			}
		}

		/// <summary>
		/// True only with Shift held, when either the column is not yet sorted and another sort
		/// exists, or it is sorted alongside at least one other. Example: with Shift and only Name
		/// sorted, clicking Name gives false.
		/// </summary>
		private bool UseTriStateColumnSort(int descriptionIndex, string sortPropertyName, int descriptionCount)
		{
			if ((Keyboard.Modifiers & ModifierKeys.Shift) != ModifierKeys.Shift)
			{
				return false;
			}
			return descriptionIndex == -1 && descriptionCount > 0 || descriptionIndex != -1 && descriptionCount > 1;
		}

		/// <summary>
		/// Replaces the grid's default sort. Clicking again flips the direction; Shift adds or
		/// updates the column, while no Shift replaces the whole sort. Example: with Name
		/// ascending, clicking Name gives Name descending; a Shift-click on Age gives Name
		/// ascending, Age ascending. It returns false without a grid or ItemsSource, so the default
		/// sort runs.
		/// </summary>
		public static bool HandleSorting(object sender, DataGridSortingEventArgs e, IGroupable groupableObject)
		{
			DataGrid dataGrid = sender as DataGrid;
			if (dataGrid == null || dataGrid.ItemsSource == null)
				return false;

			if (dataGrid.Items != null)
			{
				using (new WaitCursor())
				{
					SortDescriptionCollection sdc = new SortDescriptionCollection();
					foreach (SortDescription sd in dataGrid.Items.SortDescriptions)
					{
						sdc.Add(sd);
					}

					// Get name of property to Sort for this column
					string propertyName = SortingHelpers.GetSortMemberPath(e.Column);
					// When the column has no sort member path, nothing changes, but the event is
					// still marked handled.
					if (!String.IsNullOrEmpty(propertyName))
					{
						bool bReset = (Keyboard.Modifiers & ModifierKeys.Shift) != ModifierKeys.Shift;

						ListSortDirection sortDirection = ListSortDirection.Ascending;
						int descriptionIndex = SortingHelpers.FindSortDescription(sdc, propertyName);
						if (descriptionIndex != -1)
						{
							sortDirection = sdc[descriptionIndex].Direction;

							if (sortDirection == ListSortDirection.Ascending)
							{
								sortDirection = ListSortDirection.Descending;
							}
							else
							{
								sortDirection = ListSortDirection.Ascending;
							}
						}

						if (bReset)
							sdc.Clear();

						SortDescription sortDescription = new SortDescription(propertyName, sortDirection);
						if (descriptionIndex == -1 || bReset)
						{
							sdc.Add(sortDescription);
						}
						else
						{
							sdc[descriptionIndex] = sortDescription;
						}

						e.Column.SortDirection = sortDirection;
						dataGrid.Sort(sdc, groupableObject);

						dataGrid.ScrollIntoViewSelectedFix();
					}

					e.Handled = true;
				}
			}
			return true;
		}

		private void Handle_DataGridSortingEvent(object sender, DataGridSortingEventArgs e)
		{
			// Passes null when the IPLRecalcable is not an IGroupable.
			HandleSorting(sender, e, _plRecalcable as IGroupable);
		}

		[Conditional("DEBUG")]
		private static void DebugOutputSortColumns(SortDescriptionCollection sortDescriptions)
		{
			foreach (SortDescription sortDescriptionItem in sortDescriptions)
			{
			}
		}

		#endregion Event handlers

		#region Handle change&recalc

		public bool PLQueryChange_Fix(object sender, RoutedEventArgs e)
		{
			// Public entry to the query for callers outside this class.
			return PLQueryChangeInternal(sender, e);
		}

		/// <summary>
		/// Returns false without an IPLRecalcable. When no data exists, it informs the user and
		/// refuses. Otherwise it asks PLQueryChange and, on acceptance, calls PLStartEditing.
		/// Exceptions are caught, so a throw before acceptance yields false, and a throw inside
		/// PLStartEditing still yields true.
		/// </summary>
		private bool PLQueryChangeInternal(object sender, RoutedEventArgs e)
		{
			TraceEvent("PLQueryChangeInternal... ", sender);

			bool retVal = false;
			string exceptionStr = null;
			try
			{
				if (_plRecalcable == null)
				{
					return false;
				}

				if (_plRecalcable == null)
				{
					return true;
				}
				else if (!_plRecalcable.PLDataExist())
				{
					_plRecalcable.PLInformNoDataExist();
					return false;
				}
				retVal = _plRecalcable.PLQueryChange(sender, e);
				if (retVal)
				{
					_plRecalcable.PLStartEditing(sender, e);
				}
			}
			catch (Exception thex)
			{
				exceptionStr = thex.ToString();
			}
			return retVal;
		}

		public void PLChange_Raise_Fix(object sender, RoutedEventArgs e)
		{
			// Public entry to the change step for callers outside this class.
			PLChangeInternal(sender, e);
		}

		/// <summary>
		/// Marks the content as changed and pushes the TextBox Text or CheckBox IsChecked binding
		/// to its source before PLChange, so the model sees the new value. Exceptions are caught
		/// and not passed on.
		/// </summary>
		private void PLChangeInternal(object sender, RoutedEventArgs e)
		{
			string exceptionStr = null;
			try
			{
				if (_plRecalcable == null)
				{
					return;
				}

				controlContentChanged = true;
				BindingExpression bindingExpression = null;
				if (sender is TextBox)
				{
					bindingExpression = (sender as TextBox).GetBindingExpression(TextBox.TextProperty);
				}
				else if (sender is CheckBox)
				{
					bindingExpression = (sender as CheckBox).GetBindingExpression(CheckBox.IsCheckedProperty);
				}
				if (bindingExpression != null)
				{
					if (sender is DBFieldTextBox)
					{
						DBFieldTextBox dbftb = sender as DBFieldTextBox;
						// If pushing the value makes a non-String field show different text, the
						// typed text, caret and selection are restored, so typing continues
						// undisturbed.
						if (dbftb.DataType != DataTypeEnum.String)
						{
							int oldSelectionStart = dbftb.SelectionStart;
							int oldSelectionLength = dbftb.SelectionLength;
							string oldText = dbftb.Text;
							bindingExpression.UpdateSource();
							if (!dbftb.Text.Equals(oldText))
							{
								dbftb.Text = oldText;
								dbftb.SelectionStart = oldSelectionStart;
								dbftb.SelectionLength = oldSelectionLength;
							}
						}
						else
						{
							bindingExpression.UpdateSource();
						}
					}
					else if (!(sender is CheckBox) || !(sender as CheckBox).Name.Equals("UseSelectionCheckBox"))
					{
						bindingExpression.UpdateSource();
					}
				}

				_plRecalcable.PLChange(sender, e);
			}
			catch (Exception thex)
			{
				exceptionStr = thex.ToString();
			}
		}

		public void PLRecalc_Raise_Fix(object sender, RoutedEventArgs e)
		{
			// Public entry to the recalc step for callers outside this class.
			PLRecalcInternal(sender, e);
		}

		/// <summary>
		/// Runs PLRecalc and then PLValidate. An exception is passed to ExceptionAlertOnce. The
		/// finally block clears the change flag on every path, including the early return.
		/// </summary>
		private void PLRecalcInternal(object sender, EventArgs e)
		{
			string exceptionStr = null;
			try
			{
				if (_plRecalcable == null)
				{
					return;
				}
				_plRecalcable.PLRecalc(sender, e);
				_plRecalcable.PLValidate(sender, e);
			}
			catch (Exception thex)
			{
				Util.Diagnostics.Debug.ExceptionAlertOnce(thex);
				exceptionStr = thex.ToString();
			}
			finally
			{
				controlContentChanged = false;
			}
		}

		#endregion Handle change&recalc
	}
}
