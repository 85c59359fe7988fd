/*
 * Contract exposing a single argument-free asynchronous Notify operation.
 */
using System.Threading.Tasks;

namespace PilotsHubApp.BackgroundWorker
{
    internal interface INewBuildNotifier
    {
        Task Notify();
    }
}
