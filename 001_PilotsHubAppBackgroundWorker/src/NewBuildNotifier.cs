using PilotsHubApp.DataModel;
using System;
using System.Threading.Tasks;

namespace PilotsHubApp.BackgroundWorker
{
    /// <summary>
    /// Notification step whose load currently completes immediately. Any failure is logged rather
    /// than rethrown.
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
                await Task.Delay(0);
            }
            catch (Exception error)
            {
                AppLogger.LogError(error);
            }
        }
    }
}
