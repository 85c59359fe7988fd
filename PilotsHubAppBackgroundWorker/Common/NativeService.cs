/*
 * Reads device facts from Windows: the OS build, unpacked from the device family version, and a
 * device id that NotificationService uses to register the push channel.
 */
using System.Globalization;
using Windows.Security.ExchangeActiveSyncProvisioning;
using Windows.System.Profile;

namespace PilotsHubApp.Common
{
    public sealed class NativeService
    {
        public static NativeService Instance { get; } = new NativeService();

        /// <summary>
        /// The OS build as major.minor.build.revision, unpacked from the device family version.
        /// </summary>
        public string BuildLabString
        {
            get
            {
                var version = ulong.Parse(AnalyticsInfo.VersionInfo.DeviceFamilyVersion, CultureInfo.InvariantCulture);
                // The version is a 64-bit number holding four 16-bit parts, highest first, so
                // 2814751014977536 gives 10.0.19041.0.
                return string.Join(".", version >> 48, (version >> 32) & 0xFFFF, (version >> 16) & 0xFFFF, version & 0xFFFF);
            }
        }

        /// <summary>
        /// The id is a Guid, so it is written in the default hyphenated form.
        /// </summary>
        public string ClientDeviceId => new EasClientDeviceInformation().Id.ToString();
    }
}
