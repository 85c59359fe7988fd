// Stand-in for the Windows host: the app's local settings, their containers and its local folder,
// all under the host's data folder.
using System.Collections.Generic;
using System.IO;

namespace Windows.Storage
{
    public enum ApplicationDataCreateDisposition
    {
        Always,
        Existing,
    }

    public sealed class ApplicationData
    {
        public static ApplicationData Current { get; } = new ApplicationData();

        public ApplicationDataContainer LocalSettings { get; } = new ApplicationDataContainer(string.Empty);

        public StorageFolder LocalFolder => new StorageFolder(Path.Combine(Host.DataFolder, "LocalState"));
    }

    public sealed class StorageFolder
    {
        internal StorageFolder(string path)
        {
            Path = path;
        }

        public string Path { get; }
    }

    public sealed class ApplicationDataContainer
    {
        internal ApplicationDataContainer(string name)
        {
            Name = name;
            Values = new ApplicationDataContainerSettings(name);
        }

        public string Name { get; }
        public ApplicationDataContainerSettings Values { get; }

        public ApplicationDataContainer CreateContainer(string name, ApplicationDataCreateDisposition disposition)
        {
            // disposition is ignored, so Existing never fails here; values are kept under the name
            // alone, not nested under the parent container as in Windows.
            return new ApplicationDataContainer(name);
        }
    }

    /// <summary>
    /// A container's values; reading a missing key gives null, and every write is saved.
    /// </summary>
    public sealed class ApplicationDataContainerSettings
    {
        private readonly string _container;

        internal ApplicationDataContainerSettings(string container)
        {
            _container = container;
        }

        private Dictionary<string, object> Map
        {
            get
            {
                if (!Host.State.Settings.TryGetValue(_container, out var map))
                {
                    Host.State.Settings[_container] = map = new Dictionary<string, object>();
                }
                return map;
            }
        }

        public object this[string key]
        {
            get => Map.TryGetValue(key, out var value) ? value : null;
            set
            {
                Map[key] = value;
                Host.Save();
            }
        }

        public bool ContainsKey(string key) => Map.ContainsKey(key);
    }
}
