// Stand-in for the installer host's log (TeldaLin.Assist.Core.Logger); see README, stubs/InstallerHost.
using System;
using System.IO;

namespace TeldaLin.Assist.Core
{
    /// <summary>
    /// The host's log. Tasks write through the static methods; the last Logger created by the host
    /// receives the lines.
    /// </summary>
    public class Logger
    {
        private static TextWriter output = Console.Out;

        public Logger(TextWriter writer)
        {
            output = writer;
        }

        public static void Log(string format, params object[] args) { Write("LOG", format, args); }

        public static void LogDebug(string format, params object[] args) { Write("DEBUG", format, args); }

        public static void LogInfo(string format, params object[] args) { Write("INFO", format, args); }

        public static void LogWarning(string format, params object[] args) { Write("WARNING", format, args); }

        public static void LogError(string format, params object[] args) { Write("ERROR", format, args); }

        private static void Write(string level, string format, object[] args)
        {
            // A message without arguments may hold braces (exception texts), so it is not formatted.
            string message = args == null || args.Length == 0 ? format : string.Format(format, args);
            lock (typeof(Logger))
            {
                output.WriteLine("{0:HH:mm:ss} {1}: {2}", DateTime.Now, level, message);
            }
        }
    }
}
