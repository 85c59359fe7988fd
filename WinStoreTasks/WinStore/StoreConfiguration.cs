using System;
using System.Globalization;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading.Tasks;
using Windows.Storage;
using Windows.System.Profile;

namespace WinStore.Core.Configuration
{
    /// <summary>
    /// The store's configuration: what mobile operator and device maker discovery brought, kept in
    /// local settings with the time it was fetched, and the device values from the system.
    /// </summary>
    public static class StoreConfiguration
    {
        private static readonly TimeSpan MaxAge = TimeSpan.FromDays(1);
        private static readonly string[] Kinds = { "mo", "oem" };

        public static string Moid => Get("Moid");
        public static string Oemid => Get("Oemid");
        public static string Scmid => Get("Scmid");
        public static string Hardware => Get("Hardware");
        public static string AppDownloadLimit => Get("AppDownloadLimit");
        public static string UpdateDownloadLimit => Get("UpdateDownloadLimit");
        public static string CustomTile => Get("CustomTile");
        public static string DeviceFamily => AnalyticsInfo.VersionInfo.DeviceFamily;
        public static string DeviceFamilyVersion => AnalyticsInfo.VersionInfo.DeviceFamilyVersion;
        public static string Architecture => RuntimeInformation.OSArchitecture.ToString();

        /// <summary>
        /// The configuration service's address, set by the SERVICE_URI environment variable.
        /// </summary>
        public static string ServiceUri => Environment.GetEnvironmentVariable("SERVICE_URI");

        private static ApplicationDataContainerSettings Values => ApplicationData.Current.LocalSettings.CreateContainer("StoreConfiguration", ApplicationDataCreateDisposition.Always).Values;

        /// <summary>
        /// Fetches the configuration of one kind ("mo" or "oem") for the given id when forced, never
        /// fetched or older than a day; a device without that id has nothing to discover.
        /// </summary>
        internal static async Task RefreshAsync(string kind, string id, bool force)
        {
            var fetched = Values[kind + "Time"] as string;
            if (string.IsNullOrEmpty(id) ||
                (!force && fetched != null && DateTimeOffset.Now - DateTimeOffset.Parse(fetched, CultureInfo.InvariantCulture) < MaxAge))
            {
                return;
            }

            using var client = new HttpClient();
            Values[kind] = await client.GetStringAsync($"{ServiceUri?.TrimEnd('/')}/storeconfig/{kind}/{Uri.EscapeDataString(id)}");
            Values[kind + "Time"] = DateTimeOffset.Now.ToString("O", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A value of the mobile operator's configuration, else of the device maker's, else null.
        /// </summary>
        private static string Get(string name)
        {
            foreach (var kind in Kinds)
            {
                if (Values[kind] is string document && JsonDocument.Parse(document).RootElement.TryGetProperty(name, out var value))
                {
                    return value.ToString();
                }
            }
            return null;
        }
    }
}
