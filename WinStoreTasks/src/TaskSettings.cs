/*
 * Keeps two run counters for the discovery tasks in a "TaskSettings" container under the app's
 * local settings. Each counter is written as an invariant-culture string and parsed back to a
 * long, and it reads as 0 when it has never been set. The container is created on first use and
 * cached for later calls.
 */
using System.Globalization;
using Windows.Storage;
using WinStore.Instrumentation;

namespace WinStoreTasks
{
    public static class TaskSettings
    {
        /// <summary>
        /// Guards only the lazy creation of the cached container.
        /// </summary>
        private static readonly object _Lock = new object();
        private static ApplicationDataContainer _TaskSettingsContainer;

        private const string MODISCOVERY_TASK_COUNT_KEY = "MODiscoveryTaskCount";
        private const string OEMDISCOVERY_TASK_COUNT_KEY = "OemDiscoveryTaskCount";

        public static long MODiscoveryTaskRunCount
        {
            get
            {
                // Checking the key first means a counter that has never been stored reads as 0
                // without going through the indexer.
                if (ValueExists(MODISCOVERY_TASK_COUNT_KEY))
                {
                    return GetLongValue(MODISCOVERY_TASK_COUNT_KEY);
                }
                return 0;
            }
            set { SetLongValue(MODISCOVERY_TASK_COUNT_KEY, value); }
        }

        public static long OEMDiscoveryTaskRunCount
        {
            get
            {
                if (ValueExists(OEMDISCOVERY_TASK_COUNT_KEY))
                {
                    return GetLongValue(OEMDISCOVERY_TASK_COUNT_KEY);
                }
                return 0;
            }
            set { SetLongValue(OEMDISCOVERY_TASK_COUNT_KEY, value); }
        }

        private static ApplicationDataContainer GetContainer()
        {
            lock (_Lock)
            {
                if (_TaskSettingsContainer == null)
                {
                    // ApplicationDataCreateDisposition.Always opens the container if it exists and
                    // creates it otherwise.
                    _TaskSettingsContainer = ApplicationData.Current.LocalSettings.CreateContainer("TaskSettings", ApplicationDataCreateDisposition.Always);
                }
            }
            return _TaskSettingsContainer;
        }

        public static bool ValueExists(string key)
        {
            return GetContainer().Values.ContainsKey(key);
        }

        public static string GetStringValue(string key)
        {
            // A stored value that is not a string comes back as null.
            return GetContainer().Values[key] as string;
        }

        public static void SetStringValue(string key, string value)
        {
            GetContainer().Values[key] = value;
        }


        public static long GetLongValue(string key)
        {
            string value = GetStringValue(key);
            long returnValue = 0;
            // If parsing fails, for a null or non-numeric string, TryParse leaves returnValue at
            // 0, so bad data reads as 0.
            long.TryParse(value, out returnValue);
            return returnValue;
        }

        public static void SetLongValue(string key, long value)
        {
            // Invariant culture keeps the text culture-neutral, so 42 is always stored as "42" and
            // parses back the same way.
            SetStringValue(key, value.ToString(CultureInfo.InvariantCulture));
        }
    }
}
