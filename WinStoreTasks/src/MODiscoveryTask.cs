/*
 * Refreshes discovery data through MODiscoveryController and keeps a persisted run count in
 * TaskSettings, re-registering the task when no run has been recorded. Run and RunTestHook both
 * delegate to RunInternal, which holds a deferral and logs and swallows any exception.
 */
using System;
using System.Threading.Tasks;
using WinStore.Helpers;
using WinStore.Instrumentation;
using WinStore.MODiscovery;
using Windows.ApplicationModel.Background;
using static WinStore.Instrumentation.Log;

namespace WinStoreTasks
{
    public sealed class MODiscoveryTask : IBackgroundTask
    {
        /// <summary>
        /// Run is async void, so the system gets nothing to await. The deferral taken in
        /// RunInternal is what tells the system the work is still in progress.
        /// </summary>
        public async void Run(IBackgroundTaskInstance taskInstance)
        {
            await RunInternal(taskInstance);
        }

        public IAsyncAction RunTestHook(IBackgroundTaskInstance taskInstance)
        {
            return RunInternal(taskInstance).AsAsyncAction();
        }
        #region Private Members
        private async Task RunInternal(IBackgroundTaskInstance taskInstance)
        {
            // Associate a cancellation handler with the background task.
            BackgroundTaskDeferral deferral = taskInstance.GetDeferral();
            taskInstance.Canceled += OnCanceled;

            try
            {
                LogInformation("MODiscoveryTask fired, Suspend Count={0}", taskInstance.SuspendedCount);
                await MODiscoveryController.EnsureFreshnessAsync(true);
                long MODiscoveryTaskRunCount = TaskSettings.MODiscoveryTaskRunCount;
                // Zero means no run has been stored yet, so normally only the first run
                // re-registers. If an exception is thrown before the new count is saved, the count
                // stays at zero and the next run re-registers again.
                if (MODiscoveryTaskRunCount == 0)
                {
                    await TaskRegistrar.ReregisterMODiscoveryTask();
                }
                // The pre-increment stores and logs the new value, so a stored 4 becomes 5.
                TaskSettings.MODiscoveryTaskRunCount = ++MODiscoveryTaskRunCount;

                LogInformation("MODiscoveryTask end, Run Count={0}", MODiscoveryTaskRunCount);
            }
            catch (Exception ex)
            {
                LogExceptionCatch(ex, "MODiscoveryTask: Failed to run. ");
            }
            finally
            {
                // Completed on failure too, so the system can end the task.
                deferral?.Complete();
            }
        }

        private void OnCanceled(IBackgroundTaskInstance sender, BackgroundTaskCancellationReason reason)
        {
            LogWarning("Asked to cancel. Reason={0}", reason);
        }
        #endregion
    }
}
