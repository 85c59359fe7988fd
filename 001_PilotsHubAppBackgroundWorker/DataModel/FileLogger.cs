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
        private string _path;

        public static FileLogger Instance { get; } = new FileLogger();

        public void InitilizeInternal()
        {
            _path = Path.Combine(ApplicationData.Current.LocalFolder.Path, "PilotsHubApp.log");
        }

        public void Log(string level, string message)
        {
            lock (_lock)
            {
                if (_path != null)
                {
                    File.AppendAllText(_path, string.Format(CultureInfo.InvariantCulture, "{0:O} {1}: {2}{3}", DateTime.Now, level, message, Environment.NewLine));
                }
            }
        }
    }
}
