using System;

namespace PilotsHubApp.DataModel
{
    /// <summary>
    /// The app's log; it writes through the logger it is initialized with.
    /// </summary>
    public static class AppLogger
    {
        private static FileLogger _logger;

        public static void Initialize(FileLogger logger)
        {
            _logger = logger;
        }

        public static void LogInfo(string message) => _logger.Log("Info", message);

        public static void LogError(string message, Exception error) => _logger.Log("Error", message + ": " + error);

        public static void LogError(Exception error) => _logger.Log("Error", error.ToString());
    }
}
