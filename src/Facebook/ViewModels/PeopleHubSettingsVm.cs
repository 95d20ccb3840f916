/*
 * View model for the People Hub sync settings screen, shared as one instance through Current. It
 * reads integration and last-sync time from user settings and tracks a manual sync (Syncing) and a
 * background sync (IsBackgroundSyncRunning), from which SyncButtonEnabled is derived. The static
 * UpdateStatus, UpdateProgress and SyncComplete let sync code push state into Current.
 * CheckBackgroundSyncStatus asks SyncHelper whether a background sync runs and, if so, polls every
 * 5 seconds with a DispatcherTimer until it ends, then refreshes bindings through UpdateUI. The
 * auto-properties raise no notifications themselves, so bindings update only through the explicit
 * RaisePropertyChanged calls.
 */
using System;
using Facebook.Services;
using Windows.UI.Xaml.Data;
using Facebook.Localization;
using Facebook.Common.Helpers;
using System.Windows.Threading;
using Facebook.SocialIntergration;
using System.Threading.Tasks;
using System.Threading;

namespace Facebook.ViewModels
{
    public class PeopleHubSettingsVm :  ViewModelBase
    {
        /// <summary>
        /// Created on first read of Current; the constructor is private, so callers share this
        /// instance.
        /// </summary>
        static PeopleHubSettingsVm currentViewModel;
        private CancellationTokenSource tokenSource;
        DateTime startTime;
        /// <summary>
        /// Created on the first check that finds a background sync and reused after that.
        /// </summary>
        DispatcherTimer checkTimer;

        private PeopleHubSettingsVm()
        {

        }

        public static PeopleHubSettingsVm Current
        {
            get
            {
                if (currentViewModel == null)
                {
                    currentViewModel = new PeopleHubSettingsVm();
                }
                return currentViewModel;
            }
        }

        public string PeopleHubIntegrationTitle
        {
            get
            {
                try
                {
                    if (IntergrationEnabled)
                        return StringLibrary.LabelOn;
                }
                catch { } //ignore if setting hasnt been set

                return StringLibrary.LabelOff;
            }
        }

        /// <summary>
        /// Read from user settings on every access; bindings refresh only when a change for this
        /// name is raised.
        /// </summary>
        public static bool IntergrationEnabled
        {
            get { return AppAndUserSettings.UserSettings.SocialIntegration; }
        }

        public string StatusUpdate
        {
            get;
            set;
        }

        public bool Syncing
        {
            get;
            set;
        }

        public bool IsBackgroundSyncRunning
        {
            get;
            set;
        }

        public bool SyncButtonEnabled
        {
            get
            {
                // Enabled only when integration is on and neither a manual nor a background sync
                // is running.
                return !Syncing && !IsBackgroundSyncRunning && AppAndUserSettings.UserSettings.SocialIntegration;
            }
        }

        public string LastSyncDateTime
        {
            get
            {
                if (Syncing)
                {
                    return StringLibrary.Syncing;
                }

                // default(DateTime) is DateTime.MinValue, so any later stored value means a sync
                // was recorded; otherwise the label is empty.
                if (AppAndUserSettings.UserSettings.LastSyncDateTime > default(DateTime))
                {
                    return string.Format(StringLibrary.SocialIntergrationLastSyncLabel, AppAndUserSettings.UserSettings.LastSyncDateTime.ToString());
              
                }

                return string.Empty;
            }
        }

        public static async Task UpdateStatus(string status)
        {
            // The work runs inside Task.Run, so the property change and tray update are raised
            // from a thread-pool thread.
            await Task.Run(() =>
            {
                PeopleHubSettingsVm.Current.StatusUpdate = status;
                PeopleHubSettingsVm.Current.RaisePropertyChanged("StatusUpdate");
                ProgressIndicatorHelper.UpdateSystemtray(status, true);
            });
        }

        public static async Task UpdateProgress(int percentage)
        {
            await Task.Run(() =>
            {
                // Only 100 has an effect, ending Syncing and hiding the tray indicator; other
                // percentages are ignored.
                if (percentage == 100)
                {
                    PeopleHubSettingsVm.Current.Syncing = false;
                    PeopleHubSettingsVm.Current.RaisePropertyChanged("Syncing");
                    ProgressIndicatorHelper.UpdateSystemtray(string.Empty, false);
                }
            });
        }

        public static void SyncComplete()
        {
            // The time is stored before UpdateUI so the refreshed LastSyncDateTime label shows it.
            AppAndUserSettings.UserSettings.SetLastSyncDateTime(DateTime.Now);
            PeopleHubSettingsVm.Current.Syncing = false;
            Current.UpdateUI();
        }

        public void StopCheckBackgroundSyncStatus()
        {
            if (checkTimer != null && checkTimer.IsEnabled)
            {
                checkTimer.Stop();
            }
        }

        public async void CheckBackgroundSyncStatus()
        {
             // Set before the await so SyncButtonEnabled reads false while the check is pending.
             this.IsBackgroundSyncRunning = true;
             this.IsBackgroundSyncRunning = await SyncHelper.CheckIsSyncRunning();

             if (this.IsBackgroundSyncRunning)
             {         
                // The Tick handler is attached only when the timer is created, so repeated checks
                // do not stack handlers.
                if(checkTimer == null)
                {
                    checkTimer = new DispatcherTimer();
                    checkTimer.Interval = TimeSpan.FromSeconds(5);
                    checkTimer.Tick += this.OnCheckTimerTick;
                }

                if (!checkTimer.IsEnabled)
                {
                    checkTimer.Start();
                }

             }
             else
             {
                 // No background sync was found and no timer will refresh bindings, so refresh
                 // them now.
                 this.UpdateUI();
             }
        }

        public void IntergrationChecked()
        {
            // Current is the single instance, so raising on it is the same as raising on this.
            PeopleHubSettingsVm.Current.RaisePropertyChanged("IntergrationEnabled");
            PeopleHubSettingsVm.Current.RaisePropertyChanged("SyncButtonEnabled");
        }

        public void IntergrationUnchecked()
        {
            Current.RaisePropertyChanged("LastSyncDateTime");
            Current.RaisePropertyChanged("IntergrationEnabled");
            Current.RaisePropertyChanged("SyncButtonEnabled");       
        }

        public void UpdateUI()
        {
            RaisePropertyChanged("IntergrationEnabled");
            RaisePropertyChanged("SyncButtonEnabled");
            RaisePropertyChanged("LastSyncDateTime");
            RaisePropertyChanged("Syncing");
        }

        private async void OnCheckTimerTick(object o, EventArgs e)
        {
            // Polling repeats every 5 seconds until SyncHelper reports no sync, then the timer
            // stops and bindings refresh once.
            IsBackgroundSyncRunning = await SyncHelper.CheckIsSyncRunning();
            if (!IsBackgroundSyncRunning)
            {
                checkTimer.Stop();
                UpdateUI();
            }
        }

        public override void UnwireEventHandlers()
        {
           
        }
    }
}
