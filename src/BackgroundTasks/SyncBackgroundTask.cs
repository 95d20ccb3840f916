/*
 * Runs a sync as a Windows background task, holding a deferral until the sync finishes or the
 * system cancels it; cancellation state goes to local settings for the app to read.
 */
using System;
using Facebook.SocialIntergration;
using Windows.ApplicationModel.Background;
using Windows.Storage;


namespace BackgroundTasks
{
    public sealed class SyncBackgroundTask : IBackgroundTask, IDisposable
    {
        private BackgroundTaskDeferral deferral;
        private IBackgroundTaskInstance taskInstance;
        private ApplicationTriggerDetails appTriggerDetails = null;
        public IBackgroundTaskInstance TaskInstance
        { get { return this.taskInstance; } }
        public BackgroundTaskDeferral Deferral
        { get { return this.deferral; } }
        /// <summary>
        /// Returns once Initialize reaches its first await; the deferral it takes keeps the task
        /// alive.
        /// </summary>
        public void Run(IBackgroundTaskInstance taskInstance)
        {
            this.taskInstance = taskInstance;
            this.Initialize();
        }
        private async void Initialize()
        {
            this.deferral = this.taskInstance.GetDeferral();
            this.appTriggerDetails = (ApplicationTriggerDetails)this.taskInstance.TriggerDetails;
            // Cleared on each run so that an earlier cancellation's reason is not taken for this
            // run.
            ApplicationData.Current.LocalSettings.Values["CancellationReason"] = "";
            this.taskInstance.Canceled += this.OnCanceled;
            this.taskInstance.Progress = 0;
            try
            {
                // Sync exceptions are discarded; the finally block still completes the deferral.
                await SyncHelper.Sync(false);
            }
            catch (Exception)
            {
            }
            finally
            {
                this.deferral.Complete();
            }
        }

        private void OnCanceled(IBackgroundTaskInstance sender, BackgroundTaskCancellationReason reason)
        {
            // Marks the task stopped and records why before releasing the deferral.
            ApplicationData.Current.LocalSettings.Values["IsBackgroundTaskRunning"] = false;
            ApplicationData.Current.LocalSettings.Values["CancellationReason"] = reason.ToString(); 
            this.deferral.Complete();
        }

        public void Dispose()
        {
        }
    }
}
