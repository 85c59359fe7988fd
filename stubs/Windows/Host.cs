// Stand-in for the Windows host: the state that Windows keeps for the app (local settings and
// containers, task registrations, what the tile, toasts and launcher were given) and the device
// and network facts, kept in host.json in one data folder so a later run sees what an earlier left.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Windows.ApplicationModel.Background;

namespace Windows
{
    public static class Host
    {
        private static readonly object _lock = new object();
        private static HostState _state;
        private static string _folder;

        public static string DataFolder
        {
            get
            {
                _ = State;
                return _folder;
            }
        }

        /// <summary>
        /// Opens the data folder, WINDOWS_HOST_DATA or ./hostdata unless one is opened first.
        /// </summary>
        public static HostState State
        {
            get
            {
                if (_state == null)
                {
                    Open(Environment.GetEnvironmentVariable("WINDOWS_HOST_DATA") ?? "hostdata");
                }
                return _state;
            }
        }

        public static void Open(string folder)
        {
            lock (_lock)
            {
                _folder = Path.GetFullPath(folder);
                Directory.CreateDirectory(Path.Combine(_folder, "LocalState"));
                var file = Path.Combine(_folder, "host.json");
                _state = File.Exists(file) ? JsonSerializer.Deserialize<HostState>(File.ReadAllText(file)) : new HostState();
                foreach (var values in _state.Settings.Values)
                {
                    foreach (var key in new List<string>(values.Keys))
                    {
                        values[key] = Plain(values[key]);
                    }
                }
            }
            Save();
        }

        public static void Save()
        {
            lock (_lock)
            {
                File.WriteAllText(Path.Combine(_folder, "host.json"), JsonSerializer.Serialize(_state, new JsonSerializerOptions { WriteIndented = true }));
            }
        }

        private static object Plain(object value)
        {
            if (value is not JsonElement e)
            {
                return value;
            }
            return e.ValueKind switch
            {
                JsonValueKind.String => e.GetString(),
                JsonValueKind.Number => e.TryGetInt64(out long l) ? l : e.GetDouble(),
                JsonValueKind.True => true,
                JsonValueKind.False => false,
                _ => null,
            };
        }
    }

    public class HostState
    {
        public Dictionary<string, Dictionary<string, object>> Settings { get; set; } = new();
        public List<BackgroundTaskRegistration> Registrations { get; set; } = new();
        public bool TileQueueEnabled { get; set; }
        public List<string> TileQueue { get; set; } = new();
        public List<string> Toasts { get; set; } = new();
        public List<string> LaunchedUris { get; set; } = new();
        public DeviceFacts Device { get; set; } = new();
    }

    /// <summary>
    /// The device and network facts that Windows would report; plain defaults, edited in host.json.
    /// </summary>
    public class DeviceFacts
    {
        public bool Metered { get; set; }
        public string DeviceFamily { get; set; } = "Windows.Desktop";
        // 10.0.17763.0, packed as Windows reports it.
        public string DeviceFamilyVersion { get; set; } = "2814750931222528";
        public string Manufacturer { get; set; } = "Contoso";
        public string Model { get; set; } = "Laptop1";
        public Guid DeviceId { get; set; } = Guid.NewGuid();
        public string MobileOperator { get; set; } = "Operator1";
        public string Account { get; set; } = "user@example.com";
    }
}
