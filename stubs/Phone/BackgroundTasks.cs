// Stand-in for the phone platform's background task registration
// (Windows.ApplicationModel.Background). It keeps each registration's name, entry point and
// trigger; the phone would create the entry point's class and run it when the trigger fires,
// which the tests and the example do here through BackgroundTaskInstance.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Windows.ApplicationModel.Background
{
    public interface IBackgroundTask
    {
        void Run(IBackgroundTaskInstance taskInstance);
    }

    public interface IBackgroundTaskInstance
    {
        BackgroundTaskDeferral GetDeferral();
    }

    public sealed class BackgroundTaskDeferral
    {
        private readonly TaskCompletionSource<bool> _done;

        internal BackgroundTaskDeferral(TaskCompletionSource<bool> done)
        {
            _done = done;
        }

        public void Complete()
        {
            _done.TrySetResult(true);
        }
    }

    /// <summary>
    /// The phone's side of one run of a task: Completed ends when the task completes its deferral.
    /// </summary>
    public sealed class BackgroundTaskInstance : IBackgroundTaskInstance
    {
        /// <summary>
        /// Completed ends only through a deferral here; the phone also ends a run when Run returns
        /// without taking one, which here would leave Completed pending.
        /// </summary>
        private readonly TaskCompletionSource<bool> _done = new TaskCompletionSource<bool>();

        public BackgroundTaskDeferral GetDeferral()
        {
            return new BackgroundTaskDeferral(_done);
        }

        public Task Completed
        {
            get { return _done.Task; }
        }
    }

    public interface IBackgroundTrigger
    {
    }

    public sealed class DeviceManufacturerNotificationTrigger : IBackgroundTrigger
    {
        public DeviceManufacturerNotificationTrigger(string triggerQualifier, bool oneShot)
        {
            TriggerQualifier = triggerQualifier;
            OneShot = oneShot;
        }

        public string TriggerQualifier { get; private set; }
        public bool OneShot { get; private set; }
    }

    public sealed class BackgroundTaskRegistration
    {
        private static readonly Dictionary<Guid, BackgroundTaskRegistration> _allTasks = new Dictionary<Guid, BackgroundTaskRegistration>();

        internal BackgroundTaskRegistration(string name, string taskEntryPoint, IBackgroundTrigger trigger)
        {
            TaskId = Guid.NewGuid();
            Name = name;
            TaskEntryPoint = taskEntryPoint;
            Trigger = trigger;
            // Registrations are kept in a static map, so they end with the process, unlike the
            // phone's, which persist.
            _allTasks.Add(TaskId, this);
        }

        /// <summary>
        /// A copy, so a registration can be removed while the tasks are enumerated.
        /// </summary>
        public static IReadOnlyDictionary<Guid, BackgroundTaskRegistration> AllTasks
        {
            get { return new Dictionary<Guid, BackgroundTaskRegistration>(_allTasks); }
        }

        public Guid TaskId { get; private set; }
        public string Name { get; private set; }
        public string TaskEntryPoint { get; private set; }
        public IBackgroundTrigger Trigger { get; private set; }

        public void Unregister(bool cancelTask)
        {
            // cancelTask is ignored here; on the phone, true also cancels a running instance.
            _allTasks.Remove(TaskId);
        }
    }

    public sealed class BackgroundTaskBuilder
    {
        private IBackgroundTrigger _trigger;

        public string Name { get; set; }
        public string TaskEntryPoint { get; set; }

        public void SetTrigger(IBackgroundTrigger trigger)
        {
            _trigger = trigger;
        }

        public BackgroundTaskRegistration Register()
        {
            if (_trigger == null || string.IsNullOrEmpty(TaskEntryPoint))
            {
                throw new InvalidOperationException("A task needs a trigger and an entry point.");
            }
            return new BackgroundTaskRegistration(Name, TaskEntryPoint, _trigger);
        }
    }

    public enum BackgroundAccessStatus
    {
        Unspecified,
        AllowedMayUseActiveRealTimeConnectivity,
        Denied
    }

    public static class BackgroundExecutionManager
    {
        private static BackgroundAccessStatus _status = BackgroundAccessStatus.Unspecified;

        public static Task<BackgroundAccessStatus> RequestAccessAsync()
        {
            // Access is always granted here, whereas the phone may deny it.
            _status = BackgroundAccessStatus.AllowedMayUseActiveRealTimeConnectivity;
            return Task.FromResult(_status);
        }

        public static BackgroundAccessStatus GetAccessStatus()
        {
            return _status;
        }

        public static void RemoveAccess()
        {
            _status = BackgroundAccessStatus.Unspecified;
        }
    }
}
