using Util.Diagnostics;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Runtime.InteropServices;

namespace WPFUtil.WindowSupport
{
  /// <summary>
  /// Win32 wrappers for window styles, foreground focus and repainting, plus lookup of the active
  /// WPF window.
  /// </summary>
  public class WindowSupport
  {
    // Used when calling GetWindowsLong and SetWindowLong
    // to get and set the style of the window.
    private const int GWL_STYLE = (-16);
    private const int GWL_EXSTYLE = (-20);

    // Defines the values of style that we 
    // may want to set to the window.
    private const int WS_MAXIMIZEBOX = 0x10000;
    private const int WS_MINIMIZEBOX = 0x20000;
    private const int WS_DISABLED= 0x8000000;

    private const int WS_EX_CONTEXTHELP = 0x0400;

    private const int WM_SYSCOMMAND = 0x0112;
    private const int SC_CONTEXTHELP = 0xF180;

    #region ModifyWindowStyleFlags

    [DllImport( "user32.dll", EntryPoint = "GetWindowLong", SetLastError = true )]
    public static extern Int32 GetWindowLong( IntPtr hWnd, Int32 nIndex );

    // This prototype applies to the Win32 API on 32 bit platforms.
    [DllImport( "user32.dll", EntryPoint = "SetWindowLong" )]
    static extern Int32 SetWindowLong32( IntPtr hWnd, Int32 nIndex, Int32 dwNewLong );

    // This prototype applies to the Win32 API on 64 bit platforms.
    [DllImport( "user32.dll", EntryPoint = "SetWindowLongPtr" )]
    static extern IntPtr SetWindowLongPtr64(IntPtr hWnd, Int32 nIndex, IntPtr dwNewLong);

    /// <summary>
    /// Makes the window the foreground window
    /// </summary>
    /// <param name="hWnd">The HWND.</param>
    /// <returns>If the function succeedes it returns true.</returns>
    [DllImport("USER32.DLL")]
    public static extern bool SetForegroundWindow(IntPtr hWnd);

    /// <summary>
    /// Invalidates the region.
    /// </summary>
    /// <param name="hWnd">The Window Handle.</param>
    /// <param name="lpRect">The pointer to the region.</param>
    /// <param name="bErase">if set to <c>true</c> [erase background].</param>
    /// <returns>If the function succeedes it returns true.</returns>
    [DllImport("user32.dll")]
    static extern bool InvalidateRect(IntPtr hWnd, IntPtr lpRect, bool bErase);

    [DllImport("user32.dll")]
    static extern bool UpdateWindow(IntPtr hWnd);
    #endregion

    #region GetHwnd

    private static IntPtr GetHwnd( Window wnd )
    {
      WindowInteropHelper windowHelper = new WindowInteropHelper( wnd);
      return windowHelper.Handle;
    }

    #endregion

    #region SetMaximizeButtonDisabled

    public static void DisableMaximizeButton( Window wnd )
    {
      ModifyWindowStyleFlags( wnd, 0, WS_MAXIMIZEBOX );
    }

    internal static void ModifyWindowStyleFlags( Window wnd, int flagsToAdd, int flagsToDelete )
    {
      IntPtr winHandle = GetHwnd(wnd);
      int styleFlags = GetWindowLong(winHandle, GWL_STYLE);
      // Flags are added before deletion, so a flag present in both arguments ends up cleared.
      styleFlags = (styleFlags | flagsToAdd) & ~flagsToDelete;
      // The handle must exist, i.e. the window has been shown or its source created; before that
      // GetHwnd returns IntPtr.Zero.
      SetWindowLongPtr(winHandle, GWL_STYLE, styleFlags);
    }

    #endregion

    #region ModifyWindowExStyleFlags

    internal static void ModifyWindowExStyleFlags( Window wnd, int flagsToAdd, int flagsToDelete )
    {
      IntPtr winHandle = GetHwnd(wnd);
      int styleFlags = GetWindowLong(winHandle, GWL_EXSTYLE);
      styleFlags = (styleFlags | flagsToAdd) & ~flagsToDelete;
      SetWindowLongPtr(winHandle, GWL_EXSTYLE, styleFlags);
    }

    #endregion

    #region SetWindowLongPtr

