/*
 * Applies the custom tile from the store configuration to the app's tile. The work is synchronous,
 * and the method returns an already completed task.
 */
using System.Threading.Tasks;
using Windows.Data.Xml.Dom;
using Windows.UI.Notifications;
using WinStore.Core.Configuration;

namespace WinStore.LiveTile
{
    public static class LiveTileUpdate
    {
        /// <summary>
        /// Shows the tile content that the discovered configuration carries, or clears the tile.
        /// </summary>
        public static Task UpdateCustomTileAsync()
        {
            var updater = TileUpdateManager.CreateTileUpdaterForApplication();
            var content = StoreConfiguration.CustomTile;
            // Null or empty content, as before any discovery has fetched a CustomTile value,
            // clears the tile rather than leaving older content on it.
            if (string.IsNullOrEmpty(content))
            {
                updater.Clear();
            }
            else
            {
                var tileXml = new XmlDocument();
                // Content that is not well-formed XML throws here, before the tile is changed.
                tileXml.LoadXml(content);
                updater.Update(new TileNotification(tileXml));
            }
            return Task.CompletedTask;
        }
    }
}
