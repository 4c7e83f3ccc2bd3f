/*
 * Moves keyboard focus between the controls of a window, either by walking the logical tree for
 * the next usable tab stop or by repeating WPF's own MoveFocus traversal. FindNextTabStop drives a
 * depth-first search that wraps to the first tab stop when nothing follows the anchor. The
 * SetFocusTo methods pass its result to SetFocusToControl, which sends date pickers and combo
 * dialogs to their inner text box and makes sure a DataGrid has a row and cell to land on.
 * Keyboard focus is global state that all of these read or change.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows;
using WPFUtil.Controls;
using WPFUtil.PLRecalcableSupport;

namespace WPFUtil.WindowSupport
{
  public static class FocusSupport
  {
    #region DoTrace

    [Conditional("DEBUG")]
    public static void DoTrace( string str )
    {
    }

    #endregion

    #region SetFocusToFirstTabStop

    public static void SetFocusToFirstTabStop( object obj )
    {
      SetFocusToFirstTabStopAfterObject( obj, null );
    }

    /// <summary>
    /// Finds the first tab stop but steps past TabItem and ImageButton stops. Because
    /// FindNextTabStop wraps around, the loop ends when it comes back to the first such stop. In a
    /// tree holding only these, the result can be an ImageButton, while a TabItem result is never
    /// focused.
    /// </summary>
    public static void SetFocusToFirstTabStopSkipTabs( object obj )
    {
      Control tabStop = FindNextTabStop( obj, null, false );
      if( tabStop is TabItem || tabStop is ImageButton )
      {
        tabStop.UpdateLayout();
        Control firstTabStop = tabStop;

        do
        {
          tabStop = FindNextTabStop( obj, tabStop, false );
        }
        while( tabStop != null && ( tabStop is TabItem || tabStop is ImageButton ) &&
               tabStop != firstTabStop );
      }

      if( tabStop != null && !( tabStop is TabItem ) )
      {
        SetFocusToControl( tabStop );
      }
    }

    /// <summary>
    /// Extension that pushes focus out of the given control. After the first MoveFocus, while focus
    /// still lies inside the control, it moves on from the newly focused control, at most ten more
    /// times. It stops early if the focused element is not a Control, and a non-Control argument
    /// leaves focus unchanged.
    /// </summary>
    public static void SetFocusToFirstTabStopAfterObject( this object obj )
    {
      if( obj is Control )
      {
        Control ctrl = obj as Control;
        ctrl.MoveFocus( new TraversalRequest( FocusNavigationDirection.Next ) );
        int loopGuard = 10;
        while( ctrl.IsAncestorOf( Keyboard.FocusedElement as DependencyObject ) && loopGuard-- > 0 )
        {
          // The cast gives null when the focused element is not a Control, and the loop then stops.
          ctrl = Keyboard.FocusedElement as Control;
          if( ctrl == null )
          {
            break;
          }
          ctrl.MoveFocus( new TraversalRequest( FocusNavigationDirection.Next ) );
        }
      }
      var e = Keyboard.FocusedElement;
    }

    /// <summary>
    /// Searches forward from the top of the tree, or after afterCtrl, and focuses the result when
    /// one exists; the trace calls are kept only in DEBUG builds.
    /// </summary>
    private static void SetFocusToFirstTabStopAfterObject
     ( object obj, Control afterCtrl )
    {
      if( obj is Control )
      {
        DoTrace( ">>" + ( obj as Control ).Name );
      }
      else
      {
        DoTrace( ">>" );
      }
      Control tabStop = FindNextTabStop( obj, afterCtrl, false );

      if( tabStop != null )
      {
        SetFocusToControl( tabStop );
      }
    }

    /// <summary>
    /// Date pickers and combo dialogs take focus in a text box inside their visual tree, so focus
    /// is sent there instead of to the outer control.
    /// </summary>
    private static Control GetFocusChild( Control ctrl )
    {
      // Control typer som har en child som kan ha fokus:
      if( ctrl is DatePicker || ctrl is DBFieldSupport.DBFieldComboDialog )
      {
        return PLRecalcableHelper.FindTextBoxInVisualTree( ctrl );
      }

      return ctrl;
    }

    #endregion

    #region SetFocusToControl

    /// <summary>
    /// Null is ignored; Focus and Keyboard.Focus are both called on the control chosen by
    /// GetFocusChild.
    /// </summary>
    public static void SetFocusToControl( Control tabStop )
    {
      if( tabStop != null )
      {
        tabStop = GetFocusChild( tabStop );
        
        tabStop.Focus();
        Keyboard.Focus( tabStop );

        // Vi måste garantera att det finns en rad markerad i DataGriden. Annars 
        // kommer man aldrig dit.
        if( tabStop is System.Windows.Controls.DataGrid )
        {
          SetFocusToDataGridCurrentRow( tabStop as System.Windows.Controls.DataGrid );
        }
        var kbFoc = System.Windows.Input.Keyboard.FocusedElement;
      }
    }

    /// <summary>
    /// If the search from afterCtrl finds nothing, it is repeated with no anchor, which returns the
    /// first tab stop in the tree. Stepping forward from the last stop therefore wraps to the
    /// first.
    /// </summary>
    public static Control FindNextTabStop( object obj, Control afterCtrl, bool backwards )
    {
      Control previousCtrl = null;

      object ctrl = FindTabStopRecursive( obj, ref afterCtrl, backwards, ref previousCtrl );
      if( ctrl == null )
      {
        afterCtrl = null;
        ctrl = FindTabStopRecursive( obj, ref afterCtrl, backwards, ref previousCtrl );
      }
      return ctrl as Control;
    }

    /// <summary>
    /// Depth-first walk in logical-tree order that keeps its progress in the ref arguments.
    /// afterCtrl stays set until the anchor is reached and is then cleared, so the next tab stop
    /// met is returned. previousCtrl records the last tab stop seen before the anchor, and a
    /// backwards search returns it on reaching the anchor. Only FrameworkElement children are
    /// visited, and a backwards search from the first tab stop returns null here.
    /// </summary>
    private static Control FindTabStopRecursive( object tree, ref Control afterCtrl,
     bool backwards, ref Control previousCtrl )
    {
      if( tree == null )
      {
        return null;
      }

      if( tree is Control )
      {
        Control ctrl = tree as Control;
        // Becomes true only for an enabled, visible control that is not a read-only text box or an
        // unselected TabItem; a DatePicker passes the focusable and tab-stop tests by its type
        // alone.
        bool isTabStop = false;

        // Exception TabItem: In TabItem tabstop is false
        // Exception DatePicker: TabStop is true but Focusable is false, IsTabStop is true
        if( ( ctrl.Focusable || ctrl is DatePicker ) && ( ctrl.IsTabStop || ctrl is DBFieldSupport.DBFieldComboDialog || ctrl is DatePicker ) &&
            ctrl.IsEnabled &&
            ( !( ctrl is TextBoxBase ) || !( ctrl as TextBoxBase ).IsReadOnly ) &&
            ( !( ctrl is TabItem ) || ( ctrl as TabItem ).IsSelected ) &&
            ctrl.IsVisible )
        {
          isTabStop = true;
        }

        // check for first tabstop
        if( isTabStop && afterCtrl == null )
        {
          return ctrl;
        }
        if( ctrl == afterCtrl )
        {
          if( backwards )
          {
            return previousCtrl;
          }
          else
          {
            afterCtrl = null;
          }
        }
        else if( afterCtrl != null && isTabStop )
        {
          previousCtrl = ctrl;
        }
      }
      foreach(var child in LogicalTreeHelper.GetChildren( tree as DependencyObject ))
      {
        if( child is FrameworkElement )
        {
          Control foundCtrl = FindTabStopRecursive( child, ref afterCtrl, backwards, ref previousCtrl );
          if( foundCtrl != null )
          {
            return foundCtrl;
          }
        }
      }
      return null;
    }

    [Conditional( "DEBUG" )]
    private static void DebugCheckTabStop( Control ctrl )
    {
      if( ctrl.Focusable && ctrl.IsTabStop && ctrl.IsEnabled && ctrl.IsVisible )
      {
      }
    }

    #endregion

    #region SetFocusToNamedButton

    /// <summary>
    /// Focuses the first Button whose Name contains the given text, checking each node before its
    /// children, and reports whether one was found.
    /// </summary>
    public static bool SetFocusToNamedButton( object obj, string uniquePartOfName )
    {
      if( obj == null )
      {
        return false;
      }

      if( obj is Button )
      {
        Button btn = obj as Button;

        if( btn.Name.Contains( uniquePartOfName ) )
        {
          btn.Focus();
          Keyboard.Focus( btn );
          var kbFoc = Keyboard.FocusedElement;

          return true;
        }
      }

      foreach(var child in LogicalTreeHelper.GetChildren( obj as DependencyObject ))
      {
        if( child is FrameworkElement )
        {
          if( SetFocusToNamedButton( child, uniquePartOfName ) )
          {
            return true;
          }
        }
      }
      return false;
    }

    #endregion

    #region SetFocusToNextTabStop

    /// <summary>
    /// Direction follows the Shift keys as they are held at each step: Previous when either Shift
    /// is down, otherwise Next. MoveFocus is always requested from oriControl.
    /// </summary>
    public static void SetFocusToNextTabStop( this Control oriControl )
    {
      FrameworkElement firstCtrl = null;
      // Repeats MoveFocus until a Focusable FrameworkElement or any other element has focus, or focus
      // comes back to the first element reached, which stops a cycle of non-focusable elements.
      while( true )
      {
        if( Keyboard.IsKeyDown( Key.LeftShift ) || Keyboard.IsKeyDown( Key.RightShift ) )
        {
          oriControl.MoveFocus( new TraversalRequest( FocusNavigationDirection.Previous ) );
        }
        else
        {
          oriControl.MoveFocus( new TraversalRequest( FocusNavigationDirection.Next ) );
        }
        var v = Keyboard.FocusedElement;
        if( v == null )
        {
          break;
        }
        if( v is FrameworkElement )
        {
          FrameworkElement ctrl = v as FrameworkElement;
          if( firstCtrl == null )
          {
            firstCtrl = ctrl;
          }
          else if( firstCtrl == ctrl )
          {
            break;
          }

          if( ctrl.Focusable )
          {
            break;
          }
        }
        else
        {
          break;
        }
      }
      var e = System.Windows.Input.Keyboard.FocusedElement;
    }

    #endregion

    #region SetFocusToDataGridCurrentRow

    /// <summary>
    /// With no selected row, row 0 is selected first; if the selection is still -1, as with an
    /// empty grid, nothing is focused. Otherwise focus goes to the first column whose cell is found
    /// and is a tab stop, and column 0 is used when none qualifies.
    /// </summary>
    public static void SetFocusToDataGridCurrentRow( System.Windows.Controls.DataGrid dg )
    {
      int ix = dg.SelectedIndex;
      if( ix == -1 )
      {
        dg.SelectedIndex = 0;
      }

      ix = dg.SelectedIndex;
      if( ix != -1 )
      {
        int cIx = -1;
        DataGridCell ctrl = null;

        for( int i = 0; i < dg.Columns.Count; ++i )
        {
          ctrl = DataGrid.Utilities.GetDataGridCell( dg, ix, i );
          if( ctrl != null && ctrl.IsTabStop )
          {
            cIx = i;
            break;
          }
        }

        if( cIx == -1 )
        {
          cIx = 0;
        }
        DataGrid.Utilities.SetFocusToGridCell( dg, ix, cIx );
        var e = System.Windows.Input.Keyboard.FocusedElement;
      }
    }

    public static void SetFocusToGridCell( System.Windows.Controls.DataGrid dg, int rowIx, int colIx )
    {
      DataGrid.Utilities.SetFocusToGridCell( dg, rowIx, colIx );
    }

    #endregion
  }
}
