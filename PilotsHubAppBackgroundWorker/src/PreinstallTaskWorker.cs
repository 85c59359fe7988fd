/*
 * Sets up file logging, then registers the app's recurring background tasks for a form factor and
 * locale. The locale comes from the ResourceLocale resource string, with the application model's
 * locale as the fallback. Registration receives both values, and the toast task later decodes them
 * from its task name. Any exception is logged and swallowed, so the returned task always completes
 * normally.
 */
using PilotsHubApp.Common;
using PilotsHubApp.Common.BackgroundTask;
using PilotsHubApp.DataModel;
using System;
using System.Threading.Tasks;
using Windows.ApplicationModel.Background;
using Windows.ApplicationModel.Resources;

namespace PilotsHubApp.BackgroundWorker
{
    class PreinstallTaskWorker
    {
        public static async Task RunTask(string formFactor)
        {
            try
            {
                AppLogger.Initialize(FileLogger.Instance);
                AppLogger.LogInfo("Starting preinstall task");

                // this call assures that the custom logger is called.
                FileLogger.Instance.InitializeInternal();

                ResourceLoader resourceLoader = ResourceLoader.GetForViewIndependentUse();
                string locale = string.Empty;
                if (null != resourceLoader)
                {
                    locale = resourceLoader.GetString("ResourceLocale");
                }

                // The fallback covers a missing loader as well as an empty or whitespace resource
                // value.
                if (string.IsNullOrWhiteSpace(locale))
                {
                    locale = Core.ApplicationModel.Locale;
                }

                // Tile update task
                BackGroundTaskManager.RegisterBackgroundTask("PilotsHubApp.BackgroundWorker.LiveTileTask", "TileUpdateTask", formFactor, locale, new MaintenanceTrigger(1440, false), null);

                // toast task
                BackGroundTaskManager.RegisterBackgroundTask("PilotsHubApp.BackgroundWorker.ToastBackgroundTask2", "ToastBackgroundTask", formFactor, locale, new MaintenanceTrigger(1440, false), null);

                // This is an ordinal, case-sensitive match, so only the exact string "windows"
                // adds the build notifier: the phone caller gets two tasks and the Windows caller
                // gets three. Each registration uses a repeating maintenance trigger with a
                // 1440-minute (24-hour) freshness time.
                if (string.Equals(formFactor, "windows"))
                {
                    // Build notifier task
                    BackGroundTaskManager.RegisterBackgroundTask("PilotsHubApp.BackgroundWorker.BuildNotifierTask", "BuildNotifierTask", formFactor, locale, new MaintenanceTrigger(1440, false), null);
                }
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
        }
    }
}
