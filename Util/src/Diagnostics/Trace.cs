using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Security.Policy;
using System.Text.RegularExpressions;
using Util.DataTypeExtension;

namespace Util.Diagnostics
{
  /// <summary>
  /// An append-only log under ApplicationData with a file per application name. Text registered
  /// with AddNoLogString is removed before writing.
  /// </summary>
  public class Trace
  {
    /// <summary>
    /// Skriver alltid till log
    /// </summary>
    public static void ExceptionWrite(string message, Exception ex)
    {
      string msg = ex.ToString();
      if (ex.InnerException != null)
      {
        string innerMsg = ex.InnerException.ToString();
        if (innerMsg.Length > 0)
          msg += " Inner ex: " + innerMsg;
      }
      Util.Diagnostics.Trace.Write("Exception " + message + ":\r\n" + msg);
    }

    #region Performance test

    /// <summary>
    /// Performance test info class
    /// </summary>
    private class PerformanceTestInfo
    {
      public Timer performanceTestTimer;
      public string performanceTestMessage;
      public long allocatedMemory;
      public PerformanceTestInfo(string message)
      {
        performanceTestMessage = message;
        performanceTestTimer = new Timer();
        allocatedMemory = GC.GetTotalMemory(true);
      }
    }

    /// <summary>
    /// Ta bort äldre poster från loggen.
    /// </summary>
    public static void TrimOldEntries()
    {
      try
      {
        string path = GetTraceFileName();
        if (!File.Exists(path))
          return;
        // If the current year is 2030, the limit is 2026, so sessions whose header year is 2026 or
        // later are kept.
        int limitYear = DateTime.Now.Year - 4;
        string content = File.ReadAllText(path);
        int cutAt = -1;
        var matches = Regex.Matches(content, @"App started (.*?), version:");
        foreach (Match m in matches)
        {
          Match yearMatch = Regex.Match(m.Groups[1].Value, @"\b(\d{4})\b");
          if (!yearMatch.Success) continue;
          int year = int.Parse(yearMatch.Groups[1].Value);
          if (year >= limitYear)
          {
            // If the first dated header is already recent, nothing is cut.
            if (cutAt < 0)
              break;
            // Cut from the separator line that precedes this header, if present.
            int sep = content.LastIndexOf("\n=====", m.Index, StringComparison.Ordinal);
            // Everything before the first recent header is cut, along with the "=====" separator
            // line that precedes it.
            cutAt = sep >= 0 ? sep + 1 : content.LastIndexOf('\n', m.Index) + 1;
            break;
          }
          // Only old entries so far; cut everything unless a newer header follows.
          cutAt = content.Length;
        }
        if (cutAt > 0)
        {
          // The file is rewritten as UTF-8 without a BOM, while Write appends using StreamWriter's
          // default encoding.
          File.WriteAllText(path, content.Substring(cutAt), new UTF8Encoding(false));
          // This note is written after the trim, so it survives as the first entry.
          Write("Loggen har kapats. Poster från före " + limitYear + " har tagits bort.");
        }
      }
      catch { }
    }

    static List<string> noLogStrings = new List<string>();
    public static void AddNoLogString(string noLogString)
    {
      noLogStrings.Add( noLogString );
    }
    public static string ApplicationName
    {
      get;
      set;
    }

