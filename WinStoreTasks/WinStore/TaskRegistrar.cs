using System.Linq;
using System.Threading.Tasks;
using Windows.ApplicationModel.Background;
using WinStoreTasks;

namespace WinStore.Helpers
{
    /// <summary>
    /// Registers the discovery tasks: once soon after pre-install, then daily once each has run.
    /// </summary>
    public static class TaskRegistrar
    {
        private const uint FirstRunMinutes = 15;
        private const uint PeriodMinutes = 1440;

        public static Task RegisterFirstRunTasks()
        {
            Register(nameof(MODiscoveryTask), new MaintenanceTrigger(FirstRunMinutes, true));
            Register(nameof(OemDiscoveryTask), new MaintenanceTrigger(FirstRunMinutes, true));
            return Task.CompletedTask;
        }

        public static Task ReregisterMODiscoveryTask()
        {
            Register(nameof(MODiscoveryTask), new MaintenanceTrigger(PeriodMinutes, false));
            return Task.CompletedTask;
        }

        public static Task ReregisterOemDiscoveryTask()
        {
            Register(nameof(OemDiscoveryTask), new MaintenanceTrigger(PeriodMinutes, false));
            return Task.CompletedTask;
        }

        /// <summary>
        /// Replaces any registration of the same name; the entry point is the task class in WinStoreTasks.
        /// </summary>
        private static void Register(string name, IBackgroundTrigger trigger)
        {
            foreach (var registration in BackgroundTaskRegistration.AllTasks.Values.Where(r => r.Name == name))
            {
                registration.Unregister(true);
            }

            var builder = new BackgroundTaskBuilder { Name = name, TaskEntryPoint = "WinStoreTasks." + name };
            builder.SetTrigger(trigger);
            builder.Register();
        }
    }
}
