/*
 * Background task entry point whose Run method does no work.
 */
using Windows.ApplicationModel.Background;

namespace PilotsHubApp.BackgroundWorker
{
    public sealed class BuildNotifierBackgroundTask : IBackgroundTask
    {
        public void Run(IBackgroundTaskInstance taskInstance)
        {
        }
    }
}
