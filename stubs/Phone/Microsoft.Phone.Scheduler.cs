// Stand-in for the phone's scheduler: ScheduledActionService keeps the registered actions (saved in the data folder),
// and ScheduledTaskAgent.Invoke lets the host run the agent as the phone would. Also the extensibility and VoIP task types.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Phone.Stubs;

namespace Microsoft.Phone.Scheduler
{
    public abstract class ScheduledAction
    {
        protected ScheduledAction(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public string Description { get; set; }
    }

    public abstract class ScheduledTask : ScheduledAction
    {
        protected ScheduledTask(string name) : base(name)
        {
        }
    }

    public sealed class PeriodicTask : ScheduledTask
    {
        public PeriodicTask(string name) : base(name)
        {
        }
    }

    /// <summary>The task the phone hands the agent to answer the hubs' queued operations (named as the manifest's agent).</summary>
    public sealed class ExtensibilityTask : ScheduledTask
    {
        public ExtensibilityTask(string name) : base(name)
        {
        }
    }

    public class SchedulerServiceException : Exception
    {
    }

    public static class ScheduledActionService
    {
        private const string FileName = "scheduled-actions.json";
        private static List<ScheduledAction> actions;

        /// <summary>
        /// Here the action is only stored and saved, and nothing runs it later; the phone schedules
        /// the agent itself, but here the host must call ScheduledTaskAgent.Invoke.
        /// </summary>
        public static void Add(ScheduledAction action)
        {
            lock (FileName)
            {
                if (Actions.Any(a => a.Name == action.Name))
                {
                    throw new InvalidOperationException("BNS Error: The action with the name " + action.Name + " already exists.");
                }
                Actions.Add(action);
                Save();
            }
        }

        public static ScheduledAction Find(string name)
        {
            lock (FileName)
            {
                return Actions.FirstOrDefault(a => a.Name == name);
            }
        }

        public static IEnumerable<T> GetActions<T>() where T : ScheduledAction
        {
            lock (FileName)
            {
                return Actions.OfType<T>().ToList();
            }
        }

        public static void Remove(string name)
        {
            lock (FileName)
            {
                if (Actions.RemoveAll(a => a.Name == name) == 0)
                {
                    throw new InvalidOperationException("BNS Error: The action " + name + " was not found.");
                }
                Save();
            }
        }

        private static List<ScheduledAction> Actions
        {
            get
            {
                if (actions == null)
                {
                    actions = new List<ScheduledAction>();
                    foreach (string[] saved in PhoneData.Load<List<string[]>>(FileName))
                    {
                        var action = (ScheduledAction)Activator.CreateInstance(Type.GetType(saved[0]), saved[1]);
                        action.Description = saved[2];
                        actions.Add(action);
                    }
                }
                return actions;
            }
        }

        private static void Save()
        {
            PhoneData.Save(FileName, actions.Select(a => new[] { a.GetType().AssemblyQualifiedName, a.Name, a.Description }).ToList());
        }
    }

    public abstract class BackgroundAgent
    {
        private TaskCompletionSource<bool> completion = new TaskCompletionSource<bool>();

        /// <summary>
        /// Here this only completes the Completion task; on the phone it tells the system that the
        /// agent's run is over.
        /// </summary>
        protected void NotifyComplete()
        {
            completion.TrySetResult(true);
        }

        /// <summary>Completes (true) when the agent calls NotifyComplete.</summary>
        public Task<bool> Completion
        {
            get { return completion.Task; }
        }

        /// <summary>
        /// Invoke calls this before OnInvoke, so a NotifyComplete from an earlier run cannot make
        /// the new run's Completion look finished already.
        /// </summary>
        private protected void Restart()
        {
            completion = new TaskCompletionSource<bool>();
        }
    }

    public abstract class ScheduledTaskAgent : BackgroundAgent
    {
        protected virtual void OnInvoke(ScheduledTask task)
        {
            NotifyComplete();
        }

        protected virtual void OnCancel()
        {
            NotifyComplete();
        }

        /// <summary>The host's entry: runs the agent for the task and returns when it has completed.</summary>
        public Task<bool> Invoke(ScheduledTask task)
        {
            Restart();
            OnInvoke(task);
            return Completion;
        }
    }
}

namespace Microsoft.Phone.Networking.Voip
{
    using Microsoft.Phone.Scheduler;

    public sealed class VoipHttpIncomingCallTask : ScheduledTask
    {
        public VoipHttpIncomingCallTask(string name) : base(name)
        {
        }

        /// <summary>The push notification's body.</summary>
        public byte[] MessageBody { get; set; }
    }

    public sealed class VoipKeepAliveTask : ScheduledTask
    {
        public VoipKeepAliveTask(string name) : base(name)
        {
        }
    }
}
