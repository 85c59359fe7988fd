// Stand-in for the Windows host: the package, its resources, the launcher, the signed-in account
// and the device and network facts, read from the host's settings (Host.State.Device).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Windows.Foundation;

namespace Windows.ApplicationModel
{
    public struct PackageVersion
    {
        public ushort Major;
        public ushort Minor;
        public ushort Build;
        public ushort Revision;
    }

    public sealed class PackageId
    {
        public PackageVersion Version { get; } = new PackageVersion { Major = 1 };
    }

    public sealed class Package
    {
        public static Package Current { get; } = new Package();

        public PackageId Id { get; } = new PackageId();
    }
}

namespace Windows.ApplicationModel.Resources
{
    /// <summary>
    /// Reads the strings of the app's Resources.resw, found below the program's folder.
    /// </summary>
    public sealed class ResourceLoader
    {
        private static readonly Lazy<ResourceLoader> _instance = new Lazy<ResourceLoader>(() => new ResourceLoader());
        private readonly Dictionary<string, string> _strings;

        private ResourceLoader()
        {
            var file = Directory.EnumerateFiles(AppContext.BaseDirectory, "Resources.resw", SearchOption.AllDirectories).FirstOrDefault();
            _strings = file == null ? new Dictionary<string, string>()
                : XDocument.Load(file).Root.Elements("data").ToDictionary(d => (string)d.Attribute("name"), d => (string)d.Element("value"));
        }

        public static ResourceLoader GetForViewIndependentUse() => _instance.Value;

        public string GetString(string resource) => _strings.TryGetValue(resource, out var value) ? value : string.Empty;
    }
}

namespace Windows.System
{
    public static class Launcher
    {
        public static IAsyncOperation<bool> LaunchUriAsync(Uri uri)
        {
            // Nothing is launched; the URI is only recorded, and the result is always true, while
            // Windows returns whether the launch succeeded.
            Host.State.LaunchedUris.Add(uri.ToString());
            Host.Save();
            return Task.FromResult(true).AsAsyncOperation();
        }
    }
}

namespace Windows.System.Profile
{
    public sealed class AnalyticsVersionInfo
    {
        public string DeviceFamily => Host.State.Device.DeviceFamily;
        public string DeviceFamilyVersion => Host.State.Device.DeviceFamilyVersion;
    }

    public static class AnalyticsInfo
    {
        public static AnalyticsVersionInfo VersionInfo { get; } = new AnalyticsVersionInfo();
    }
}

namespace Windows.Security.ExchangeActiveSyncProvisioning
{
    public sealed class EasClientDeviceInformation
    {
        public Guid Id => Host.State.Device.DeviceId;
        public string SystemManufacturer => Host.State.Device.Manufacturer;
        public string SystemProductName => Host.State.Device.Model;
    }
}

namespace Windows.Networking.Connectivity
{
    public enum NetworkCostType
    {
        Unknown,
        Unrestricted,
        Fixed,
        Variable,
    }

    public sealed class ConnectionCost
    {
        public NetworkCostType NetworkCostType => Host.State.Device.Metered ? NetworkCostType.Fixed : NetworkCostType.Unrestricted;
    }

    public sealed class ConnectionProfile
    {
        public ConnectionCost GetConnectionCost() => new ConnectionCost();
    }

    public static class NetworkInformation
    {
        /// <summary>
        /// A profile is always returned here, while Windows returns null when there is no internet
        /// connection.
        /// </summary>
        public static ConnectionProfile GetInternetConnectionProfile() => new ConnectionProfile();
    }
}

namespace Windows.Networking.NetworkOperators
{
    public static class MobileBroadbandAccount
    {
        public static IReadOnlyList<string> AvailableNetworkAccountIds =>
            string.IsNullOrEmpty(Host.State.Device.MobileOperator) ? Array.Empty<string>() : new[] { Host.State.Device.MobileOperator };
    }
}

namespace Windows.Security.Authentication.OnlineId
{
    public enum CredentialPromptType
    {
        PromptIfNeeded,
        RetypeCredentials,
        DoNotPrompt,
    }

    public sealed class OnlineIdServiceTicketRequest
    {
        public OnlineIdServiceTicketRequest(string service, string policy)
        {
            Service = service;
            Policy = policy;
        }

        public string Service { get; }
        public string Policy { get; }
    }

    public sealed class OnlineIdServiceTicket
    {
        public string Value { get; init; }
    }

    public sealed class UserIdentity
    {
        public IReadOnlyList<OnlineIdServiceTicket> Tickets { get; init; }
    }

    /// <summary>
    /// One ticket per request while the host's account is set, none otherwise; it never prompts.
    /// </summary>
    public sealed class OnlineIdAuthenticator
    {
        public IAsyncOperation<UserIdentity> AuthenticateUserAsync(IEnumerable<OnlineIdServiceTicketRequest> requests, CredentialPromptType credentialPromptType)
        {
            var account = Host.State.Device.Account;
            // The ticket value is just policy, service and account joined by colons, not a token
            // from the account service, and credentialPromptType is ignored.
            var tickets = string.IsNullOrEmpty(account) ? new List<OnlineIdServiceTicket>()
                : requests.Select(r => new OnlineIdServiceTicket { Value = $"{r.Policy}:{r.Service}:{account}" }).ToList();
            return Task.FromResult(new UserIdentity { Tickets = tickets }).AsAsyncOperation();
        }
    }
}
