/*
 * Runs the app's background tasks by entry-point name through TaskHost, against the host stub and
 * the per-test document service, and checks what they leave behind: registrations, the tile queue,
 * recorded toasts, ToastData.json, files the service received and launched URIs. Replies are
 * staged with Serve before a run, and host facts such as Metered or Account are changed directly
 * on Host.State between runs; settings writes go through the container indexer, which saves.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Example;
using PilotsHubApp.BackgroundWorker;
using PilotsHubApp.Common.BackgroundTask;
using PilotsHubApp.Core.Proxies.ML.ServiceProxies;
using Windows;
using Windows.Storage;
using Xunit;

namespace Tests
{
    public class HubTasksTests : Harness
    {
        private const string Hub = "PilotsHubApp.BackgroundWorker.";
        private const string Summary = "There is new content in the Insider Hub";

        /// <summary>
        /// The prefix turns "LiveTileTask" into the same full name that registrations store as
        /// TaskEntryPoint.
        /// </summary>
        private static Task Run(string task) => TaskHost.RunAsync(Hub + task);

        /// <summary>
        /// Joins the non-empty text values with "|"; a binding with "New quests" and "Q1" gives
        /// "New quests|Q1", and one whose second text is empty gives "New quests".
        /// </summary>
        private static string Texts(string xml) => string.Join("|", XDocument.Parse(xml).Descendants("text").Select(t => t.Value).Where(t => t != string.Empty));

        /// <summary>
        /// Each toast becomes its launch attribute, a space, then its texts; a toast without a
        /// launch attribute starts with the space, as null concatenates as empty.
        /// </summary>
        private static string[] Toasts() => Host.State.Toasts.Select(t => XDocument.Parse(t).Root.Attribute("launch")?.Value + " " + Texts(t)).ToArray();

        /// <summary>
        /// Throws if the file is absent, so call it only after a run expected to write the record.
        /// </summary>
        private static string ToastRecord() => File.ReadAllText(Path.Combine(ApplicationData.Current.LocalFolder.Path, "ToastData.json"));

        /// <summary>
        /// Item("q1", "Mission") gives title Tq1 and text About q1, which is where expected toasts
        /// such as "Tq2|About q2" come from; the bool is lowercased because bool.ToString gives
        /// "True".
        /// </summary>
        private static string Item(string id, string type, bool viewed = false) =>
            $"{{\"ContentId\":\"{id}\",\"ToastTitle\":\"T{id}\",\"ToastText\":\"About {id}\",\"ToastType\":\"{type}\",\"Viewed\":{viewed.ToString().ToLowerInvariant()}}}";

        private void ServeUser(bool hasAccess, bool isExternal) => Serve("pilot/user", $"{{\"HasAccessToContent\":{hasAccess.ToString().ToLowerInvariant()},\"IsExternal\":{isExternal.ToString().ToLowerInvariant()}}}");

        /// <summary>
        /// Serves an internal user with access and one unviewed item q1, so the tests can then
        /// expect this first run to store q1 without toasting it.
        /// </summary>
        private async Task FirstToastRun(string task)
        {
            await Run("WindowsPreinstallBackgroundTask");
            ServeUser(true, false);
            Serve("pilot/toasts", $"[{Item("q1", "Mission")}]");
            await Run(task);
            Assert.Contains("\"q1\"", ToastRecord());
        }

        [Fact]
        public async Task Preinstall_tasks_register_each_daily_task_once_under_a_name_that_decodes()
        {
            await Run("PilotsHubBackgroundTask");
            // Running the Windows preinstall task afterwards is expected to add only
            // BuildNotifierTask, so tasks already registered are not registered twice.
            Assert.Equal(new[] { Hub + "LiveTileTask", Hub + "ToastBackgroundTask2" }, Host.State.Registrations.Select(r => r.TaskEntryPoint));

            await Run("WindowsPreinstallBackgroundTask");
            Assert.Equal(new[] { Hub + "LiveTileTask", Hub + "ToastBackgroundTask2", Hub + "BuildNotifierTask" }, Host.State.Registrations.Select(r => r.TaskEntryPoint));
            BackGroundTaskManager.DecodeBackGroundTaskName(Host.State.Registrations[0].Name, out var name, out var formFactor, out var locale);
            Assert.Equal(("TileUpdateTask", "windows", "en-US"), (name, formFactor, locale));
            // A name without the encoded parts is expected to decode to itself, with an empty form
            // factor and locale.
            BackGroundTaskManager.DecodeBackGroundTaskName("MODiscoveryTask", out name, out formFactor, out locale);
            Assert.Equal(("MODiscoveryTask", "", ""), (name, formFactor, locale));
        }

        [Fact]
        public async Task LiveTileTask_queues_announcements_quests_then_alerts_and_leaves_the_tile_on_a_metered_network()
        {
            await Run("WindowsPreinstallBackgroundTask");
            Serve("pilot/livetiles", "{\"Announcements\":[{\"Title\":\"A1\"},{\"Type\":\"Alert\",\"Title\":\"L1\"}],\"Quests\":[{\"Title\":\"Q1\"},{\"Title\":\"Q2\"}]}");

            await Run("LiveTileTask");
            // In the expected queue, the Alert-typed entry served under Announcements gets its own
            // New alerts section after the quests, and only quest and alert tiles repeat their
            // header beside the title.
            var expected = new[] { "New announcements", "A1", "New quests", "New quests|Q1", "New quests|Q2", "New alerts", "Alerts|L1" };
            Assert.Equal(expected, Host.State.TileQueue.Select(Texts));

            // The second run serves Q3, but the queue is expected to stay as it was, so on a
            // metered network the tile is left alone.
            Host.State.Device.Metered = true;
            Serve("pilot/livetiles", "{\"Quests\":[{\"Title\":\"Q3\"}]}");
            await Run("LiveTileTask");
            Assert.Equal(expected, Host.State.TileQueue.Select(Texts));
        }

        [Fact]
        public async Task LiveTileTask_shows_at_most_five_items_but_every_header()
        {
            await Run("WindowsPreinstallBackgroundTask");
            Serve("pilot/livetiles", "{\"Announcements\":[{\"Title\":\"A1\"},{\"Title\":\"A2\"},{\"Title\":\"A3\"},{\"Title\":\"A4\"},{\"Type\":\"Alert\",\"Title\":\"L1\"}],\"Quests\":[{\"Title\":\"Q1\"},{\"Title\":\"Q2\"}]}");

            await Run("LiveTileTask");
            // A1 to A4 plus Q1 make the five items; Q2 and L1 are dropped, yet the New alerts
            // header is still queued.
            Assert.Equal(new[] { "New announcements", "A1", "A2", "A3", "A4", "New quests", "New quests|Q1", "New alerts" }, Host.State.TileQueue.Select(Texts));
        }

        [Fact]
        public async Task ToastBackgroundTask2_stores_the_first_items_then_toasts_a_new_one_and_registers_the_push_channel()
        {
            await FirstToastRun("ToastBackgroundTask2");
            Assert.Empty(Host.State.Toasts);
            // The channel is expected at pilot/channels/<DeviceId>, and only the stub's channel
            // URI contains notify.invalid.
            Assert.Contains("notify.invalid", Served("pilot/channels/" + Host.State.Device.DeviceId));

            Serve("pilot/toasts", $"[{Item("q1", "Mission")},{Item("q2", "Mission")}]");
            await Run("ToastBackgroundTask2");
            // q1 was stored by the first run, so only q2 is toasted, and its Mission type gives a
            // quests launch path.
            Assert.Equal(new[] { "insiderhub://quests/q2 Tq2|About q2" }, Toasts());
        }

        [Fact]
        public async Task Toaster_summarizes_several_unread_items_skips_viewed_ones_and_keeps_only_served_items()
        {
            await FirstToastRun("ToastBackgroundTask2");

            Serve("pilot/toasts", $"[{Item("q2", "Mission", true)},{Item("a1", "Announcement")},{Item("l1", "Alert")}]");
            await Run("ToastBackgroundTask2");
            await Run("ToastBackgroundTask2");

            Assert.Equal(new[] { "insiderhub:// " + Summary }, Toasts());
            // q1 is no longer served and drops out; the record keeps exactly the served items in
            // served order.
            Assert.Equal(new[] { "q2", "a1", "l1" }, System.Text.Json.JsonDocument.Parse(ToastRecord()).RootElement.GetProperty("toastList").EnumerateArray().Select(t => t.GetProperty("contentId").GetString()));

            // Only viewed items are served, so no further toast is expected.
            Serve("pilot/toasts", $"[{Item("q2", "Mission", true)},{Item("q3", "Mission", true)}]");
            await Run("ToastBackgroundTask2");
            Assert.Single(Toasts());
        }

        [Fact]
        public async Task ToastBackgroundTask2_reminds_once_between_seven_and_sixty_days_and_fetches_nothing_on_a_metered_network()
        {
            await Run("WindowsPreinstallBackgroundTask");
            Host.State.Device.Metered = true;
            Serve("pilot/toasts", $"[{Item("q1", "Mission")}]");
            var settings = ApplicationData.Current.LocalSettings.Values;

            // A first check 8 days back on a metered network is expected to give one reminder
            // across two runs and no ToastData.json, since nothing is fetched.
            settings["FirstBackgroundCheck"] = DateTime.Now.AddDays(-8).ToString("O", CultureInfo.InvariantCulture);
            await Run("ToastBackgroundTask2");
            await Run("ToastBackgroundTask2");
            Assert.Equal(new[] { "insiderhub:// " + Summary }, Toasts());
            Assert.False(File.Exists(Path.Combine(ApplicationData.Current.LocalFolder.Path, "ToastData.json")));

            // Even with LastLaunchTimeStamp cleared, a first check 60 days back is expected to add
            // no toast, the upper bound in the test's name.
            settings["LastLaunchTimeStamp"] = null;
            settings["FirstBackgroundCheck"] = DateTime.Now.AddDays(-60).ToString("O", CultureInfo.InvariantCulture);
            await Run("ToastBackgroundTask2");
            Assert.Single(Toasts());
        }

        [Fact]
        public async Task PilotsHubBackgroundTasks_runs_the_daily_toasts_and_ToastBackgroundTask_registers_the_device_and_toasts_its_items()
        {
            // The plural task is expected to do the same first run as ToastBackgroundTask2.
            await FirstToastRun("PilotsHubBackgroundTasks");

            Serve("pilot/devicetoasts", $"{{\"Toasts\":[{Item("a1", "Announcement")}]}}");
            await Run("ToastBackgroundTask");
            // A single toast is expected, so FirstToastRun produced none; Announcement items
            // launch under announcements/.
            Assert.Equal(new[] { "insiderhub://announcements/a1 Ta1|About a1" }, Toasts());
            var registration = Served("pilot/devices/" + PilotsService.Instance.DeviceId);
            Assert.Contains(PilotsService.Instance.MemberSecret, registration);
            Assert.Contains("\"channelUri\":\"https://notify.invalid/", registration);
        }

        /// <summary>
        /// Only the first row toasts; each other row changes exactly one condition: external user,
        /// no access, no account, metered.
        /// </summary>
        [Theory]
        [InlineData(false, true, "user@example.com", false, true)]
        [InlineData(true, true, "user@example.com", false, false)]
        [InlineData(false, false, "user@example.com", false, false)]
        [InlineData(false, true, null, false, false)]
        [InlineData(false, true, "user@example.com", true, false)]
        public async Task BuildNotifierTask_toasts_a_newer_build_only_for_a_signed_in_internal_user_with_access_on_a_free_network(bool isExternal, bool hasAccess, string account, bool metered, bool toasted)
        {
            await Run("WindowsPreinstallBackgroundTask");
            ServeUser(hasAccess, isExternal);
            // The served build 10.0.17800.0 is later than the 10.0.17763.0 that DeviceFacts
            // reports by default.
            Serve("pilot/flights", "{\"BuildLab\":\"10.0.17800.0\",\"Title\":\"Build 17800\",\"Description\":\"Available\"}");
            Host.State.Device.Account = account;
            Host.State.Device.Metered = metered;

            await Run("BuildNotifierTask");
            Assert.Equal(toasted ? new[] { "insiderhub:// Build 17800|Available" } : new string[0], Toasts());
        }

        [Fact]
        public async Task Authentication_gives_a_silent_ticket_wraps_every_failure_and_launches_the_endpoint_in_the_foreground()
        {
            // The stub ticket is policy, URI host and account joined by colons, here MBI_SSL,
            // service.example and the default account.
            Assert.Equal("MBI_SSL:service.example:user@example.com", await AuthenticationService2.Instance.Authenticate("https://service.example/pilot"));

            // With no account the stub returns no tickets; the failure is expected wrapped under
            // "User authentication failed", and a bad URI likewise, with its UriFormatException
            // inside.
            Host.State.Device.Account = null;
            var failure = await Assert.ThrowsAsync<Exception>(async () => await AuthenticationService2.Instance.Authenticate("https://service.example/pilot"));
            Assert.Equal("User authentication failed", failure.Message);
            Assert.Equal("Failed to authenticate application user.", failure.InnerException.Message);
            Assert.IsType<UriFormatException>((await Assert.ThrowsAsync<Exception>(async () => await AuthenticationService2.Instance.Authenticate("not a uri"))).InnerException);

            // AuthenticationService returns null and is expected to open the sign-in URI through
            // the launcher, the only URI recorded, as the host state starts empty.
            Assert.Null(AuthenticationService.Instance.Authenticate("https://service.example/signin"));
            Assert.Equal(new[] { "https://service.example/signin" }, Host.State.LaunchedUris);
        }
    }
}
