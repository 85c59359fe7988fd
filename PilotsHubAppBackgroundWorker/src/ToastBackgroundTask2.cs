/*
 * Background task that, on each run, may show a one-time reminder toast. Then, on a free network,
 * it authenticates the user and toasts any new content the pilot service reports. Run holds a
 * deferral and waits on ToastIfContentAvailable with a per-run cancellation token, which
 * OnCanceled cancels and which flows into every service call. Core application services must be
 * initialized with the locale decoded from the task name before the authentication or content
 * calls use them. The reminder's state lives in two local-settings keys that persist across runs.
 */
using PilotsHubApp.Common;
using PilotsHubApp.Common.BackgroundTask;
using PilotsHubApp.Core;
using PilotsHubApp.DataModel;
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using UniversalAppCommon.Storage.Concrete;
using Windows.ApplicationModel;
using Windows.ApplicationModel.Background;
using Windows.ApplicationModel.Resources;
using Windows.Storage;
using Windows.UI.Notifications;

namespace PilotsHubApp.BackgroundWorker
{
    public sealed class ToastBackgroundTask2 : IBackgroundTask
    {
        /// <summary>
        /// Assigned in Run before ToastIfContentAvailable starts, which relies on it being
        /// non-null.
        /// </summary>
        CancellationTokenSource _cancelTokenSource;
        readonly IToaster _toaster = new Toaster();
        readonly INewBuildNotifier _newBuildNotifier = new NewBuildNotifier();

        /// <summary>
        /// Lower bound, in days, of the reminder window; the upper bound of 60 days is written
        /// inline in CheckAndRemindUserIfNeeded.
        /// </summary>
        const int daysBeforeReminder = 7;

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
                    ToastIfContentAvailable(taskInstance).Wait(_cancelTokenSource.Token);
                }
                catch (Exception ex)
                {
                    try
                    {
                        AppLogger.LogError("NewContent notification task failed", ex);
                    }
                    catch (Exception)
                    {
                    }
                }
                finally
                {
                    if(deferral != null)
                    {
                        deferral.Complete();
                    }
                }
            }
        }

        private async Task ToastIfContentAvailable(IBackgroundTaskInstance taskInstance)
        {
            string taskName, formFactor, locale;

            // The form factor and locale come back out of the task name they were encoded into
            // when the task was registered.
            BackGroundTaskManager.DecodeBackGroundTaskName(taskInstance.Task.Name, out taskName, out formFactor, out locale);

            // This must run before anything below touches Core.ApplicationModel, because it
            // installs the services and the locale that those calls use.
            InitializeCoreAppServices(locale);
            // Runs regardless of network type or content access, and catches and logs its own
            // exceptions, so a reminder failure does not stop content toasting.
            CheckAndRemindUserIfNeeded();

            // On a network that is not free, the task does no network work and ends after the
            // reminder check.
            if (NetworkService.Instance.RunningOnFreeNetwork())
            {
                // Authenticate user
                await Core.ApplicationModel.UserIdentityService.Authenticate(PilotService.DefaultServiceUri, _cancelTokenSource.Token);

                bool userHasAccessToContent = await Core.ApplicationModel.UserIdentityService.HasAccessToContent(_cancelTokenSource.Token);
                if (userHasAccessToContent)
                {
                    // Check if there needs to be a toast sent.
                    var newContent = await PilotService.Instance.GetToastableContent(NativeService.Instance.BuildLabString,
                        locale,
                        formFactor,
                        NativeService.Instance.ClientDeviceId,
                        Core.ApplicationModel.RingName,
                        _cancelTokenSource.Token);

                    // Toast new content
                    await _toaster.ToastNewContent(newContent);

                    // Only reached when the user has access to content; otherwise notifications
                    // are not initialized on this run.
                    await NotificationService.Instance.InitNotificationsAsync(_cancelTokenSource.Token);
                }
            }
        }

        private void OnCanceled(IBackgroundTaskInstance sender, BackgroundTaskCancellationReason reason)
        {
            if (null != _cancelTokenSource)
            {
                _cancelTokenSource.Cancel();
            }
        }

        // On the first time we touch the backend, we want to remind the user that he can participate in survey any time by tapping on the toast.
        // Timeline: First launch -> Store launch time stamp -> 7 days later -> Lauch after 7 days -> Remind user if content available.
        // We want to do this toasting only once. 
        private void CheckAndRemindUserIfNeeded()
        {
            try
            {
                // Ensure we no longer have to initially remind anyone. If we have a stored time stamp, then the user has surveyed at lest once.
                var lastLaunchTimeStamp = (string)ApplicationData.Current.LocalSettings.Values["LastLaunchTimeStamp"];
                // Once the reminder has been shown (the key is written below), every later run
                // returns here immediately.
                if (null != lastLaunchTimeStamp)
                {
                    return;
                }

                var firstBackgroundCheck = (string)ApplicationData.Current.LocalSettings.Values["FirstBackgroundCheck"];
                // The first run only records its time in round-trip "O" format and shows nothing.
                if (null == firstBackgroundCheck)
                {
                    ApplicationData.Current.LocalSettings.Values["FirstBackgroundCheck"] = DateTime.Now.ToString("O", CultureInfo.InvariantCulture);
                    return;
                }

                DateTime firstBackgroundCheckDT = DateTime.Parse(firstBackgroundCheck, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                TimeSpan timePassed = DateTime.Now - firstBackgroundCheckDT;

                // Both bounds are exclusive. A check stored 10 days ago gives 10 > 7 and 10 < 60,
                // so the toast shows. At exactly 7 days, or at 60 days or later, nothing shows and
                // LastLaunchTimeStamp stays unset, so later runs keep re-evaluating.
                if(timePassed.TotalDays > daysBeforeReminder && timePassed.TotalDays < 60)
                {
                    var resourceLoader = ResourceLoader.GetForViewIndependentUse();

                    var content = ToastUtilities.CreateToastTemplate(resourceLoader.GetString("SummaryToastTitle"), string.Empty, @"insiderhub://");

                    ToastNotification toast = new ToastNotification(content);
                    ToastNotificationManager.CreateToastNotifier().Show(toast);

                    // Writing this key is what makes the reminder one-time.
                    ApplicationData.Current.LocalSettings.Values["LastLaunchTimeStamp"] = DateTime.Now.ToString("O", CultureInfo.InvariantCulture);
                }
            }
            catch (Exception ex)
            {
                AppLogger.LogError("Reminder code failed", ex);
            }
        }

        private void InitializeCoreAppServices(string locale)
        {
            AppLogger.Initialize(FileLogger.Instance);
 
            // this call assures that the custom logger is called.
            FileLogger.Instance.InitializeInternal();

            AppLogger.LogInfo("Starting toasting background task");

            // The package version is copied field by field into a System.Version for the
            // application model.
            PackageVersion version = Package.Current.Id.Version;
            ApplicationModel.InitializeInternal(new Version(version.Major, version.Minor, version.Build, version.Revision), StorageService.Instance, NetworkService.Instance, NotificationService.Instance, NativeService.Instance, UserIdentityService.Instance, PersistencyDataService.Instance, null, locale);
            // Set on the identity service that InitializeInternal just installed, so it applies to
            // the Authenticate call made later in ToastIfContentAvailable.
            ApplicationModel.UserIdentityService.AuthenticateInBackground = true;
        }
    }
}
