/*
 * Registers the device's push channel with the content service. It asks Windows for the app's push
 * channel, then posts the channel address and its expiry, keyed by the device id from
 * NativeService, through PilotService.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using PilotContracts.DataContracts;
using Windows.Networking.PushNotifications;

namespace PilotsHubApp.Common
{
    public sealed class NotificationService
    {
        public static NotificationService Instance { get; } = new NotificationService();

        /// <summary>
        /// Opens the app's push channel and registers it with the service for this device.
        /// </summary>
        public async Task InitNotificationsAsync(CancellationToken token)
        {
            var channel = await PushNotificationChannelManager.CreatePushNotificationChannelForApplicationAsync();
            var deviceId = NativeService.Instance.ClientDeviceId;
            // The device id goes in both the path and the message. The reply body is not read; a
            // failing status throws out of this method through PostAsync.
            await PilotService.Instance.PostAsync("pilot/channels/" + deviceId, new DeviceRegistrationMessage { DeviceId = deviceId, ChannelUri = channel.Uri, ExpirationTime = channel.ExpirationTime }, token);
        }
    }
}
