using System.Text.Json;
using System.Threading.Tasks;
using PilotContracts.DataContracts;
using UniversalAppCommon.Storage.Concrete;

namespace PilotsHubApp.Common
{
    /// <summary>
    /// Keeps the record of toasted items in the app's local folder.
    /// </summary>
    public sealed class PersistencyDataService
    {
        private const string ToastDataFile = "ToastData.json";

        public static PersistencyDataService Instance { get; } = new PersistencyDataService();

        /// <summary>
        /// Null until the first write.
        /// </summary>
        public async Task<Toasts> ReadToastData()
        {
            var json = await StorageService.Instance.ReadTextAsync(ToastDataFile);
            return json == null ? null : JsonSerializer.Deserialize<Toasts>(json, PilotService.JsonOptions);
        }

        public Task WriteToastData(Toasts toasts)
        {
            return StorageService.Instance.WriteTextAsync(ToastDataFile, JsonSerializer.Serialize(toasts, PilotService.JsonOptions));
        }
    }
}
