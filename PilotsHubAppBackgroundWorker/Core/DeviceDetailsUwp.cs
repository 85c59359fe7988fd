using PilotContracts.DataContracts;
using Windows.Security.ExchangeActiveSyncProvisioning;
using Windows.System.Profile;

namespace PilotsHubApp.Core.Proxies.ML.ServiceProxies
{
    /// <summary>
    /// The details of this device, as Windows reports them, under the given name.
    /// </summary>
    public sealed class DeviceDetailsUwp : DeviceDetails
    {
        public DeviceDetailsUwp(string name)
        {
            var device = new EasClientDeviceInformation();
            Name = name;
            Manufacturer = device.SystemManufacturer;
            Model = device.SystemProductName;
            DeviceFamily = AnalyticsInfo.VersionInfo.DeviceFamily;
            DeviceFamilyVersion = AnalyticsInfo.VersionInfo.DeviceFamilyVersion;
        }
    }
}
