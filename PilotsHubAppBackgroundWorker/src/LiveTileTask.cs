/*
 * Background task that, on a free network, fetches live tile data for this device's build, form
 * factor, locale, device id and ring, and replaces the app's queued tile notifications with it.
 * Run uses the same deferral and cancellation pattern as the build notifier: OnCanceled cancels a
 * shared source that Run waits on and the data request observes. UpdateTiles splits the
 * announcements into alerts and others. It sends a heading tile and item tiles for announcements,
 * quests and alerts in that order, with item tiles capped at five across all groups. UpdateTile
 * fills a template's XML text elements from the given strings.
 */
using PilotContracts.DataContracts;
using PilotsHubApp.Common;
using PilotsHubApp.Common.BackgroundTask;
using PilotsHubApp.Core;
using PilotsHubApp.DataModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Windows.ApplicationModel.Background;
using Windows.Data.Xml.Dom;
using Windows.UI.Notifications;

namespace PilotsHubApp.BackgroundWorker
{
    public sealed class LiveTileTask : IBackgroundTask
    {
        /// <summary>
        /// Created anew in each Run; cancelling it stops Run's Wait and the tile data request.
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
                    taskInstance.Canceled += OnCanceled;

                    // If cancellation comes first, Wait throws OperationCanceledException, which
                    // the catch below logs.
                    UpdateLiveTilesIfNeeded(taskInstance).Wait(_cancelTokenSource.Token);
                }
                catch (Exception error)
                {
                    try
                    {
                        AppLogger.LogError("Tile update task failed", error);
                    }
                    catch (Exception) { }
                }
                finally
                {
                    deferral?.Complete();
                }
            }
        }

        /// <summary>
        /// The task name carries the locale, so services must be initialized from it before any
        /// network or resource call. Every exception is logged here, so Run sees a failure from this
        /// path only when logging itself fails.
        /// </summary>
        private async Task UpdateLiveTilesIfNeeded(IBackgroundTaskInstance taskInstance)
        {
            try
            {
                string taskName, formFactor, locale;

                BackGroundTaskManager.DecodeBackGroundTaskName(taskInstance.Task.Name, out taskName, out formFactor, out locale);
                InitializeCoreAppServices(locale);

                // Off a free network nothing is fetched, and because UpdateTiles is never reached,
                // the existing tiles are not cleared.
                if (NetworkService.Instance.RunningOnFreeNetwork())
                {
                    var data = await PilotService.Instance.GetLiveTileDataAsync(NativeService.Instance.BuildLabString, ApplicationModel.FormFactor, locale, NativeService.Instance.ClientDeviceId, ApplicationModel.RingName, _cancelTokenSource.Token);
                    UpdateTiles(data);
                }
            }
            catch (Exception error)
            {
                AppLogger.LogError("Tile update task failed", error);
            }
        }

        private void OnCanceled(IBackgroundTaskInstance sender, BackgroundTaskCancellationReason reason)
        {
            if (_cancelTokenSource != null)
                _cancelTokenSource.Cancel();
        }

        private void UpdateTiles(LiveTileData data)
        {
            var updater = TileUpdateManager.CreateTileUpdaterForApplication();
            // With queueing on, each Update adds a tile to the rotation instead of replacing the
            // last one, and Clear first removes the tiles left by earlier runs.
            updater.EnableNotificationQueue(true);
            updater.Clear();

            // One budget for item tiles across all three groups, in order; heading tiles do not
            // count. Example: 3 announcements and 4 quests give 3 announcement tiles, 2 quest
            // tiles and no alert item tiles, though the alert heading is still sent if any alerts
            // exist.
            var deliveredTileCountLimit = 5;
            var alerts = new List<PilotAlert>();
            var announcements = new List<PilotAlert>();

            // With no announcement list, both lists stay empty, so the announcement and alert
            // groups are skipped.
            if (data.Announcements != null)
            {
                alerts.AddRange(data.Announcements.Where(announcement => announcement.Type == AnnouncementType.Alert));
                announcements.AddRange(data.Announcements.Where(announcement => announcement.Type != AnnouncementType.Alert));
            }

            if (announcements.Count != 0)
            {
                var title = GetResource("LiveTileNewAnnouncemets");

                // An empty resource string skips only the heading tile; the group's item tiles are
                // still sent.
                if (!string.IsNullOrEmpty(title))
                    updater.Update(UpdateTile(TileTemplateType.TileSquare150x150Text04, null, title));

                foreach (var announcement in announcements)
                {
                    // Once the budget reaches zero, the break ends this loop, and later groups
                    // skip every item through this same check.
                    if (deliveredTileCountLimit != 0)
                    {
                        updater.Update(UpdateTile(TileTemplateType.TileWide310x150Text05, null, announcement.Title));

                        if (--deliveredTileCountLimit == 0)
                            break;
                    }
                }
            }

            // This group is entered whenever the list exists, so an empty quest list still sends
            // its heading tile.
            if (data.Quests != null)
            {
                var title = GetResource("LiveTileNewQuests");

                if (!string.IsNullOrEmpty(title))
                    updater.Update(UpdateTile(TileTemplateType.TileSquare150x150Text04, null, title));

                foreach (var quest in data.Quests)
                {
                    if (deliveredTileCountLimit != 0)
                    {
                        // Each quest tile has the group heading as its first line and the quest
                        // title as its second.
                        updater.Update(UpdateTile(TileTemplateType.TileWide310x150Text10, null, title, quest.Title));

                        if (--deliveredTileCountLimit == 0)
                            break;
                    }
                }
            }

            if (alerts.Count != 0)
            {
                var title = GetResource("LiveTileNewAlerts");

                if (!string.IsNullOrEmpty(title))
                    updater.Update(UpdateTile(TileTemplateType.TileSquare150x150Text04, null, title));

                foreach (var alert in alerts)
                {
                    if (deliveredTileCountLimit != 0)
                    {
                        var titleShort = "Alerts";
                        // Alert item tiles use a fixed first line instead of the localized
                        // heading.
                        updater.Update(UpdateTile(TileTemplateType.TileWide310x150Text10, null, titleShort, alert.Title));

                        if (--deliveredTileCountLimit == 0)
                            break;
                    }
                }
            }
        }

        private string GetResource(string name)
        {
            // Uses the view-independent loader because a background task has no view.
            return Windows.ApplicationModel.Resources.ResourceLoader.GetForViewIndependentUse().GetString(name);
        }

        private TileNotification UpdateTile(TileTemplateType tileType, List<string> images, params string[] textStrings)
        {
            // Copies the params array into a list for the overload that builds the XML.
            return UpdateTile(tileType, images, new List<string>(textStrings));
        }

        private TileNotification UpdateTile(TileTemplateType tileType, List<string> images, List<string> textStrings)
        {
            // Starts from the system's XML for the chosen template; only its text and image
            // elements are filled.
            XmlDocument tileXml = TileUpdateManager.GetTemplateContent(tileType);

            // Index of the next text element to write. It can run ahead of i, and the count check
            // below stops any write past the last element.
            int iTextField = 0;

            var textElements = tileXml.GetElementsByTagName("text");
            for (int i = 0; i < textElements.Length; i++)
            {
                if (i < textStrings.Count && iTextField < textElements.Count)
                    textElements.Item((uint)iTextField).AppendChild(tileXml.CreateTextNode(textStrings.ElementAt(i)));
                // For TileSquare310x310Text01, strings go into every other text element: with two
                // strings, element 0 gets the first and element 2 gets the second.
                if (tileType == TileTemplateType.TileSquare310x310Text01)
                    ++iTextField;
                ++iTextField;
            }

            var imageElements = tileXml.GetElementsByTagName("image");
            for (int i = 0; i < imageElements.Length; i++)
            {
                // Image strings are appended by position, one per image element, for as long as
                // strings remain.
                if (i < images.Count)
                    imageElements.Item((uint)i).AppendChild(tileXml.CreateTextNode(images.ElementAt(i)));
            }

            return new TileNotification(tileXml);
        }

        private void InitializeCoreAppServices(string locale)
        {
            AppLogger.Initialize(FileLogger.Instance);
            AppLogger.LogInfo("Starting live tiles background task");

            var assemblyVersion = Windows.ApplicationModel.Package.Current.Id.Version;
            // The package version is copied field by field into a System.Version, and the locale
            // decoded from the task name is passed through.
            Core.ApplicationModel.InitializeInternal(new Version(assemblyVersion.Major, assemblyVersion.Minor, assemblyVersion.Build, assemblyVersion.Revision), UniversalAppCommon.Storage.Concrete.StorageService.Instance, NetworkService.Instance, NotificationService.Instance, NativeService.Instance, UserIdentityService.Instance, PersistencyDataService.Instance, null, locale);
            FileLogger.Instance.InitializeInternal();
            // Set after InitializeInternal, so it applies to the identity service that call was
            // given.
            ApplicationModel.UserIdentityService.AuthenticateInBackground = true;
        }
    }
}
