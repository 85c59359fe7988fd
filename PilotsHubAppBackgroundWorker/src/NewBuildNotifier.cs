using PilotsHubApp.Common;
using PilotsHubApp.Core;
using PilotsHubApp.DataModel;
using System;
using System.Threading;
using System.Threading.Tasks;
using Windows.UI.Notifications;

namespace PilotsHubApp.BackgroundWorker
{
    /// <summary>
    /// Notification step that toasts the newest build offered to this device when it is newer than
    /// the running one. Any failure is logged rather than rethrown.
    /// </summary>
    internal class NewBuildNotifier : INewBuildNotifier
    {
        public async Task Notify()
        {
            await LoadFlightInfo();
        }

        private async Task LoadFlightInfo()
        {
            try
            {
                var buildLab = NativeService.Instance.BuildLabString;
                var flight = await PilotService.Instance.GetFlightInfoAsync(buildLab, ApplicationModel.FormFactor, ApplicationModel.Locale, NativeService.Instance.ClientDeviceId, ApplicationModel.RingName, CancellationToken.None);
                if (Version.Parse(flight.BuildLab) > Version.Parse(buildLab))
                {
                    ToastNotificationManager.CreateToastNotifier().Show(new ToastNotification(ToastUtilities.CreateToastTemplate(flight.Title, flight.Description, "insiderhub://")));
                }
            }
            catch (Exception error)
            {
                AppLogger.LogError(error);
            }
        }
    }
}
