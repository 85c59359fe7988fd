using Windows.Networking.Connectivity;

namespace PilotsHubApp.Common
{
    public sealed class NetworkService
    {
        public static NetworkService Instance { get; } = new NetworkService();

        /// <summary>
        /// True on an internet connection that costs nothing per use.
        /// </summary>
        public bool RunningOnFreeNetwork()
        {
            var profile = NetworkInformation.GetInternetConnectionProfile();
            return profile != null && profile.GetConnectionCost().NetworkCostType == NetworkCostType.Unrestricted;
        }
    }
}
