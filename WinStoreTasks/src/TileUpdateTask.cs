/*
 * Refreshes the custom live tile when the background task fires. A deferral is held across the
 * asynchronous update. Failures are logged, and the deferral is still completed.
 */
using System;
using System.Threading.Tasks;
using Windows.ApplicationModel.Background;
using Windows.Foundation;
using WinStore.LiveTile;
using WinStore.Instrumentation;

namespace WinStoreTasks
{
    public sealed class TileUpdateTask : IBackgroundTask
    {
        /// <summary>
        /// Because this is async void, the work is in RunInternal so the test hook can await the
        /// same code.
        /// </summary>
        public async void Run(IBackgroundTaskInstance taskInstance)
        {
            await RunInternal(taskInstance);
        }

        public IAsyncAction RunTestHook(IBackgroundTaskInstance taskInstance)
        {
            return RunInternal(taskInstance).AsAsyncAction();
        }

        private async Task RunInternal(IBackgroundTaskInstance taskInstance)
        {
            // Without the deferral, the task could end when Run returns, before the tile update
            // finishes.
            BackgroundTaskDeferral deferral = taskInstance.GetDeferral();
            Log.LogVerbose("LiveTile: TileUpdateTask fired");

            try
            {
                await LiveTileUpdate.UpdateCustomTileAsync();
            }
            catch (Exception ex)
            {
                Log.LogExceptionCatch(ex, "LiveTile: Failed to run TileUpdateTask. ");
            }

            Log.LogVerbose("LiveTile: TileUpdateTask completed");
            deferral?.Complete();
        }
    }
}
