// Stand-in for the Windows host: app service connections. The host's side sends one message and
// gets the reply that the task sends back.
using System;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Foundation.Collections;

namespace Windows.ApplicationModel.AppService
{
    public enum AppServiceResponseStatus
    {
        Success,
        Failure,
    }

    public sealed class AppServiceTriggerDetails
    {
        public AppServiceTriggerDetails(string name, AppServiceConnection connection)
        {
            Name = name;
            AppServiceConnection = connection;
        }

        public string Name { get; }
        public AppServiceConnection AppServiceConnection { get; }
    }

    public sealed class AppServiceConnection
    {
        public event TypedEventHandler<AppServiceConnection, AppServiceRequestReceivedEventArgs> RequestReceived;

        /// <summary>
        /// Raises RequestReceived; ends with the reply, or with null when the request completes unanswered.
        /// </summary>
        public IAsyncOperation<ValueSet> SendMessageAsync(ValueSet message)
        {
            // Windows' SendMessageAsync yields an AppServiceResponse that carries a status and a
            // message; this stub's operation yields the reply ValueSet itself.
            var reply = new TaskCompletionSource<ValueSet>(TaskCreationOptions.RunContinuationsAsynchronously);
            RequestReceived?.Invoke(this, new AppServiceRequestReceivedEventArgs(new AppServiceRequest(message, reply)));
            return reply.Task.AsAsyncOperation();
        }
    }

    public sealed class AppServiceRequestReceivedEventArgs
    {
        internal AppServiceRequestReceivedEventArgs(AppServiceRequest request)
        {
            Request = request;
        }

        public AppServiceRequest Request { get; }

        public AppServiceDeferral GetDeferral() => new AppServiceDeferral(Request.Reply);
    }

    public sealed class AppServiceDeferral
    {
        private readonly TaskCompletionSource<ValueSet> _reply;

        internal AppServiceDeferral(TaskCompletionSource<ValueSet> reply)
        {
            _reply = reply;
        }

        public void Complete() => _reply.TrySetResult(null);
    }

    public sealed class AppServiceRequest
    {
        internal AppServiceRequest(ValueSet message, TaskCompletionSource<ValueSet> reply)
        {
            Message = message;
            Reply = reply;
        }

        public ValueSet Message { get; }
        internal TaskCompletionSource<ValueSet> Reply { get; }

        public IAsyncOperation<AppServiceResponseStatus> SendResponseAsync(ValueSet message)
        {
            var status = Reply.TrySetResult(message) ? AppServiceResponseStatus.Success : AppServiceResponseStatus.Failure;
            return Task.FromResult(status).AsAsyncOperation();
        }
    }
}