    static public IntPtr SetWindowLongPtr( IntPtr hWnd, Int32 nIndex, Int32 dwNewLong )
    {
      // On a 64-bit process SetWindowLongPtr is the exported entry point; the 32-bit user32
      // exports only SetWindowLong.
      if ( IntPtr.Size == 8 )
        return SetWindowLongPtr64(hWnd, nIndex, new IntPtr(dwNewLong));
      else
        return new IntPtr( SetWindowLong32(hWnd, nIndex, dwNewLong ) );
    }

    #endregion

    public static void DisableMinimizeAndMaximizeButton( Window wnd )
    {
      // You can also use this method to set the flags for
      // minimize and maximize button.
      ModifyWindowStyleFlags( wnd, 0, WS_MINIMIZEBOX | WS_MAXIMIZEBOX );
    }

    public static void EnableWindow( Window wnd )
    {
      ModifyWindowStyleFlags( wnd, 0, WS_DISABLED );
    }

    #region SetForegroundWindow
    /// <summary>
    /// Sets the foreground window.
    /// </summary>
    /// <param name="hWnd">The Window Handle.</param>
    public static void SetForegroundWindowHandle( IntPtr hWnd )
    {
      SetForegroundWindow(  hWnd );
    }

    public static void SetForegroundWindow(Window window)
    {
      WindowInteropHelper win = new WindowInteropHelper(window);
      SetForegroundWindow(win.Handle);
    }

    public static bool ModalDialogIsOpen()
    {
      
      // Any visible Dialog counts as modal. The name is traced only when it differs from the last
      // one logged, so repeated polling does not flood the trace.
      foreach(Window window in Application.Current.Windows)
      {
        if (window is Dialog.Dialog && window.IsVisible)
        {
          string name = window.Title + " " + window.GetType().ToString();
          if (!name.Equals(LastLoggedModalDialogIsOpen))
          {
            Trace.Write($"ModalDialogIsOpen:{name}");
            LastLoggedModalDialogIsOpen = name;
          }
          return true;
        }
      }
      return false;
    }

    public static string LastLoggedModalDialogIsOpen = string.Empty;

    /// <summary>
    /// When using a COM object sometimes there is a problem getting the correct active window.
    /// To get the active window from a COM call you can assign that Window.
    /// </summary>
    public static Window ActiveCOMWindow { get; set; }

    public static Window GetActiveWindow()
    {
      Window activeWindow = null;

      try
      {
        if (Application.Current == null || Application.Current.Windows == null)
        {
          // if the application /process isn't run directly from a user interface.
          // For example, when your application performs server-side work of
          // activations and starts up the runtime externally to execute that work,
          // there is no need to create a message loop or a
          // user interface. Therefore no object of Application class is created.
          // In that case, for example when called through COM, the active window
          // can't be taken from Application.Current.Windows.
          activeWindow = ActiveCOMWindow;
        }
        else
        {
          // Without a break, the last active window in the collection wins.
          foreach (Window window in Application.Current.Windows)
          {
            if (window.IsActive)
            {
              activeWindow = window;
            }
          }
        }

        // When no window is active, e.g. the application is in the background, the main window is
        // used.
        if (activeWindow == null && Application.Current != null)
        {
          activeWindow = Application.Current.MainWindow;
        }

      }
      catch (Exception ex)
      {
        Trace.ExceptionWrite("i GetActiveWindow",ex);
      }
      return activeWindow;
    }

    public static bool InvalidateWindow(Window window)
    {
      if (window == null)
      {
        return false;
      }
      IntPtr winHandle = GetHwnd(window);
      return InvalidateRect(winHandle, IntPtr.Zero, true) && UpdateWindow(winHandle);
    }

    public static bool InvalidateActiveWindow()
    {
      return InvalidateWindow(GetActiveWindow());
    }

    internal static void ShowTitleBarHelpButton(Window wnd, HwndSourceHook hook) 
    {
      // Attach the method that will process the Windows messages
      HwndSource src = PresentationSource.FromVisual(wnd) as HwndSource;   
      // Throws if the window has no HwndSource yet, so call this after the window is shown or its
      // source is initialized.
      ModifyWindowExStyleFlags(wnd, WS_EX_CONTEXTHELP, 0);
      src.AddHook(hook);
    }

    public static bool IsSDKContextHelpMessage(int msg, IntPtr wParam)
    {
      // The low four bits of wParam for WM_SYSCOMMAND are used by the system and must be masked
      // off before comparing.
      return msg == WM_SYSCOMMAND && ( (int) wParam & 0xFFF0 ) == SC_CONTEXTHELP;
    }
    #endregion
  }
}
