/*
 * Registers one named background task tied to an application trigger, fires it on demand and
 * tracks whether it runs, all through shared static fields. StartBackgroundTask first calls
 * RegisterBackgroundTask, which reuses a registration found by name or builds a new one and
 * attaches the completion and progress handlers in both cases; only then does it request access
 * and signal the trigger. The trigger and registration fields are set by registration and read by
 * start, stop and the completion handler, so StopBackgroundTask relies on an earlier start. On
 * completion the running flag is cleared, a successful result notifies the people hub settings
 * view model, and the registration is removed without cancelling.
 */
using System;
using System.Linq;
using System.Windows;
using Facebook.Localization;
using Facebook.Services;
using Windows.ApplicationModel.Background;
using System.Threading.Tasks;
using Facebook.SocialIntergration;
using Facebook.ViewModels;

namespace Facebook.Helpers
{
    public static class BackgroundTaskHelper
    {
        // Constant string needed for registering background task
        const string BackgroundTaskName = "AppTriggerBackgroundTask";
        /// <summary>
        /// The entry point is handed to the builder only when a new registration is created, so a
        /// registration found by name keeps whatever entry point it was made with.
        /// </summary>
        const string BackgroundTaskEntryPoint = "BackgroundTasks.SyncBackgroundTask";

        /// <summary>
        /// Set by RegisterBackgroundTask on every start; StartBackgroundTask signals it with
        /// RequestAsync.
        /// </summary>
        static ApplicationTrigger appTrigger = null;
        /// <summary>
        /// Filled either by FindRegisteredApplicationTrigger or by builder.Register; stop and the
        /// completion handler unregister through it.
        /// </summary>
        static BackgroundTaskRegistration backgroundTaskRegistration = null;
        static bool isBackgroundTaskRunning = false;
        static BackgroundAccessStatus currentStatus;
        /// <summary>
        /// Set true only when the trigger request returns Allowed, and cleared by stop, cancel and
        /// completion.
        /// </summary>
        public static bool IsBackgroundTaskRunning { get { return isBackgroundTaskRunning; } set { isBackgroundTaskRunning = value; } }


        /// <summary>
        /// Helps to start the Background Transfer Task from a Windows Phone app.
        /// </summary>
        public static async void StartBackgroundTask(int retries = 2)
        {
            string retVal = string.Empty;

            // Register background task
            retVal = RegisterBackgroundTask();
            // An empty string means registration succeeded; any message ends the start before
            // access is requested, and the message is dropped.
            if (retVal != string.Empty)
            {
                return;
            }            

            // Any exception from the access request or the trigger signal lands in the catch and
            // is shown as a toast rather than logged.
            try
            {
                // Request access
                currentStatus = await BackgroundExecutionManager.RequestAccessAsync();

                // Request to invoke background task
                ApplicationTriggerResult result = await appTrigger.RequestAsync();

                // CurrentlyRunning with no sync activity for over 60 seconds is treated as a stuck
                // task: it is unregistered and start is retried with one fewer retry. With the
                // default of 2, at most two such restarts happen; at 0 the result falls through
                // and is only logged.
                if (result == ApplicationTriggerResult.CurrentlyRunning && 
                    (DateTime.Now - SyncHelper.LastSyncActivity).TotalSeconds > 60 && retries > 0)
                {
                    // The background task was unloaded for some reason... refresh
                    CancelExistingBackgroundTask();
                    // The recursive call is not awaited because the method is async void, so this
                    // invocation returns at once.
                    StartBackgroundTask(retries - 1);
                    return;
                }

                switch (result)
                {
                    case ApplicationTriggerResult.Allowed:
                        // Only the Allowed result marks the task as running.
                        BackgroundTaskHelper.IsBackgroundTaskRunning = true;
                        retVal = "Background task started";
                        break;
                    case ApplicationTriggerResult.CurrentlyRunning:
                        retVal = "Background task already running";
                        break;
                    case ApplicationTriggerResult.DisabledByPolicy:
                        retVal = "Background task disabled by system policy";
                        break; // this case is outside our control
                    case ApplicationTriggerResult.UnknownError:
                        retVal = "Failed to start background task with Unknown Error";
                        break;
                    default:
                        retVal = "Failed to start background task";
                        break;
                }

                // Every switch branch sets a message, so a log line is written for each result.
                if (string.IsNullOrEmpty(retVal) == false)
                {
                    Log.Write("Facebook: " + retVal);
                }
            }
            catch (Exception ex)
            {
                // App trigger failed somehow
                SyncHelper.ShowToast("StartTaskFail:" + ex.ToString());
            }
        }

