// Stand-in for the product's logging library (GfiLogging): a small working logger that writes
// each entry as one line on standard error: time, type and the formatted message.
using System;

namespace GfiLogging
{
    public enum GFILogType
    {
        Error,
        Warning,
        Information
    }

    public static class GFILog
    {
        private static readonly object sync = new object();

        public static void LogEntry(GFILogType type, string message, params object[] args)
        {
            string text = message;
            if (args != null && args.Length > 0)
            {
                try { text = string.Format(message, args); }
                catch (FormatException) { text = message + " " + string.Join(" ", args); }
            }
            lock (sync)
                Console.Error.WriteLine("{0:yyyy-MM-dd HH:mm:ss} {1}: {2}", DateTime.Now, type, text);
        }

        public static void LogError(string message, params object[] args)
        {
            LogEntry(GFILogType.Error, message, args);
        }

        public static void LogWarning(string message, params object[] args)
        {
            LogEntry(GFILogType.Warning, message, args);
        }

        public static void LogInfo(string message, params object[] args)
        {
            LogEntry(GFILogType.Information, message, args);
        }
    }
}
