/*
 * Declares the Windows Runtime interfaces for authentication. One is a static interface,
 * restricted to AuthenticationService, that exposes Instance. The other has an Authenticate method
 * that takes an endpoint string and completes asynchronously with a string.
 */
using System.Runtime.InteropServices;
using Windows.Foundation;
using Windows.Foundation.Metadata;

namespace PilotsHubApp.BackgroundWorker
{
    [ExclusiveTo(typeof(AuthenticationService))]
    [Windows.Foundation.Metadata.Guid(1789049344U, 48028, 22544, 115, 39, 55, 120, 158, 32, 209, 249)]
    internal interface IAuthenticationServiceStatic
    {
        IAuthenticationService Instance { get; }
    }

    [Windows.Foundation.Metadata.Guid(662922152U, 33475, 21473, 116, 94, 247, 107, 251, 84, 206, 95)]
    public interface IAuthenticationService
    {
        IAsyncOperation<string> Authenticate([In] string endpoint);
    }
}
