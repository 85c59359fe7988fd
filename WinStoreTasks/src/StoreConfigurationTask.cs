/*
 * Runs as a background task that answers app service requests on the "microsoft-storeconfig"
 * connection. Run keeps the task alive with a deferral and subscribes to incoming requests. Each
 * request's "Command" string is sent through HandleCommandAsync, which either starts a discovery
 * run or collects configuration values. The resulting ValueSet is sent back as the response. Both
 * the request deferral and the task deferral are then completed, so the task ends after the first
 * request it handles.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Windows.ApplicationModel.AppService;
using Windows.ApplicationModel.Background;
using Windows.Foundation;
using Windows.Foundation.Collections;
using WinStore.Core.Configuration;
using WinStore.Instrumentation;
using WinStore.MODiscovery;
using WinStore.OemDiscovery;

namespace WinStoreTasks
{
    public sealed class StoreConfigurationTask : IBackgroundTask
    {
        /// <summary>
        /// Set only when the trigger is the expected app service; otherwise no request handler is
        /// attached.
        /// </summary>
        private AppServiceConnection _appServiceConnection;
        /// <summary>
        /// Held from Run until a request finishes, which keeps the background task from ending as
        /// soon as Run returns.
        /// </summary>
        private BackgroundTaskDeferral _serviceDeferral;

        public void Run(IBackgroundTaskInstance taskInstance)
        {
            taskInstance.Canceled += OnCanceled;                        
            _serviceDeferral = taskInstance.GetDeferral();
            Log.LogInformation("StoreConfigurationTask fired, Suspend Count={0}", taskInstance.SuspendedCount);

            var triggerDetails = taskInstance.TriggerDetails as AppServiceTriggerDetails;
            // Requests arriving through any other app service name or trigger type are not
            // subscribed to.
            if (triggerDetails != null && triggerDetails.Name == "microsoft-storeconfig")
            {
                _appServiceConnection = triggerDetails.AppServiceConnection;
                _appServiceConnection.RequestReceived += OnRequestReceived;
            }            
        }

        /// <summary>
        /// Because this is async void, callers cannot await completion or observe errors, so the
        /// work lives in OnRequestReceivedInternal.
        /// </summary>
        public async void OnRequestReceived(AppServiceConnection sender, AppServiceRequestReceivedEventArgs args)
        {
            await OnRequestReceivedInternal(sender, args);
        }

        /// <summary>
        /// Exposes the same work as an awaitable IAsyncAction so callers can wait for the response
        /// to be sent.
        /// </summary>
        public IAsyncAction OnRequestReceivedTestHook(AppServiceConnection sender, AppServiceRequestReceivedEventArgs args)
        {
            return OnRequestReceivedInternal(sender, args).AsAsyncAction();
        }

        private async Task OnRequestReceivedInternal(AppServiceConnection sender, AppServiceRequestReceivedEventArgs args)
        {
            // The request deferral keeps the connection open across the awaits below.
            var deferral = args?.GetDeferral();            
            try
            {
                var request = args?.Request;
                var context = request?.Message;
                string commandName = null;
                // A missing message, a missing "Command" key or a non-string value leaves
                // commandName null, which HandleCommandAsync reports under "UnknownCommand".
                if (context != null && context.ContainsKey("Command"))
                {
                    commandName = context["Command"] as string;
                }
                
                ValueSet result = await HandleCommandAsync(commandName);

                if (request != null)
                {
                    await request.SendResponseAsync(result);
                }

            }
            catch (Exception ex)
            {
                Log.LogExceptionCatch(ex, "StoreConfigurationTask threw internally.");
            }
            deferral?.Complete();
            // This ends the whole background task, so later requests on the same connection are
            // not served by this instance.
            _serviceDeferral?.Complete();
        }

        public IAsyncOperation<ValueSet> HandleCommandTestHook(string command)
        {
            return HandleCommandAsync(command).AsAsyncOperation();
        }

        private async Task<ValueSet> HandleCommandAsync(string command)
        {
            ValueSet values = new ValueSet();

            // The two discovery commands return an empty ValueSet once their run finishes, and
            // only "GetConfiguration" fills in values.
            switch (command)
            {
                case "MODiscovery":
                    await MODiscoveryController.EnsureFreshnessAsync(true); 
                    break;
                case "OEMDiscovery":
                    await OemDiscoveryController.RunAsync(); 
                    break;
                case "GetConfiguration":
                    // Copies nine StoreConfiguration values, each under a fixed key that the
                    // caller reads.
                    values.Add("MOID", StoreConfiguration.Moid);
                    values.Add("OEMID", StoreConfiguration.Oemid);
                    values.Add("SCMID", StoreConfiguration.Scmid);
                    values.Add("DeviceFamily", StoreConfiguration.DeviceFamily);
                    values.Add("DeviceFamilyVersion", StoreConfiguration.DeviceFamilyVersion);
                    values.Add("Architecture", StoreConfiguration.Architecture);
                    values.Add("Hardware", StoreConfiguration.Hardware);
                    values.Add("UpdateDownloadLimit", StoreConfiguration.UpdateDownloadLimit);
                    values.Add("AppDownloadLimit", StoreConfiguration.AppDownloadLimit);
                    break;
                default:
                    // The unmatched command is echoed back so the caller can see what was
                    // rejected.
                    values.Add("UnknownCommand", command);
                    break;
            }
            return values;
        }

        /// <summary>
        /// Only logs the reason. A pending request still completes its deferrals through the normal
        /// path.
        /// </summary>
        private void OnCanceled(IBackgroundTaskInstance sender, BackgroundTaskCancellationReason reason)
        {
            Log.LogWarning("Asked to cancel. Reason={0}", reason);
        }
    }
}
