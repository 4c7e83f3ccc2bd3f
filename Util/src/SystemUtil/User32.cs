using System;
using System.Runtime.InteropServices;
using Util.Diagnostics;

namespace Util.SystemUtil
{
    /// <summary>
    /// user32 calls that let another process bring its window to the foreground. Windows only:
    /// elsewhere the library is missing and the calls throw, or answer false when asked not to
    /// throw.
    /// </summary>
    public static class User32
    {
        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool AllowSetForegroundWindow(int dwProcessId);

        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll")]
        private static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint lpdwProcessId);

        /// <summary>
        /// Lets the process that owns the top-level window with this title set the foreground
        /// window. False when no such window is found or the call fails; with throwOnError false
        /// a failure (e.g. no user32 on this machine) is logged instead of thrown.
        /// </summary>
        public static bool AllowSetForegroundWindow(string windowTitle, bool throwOnError)
        {
            try
            {
                IntPtr hWnd = FindWindow(null, windowTitle);
                if (hWnd == IntPtr.Zero)
                    return false;

                uint processId;
                GetWindowThreadProcessId(hWnd, out processId);
                return AllowSetForegroundWindow((int)processId);
            }
            catch (Exception e)
            {
                if (throwOnError)
                    throw;
                Trace.ExceptionWrite("AllowSetForegroundWindow", e);
                return false;
            }
        }
    }
}
