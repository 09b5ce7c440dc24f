// Stand-in for the Windows Runtime's Windows.ApplicationModel.Background: Windows is the host that runs the
// background task and does not run here. Registrations are kept in memory; BackgroundTaskInstance is Windows'
// own side, the instance that the host hands to Run and whose deferral it waits for.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Windows.ApplicationModel.Background
{
    public interface IBackgroundTask
    {
        void Run(IBackgroundTaskInstance taskInstance);
    }

    public enum BackgroundTaskCancellationReason
    {
        Abort
    }

    public delegate void BackgroundTaskCanceledEventHandler(IBackgroundTaskInstance sender, BackgroundTaskCancellationReason reason);

    public interface IBackgroundTaskInstance
    {
        event BackgroundTaskCanceledEventHandler Canceled;

        BackgroundTaskDeferral GetDeferral();
    }

    public sealed class BackgroundTaskInstance : IBackgroundTaskInstance
    {
        private readonly TaskCompletionSource completed = new TaskCompletionSource();

        public event BackgroundTaskCanceledEventHandler Canceled;

        /// <summary>
        /// Completes when the task calls Complete on its deferral.
        /// </summary>
        public Task Completed => completed.Task;

        public BackgroundTaskDeferral GetDeferral()
        {
            return new BackgroundTaskDeferral(completed);
        }
    }

    public sealed class BackgroundTaskDeferral
    {
        private readonly TaskCompletionSource completed;

        internal BackgroundTaskDeferral(TaskCompletionSource completed)
        {
            this.completed = completed;
        }

        public void Complete()
        {
            completed.TrySetResult();
        }
    }

    public static class BackgroundExecutionManager
    {
        public static Task RequestAccessAsync()
        {
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Nothing fires here: the host runs the task itself.
    /// </summary>
    public sealed class TimeTrigger
    {
        public TimeTrigger(uint freshnessTime, bool oneShot)
        {
        }
    }

    public sealed class BackgroundTaskBuilder
    {
        public string Name { get; set; }
        public string TaskEntryPoint { get; set; }

        public void SetTrigger(TimeTrigger trigger)
        {
        }

        public BackgroundTaskRegistration Register()
        {
            var registration = new BackgroundTaskRegistration(Name);
            BackgroundTaskRegistration.tasks[registration.TaskId] = registration;
            return registration;
        }
    }

    public sealed class BackgroundTaskRegistration
    {
        internal static readonly Dictionary<Guid, BackgroundTaskRegistration> tasks = new Dictionary<Guid, BackgroundTaskRegistration>();

        internal BackgroundTaskRegistration(string name)
        {
            Name = name;
        }

        public static IReadOnlyDictionary<Guid, BackgroundTaskRegistration> AllTasks => tasks;

        public Guid TaskId { get; } = Guid.NewGuid();
        public string Name { get; }

        public void Unregister(bool cancelTask)
        {
            tasks.Remove(TaskId);
        }
    }
}
