using System.IO;
using System.Threading.Tasks;
using Windows.Storage;

namespace UniversalAppCommon.Storage.Concrete
{
    /// <summary>
    /// Text files in the app's local folder.
    /// </summary>
    public sealed class StorageService
    {
        public static StorageService Instance { get; } = new StorageService();

        /// <summary>
        /// Null when the file does not exist.
        /// </summary>
        public async Task<string> ReadTextAsync(string fileName)
        {
            var path = Path.Combine(ApplicationData.Current.LocalFolder.Path, fileName);
            return File.Exists(path) ? await File.ReadAllTextAsync(path) : null;
        }

        public Task WriteTextAsync(string fileName, string text)
        {
            return File.WriteAllTextAsync(Path.Combine(ApplicationData.Current.LocalFolder.Path, fileName), text);
        }
    }
}
