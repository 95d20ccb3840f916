/*
 * Runs the work for each scheduled task on a dedicated thread, under a time limit. It loads stored
 * settings and starts the headless authentication service when a user is signed in. It then either
 * runs the first calendar, birthday and contact sync, updates contacts, or, for the extensibility
 * task, drains the social operation queue through the feed and photo handlers. After that,
 * periodic tasks refresh the lock screen and tile counts, and incoming-call tasks pass their
 * message body to the notify proxy. One cancellation token, cancelled when the limit passes, is
 * checked between stages to stop early, and Complete ends the agent.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Facebook.Common.Helpers;
using Facebook.Data;
using Facebook.Localization;
using Facebook.Models;
using Facebook.Notification.BackgroundSupport;
using Facebook.Services;
using Facebook.Utils;
using Facebook.ViewModels;
using Microsoft.Phone.Info;
using Microsoft.Phone.Net.NetworkInformation;
using Microsoft.Phone.Networking.Voip;
using Microsoft.Phone.Scheduler;
using Microsoft.Phone.Shell;
using Newtonsoft.Json;
using PhoneVoIPApp.Agents.Sync;
using Windows.Phone.SocialInformation;

namespace PhoneVoIPApp.Agents
{
    /// <summary>
    /// The agent which processes the periodic notification and the incoming call task. 
    /// </summary>
    public class ScheduledAgentImpl : ScheduledTaskAgent
    {
        private const string KeepAliveAgentId = "KeepAliveAgent";
        private const string IncomingCallAgentId = "IncomingCallAgent";
        /// <summary>
        /// Set to true when an incoming-call push is processed and reset to false for a keep-alive
        /// task.
        /// </summary>
        private bool isIncomingCallAgent = false;
        /// <summary>
        /// Kept in a field so OnCancel can reach the worker thread started by OnInvoke.
        /// </summary>
        private Thread mainThread = null;

        /// <summary>
        /// Returns at once; the started thread waits for the async work for at most 22 seconds (300
        /// seconds for the extensibility task), then cancels the token and calls Complete.
        /// </summary>
        protected override void OnInvoke(ScheduledTask task)
        {
            ThreadStart main = delegate()
            {
                CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
                CancellationToken cancellationToken = cancellationTokenSource.Token;
                int timeout = 22000;
                if (task.Name == "ExtensibilityTaskAgent")
                {
                    // extend the timeout for extensibility sync
                    timeout = 300000;
                }
                // WaitAny returns when the task finishes or the timeout passes, but it does not
                // stop the task; the Cancel that follows is what makes the still-running work stop
                // at its next token check.
                Task.WaitAny(new[] { this.OnInvokeInternal(task, cancellationToken) }, timeout);
                cancellationTokenSource.Cancel();

                this.Complete();
            };
            mainThread = new Thread(main);
            mainThread.Start();
        }

        /// <summary>
        /// Every exception is caught and logged at the end, so the returned task always finishes
        /// without a fault and the waiting thread sees only completion or timeout.
        /// </summary>
        private async Task OnInvokeInternal(ScheduledTask task, CancellationToken cancellationToken)
        {
            try
            {
                string taskTypeString = task.GetType().ToString();
                // The replaced name is used only in the log line below.
                if (taskTypeString.EndsWith("VoipHttpIncomingCallTask"))
                {
                    taskTypeString = "Facebook.RichTask";
                }

                Log.LogImmediateMessage(string.Format("[ScheduledAgentImpl] ScheduledAgentImpl has been invoked with argument of type {0}.",
                                                                                                                                          taskTypeString));
                // sign in from the stored settings
                AppAndUserSettings.Load();
                // The service is started only when the loaded settings report a signed-in user.
                if (HeadlessAuthenticationService.Instance.HasUserLoggedIn)
                {
                    HeadlessAuthenticationService.Instance.StartService(new HeadlessApiTracker());
                }

                if (task.Name != "ExtensibilityTaskAgent")
                {
                    // Example: SocialIntegration true, FirstIntegrateSync false,
                    // FirstIntegrateSyncCompleted false and ContactsSyncing false runs calendars,
                    // birthdays and then FinishContactSync; with FirstIntegrateSyncCompleted true
                    // it takes the UpdateContacts branch instead; a sync in progress skips both.
                    if (AppAndUserSettings.UserSettings.SocialIntegration && !AppAndUserSettings.UserSettings.FirstIntegrateSync && !AppAndUserSettings.UserSettings.FirstIntegrateSyncCompleted && !AppAndUserSettings.UserSettings.ContactsSyncing)
                    {
                        // first sync of calendars and birthdays
                        await Calendars.Sync(cancellationToken);
                        // Stops before the next stage once the time limit has cancelled the token.
                        if (cancellationToken.IsCancellationRequested)
                        {
                            return;
                        }

                        await Birthdays.Sync(cancellationToken);
                        if (cancellationToken.IsCancellationRequested)
                        {
                            return;
                        }

                        this.FinishContactSync();
                    }
                    else if (AppAndUserSettings.UserSettings.SocialIntegration && AppAndUserSettings.UserSettings.FirstIntegrateSyncCompleted && !AppAndUserSettings.UserSettings.ContactsSyncing)
                    {
                        // sync with contacts
                        this.UpdateContacts();
                    }
                }
                else
                {
                    // retrieve the operation queue
                    var opQueue = await SocialManager.GetOperationQueueAsync();
                    // A null result means the queue is empty, which ends the loop below.
                    ISocialOperation operation = await opQueue.GetNextOperationAsync();

                    var photoOperations = new PhotoOperations();                    
                    var feedOperations = new FeedOperations();                               

                    if (cancellationToken.IsCancellationRequested)
                    {
                        return;
                    }

                    while (operation != null)
                    {
                        Log.Write("FACEBOOK SOCIAL OPERATION TYPE: " + operation.ToString());
                        // Each case casts the operation with as and hands the typed object to the
                        // matching handler.
                        switch (operation.Type)
                        {                                                     
                            //DownloadDashboardFeedOperation 
                            case SocialOperationType.DownloadDashboard:
                                await feedOperations.Sync(operation as DownloadDashboardFeedOperation);
                                break;
                            // DownloadFeedOperation
                            case SocialOperationType.DownloadFeed:
                                await feedOperations.Sync(operation as DownloadFeedOperation);
                                break;
                            //DownloadHomeFeedOperation
                            case SocialOperationType.DownloadHomeFeed:
                                await feedOperations.Sync(operation as DownloadHomeFeedOperation);
                                break;

                            //DownloadConnectData
                            case SocialOperationType.DownloadRichConnectData:                                
                                await photoOperations.GetConnectData(operation as DownloadRichConnectDataOperation);
                                break;

                            //DownloadAlbumItems
                            case SocialOperationType.DownloadAlbumItems:                                
                                await photoOperations.Sync(operation as DownloadAlbumItemsOperation);
                                break;

                            //DownloadImage
                            case SocialOperationType.DownloadImage:                                
                                await photoOperations.Sync(operation as DownloadImageOperation);
                                break;

                            //DownloadAlbumCover
                            case SocialOperationType.DownloadAlbumCover:                                
                                await photoOperations.Sync(operation as DownloadAlbumCoverOperation);
                                break;

                            // Types without a handler are marked complete here so the queue moves
                            // on to the next operation.
                            default:
                                operation.NotifyCompletion();
                                break;
                        }
                        // Checked only after the handler returns, so the current operation runs to
                        // its end; the operations still queued are not fetched.
                        if (cancellationToken.IsCancellationRequested)
                        {
                            break;
                        }

                        // The memory values are bytes divided by 1024, for example 10485760 bytes
                        // is logged as 10240kb.
                        Log.Write("Completed operation {0}, memusage: {1}kb/{2}kb", operation.ToString(), (int)((long)DeviceExtendedProperties.GetValue("ApplicationCurrentMemoryUsage") / 1024), (int)((long)DeviceExtendedProperties.GetValue("ApplicationPeakMemoryUsage") / 1024));
                        operation = await opQueue.GetNextOperationAsync();
                    }
                }
                // Cancellation reached here skips the task-type steps below as well.
                if (cancellationToken.IsCancellationRequested)
                {
                    // Don't do anything further if we are shutting down
                    return;
                }
                // The task type is tested in order: periodic, incoming call, keep-alive, and
                // anything else is only logged.
                PeriodicTask periodicTask = task as PeriodicTask;
                if (periodicTask != null)
                {
                    // Swallows its own exceptions, so the tile update below still runs after a
                    // lock screen failure.
                    LockScreenTask();

                    var tileCountsTask = UpdateTileCounts();
                    // Blocks this thread until the tile counts are done; UpdateTileCounts catches
                    // its own exceptions, so Wait does not throw for a service failure.
                    tileCountsTask.Wait();
                }
                else
                {
                    VoipHttpIncomingCallTask incomingCallTask = task as VoipHttpIncomingCallTask;
                    if (incomingCallTask != null)
                    {
                        PushNotificationTask(incomingCallTask);
                    }
                    else
                    {
                        VoipKeepAliveTask keepAliveTask = task as VoipKeepAliveTask;
                        if (keepAliveTask != null)
                        {
                            isIncomingCallAgent = false;
                        }
                        else
                        {
                            Log.Write(string.Format("Unknown scheduled task type {0}", task.GetType()));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged both as a push notification error and as a fatal error.
                Log.LogPushNotificationException(ex, true);
                Log.LogFatalException("ScheduledAgent", ex, string.Empty);
            }
        }

        /// <summary>
        /// Updation of the tiles count.
        /// </summary>
        private async Task UpdateTileCounts()
        {
            // Only the message of a failure is logged; the exception never leaves this method.
            try
            {
                Log.LogImmediateMessage("Updating tile counts");
                await NotificationService.UpdateTileCounts();
            }
            catch (Exception ex)
            {
                Log.LogImmediateMessage(ex.Message);
            }
        }

        /// <summary>
        /// Aborts the worker thread only while it is running or blocked in a wait, ignores any
        /// error from that, and then ends the agent.
        /// </summary>
        protected override void OnCancel()
        {
            try
            {
                if (mainThread != null)
                {
                    if (mainThread.ThreadState == System.Threading.ThreadState.Running ||
                            mainThread.ThreadState == System.Threading.ThreadState.WaitSleepJoin)
                    {
                        mainThread.Abort();
                    }
                }
            }   
            catch (Exception)
            {
            }
            // Runs even when no thread was started or the abort failed.
            this.Complete();
        }

        /// <summary>
        /// Processes the push notification. 
        /// Receives and deserializes the push notification and displays it as a voip notification. 
        /// </summary>
        private void PushNotificationTask(VoipHttpIncomingCallTask incomingCallTask)
        {
            isIncomingCallAgent = true;

            // Stays empty if decoding fails, so the failure log then carries no message text.
            var message = string.Empty;
            // Times decoding plus the proxy call; on failure the elapsed time is read while the
            // watch is still running.
            var watch = Stopwatch.StartNew();
            try
            {
                // The whole message body is decoded as UTF-8 and passed on as a string.
                var messageBody = System.Text.Encoding.UTF8.GetString(incomingCallTask.MessageBody, 0, incomingCallTask.MessageBody.Length);
                message = messageBody;

                NotifyRtProxy proxy = new NotifyRtProxy();
                // The proxy receives the decoded text as it is; any exception it throws goes to
                // the failure log.
                proxy.Notify(messageBody);

                watch.Stop();
                this.LogSuccessfulNotify(watch.ElapsedMilliseconds, message);
            }
            catch (Exception ex)
            {
                this.LogUnsuccessfulNotify(watch.ElapsedMilliseconds, ex, message);
            }
        }

        /// <summary>
        /// Regenerates the lock screen image; every exception is swallowed so the periodic work
        /// continues.
        /// </summary>
        private void LockScreenTask()
        {
            try
            {
                Log.LogImmediateMessage("Facebook.LockScreen.LockScreenAgent:OnInvoke :: Lock screen agent invoked.");
                var lockScreenImageGenerator = new LockScreenImageGenerator();
                lockScreenImageGenerator.UpdateLockScreenImage();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Writes duration, exception and message separated by pipes; a failure while logging is
        /// ignored so it cannot affect the agent.
        /// </summary>
        private void LogUnsuccessfulNotify(long duration, Exception problem, string message)
        {
            try
            {
                Log.LogImmediateMessage(duration + "| " + problem + " | " + message);
                return;
            }
            catch (Exception)
            {
                return;
            }
        }

        /// <summary>
        /// Example line: a 135 ms notify of body B logs as "135| ok |B"; logging errors are
        /// ignored.
        /// </summary>
        private void LogSuccessfulNotify(long duration, string message)
        {
            try
            {
                Log.LogImmediateMessage(duration + "| ok |" + message);
                return;
            }
            catch (Exception)
            {
                return;
            }
        }

        /// <summary>
        /// Gets invoked once the incoming call dialog gets closed.
        /// </summary>
        private void OnIncomingCallDialogDismissed()
        {
            // Ends the agent; any exception from Complete is ignored.
            try
            {
                this.Complete();
            }
            catch (Exception)
            {
            }
        }

        private void Complete()
        {
            // The memory log sits in its own try so that NotifyComplete in the finally block runs
            // even when reading or writing the values fails.
            try
            {
                try
                {
                    Log.Write("Agent terminating, memusage: {0}kb/{1}kb", (int)((long)DeviceExtendedProperties.GetValue("ApplicationCurrentMemoryUsage") / 1024), (int)((long)DeviceExtendedProperties.GetValue("ApplicationPeakMemoryUsage") / 1024));
                }
                catch (Exception)
                {
                }
            }
            finally
            {
                base.NotifyComplete();
            }
        }

        #region Contact Sync
        /// <summary>
        /// Blocks the calling thread until the callback passed to FriendsService.Load has run
        /// PhoneContacts.Update; the finally sets the event so a failed update still releases the
        /// wait, and no wait happens when no user is logged in.
        /// </summary>
        private void UpdateContacts()
        {
            var barrier = new ManualResetEvent(false);
            // Starts the machine id request before the settings reload; its result arrives through
            // a callback and is not awaited here.
            this.LoadMachineId();
            AppAndUserSettings.Load();
            if (AppAndUserSettings.UserSettings.HasLoggedIn)
            {
                ViewModelBase.EnsureLoggedInUserIsSet(AppAndUserSettings.AppSettings.CurrentUserId);
                var service = FriendsService.Current;
                service.Load(async () =>
                {
                    try
                    {
                        await PhoneContacts.Update();
                    }
                    catch (Exception ex)
                    {
                        Log.Write("FACEBOOK Contact sync failed: " + ex.Message);
                    }
                    finally
                    {
                        barrier.Set();
                    }
                }, true);
                // Waits without a timeout, so this thread depends on Load invoking the callback.
                barrier.WaitOne();
            }
        }

        /// <summary>
        /// Same blocking pattern as UpdateContacts, but runs PhoneContacts.FinishSync for the first
        /// sync after calendars and birthdays.
        /// </summary>
        private void FinishContactSync()
        {
            var barrier = new ManualResetEvent(false);
            this.LoadMachineId();
            AppAndUserSettings.Load();
            if (AppAndUserSettings.UserSettings.HasLoggedIn)
            {
                ViewModelBase.EnsureLoggedInUserIsSet(AppAndUserSettings.AppSettings.CurrentUserId);
                var service = FriendsService.Current;
                service.Load(async () =>
                {
                    try
                    {
                        await PhoneContacts.FinishSync();
                    }
                    catch (Exception ex)
                    {
                        Log.Write("FACEBOOK Contact sync failed: " + ex.Message);
                    }
                    finally
                    {
                        barrier.Set();
                    }
                }, true);
                barrier.WaitOne();
            }
        }
        #endregion
        
        /// <summary>
        /// Requests a machine id only while none has been retrieved and the device exposes a unique
        /// id; the id bytes are Base64 encoded, sent to GetMachineId, and the callback stores the
        /// returned value only when no error is reported.
        /// </summary>
        private void LoadMachineId()
        {
            object machineIdObj;
            if (!AppAndUserSettings.AppSettings.MachineIdRetrieved && DeviceExtendedProperties.TryGetValue("DeviceUniqueId", out machineIdObj))
            {
                var machineIdBytes = (byte[])machineIdObj;
                var deviceId = Convert.ToBase64String(machineIdBytes);
                FacebookData.Current.GetMachineId(deviceId, (machineId, ex) =>
                {
                    if (ex == null)
                    {                        
                        AppAndUserSettings.AppSettings.MachineId = machineId;
                    }
                });
            }
        }        
    }
}
