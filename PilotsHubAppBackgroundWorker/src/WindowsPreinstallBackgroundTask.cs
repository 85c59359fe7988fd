/*
 * Background-task entry point that runs the preinstall registration for the "windows" form factor,
 * which, unlike the phone path, also registers the build notifier task. A deferral stays open
 * until the work ends. The system's Canceled event cancels the wait through a per-run token
 * source.
 */
using System;
using System.Threading;
using Windows.ApplicationModel.Background;

using PilotsHubApp.BackgroundWorker;
using PilotsHubApp.Common.BackgroundTask;
using PilotsHubApp.DataModel;

namespace PilotsHubApp.BackgroundWorker
{
    public sealed class WindowsPreinstallBackgroundTask : IBackgroundTask
    {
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
                    // If OnCanceled fires first, Wait stops blocking and throws into the catch
                    // below. The token is never passed to RunTask, so the registration work itself
                    // is not canceled.
                    PreinstallTaskWorker.RunTask("windows").Wait(_cancelTokenSource.Token);
                }
                catch (Exception ex)
                {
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
                    if (deferral != null)
                    {
                        deferral.Complete();
                    }
                }
            }
        }

        private void OnCanceled(IBackgroundTaskInstance sender, BackgroundTaskCancellationReason reason)
        {
            // Guards against a cancel that arrives before Run has created the source.
            if (null != _cancelTokenSource)
            {
                _cancelTokenSource.Cancel();
            }
        }
    }
}
