using System;
using System.Globalization;
using PilotsHubApp.Common;
using UniversalAppCommon.Storage.Concrete;
using Windows.Storage;
using Windows.System.Profile;

namespace PilotsHubApp.Core
{
    /// <summary>
    /// The app's shared state: its locale, the device's form factor and ring, and the services the
    /// tasks hand to it; until then the services are their shared instances.
    /// </summary>
    public static class ApplicationModel
    {
        public static string Locale { get; private set; } = CultureInfo.CurrentUICulture.Name;
        public static UserIdentityService UserIdentityService { get; private set; } = UserIdentityService.Instance;
        public static PersistencyDataService PersistencyDataService { get; private set; } = PersistencyDataService.Instance;

        public static string FormFactor => AnalyticsInfo.VersionInfo.DeviceFamily == "Windows.Mobile" ? "windowsphone" : "windows";

        /// <summary>
        /// The flighting ring that the app stored in local settings, if any.
        /// </summary>
        public static string RingName => ApplicationData.Current.LocalSettings.Values["RingName"] as string;

        public static void InitializeInternal(Version version, StorageService storageService, NetworkService networkService, NotificationService notificationService,
            NativeService nativeService, UserIdentityService userIdentityService, PersistencyDataService persistencyDataService, object context, string locale)
        {
            UserIdentityService = userIdentityService;
            PersistencyDataService = persistencyDataService;
            Locale = locale;
        }
    }
}
