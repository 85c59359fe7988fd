// Plays the Windows host for one trigger of one task: creates the task named by its entry point,
// hands it a task instance, and prints what the host was left with.
using System;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;
using Windows;
using Windows.ApplicationModel.AppService;
using Windows.ApplicationModel.Background;
using Windows.Foundation.Collections;

namespace Example
{
    public static class TaskHost
    {
        private static readonly Assembly[] Parts = { typeof(PilotsHubApp.BackgroundWorker.LiveTileTask).Assembly, typeof(WinStoreTasks.MODiscoveryTask).Assembly };

        /// <summary>
        /// Starts the task with the registration of its entry point, else with an unregistered one
        /// named by the entry point; with a command it is the store configuration app service, sent
        /// one request whose reply is returned.
        /// </summary>
        public static async Task<ValueSet> RunAsync(string entryPoint, string command = null)
        {
            var type = Parts.Select(part => part.GetType(entryPoint)).FirstOrDefault(t => t != null)
                ?? throw new ArgumentException("No background task " + entryPoint);
            var registration = BackgroundTaskRegistration.AllTasks.Values.FirstOrDefault(r => r.TaskEntryPoint == entryPoint)
                ?? new BackgroundTaskRegistration { Name = entryPoint, TaskEntryPoint = entryPoint };
            var connection = command == null ? null : new AppServiceConnection();
            var instance = new BackgroundTaskInstance(registration, connection == null ? null : new AppServiceTriggerDetails("microsoft-storeconfig", connection));

            var done = instance.Start((IBackgroundTask)Activator.CreateInstance(type));
            var reply = connection == null ? null : await connection.SendMessageAsync(new ValueSet { ["Command"] = command });
            await done;
            return reply;
        }

        public static async Task Main(string[] args)
        {
            var reply = await RunAsync(args[0], args.Length > 1 ? args[1] : null);
            var state = Host.State;
            foreach (var registration in state.Registrations)
            {
                Console.WriteLine("registered: {0} -> {1} {2}", registration.Name, registration.TaskEntryPoint, JsonSerializer.Serialize(registration.Trigger));
            }
            foreach (var container in state.Settings)
            {
                foreach (var setting in container.Value)
                {
                    Console.WriteLine("setting: {0}[{1}] = {2}", container.Key, setting.Key, setting.Value);
                }
            }
            state.TileQueue.ForEach(tile => Console.WriteLine("tile: " + tile));
            state.Toasts.ForEach(toast => Console.WriteLine("toast: " + toast));
            state.LaunchedUris.ForEach(uri => Console.WriteLine("launched: " + uri));
            foreach (var value in reply ?? new ValueSet())
            {
                Console.WriteLine("reply: {0} = {1}", value.Key, value.Value);
            }
        }
    }
}