        /// <summary>
        /// Unregistering with true also cancels a running instance; if no registration was made
        /// first, the call throws and the failure is only logged.
        /// </summary>
        public static void StopBackgroundTask()
        {
            try
            {
                backgroundTaskRegistration.Unregister(true);
                BackgroundTaskHelper.IsBackgroundTaskRunning = false;
            }
            catch (Exception ex)
            {
                Log.Write("Failed to unregister app trigger: " + ex.ToString());
            }
        }

        /// <summary>
        /// Register the background task with its application trigger, or hook up
        /// the already registered one.
        /// </summary>
        static string RegisterBackgroundTask()
        {
            string retVal = string.Empty;
            
            // The lookup also fills backgroundTaskRegistration when a task with this name already
            // exists.
            appTrigger = FindRegisteredApplicationTrigger();

            if (appTrigger == null)
            {
                try
                {
                    // A new registration is built only when none with this name is found, so
                    // repeated starts don't register duplicates.
                    appTrigger = new ApplicationTrigger();

                    var builder = new BackgroundTaskBuilder();
                    builder.Name = BackgroundTaskName;
                    builder.TaskEntryPoint = BackgroundTaskEntryPoint;
                    builder.SetTrigger(appTrigger);

                    // Register the background task using the builder object 
                    backgroundTaskRegistration = builder.Register();

                    backgroundTaskRegistration.Completed += OnBackgroundTaskCompleted;                    
                    backgroundTaskRegistration.Progress += OnBackgroundTaskProgress;
                }
                catch (Exception ex)
                {
                    // Returned to StartBackgroundTask, which stops on a non-empty message.
                    retVal = "Failed to register backgroundTask: " + ex.Message;
                }
            }
            else
            {
                // Removing before adding keeps exactly one subscription of each handler when start
                // is called again on the same registration object.
                backgroundTaskRegistration.Completed -= OnBackgroundTaskCompleted;
                backgroundTaskRegistration.Progress -= OnBackgroundTaskProgress;
                backgroundTaskRegistration.Completed += OnBackgroundTaskCompleted;
                backgroundTaskRegistration.Progress += OnBackgroundTaskProgress;
            }

            return retVal;
        }

        static ApplicationTrigger FindRegisteredApplicationTrigger()
        {
            ApplicationTrigger result = null;
            // The first registration with the task name is cached even if its trigger is not an
            // ApplicationTrigger; in that case the returned trigger is null.
            foreach (var cur in BackgroundTaskRegistration.AllTasks)
            {
                if (cur.Value.Name == BackgroundTaskName)
                {
                    var curAppTrigger = cur.Value as BackgroundTaskRegistration;
                    if (curAppTrigger != null)
                    {
                        backgroundTaskRegistration = curAppTrigger;
                        result = curAppTrigger.Trigger as ApplicationTrigger;
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Unregister the previously registered background task.
        /// </summary>
        static void CancelExistingBackgroundTask()
        {
            try
            {
                // Unregisters and cancels the first registration with the task name, so the
                // retried start registers a fresh one.
                foreach (var cur in BackgroundTaskRegistration.AllTasks.Values)
                {
                    if (cur.Name == BackgroundTaskName)
                    {
                        ((BackgroundTaskRegistration)cur).Unregister(true);
                        break;
                    }
                }

                // The flag is cleared even when no registration with the name matched.
                BackgroundTaskHelper.IsBackgroundTaskRunning = false;
            }
            catch (Exception ex)
            {
                Log.Write("Cancel background tasks failed: " + ex.ToString());
            }
        }

        static void OnBackgroundTaskCompleted(BackgroundTaskRegistration sender, BackgroundTaskCompletedEventArgs args)
        {
            // Cleared before the result is checked, so a failed task still counts as stopped.
            BackgroundTaskHelper.IsBackgroundTaskRunning = false;

            try
            {
                // CheckResult throws if the task failed.
                args.CheckResult();

                // Runs only when CheckResult did not throw.
                PeopleHubSettingsVm.SyncComplete();
            }
            catch (Exception ex)
            {
                // This exception may be helpful trying to find out why the BackgroundTask crashed.
                Log.Write(string.Format("Facebook kBG Task Exception: {0}", ex.ToString()));
            }

            // Unregistering with false removes the registration without cancelling, so the next
            // start finds none by name and registers anew.
            if (backgroundTaskRegistration != null)
                backgroundTaskRegistration.Unregister(false);
        }

        /// <summary>
        /// Subscribed during registration, but progress reports are ignored.
        /// </summary>
        static void OnBackgroundTaskProgress(BackgroundTaskRegistration sender, BackgroundTaskProgressEventArgs args)
        {
        }
    }
}
