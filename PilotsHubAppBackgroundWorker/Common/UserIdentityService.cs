using System;
using System.Threading;
using System.Threading.Tasks;
using PilotsHubApp.BackgroundWorker;

namespace PilotsHubApp.Common
{
    public sealed class UserIdentityService
    {
        public static UserIdentityService Instance { get; } = new UserIdentityService();

        /// <summary>
        /// Set by background tasks: sign in silently instead of launching the sign-in page.
        /// </summary>
        public bool AuthenticateInBackground { get; set; }

        /// <summary>
        /// The ticket that service calls carry, once signed in.
        /// </summary>
        public string Ticket { get; private set; }

        public UserSettings UserSettings { get; private set; } = new UserSettings();

        /// <summary>
        /// Gives null when the user is signed in for the service, the error otherwise.
        /// </summary>
        public async Task<Exception> Authenticate(string serviceUri, CancellationToken token)
        {
            try
            {
                var service = AuthenticateInBackground ? AuthenticationService2.Instance : AuthenticationService.Instance;
                var operation = service.Authenticate(serviceUri);
                Ticket = operation == null ? null : await operation.AsTask().WaitAsync(token);
                return null;
            }
            catch (Exception error)
            {
                return error;
            }
        }

        /// <summary>
        /// Loads the user's settings from the service and tells whether the user may see content.
        /// </summary>
        public async Task<bool> HasAccessToContent(CancellationToken token)
        {
            UserSettings = await PilotService.Instance.GetAsync<UserSettings>("pilot/user", token);
            return UserSettings.HasAccessToContent;
        }
    }

    public class UserSettings
    {
        public bool HasAccessToContent { get; set; }
        public bool IsExternal { get; set; }
    }
}
