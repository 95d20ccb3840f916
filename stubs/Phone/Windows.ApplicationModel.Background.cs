// Stand-in for the WinRT background tasks: registrations kept in BackgroundTaskRegistration.AllTasks, an application
// trigger's RequestAsync recorded in PhoneStore.BackgroundTaskRequests, and BackgroundTaskInstance.Run for the host to
// run a task as the phone would (deferral, cancellation, progress and completion reported to the registration).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Phone.Stubs;
using Windows.Foundation;

namespace Windows.ApplicationModel.Background
{
    /// <summary>
    /// Registrations live only in memory for the life of the process, whereas the phone keeps them
    /// after the app exits. No task ever starts on its own here: a trigger request is only
    /// recorded. The host must then create a BackgroundTaskInstance and call Run, which marks the
    /// registration as running, waits for any deferral and then raises Completed with whatever the
    /// task threw.
    /// </summary>
    public interface IBackgroundTrigger
    {
    }

    public interface IBackgroundTask
    {
        void Run(IBackgroundTaskInstance taskInstance);
    }

    public interface IBackgroundTaskRegistration
    {
        string Name { get; }
    }

    public enum BackgroundTaskCancellationReason
    {
        Abort = 0
    }

    public enum BackgroundAccessStatus
    {
        AllowedMayUseActiveRealTimeConnectivity = 2
    }

    public enum ApplicationTriggerResult
    {
        Allowed = 0,
        CurrentlyRunning = 1,
        DisabledByPolicy = 2,
        UnknownError = 3
    }

    public delegate void BackgroundTaskCanceledEventHandler(IBackgroundTaskInstance sender, BackgroundTaskCancellationReason reason);

    public delegate void BackgroundTaskCompletedEventHandler(BackgroundTaskRegistration sender, BackgroundTaskCompletedEventArgs args);

    public delegate void BackgroundTaskProgressEventHandler(BackgroundTaskRegistration sender, BackgroundTaskProgressEventArgs args);

    public interface IBackgroundTaskInstance
    {
        uint Progress { get; set; }
        object TriggerDetails { get; }
        event BackgroundTaskCanceledEventHandler Canceled;
        BackgroundTaskDeferral GetDeferral();
    }

    public sealed class BackgroundTaskDeferral
    {
        private readonly TaskCompletionSource<bool> completion = new TaskCompletionSource<bool>();

        internal Task Completion
        {
            get { return completion.Task; }
        }

        public void Complete()
        {
            completion.TrySetResult(true);
        }
    }

    public sealed class BackgroundTaskCompletedEventArgs
    {
        private readonly Exception error;

        internal BackgroundTaskCompletedEventArgs(Guid instanceId, Exception error)
        {
            InstanceId = instanceId;
            this.error = error;
        }

        public Guid InstanceId { get; private set; }

        /// <summary>Throws what the task threw, if it failed.</summary>
        public void CheckResult()
        {
            if (error != null)
            {
                throw error;
            }
        }
    }

    public sealed class BackgroundTaskProgressEventArgs
    {
        internal BackgroundTaskProgressEventArgs(Guid instanceId, uint progress)
        {
            InstanceId = instanceId;
            Progress = progress;
        }

        public Guid InstanceId { get; private set; }
        public uint Progress { get; private set; }
    }

    public sealed class ApplicationTriggerDetails
    {
    }

    public sealed class ApplicationTrigger : IBackgroundTrigger
    {
        internal BackgroundTaskRegistration Registration { get; set; }

        /// <summary>Records the request for the host, which then runs the registered task.</summary>
        public IAsyncOperation<ApplicationTriggerResult> RequestAsync()
        {
            if (Registration == null)
            {
                return Async.Result(ApplicationTriggerResult.UnknownError);
            }
            if (Registration.IsRunning)
            {
                return Async.Result(ApplicationTriggerResult.CurrentlyRunning);
            }
            PhoneStore.Record(PhoneStore.BackgroundTaskRequests, Registration.Name);
            return Async.Result(ApplicationTriggerResult.Allowed);
        }
    }

    public static class BackgroundExecutionManager
    {
        public static IAsyncOperation<BackgroundAccessStatus> RequestAccessAsync()
        {
            // This is a fixed answer: on the phone the status depends on the user and the system,
            // but here access is always granted.
            return Async.Result(BackgroundAccessStatus.AllowedMayUseActiveRealTimeConnectivity);
        }
    }

    public sealed class BackgroundTaskBuilder
    {
        private IBackgroundTrigger trigger;

        public string Name { get; set; }
        public string TaskEntryPoint { get; set; }

        public void SetTrigger(IBackgroundTrigger trigger)
        {
            this.trigger = trigger;
        }

