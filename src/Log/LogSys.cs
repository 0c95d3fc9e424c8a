using System;

namespace Log
{
    /// <summary>The server log for code that has no ILogger of its own: lines to standard error.</summary>
    public static class LogSys
    {
        public static void Info(string message) => Console.Error.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss} INFO {message}");

        public static void Warn(string message) => Console.Error.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss} WARN {message}");

        public static void Warn(string format, params object[] args) => Warn(string.Format(format, args));
    }
}
