/*
 * Calls TaskRegistrar.RegisterFirstRunTasks, logging and swallowing any exception it throws. Run
 * and RunTestHook share RunInternal, which keeps a deferral open across the awaited registration.
 */
using System;
using System.Threading.Tasks;
using WinStore.Helpers;
using WinStore.Instrumentation;
using Windows.ApplicationModel.Background;
using static WinStore.Instrumentation.Log;

namespace WinStoreTasks
{
    public sealed class PreInstallRegisterTask : IBackgroundTask
    {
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

            LogVerbose("PreInstallRegisterTask fired, Suspend Count={0}", taskInstance.SuspendedCount);

            try
            {
                await TaskRegistrar.RegisterFirstRunTasks();
            }
            catch (Exception e)
            {
                LogExceptionCatch(e, "PreInstallRegisterTask threw internally.");
            }

            LogVerbose("PreInstallRegisterTask::Run end");
            // Reached whether or not registration threw, because the catch swallows every
            // exception. Completing the deferral lets the system end the task.
            deferral?.Complete();
        }
        /// <summary>
        /// Only logs the reason. Nothing here stops the registration already awaited in
        /// RunInternal.
        /// </summary>
        private void OnCanceled(IBackgroundTaskInstance sender, BackgroundTaskCancellationReason reason)
        {
            LogWarning("Asked to cancel. Reason={0}", reason);
        }

        #endregion
    }
}
