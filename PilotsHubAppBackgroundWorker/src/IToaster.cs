/*
 * Contract for showing toasts for a batch of ToastData items asynchronously.
 */
using PilotContracts.DataContracts;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PilotsHubApp.BackgroundWorker
{
    internal interface IToaster
    {
        Task ToastNewContent(IEnumerable<ToastData> toastData);
    }
}