        public BackgroundTaskRegistration Register()
        {
            var registration = new BackgroundTaskRegistration(Name, TaskEntryPoint, trigger);
            lock (BackgroundTaskRegistration.Registrations)
            {
                BackgroundTaskRegistration.Registrations[registration.TaskId] = registration;
            }
            return registration;
        }
    }

    public sealed class BackgroundTaskRegistration : IBackgroundTaskRegistration
    {
        internal static readonly Dictionary<Guid, IBackgroundTaskRegistration> Registrations = new Dictionary<Guid, IBackgroundTaskRegistration>();

        internal BackgroundTaskRegistration(string name, string taskEntryPoint, IBackgroundTrigger trigger)
        {
            TaskId = Guid.NewGuid();
            Name = name;
            TaskEntryPoint = taskEntryPoint;
            Trigger = trigger;
            var applicationTrigger = trigger as ApplicationTrigger;
            if (applicationTrigger != null)
            {
                applicationTrigger.Registration = this;
            }
        }

        public static IReadOnlyDictionary<Guid, IBackgroundTaskRegistration> AllTasks
        {
            get { lock (Registrations) { return new Dictionary<Guid, IBackgroundTaskRegistration>(Registrations); } }
        }

        public Guid TaskId { get; private set; }
        public string Name { get; private set; }
        public IBackgroundTrigger Trigger { get; private set; }

        /// <summary>The class the phone would start (the builder's TaskEntryPoint).</summary>
        public string TaskEntryPoint { get; private set; }

        internal bool IsRunning { get; set; }
        internal BackgroundTaskInstance RunningInstance { get; set; }

        public event BackgroundTaskCompletedEventHandler Completed;
        public event BackgroundTaskProgressEventHandler Progress;

        public void Unregister(bool cancelTask)
        {
            lock (Registrations)
            {
                Registrations.Remove(TaskId);
            }
            if (cancelTask && RunningInstance != null)
            {
                RunningInstance.Cancel(BackgroundTaskCancellationReason.Abort);
            }
        }

        internal void OnProgress(Guid instanceId, uint progress)
        {
            var handler = Progress;
            if (handler != null)
            {
                handler(this, new BackgroundTaskProgressEventArgs(instanceId, progress));
            }
        }

        internal void OnCompleted(Guid instanceId, Exception error)
        {
            var handler = Completed;
            if (handler != null)
            {
                handler(this, new BackgroundTaskCompletedEventArgs(instanceId, error));
            }
        }
    }

    /// <summary>The host's way to run a registered task: new BackgroundTaskInstance(registration).Run(task).</summary>
    public sealed class BackgroundTaskInstance : IBackgroundTaskInstance
    {
        private uint progress;
        private BackgroundTaskDeferral deferral;

        public BackgroundTaskInstance(BackgroundTaskRegistration registration)
        {
            InstanceId = Guid.NewGuid();
            Task = registration;
            TriggerDetails = registration.Trigger is ApplicationTrigger ? new ApplicationTriggerDetails() : null;
        }

        public Guid InstanceId { get; private set; }
        public BackgroundTaskRegistration Task { get; private set; }
        public object TriggerDetails { get; private set; }

        public uint Progress
        {
            get { return progress; }
            set
            {
                progress = value;
                Task.OnProgress(InstanceId, value);
            }
        }

        public event BackgroundTaskCanceledEventHandler Canceled;

        public BackgroundTaskDeferral GetDeferral()
        {
            return deferral ?? (deferral = new BackgroundTaskDeferral());
        }

        /// <summary>Runs the task; completes when Run returns without a deferral, or when the deferral completes.</summary>
        public async global::System.Threading.Tasks.Task Run(IBackgroundTask task)
        {
            // Run and Cancel have no counterpart on the phone's task instance, where the system
            // itself starts the task and decides when it ends.
            Exception error = null;
            Task.IsRunning = true;
            Task.RunningInstance = this;
            try
            {
                task.Run(this);
                if (deferral != null)
                {
                    await deferral.Completion;
                }
            }
            catch (Exception e)
            {
                error = e;
            }
            finally
            {
                Task.IsRunning = false;
                Task.RunningInstance = null;
            }
            Task.OnCompleted(InstanceId, error);
        }

        /// <summary>Tells the running task that the phone cancels it.</summary>
        public void Cancel(BackgroundTaskCancellationReason reason)
        {
            // On the phone the system raises Canceled for several reasons. In this stub only
            // Cancel raises it, whether the host calls it directly or Unregister calls it when
            // given true.
            var handler = Canceled;
            if (handler != null)
            {
                handler(this, reason);
            }
        }
    }
}
