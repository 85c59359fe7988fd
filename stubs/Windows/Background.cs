// Stand-in for the Windows host: background tasks, their registrations (kept in host.json) and
// the task instance that the host hands to a task it starts.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using System.Threading.Tasks;

namespace Windows.ApplicationModel.Background
{
    public interface IBackgroundTask
    {
        void Run(IBackgroundTaskInstance taskInstance);
    }

    public enum BackgroundTaskCancellationReason
    {
        Abort,
        Terminating,
        LoggingOff,
        IdleTask,
    }

    public delegate void BackgroundTaskCanceledEventHandler(IBackgroundTaskInstance sender, BackgroundTaskCancellationReason reason);

    public interface IBackgroundTaskInstance
    {
        BackgroundTaskRegistration Task { get; }
        object TriggerDetails { get; }
        uint SuspendedCount { get; }
        event BackgroundTaskCanceledEventHandler Canceled;
        BackgroundTaskDeferral GetDeferral();
    }

    public sealed class BackgroundTaskDeferral
    {
        private readonly Action _complete;

        internal BackgroundTaskDeferral(Action complete)
        {
            _complete = complete;
        }

        public void Complete() => _complete();
    }

    /// <summary>
    /// What the host hands a task: its registration, its trigger details and a deferral that the
    /// host waits on.
    /// </summary>
    public sealed class BackgroundTaskInstance : IBackgroundTaskInstance
    {
        private readonly TaskCompletionSource _done = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        private bool _deferred;

        public BackgroundTaskInstance(BackgroundTaskRegistration task, object triggerDetails)
        {
            Task = task;
            TriggerDetails = triggerDetails;
        }

        public BackgroundTaskRegistration Task { get; }
        public object TriggerDetails { get; }
        public uint SuspendedCount => 0;
#pragma warning disable CS0067 // the host here never cancels a task
        public event BackgroundTaskCanceledEventHandler Canceled;
#pragma warning restore CS0067

        public BackgroundTaskDeferral GetDeferral()
        {
            _deferred = true;
            return new BackgroundTaskDeferral(() => _done.TrySetResult());
        }

        /// <summary>
        /// Runs the task; the returned task ends when Run returns, or when a deferral it took completes.
        /// </summary>
        public global::System.Threading.Tasks.Task Start(IBackgroundTask task)
        {
            task.Run(this);
            if (!_deferred)
            {
                _done.TrySetResult();
            }
            return _done.Task;
        }
    }

    [JsonPolymorphic]
    [JsonDerivedType(typeof(MaintenanceTrigger), "maintenance")]
    public interface IBackgroundTrigger
    {
    }

    public interface IBackgroundCondition
    {
    }

    public sealed class MaintenanceTrigger : IBackgroundTrigger
    {
        public MaintenanceTrigger(uint freshnessTime, bool oneShot)
        {
            FreshnessTime = freshnessTime;
            OneShot = oneShot;
        }

        public uint FreshnessTime { get; }
        public bool OneShot { get; }
    }

    public sealed class BackgroundTaskRegistration
    {
        public static IReadOnlyDictionary<Guid, BackgroundTaskRegistration> AllTasks => Host.State.Registrations.ToDictionary(r => r.TaskId);

        public Guid TaskId { get; set; }
        public string Name { get; set; }
        public string TaskEntryPoint { get; set; }
        public IBackgroundTrigger Trigger { get; set; }

        public void Unregister(bool cancelTask)
        {
            // cancelTask is ignored here; in Windows, true also cancels any running instance of
            // the task.
            Host.State.Registrations.RemoveAll(r => r.TaskId == TaskId);
            Host.Save();
        }
    }

    public sealed class BackgroundTaskBuilder
    {
        private IBackgroundTrigger _trigger;

        public string Name { get; set; }
        public string TaskEntryPoint { get; set; }

        public void SetTrigger(IBackgroundTrigger trigger) => _trigger = trigger;

        public BackgroundTaskRegistration Register()
        {
            var registration = new BackgroundTaskRegistration { TaskId = Guid.NewGuid(), Name = Name, TaskEntryPoint = TaskEntryPoint, Trigger = _trigger };
            Host.State.Registrations.Add(registration);
            Host.Save();
            return registration;
        }
    }
}
