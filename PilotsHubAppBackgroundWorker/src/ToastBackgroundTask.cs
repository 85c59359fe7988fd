/*
 * Background task that registers the device's push channel with the Pilots service and then shows
 * toasts for what the service reports. Run blocks on each step in turn, so registration finishes
 * before toasts are fetched. CreateDeviceRegistrationMessage takes member credentials from the
 * shared PilotsService.Instance and adds a newly created push channel. SendToastsAsync passes the
 * reply to a Toaster.
 */
using PilotContracts.DataContracts;
using PilotsHubApp.Core.Proxies.ML.ServiceProxies;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Windows.ApplicationModel.Background;
using Windows.Networking.PushNotifications;

namespace PilotsHubApp.BackgroundWorker
{
    public sealed class ToastBackgroundTask : IBackgroundTask
    {
        public void Run(IBackgroundTaskInstance taskInstance)
        {

            // Task.Run followed by Wait keeps the synchronous Run alive until the async work ends,
            // so registration completes before the toast step starts.
            Task.Run(async () => await PilotsService.Instance.PostDeviceRegistrationAsync(CreateDeviceRegistrationMessage())).Wait();
            Task.Run(async () => await SendToastsAsync(PilotsService.Instance.DetermineToasts())).Wait();
        }

        protected async Task SendToastsAsync(ToastsReply toasts)
        {
            var toaster = new Toaster();
            // A null Toasts list is replaced by an empty one, so the Toaster still reconciles and
            // rewrites its stored data.
            await toaster.ToastNewContent(toasts.Toasts ?? new List<ToastData>());
        }

        protected Windows.Data.Xml.Dom.XmlDocument CreateToastTemplate(string title, string description, string appurl = "") => ToastUtilities.CreateToastTemplate(title, description, appurl);

        protected DeviceRegistrationMessage CreateDeviceRegistrationMessage()
        {
            var details = new DeviceDetailsUwp("androidSample");

            var deviceRegMesg = new DeviceRegistrationMessage
            {
                Details = details,
                DeviceId = PilotsService.Instance.DeviceId,
                MemberId = PilotsService.Instance.MemberId,
                MemberSecret = PilotsService.Instance.MemberSecret,
            };
            var channel = PushNotificationChannelManager.CreatePushNotificationChannelForApplicationAsync().AsTask().Result;

            deviceRegMesg.ChannelUri = channel.Uri;
            deviceRegMesg.ExpirationTime = channel.ExpirationTime;
            return deviceRegMesg;
        }
    }
}
