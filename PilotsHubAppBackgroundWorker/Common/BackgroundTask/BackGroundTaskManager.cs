using System.Linq;
using Windows.ApplicationModel.Background;

namespace PilotsHubApp.Common.BackgroundTask
{
    /// <summary>
    /// Registers tasks under a name that carries the form factor and locale they run for.
    /// </summary>
    public static class BackGroundTaskManager
    {
        private const char Separator = '|';

        /// <summary>
        /// Registers the task as "name|formFactor|locale", replacing any registration of that name.
        /// </summary>
        public static BackgroundTaskRegistration RegisterBackgroundTask(string taskEntryPoint, string name, string formFactor, string locale, IBackgroundTrigger trigger, IBackgroundCondition condition)
        {
            foreach (var registration in BackgroundTaskRegistration.AllTasks.Values.Where(r => r.Name.Split(Separator)[0] == name))
            {
                registration.Unregister(true);
            }

            var builder = new BackgroundTaskBuilder { Name = string.Join(Separator, name, formFactor, locale), TaskEntryPoint = taskEntryPoint };
            builder.SetTrigger(trigger);
            return builder.Register();
        }

        /// <summary>
        /// Gives back the parts of an encoded name; a part that is missing comes back empty.
        /// </summary>
        public static void DecodeBackGroundTaskName(string encodedName, out string name, out string formFactor, out string locale)
        {
            var parts = encodedName.Split(Separator);
            name = parts[0];
            formFactor = parts.ElementAtOrDefault(1) ?? string.Empty;
            locale = parts.ElementAtOrDefault(2) ?? string.Empty;
        }
    }
}
