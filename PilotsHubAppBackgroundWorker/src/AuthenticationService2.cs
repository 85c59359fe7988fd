/*
 * Provides one shared authenticator that gets an online-ID service ticket for an endpoint's host
 * without prompting the user. Callers reach it through Instance. Authenticate exposes the
 * task-based AuthenticateAsync as a Windows Runtime async operation. Every failure surfaces as one
 * wrapping exception.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Windows.Security.Authentication.OnlineId;

namespace PilotsHubApp.BackgroundWorker
{
    public sealed class AuthenticationService2 : IAuthenticationService
    {
        /// <summary>
        /// ExecutionAndPublication means that concurrent first reads of Instance still construct
        /// only one object.
        /// </summary>
        private static readonly Lazy<AuthenticationService2> instance =
            new Lazy<AuthenticationService2>(() => new AuthenticationService2(), System.Threading.LazyThreadSafetyMode.ExecutionAndPublication);

        public static IAuthenticationService Instance
        {
            get
            {
                return instance.Value;
            }
        }

        /// <summary>
        /// Get authentication token.
        /// </summary>
        /// <param name="endpoint">Uri endpoint to authenticate.</param>
        /// <returns>Authentication token.</returns>
        internal async Task<string> AuthenticateAsync(string endpoint)
        {
            string token = string.Empty;

            try
            {
                // Only the host goes into the request, so the scheme, port and path of endpoint do
                // not affect the ticket. A malformed or null endpoint throws here and is wrapped
                // by the catch below.
                var request = new OnlineIdServiceTicketRequest[]
                {
                    new OnlineIdServiceTicketRequest(new System.Uri(endpoint).Host, AuthenticationPolicy),
                };

                var userIdentity = await new OnlineIdAuthenticator().AuthenticateUserAsync(request, CredentialPromptType.DoNotPrompt);
                if (0 == userIdentity.Tickets.Count)
                {
                    throw new Exception("Failed to authenticate application user.");
                }

                // Only the first ticket is read, which matches the single request built above.
                token = userIdentity.Tickets[0].Value;
            }
            catch (Exception ex)
            {
                throw new Exception("User authentication failed", ex);
            }

            return token;
        }

        public Windows.Foundation.IAsyncOperation<string> Authenticate(string endpoint)
        {
            return this.AuthenticateAsync(endpoint).AsAsyncOperation();
        }

        private const string AuthenticationPolicy = "MBI_SSL";
    }
}
