/*
 * Background task that sends a new-build notice only when the device is on a free network, the
 * background authentication call returns null, the user has content access and is not external.
 * Run creates a cancellation source, takes a deferral, subscribes OnCanceled, then blocks on
 * NotifyAboutBuildIfNeeded. That method reads the locale from the task name, initializes the core
 * services with it and then checks the conditions in order. OnCanceled cancels the shared source,
 * which ends both Run's wait and the pending service calls.
 */
using PilotContracts.DataContracts;
using PilotsHubApp.Common;
using PilotsHubApp.Common.BackgroundTask;
using PilotsHubApp.Core;
using PilotsHubApp.DataModel;
using System;
using System.Threading;
using System.Threading.Tasks;
using Windows.ApplicationModel.Background;

namespace PilotsHubApp.BackgroundWorker
{
    public sealed class BuildNotifierTask : IBackgroundTask
    {
        private readonly INewBuildNotifier _newBuildNotifier = new NewBuildNotifier();

        /// <summary>
        /// Shared by Run, which waits on its token, NotifyAboutBuildIfNeeded, which passes it to
        /// the identity calls, and OnCanceled, which cancels it.
        /// </summary>
        private CancellationTokenSource _cancelTokenSource;

        public void Run(IBackgroundTaskInstance taskInstance)
        {
            if (taskInstance != null)
            {
                BackgroundTaskDeferral deferral = null;

                try
                {
                    _cancelTokenSource = new CancellationTokenSource();

                    deferral = taskInstance.GetDeferral();
                    // Subscribed after the source is created, so a cancellation always has a
                    // source to cancel.
                    taskInstance.Canceled += OnCanceled;

                    // If cancellation comes first, Wait throws OperationCanceledException, which
                    // the catch below logs.
                    NotifyAboutBuildIfNeeded(taskInstance).Wait(_cancelTokenSource.Token);
                }
                catch (Exception error)
                {
                    // Wrapped so that a failure inside the logger does not propagate out of Run.
                    try
                    {
                        AppLogger.LogError("Build Notifier task failed", error);
                    }
                    catch (Exception) { }
                }
                finally
                {
                    // Null only when GetDeferral failed; otherwise the deferral is completed on
                    // every path, including errors and cancellation.
                    deferral?.Complete();
                }
            }
        }

        private async Task NotifyAboutBuildIfNeeded(IBackgroundTaskInstance taskInstance)
        {
            try
            {
                string taskName, formFactor, locale;

                BackGroundTaskManager.DecodeBackGroundTaskName(taskInstance.Task.Name, out taskName, out formFactor, out locale);
                // Must run before any service call, because it hands the decoded locale and the
                // service instances to ApplicationModel.
                InitializeCoreAppServices(locale);

                // The checks short-circuit from left to right: no identity call is made off a free
                // network, and the access check runs only when Authenticate returns null.
                if (NetworkService.Instance.RunningOnFreeNetwork() &&
                   (await ApplicationModel.UserIdentityService.Authenticate(PilotService.DefaultServiceUri, _cancelTokenSource.Token)) == null &&
                    await ApplicationModel.UserIdentityService.HasAccessToContent(_cancelTokenSource.Token) &&
                   !ApplicationModel.UserIdentityService.UserSettings.IsExternal)
                {
                    await _newBuildNotifier.Notify();
                }
            }
            catch (Exception error)
            {
                AppLogger.LogError("Build Notifier task failed", error);
            }
        }

        private void OnCanceled(IBackgroundTaskInstance sender, BackgroundTaskCancellationReason reason)
        {
            if (_cancelTokenSource != null)
                _cancelTokenSource.Cancel();
        }

        private void InitializeCoreAppServices(string locale)
        {
            AppLogger.Initialize(FileLogger.Instance);
            AppLogger.LogInfo("Starting build notifier background task");

            var assemblyVersion = Windows.ApplicationModel.Package.Current.Id.Version;
            Core.ApplicationModel.InitializeInternal(new Version(assemblyVersion.Major, assemblyVersion.Minor, assemblyVersion.Build, assemblyVersion.Revision), UniversalAppCommon.Storage.Concrete.StorageService.Instance, NetworkService.Instance, NotificationService.Instance, NativeService.Instance, UserIdentityService.Instance, PersistencyDataService.Instance, null, locale);
            FileLogger.Instance.InitializeInternal();
            // Set after InitializeInternal, so it applies to the identity service that call was
            // given.
            ApplicationModel.UserIdentityService.AuthenticateInBackground = true;
        }
    }
}
