/*
 * Runs the store background tasks end to end through a test host and checks what they leave
 * behind. A pre-install task registers two discovery tasks, each discovery task fetches the
 * operator or maker JSON published with Serve, and StoreConfigurationTask answers commands from
 * what was stored. Each test runs tasks by entry-point name, then checks registrations,
 * TaskSettings run counts, replies and the tile queue. Discovery must run before GetConfiguration
 * or TileUpdateTask can see values.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Example;
using Windows;
using Windows.ApplicationModel.Background;
using Windows.Storage;
using WinStore.Core.Configuration;
using WinStore.OemDiscovery;
using WinStoreTasks;
using Xunit;

namespace Tests
{
    public class StoreTasksTests : Harness
    {
        /// <summary>
        /// The limits are JSON numbers here, but GetConfiguration returns them as the strings "100"
        /// and "500".
        /// </summary>
        private const string OperatorConfig = "{\"Moid\":\"MO-1\",\"AppDownloadLimit\":100,\"UpdateDownloadLimit\":500}";
        /// <summary>
        /// CustomTile holds escaped tile XML, and the tile test looks for its
        /// "&lt;text&gt;Picks&lt;/text&gt;" in the queued tile.
        /// </summary>
        private const string MakerConfig = "{\"Oemid\":\"OEM-1\",\"Scmid\":\"SCM-1\",\"Hardware\":\"Laptop\",\"CustomTile\":\"<tile><visual><binding template=\\\"T\\\"><text>Picks</text></binding></visual></tile>\"}";

        /// <summary>
        /// Single throws unless exactly one registration has this name, and the cast throws if its
        /// trigger is not a MaintenanceTrigger.
        /// </summary>
        private static MaintenanceTrigger TriggerOf(string name) => (MaintenanceTrigger)Host.State.Registrations.Single(r => r.Name == name).Trigger;

        [Fact]
        public async Task PreInstallRegisterTask_registers_both_discovery_tasks_to_run_once()
        {
            await TaskHost.RunAsync("WinStoreTasks.PreInstallRegisterTask");

            // The operator task must be registered before the maker task, because Assert.Equal
            // compares sequences in order.
            Assert.Equal(new[] { "WinStoreTasks.MODiscoveryTask", "WinStoreTasks.OemDiscoveryTask" }, Host.State.Registrations.Select(r => r.TaskEntryPoint));
            Assert.All(Host.State.Registrations, r => Assert.True(((MaintenanceTrigger)r.Trigger).OneShot));
        }

        [Theory]
        [InlineData("WinStoreTasks.MODiscoveryTask", "MODiscoveryTask", "storeconfig/mo/Operator1", OperatorConfig, "MOID", "MO-1")]
        [InlineData("WinStoreTasks.OemDiscoveryTask", "OemDiscoveryTask", "storeconfig/oem/Contoso", MakerConfig, "OEMID", "OEM-1")]
        public async Task Discovery_task_keeps_configuration_reregisters_on_first_run_and_counts_runs(string entryPoint, string name, string path, string config, string key, string value)
        {
            // Each row serves its own path first, because discovery fails when nothing is served.
            Serve(path, config);
            await TaskHost.RunAsync("WinStoreTasks.PreInstallRegisterTask");

            await TaskHost.RunAsync(entryPoint);
            var periodic = Host.State.Registrations.Single(r => r.Name == name);
            // The first run swaps the one-shot trigger from pre-install for a repeating one.
            Assert.False(TriggerOf(name).OneShot);
            Assert.Equal(1, name == "MODiscoveryTask" ? TaskSettings.MODiscoveryTaskRunCount : TaskSettings.OEMDiscoveryTaskRunCount);
            Assert.Equal(value, (await TaskHost.RunAsync("WinStoreTasks.StoreConfigurationTask", "GetConfiguration"))[key]);

            await TaskHost.RunAsync(entryPoint);
            // The TaskId is unchanged, so the second run kept the periodic registration instead of
            // registering again.
            Assert.Equal(periodic.TaskId, Host.State.Registrations.Single(r => r.Name == name).TaskId);
            Assert.Equal(2, name == "MODiscoveryTask" ? TaskSettings.MODiscoveryTaskRunCount : TaskSettings.OEMDiscoveryTaskRunCount);
        }

        [Fact]
        public async Task StoreConfigurationTask_runs_discovery_and_answers_configuration_and_unknown_commands()
        {
            Serve("storeconfig/mo/Operator1", OperatorConfig);
            Serve("storeconfig/oem/Contoso", MakerConfig);

            // Discovery commands reply with an empty result, and the fetched values show up only
            // through GetConfiguration.
            Assert.Empty(await TaskHost.RunAsync("WinStoreTasks.StoreConfigurationTask", "MODiscovery"));
            Assert.Empty(await TaskHost.RunAsync("WinStoreTasks.StoreConfigurationTask", "OEMDiscovery"));
            var reply = await TaskHost.RunAsync("WinStoreTasks.StoreConfigurationTask", "GetConfiguration");

            Assert.Equal(new object[] { "MO-1", "OEM-1", "SCM-1", "Laptop", "100", "500", "Windows.Desktop", "2814750931222528" },
                new[] { "MOID", "OEMID", "SCMID", "Hardware", "AppDownloadLimit", "UpdateDownloadLimit", "DeviceFamily", "DeviceFamilyVersion" }.Select(k => reply[k]));
            // A command the task does not know is echoed back under "UnknownCommand".
            Assert.Equal("Foo", (await TaskHost.RunAsync("WinStoreTasks.StoreConfigurationTask", "Foo"))["UnknownCommand"]);
            // The test hook bypasses the host, and for a null command the reply's UnknownCommand
            // value is null.
            Assert.Null((await new StoreConfigurationTask().HandleCommandTestHook(null))["UnknownCommand"]);
        }

        [Fact]
        public async Task TileUpdateTask_shows_the_configured_tile_and_clears_it_without_one()
        {
            Serve("storeconfig/oem/Contoso", MakerConfig);
            await TaskHost.RunAsync("WinStoreTasks.StoreConfigurationTask", "OEMDiscovery");

            await TaskHost.RunAsync("WinStoreTasks.TileUpdateTask");
            Assert.Contains("<text>Picks</text>", Assert.Single(Host.State.TileQueue));

            // An empty object carries no CustomTile, so the next tile run leaves the queue empty.
            Serve("storeconfig/oem/Contoso", "{}");
            await TaskHost.RunAsync("WinStoreTasks.StoreConfigurationTask", "OEMDiscovery");
            await TaskHost.RunAsync("WinStoreTasks.TileUpdateTask");
            Assert.Empty(Host.State.TileQueue);
        }

        [Fact]
        public async Task Maker_configuration_is_fetched_again_only_when_stale_or_forced()
        {
            Serve("storeconfig/oem/Contoso", MakerConfig);
            await OemDiscoveryController.EnsureFreshnessAsync();
            Serve("storeconfig/oem/Contoso", "{\"Oemid\":\"OEM-2\"}");

            // The first call stored a recent fetch time, so this call keeps OEM-1 rather than
            // fetching OEM-2.
            await OemDiscoveryController.EnsureFreshnessAsync();
            Assert.Equal("OEM-1", StoreConfiguration.Oemid);

            var container = ApplicationData.Current.LocalSettings.CreateContainer("StoreConfiguration", ApplicationDataCreateDisposition.Always);
            // Moves the stored "oemTime" two days back in round-trip format, so the cached
            // configuration counts as stale.
            container.Values["oemTime"] = DateTimeOffset.Now.AddDays(-2).ToString("O", CultureInfo.InvariantCulture);
            await OemDiscoveryController.EnsureFreshnessAsync();
            Assert.Equal("OEM-2", StoreConfiguration.Oemid);

            Serve("storeconfig/oem/Contoso", "{\"Oemid\":\"OEM-3\"}");
            // RunAsync fetches even though the last fetch was just made.
            await OemDiscoveryController.RunAsync();
            Assert.Equal("OEM-3", StoreConfiguration.Oemid);
        }

        [Fact]
        public async Task A_failed_discovery_ends_the_task_leaves_the_count_at_zero_and_an_unreadable_count_reads_as_a_first_run()
        {
            // With nothing served, discovery fails, and WaitAsync throws TimeoutException after
            // ten seconds instead of letting a hang block the run.
            await TaskHost.RunAsync("WinStoreTasks.MODiscoveryTask").WaitAsync(TimeSpan.FromSeconds(10));
            await TaskHost.RunAsync("WinStoreTasks.OemDiscoveryTask").WaitAsync(TimeSpan.FromSeconds(10));
            Assert.Equal(0, TaskSettings.MODiscoveryTaskRunCount);
            Assert.Equal(0, TaskSettings.OEMDiscoveryTaskRunCount);

            Serve("storeconfig/mo/Operator1", OperatorConfig);
            // An unreadable count reads as zero, so this run counts as the first and re-registers.
            TaskSettings.SetStringValue("MODiscoveryTaskCount", "not a number");
            await TaskHost.RunAsync("WinStoreTasks.MODiscoveryTask");
            Assert.False(TriggerOf("MODiscoveryTask").OneShot);
            Assert.Equal(1, TaskSettings.MODiscoveryTaskRunCount);
        }
    }
}
