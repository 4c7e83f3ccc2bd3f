/*
 * Provides debug helpers built on System.Diagnostics and the app's Trace log. The Assert overloads
 * break into the debugger when the condition is false and the "ShowAssert" app setting allows it.
 * ExceptionAlert formats an exception, with its inner exception appended, and writes it through
 * Trace.Write; ExceptionAlertOnce filters that by caller file and line first. Members marked
 * Conditional("DEBUG") have their call sites removed when the calling build does not define DEBUG.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Util.Diagnostics
{
  using Object = System.Object;
  public class Debug
  {
  
    /// <summary>
    /// Wraps System.Diagnostics.Debugger, except that Break here only writes a line to the trace
    /// log and does not stop execution.
    /// </summary>
    public class Debugger
    {
      [Conditional("DEBUG")]
      public static void DebugBreak()
      {
        System.Diagnostics.Debugger.Break();
      }

      public static bool IsAttached { get { return System.Diagnostics.Debugger.IsAttached; } }

      public static void Break()
      {
        Util.Diagnostics.Trace.Write("Break called.");
      }

      public static bool Launch()
      {
        return System.Diagnostics.Debugger.Launch();
      }
    }

    /// <summary>
    /// Only the exact strings "True" or "1" enable asserts; the match is case sensitive, so "true"
    /// or a missing key gives false.
    /// </summary>
    public static bool ShowAssert()
    {
      string retval = System.Configuration.ConfigurationManager.AppSettings["ShowAssert"];
      if (retval != null)
      {
        if (retval.Equals("True") || retval.Equals("1"))
          return true;
      }
      return false;
    }

    [Conditional("DEBUG")]
    public static void Assert(bool condition)
    {
      // Short-circuit order means the configuration is read only for a failed condition.
      if (!condition && ShowAssert())
      {
        // The Timer constructor starts timing at once, and Stop returns elapsed milliseconds, so
        // the break happens only when fewer than 200 ms pass between the two.
        Timer t = new Timer();
        try
        {
        }
        catch (System.Exception)
        {
        }
        if (t.Stop() < 200)
           System.Diagnostics.Debugger.Break();
      }
    }

    [Conditional("DEBUG")]
    public static void Assert(bool condition, String message)
    {
      // Same test as the one-argument overload, written as one expression; the timer is created
      // only after both earlier checks pass.
      if (!condition && ShowAssert() && (new Timer()).Stop() < 200)
        System.Diagnostics.Debugger.Break();
    }

    [Conditional("DEBUG")]
    public static void Assert(bool condition, String message, String detailMessage)
    {
      if (!condition && ShowAssert() && (new Timer()).Stop() < 200)
        System.Diagnostics.Debugger.Break();
    }

    [Conditional("DEBUG")]
    public static void Write(Object value)
    {
    }

    [Conditional("DEBUG")]
    public static void Write(String message)
    {
    }

    [Conditional("DEBUG")]
    public static void Write(Object value, String category)
    {
    }

    [Conditional("DEBUG")]
    public static void Write(String message, String category)
    {
    }

    [Conditional("DEBUG")]
    public static void WriteIf(bool condition, Object value)
    {
    }

    [Conditional("DEBUG")]
    public static void WriteIf(bool condition, String message)
    {
    }

    [Conditional("DEBUG")]
    public static void WriteIf(bool condition, Object value, String category)
    {
    }

    [Conditional("DEBUG")]
    public static void WriteIf(bool condition, String message, String category)
    {
    }

    [Conditional("DEBUG")]
    public static void WriteLine(Object value)
    {
    }

    [Conditional("DEBUG")]
    public static void WriteLine(String message)
    {
    }

    [Conditional("DEBUG")]
    public static void WriteLine(Object value, String category)
    {
    }

    [Conditional("DEBUG")]
    public static void WriteLine(String message, String category)
    {
    }

    [Conditional("DEBUG")]
    public static void WriteLineIf(bool condition, Object value)
    {
    }

    [Conditional("DEBUG")]
    public static void WriteLineIf(bool condition, String message)
    {
    }

    [Conditional("DEBUG")]
    public static void WriteLineIf(bool condition, Object value, String category)
    {
    }

    [Conditional("DEBUG")]
    public static void WriteLineIf(bool condition, String message, String category)
    {
    }

    [Conditional("DEBUG")]
    public static void Trace(String message)
    {
      // Prefixes the current time of day, and Trace.Write adds its own time stamp in front of
      // that.
      Util.Diagnostics.Trace.Write(DateTime.Now.TimeOfDay.ToString() + " " + message);
    }

    /// <summary>
    /// In case of an exception, create a log entry.
    /// To be used when something really should not happen.
    /// </summary>
    public static void ExceptionAlert(System.Exception ex)
    {
      // A null exception throws NullReferenceException here.
      string msg = ex.ToString();
      if (ex.InnerException != null)
      {
        string innerMsg = ex.InnerException.ToString();
        if (innerMsg.Length > 0)
          msg += " Inner ex: " + innerMsg;
      }
      Util.Diagnostics.Trace.Write("ExceptionAlert: " + msg);
    }

    /// <summary>
    /// Holds "file:line" keys of sites that have already logged; it is never cleared, so each site
    /// logs at most once per process, and it is shared across threads, hence the lock.
    /// </summary>
    private static readonly System.Collections.Generic.HashSet<string> exceptionAlertOnceSites = new System.Collections.Generic.HashSet<string>();

    /// <summary>
    /// Like ExceptionAlert but writes only the first time per call site (file + line).
    /// Use for catches that run repeatedly (e.g. every poll) and would otherwise flood the log.
    /// </summary>
    public static void ExceptionAlertOnce(System.Exception ex,
        [System.Runtime.CompilerServices.CallerFilePath] string file = "",
        [System.Runtime.CompilerServices.CallerLineNumber] int line = 0)
    {
      // HashSet.Add returns false for a key already present, e.g. a second catch at "Poller.cs:42"
      // returns here. ExceptionAlert runs outside the lock so the file write does not hold up
      // other callers.
      lock (exceptionAlertOnceSites)
      {
        if (!exceptionAlertOnceSites.Add(file + ":" + line))
          return;
      }
      ExceptionAlert(ex);
    }

    [Conditional("DEBUG")]
    public static void Break()
    {
    }

    [Conditional("DEBUG")]
    public static void BreakIf(bool condition)
    {
    }

    /// <summary>
    ///  To be used in tight loops, i.e. inside cycling animations.
    /// </summary>
    /// <param name="sinceLast"></param>
    /// <param name="checkTicks"></param>
    [Conditional("DEBUG")]
    public static void CheckSinceLast(System.Diagnostics.Stopwatch sinceLast, Int32 checkTicks)
    {
      if (sinceLast != null)
      {
        long dummy = sinceLast.ElapsedMilliseconds;
      }
    }

    /// <summary>
    /// To be used in tight loops, i.e. used at start of cycling animation.
    /// </summary>
    [Conditional("DEBUG")]
    public static void ResetSinceLast(ref System.Diagnostics.Stopwatch sinceLast)
    {
      // Through the ref parameter a null Stopwatch is replaced with a new one; an existing one is
      // reset to zero. Either way it is started afterwards.
      if (sinceLast != null)
      {
        sinceLast.Reset();
      }
      else
      {
        sinceLast = new System.Diagnostics.Stopwatch();
      }
      sinceLast.Start();
    }

  }
}
