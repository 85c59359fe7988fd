using System.Linq;
using System.Threading.Tasks;
using Windows.Networking.NetworkOperators;
using WinStore.Core.Configuration;

namespace WinStore.MODiscovery
{
    /// <summary>
    /// Discovers the configuration of the device's mobile operator.
    /// </summary>
    public static class MODiscoveryController
    {
        public static Task EnsureFreshnessAsync(bool force)
        {
            return StoreConfiguration.RefreshAsync("mo", MobileBroadbandAccount.AvailableNetworkAccountIds.FirstOrDefault(), force);
        }
    }
}
