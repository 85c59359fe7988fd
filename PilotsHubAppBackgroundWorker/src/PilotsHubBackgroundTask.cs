/*
 * Background-task entry point that runs the preinstall registration for the "windowsphone" form
 * factor. It keeps a deferral open until that work finishes or is canceled, and a per-run
 * cancellation token source forwards the system's Canceled event to the wait.
 */
using System;
using System.Threading;
using Windows.ApplicationModel.Background;

using PilotsHubApp.Common.BackgroundTask;
using PilotsHubApp.DataModel;

namespace PilotsHubApp.BackgroundWorker
{
    public sealed class PilotsHubBackgroundTask : IBackgroundTask
    {
        /// <summary>
        /// Created at the start of each Run, and OnCanceled reads it, so a cancellation that
        /// arrives before it exists is ignored.
        /// </summary>
        CancellationTokenSource _cancelTokenSource;

        public async void Run(IBackgroundTaskInstance taskInstance)
        {
            if (taskInstance != null)
            {
                BackgroundTaskDeferral deferral = null;
                try
                {
                    _cancelTokenSource = new CancellationTokenSource();
                    deferral = taskInstance.GetDeferral();
                    taskInstance.Canceled += OnCanceled;
                    // Wait blocks until registration ends or cancellation fires; a canceled wait
                    // throws OperationCanceledException, which is logged below.
                    PreinstallTaskWorker.RunTask("windowsphone").Wait(_cancelTokenSource.Token);
                }
                catch (Exception ex)
                {
                    // Logging failures are swallowed so that no exception escapes the async void
                    // method.
                    try
                    {
                        AppLogger.LogError("Preinstall task failed", ex);
                    }
                    catch (Exception)
                    {
                    }
                }
                finally
                {
                    // This is null when GetDeferral itself threw, and then there is nothing to
                    // complete.
                    if (deferral != null)
                    {
                        deferral.Complete();
                    }
                }
            }
        }

        private void OnCanceled(IBackgroundTaskInstance sender, BackgroundTaskCancellationReason reason)
        {
            if(null != _cancelTokenSource)
            {
                _cancelTokenSource.Cancel();
            }
        }
    }
}
