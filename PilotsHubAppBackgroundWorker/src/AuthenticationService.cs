/*
 * Opens an endpoint URI through the system launcher and blocks until the launch finishes. Instance
 * hands out a fresh service object on every read.
 */
using System;
using Windows.Foundation;
using Windows.System;

namespace PilotsHubApp.BackgroundWorker
{
    public sealed class AuthenticationService : IAuthenticationService
    {
        public AuthenticationService()
        {
        }

        public static IAuthenticationService Instance => new AuthenticationService();

        public IAsyncOperation<string> Authenticate(string endpoint) => Launcher.LaunchUriAsync(new Uri(endpoint)).AsTask().Result ? null : default(IAsyncOperation<string>);
    }
}