    public static string GetTraceFileDirectory()
    {
      String retval = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "branelia");
      Util.IO.DirectoryUtil.CreateDirectoryIfNotExists(retval);
      return retval;
    }
    static string GetTraceFileName()
    {
      String fileName = ApplicationName;
      // Without ApplicationName, every application shares "ApplicationName.log".
      if (fileName.IsEmpty())
        fileName = "ApplicationName";
      return Path.Combine(GetTraceFileDirectory(), fileName + ".log");
    }
    public static bool TraceAll
    {
      get;
      set;
    }
    public static string TraceCondition
    {
      get;
      set;
    }
    /// <summary>
    /// Trace if TraceAll is true, or if the specified trace condition is included in TraceCondition (separated by semicolon).
    /// Conditions are case insensitive.
    /// </summary>
    public static void ConditionalTrace(string condition, string message )
    {
      try
      {
        // Om inte detta görs så uppdateras inte ConfigurationManager.AppSettings ifall php sätter dessa flaggor
        System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Configuration.ConfigurationUserLevel.PerUserRoamingAndLocal);
        // Conditions are wrapped in ';' on both sides so that only whole items match; "db" does
        // not match "dbx". A null TraceCondition throws, and that is logged.
        if ( TraceAll || (";" + TraceCondition.ToLower() + ";").Contains( ";" + condition.ToLower() + ";" ) )
        {
          Util.Diagnostics.Trace.Write(message);
        }
      }
      catch (Exception ex)
      {
        ExceptionWrite("Exception i ConditionalTrace", ex);
      }
    }

    /// <summary>
    /// Skriver meddelandet med tidsstämpel till loggfilen.
    /// </summary>
    public static void Write(String message)
    {
      WriteRaw(DateTime.Now.TimeOfDay.ToString() + " " + message + "\r\n");
    }

    // Add stopwatch to Trace.Write to avoid performance issues (more than 0.5 seconds of 5.2 used in Connection.Open).

    public static System.Diagnostics.Stopwatch TraceStopWatch = null;

    public static void WriteRaw(String message)
    {
      if (TraceStopWatch != null)
      {
        // The stopwatch accumulates time across calls because it is started and stopped without
        // being reset.
        TraceStopWatch.Start();
      }
      try
      {
        // The file is opened and closed on every write. Exceptions are swallowed, so logging
        // failures never reach callers.
        using (TextWriter tw = new StreamWriter(GetTraceFileName(), true))
        {
          foreach (string noLogString in noLogStrings)
          {
            message = message.Replace(noLogString, string.Empty);
          }
          tw.Write(message);
        }
      }
      catch { }
      if (TraceStopWatch != null)
      {
        TraceStopWatch.Stop();
      }
    }

    public static void Copy(string newFileName)
    {
      try
      {
        if (File.Exists(newFileName))
        {
          File.Delete(newFileName);
        }
        File.Copy(GetTraceFileName(), newFileName);
      }
      catch (Exception ex)
      {
        Util.Diagnostics.Debug.ExceptionAlert(ex);
      }
    }

    /// <summary>
    /// Set to true if you want performance log information
    /// </summary>
    public static bool WritePerformanceInfo
    {
      set;
      get;
    }
    public static void PerformanceTestWrite(string message)
    {
      if (WritePerformanceInfo)
      {
        Write("            #Prestandautredning: " + message);
      }
    }

    static int performanceTestLevel = 0;
    static List<PerformanceTestInfo> performanceTestinfo = new List<PerformanceTestInfo>();
    static long performanceTestTotalMemoryBase = 0;
    static string GetPerformanceTestIndent()
    {
      string indent = string.Empty;
      for (int i = 0; i < performanceTestLevel; ++i)
      {
        indent += " ";
      }
      return indent;
    }
    /// <summary>
    /// Start performance test with specified message
    /// </summary>
    /// <param name="message">Performance test message</param>
    /// <returns>The performance level (for use when stopping performance test)</returns>
    public static int PerformanceTestStart(string message)
    {
      if (WritePerformanceInfo)
      {
        if (performanceTestTotalMemoryBase == 0)
          performanceTestTotalMemoryBase = GC.GetTotalMemory(true);
        PerformanceTestWrite(GetPerformanceTestIndent() + message);
        performanceTestinfo.Add(new PerformanceTestInfo(message));
        // Returns the level before incrementing, so the outermost test is 0 and -1 means logging
        // is off.
        return performanceTestLevel++;
      }
      return -1;
    }

    /// <summary>
    /// Stop performance test for the specified level
    /// </summary>
    /// <param name="level">The performance level (returned by the initial call of PerformanceTestStart() )</param>
    public static void PerformanceTestStop(int level)
    {
      if (WritePerformanceInfo && level >= 0 && level < performanceTestinfo.Count)
      {
        // Stopping a level also discards every deeper unfinished test and resets nesting to this
        // level.
        performanceTestLevel = level;
        long ms = performanceTestinfo[level].performanceTestTimer.Stop();
        long allocatedMemory = GC.GetTotalMemory(true);
        PerformanceTestWrite(GetPerformanceTestIndent() + performanceTestinfo[level].performanceTestMessage +
                                string.Format(" ({0} ms, allocated: {1} bytes ({2}))", ms.ToString(), (allocatedMemory - performanceTestTotalMemoryBase).ToString(), (allocatedMemory - performanceTestinfo[level].allocatedMemory).ToString()));
        while (performanceTestinfo.Count > level)
        {
          performanceTestinfo.RemoveAt(performanceTestinfo.Count - 1);
        }
      }
    }

    #endregion
  }
}
