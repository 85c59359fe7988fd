/*
 * Writes log lines to standard error. Each line is local time in round-trip form, the level, and
 * the message built from format and args with the invariant culture; every public method goes
 * through Write.
 */
using System;
using System.Globalization;

namespace WinStore.Instrumentation
{
    /// <summary>
    /// Writes the store tasks' log lines to the standard error stream.
    /// </summary>
    public static class Log
    {
        public static void LogVerbose(string format, params object[] args) => Write("Verbose", format, args);

        public static void LogInformation(string format, params object[] args) => Write("Information", format, args);

        public static void LogWarning(string format, params object[] args) => Write("Warning", format, args);

        /// <summary>
        /// The message and the exception's ToString are passed as arguments, not as the format, so
        /// braces inside them are not read as format items.
        /// </summary>
        public static void LogExceptionCatch(Exception exception, string message) => Write("Error", "{0} {1}", new object[] { message, exception });

        private static void Write(string level, string format, object[] args)
        {
            // A format whose placeholders have no matching args throws FormatException here, so
            // the line is not written.
            Console.Error.WriteLine("{0} {1}: {2}", DateTime.Now.ToString("O", CultureInfo.InvariantCulture), level, string.Format(CultureInfo.InvariantCulture, format, args));
        }
    }
}
