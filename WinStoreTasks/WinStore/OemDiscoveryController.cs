/*
 * Refreshes the device maker's store configuration, keyed by the manufacturer name that Windows
 * reports.
 */
using System.Threading.Tasks;
using Windows.Security.ExchangeActiveSyncProvisioning;
using WinStore.Core.Configuration;

namespace WinStore.OemDiscovery
{
    /// <summary>
    /// Discovers the configuration of the device's maker.
    /// </summary>
    public static class OemDiscoveryController
    {
        /// <summary>
        /// Unforced: StoreConfiguration skips the fetch while the stored configuration is less than
        /// a day old.
        /// </summary>
        public static Task EnsureFreshnessAsync() => RefreshAsync(false);

        /// <summary>
        /// Forced: fetches whatever the stored age, though nothing is fetched when the manufacturer
        /// name is empty.
        /// </summary>
        public static Task RunAsync() => RefreshAsync(true);

        private static Task RefreshAsync(bool force)
        {
            return StoreConfiguration.RefreshAsync("oem", new EasClientDeviceInformation().SystemManufacturer, force);
        }
    }
}
