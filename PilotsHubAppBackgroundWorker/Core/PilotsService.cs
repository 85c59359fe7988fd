using System;
using System.Threading;
using System.Threading.Tasks;
using PilotContracts.DataContracts;
using PilotsHubApp.Common;
using Windows.Storage;

namespace PilotsHubApp.Core.Proxies.ML.ServiceProxies
{
    /// <summary>
    /// The device's membership with the content service: its ids, kept in local settings, its
    /// registration and the toasts the service determines for it.
    /// </summary>
    public sealed class PilotsService
    {
        public static PilotsService Instance { get; } = new PilotsService();

        public string DeviceId => Stored("DeviceId");
        public string MemberId => Stored("MemberId");
        public string MemberSecret => Stored("MemberSecret");

        public Task PostDeviceRegistrationAsync(DeviceRegistrationMessage message)
        {
            return PilotService.Instance.PostAsync("pilot/devices/" + message.DeviceId, message, CancellationToken.None);
        }

        public ToastsReply DetermineToasts()
        {
            return PilotService.Instance.GetAsync<ToastsReply>("pilot/devicetoasts?deviceId=" + DeviceId, CancellationToken.None).GetAwaiter().GetResult();
        }

        /// <summary>
        /// The value kept under the key, created on first use.
        /// </summary>
        private static string Stored(string key)
        {
            var values = ApplicationData.Current.LocalSettings.Values;
            if (values[key] is not string value)
            {
                values[key] = value = Guid.NewGuid().ToString("N");
            }
            return value;
        }
    }
}
