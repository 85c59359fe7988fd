/*
 * Calls OemDiscoveryController.EnsureFreshnessAsync with no argument and tracks runs in
 * TaskSettings.OEMDiscoveryTaskRunCount, logging at verbose level. Both entry points share
 * RunInternal, whose deferral is completed in a finally block after success or failure.
 */
using System;
using System.Threading.Tasks;
using WinStore.Helpers;
using WinStore.Instrumentation;
using WinStore.OemDiscovery;
using Windows.ApplicationModel.Background;
using static WinStore.Instrumentation.Log;

namespace WinStoreTasks
{
    public sealed class OemDiscoveryTask : IBackgroundTask
    {
        /// <summary>
        /// The system cannot observe completion of an async void method. The deferral inside
        /// RunInternal therefore marks the end of the work instead.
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
                LogVerbose("OEMDiscoveryTask fired, Suspend Count={0}", taskInstance.SuspendedCount);
                await OemDiscoveryController.EnsureFreshnessAsync();
                long OEMDiscoveryTaskRunCount = TaskSettings.OEMDiscoveryTaskRunCount;
                // Re-registration happens only while the stored count is zero. A failure in the
                // refresh or in re-registration skips the save, so the zero stays and the next run
                // tries again.
                if (OEMDiscoveryTaskRunCount == 0)
                {
                    await TaskRegistrar.ReregisterOemDiscoveryTask();
                }
                // The incremented value is both saved and logged, so a stored 0 becomes 1.
                TaskSettings.OEMDiscoveryTaskRunCount = ++OEMDiscoveryTaskRunCount;

                LogVerbose("OEMDiscoveryTask end, Run Count={0}", OEMDiscoveryTaskRunCount);
            }
            catch (Exception ex)
            {
                LogExceptionCatch(ex, "OEMDiscoveryTask: Failed to run. ");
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
