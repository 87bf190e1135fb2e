using System;
using System.IO;

namespace IPPPrint
{
    /// <summary>
    /// Writes the program's log, one line an entry: the time, the level and the message. Lines go
    /// to standard error until MainWindow.InitializeLog opens the log file.
    /// </summary>
    public static class Logger
    {
        /// <summary>
        /// Where the lines are written.
        /// </summary>
        public static TextWriter Output { get; set; } = Console.Error;

        /// <summary>
        /// Logs a message, and the exception where one is given.
        /// </summary>
        public static void Debug(string message, Exception exception)
        {
            Write("DEBUG", exception == null ? message : message + " " + exception);
        }

        /// <summary>
        /// Logs an exception.
        /// </summary>
        public static void Error(Exception exception)
        {
            Write("ERROR", exception.ToString());
        }

        private static void Write(string level, string text)
        {
            Output.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {level} {text}");
        }
    }
}
