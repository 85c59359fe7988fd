using Windows.ApplicationModel.Background;

namespace PilotsHubApp.BackgroundWorker
{
    public sealed class PilotsHubBackgroundTasks : IBackgroundTask
    {
        /// <summary>
        /// Delegates all work to ToastBackgroundTask2 on the same task instance.
        /// </summary>
        public void Run(IBackgroundTaskInstance taskInstance)
        {
            new ToastBackgroundTask2().Run(taskInstance);
        }
    }
}
