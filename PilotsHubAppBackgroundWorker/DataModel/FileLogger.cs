/*
 * Appends timestamped lines to a log file. Lines passed to Log before InitializeInternal is called
 * are dropped, and the lock keeps concurrent callers on this instance from writing at the same
 * time.
 */
using System;
using System.Globalization;
using System.IO;
using Windows.Storage;

namespace PilotsHubApp.DataModel
{
    /// <summary>
    /// Appends log lines to PilotsHubApp.log in the app's local folder, once initialized.
    /// </summary>
    public sealed class FileLogger
    {
        private readonly object _lock = new object();
        private bool _initialized;

        public static FileLogger Instance { get; } = new FileLogger();

        public void InitializeInternal()
        {
            _initialized = true;
        }

        public void Log(string level, string message)
        {
            lock (_lock)
            {
                if (_initialized)
                {
                    // Writes local time in round-trip "O" form, then the level and the message, as
                    // "<time> Error: text". The file is opened, appended to and closed for each
                    // line.
                    File.AppendAllText(Path.Combine(ApplicationData.Current.LocalFolder.Path, "PilotsHubApp.log"), string.Format(CultureInfo.InvariantCulture, "{0:O} {1}: {2}{3}", DateTime.Now, level, message, Environment.NewLine));
                }
            }
        }
    }
}
