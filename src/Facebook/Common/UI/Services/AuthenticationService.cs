/*
 * Coordinates the signed-in session through one lazily created instance. StartService gives the
 * current user and app settings to FacebookData.Current. On first run it requests a machine id;
 * otherwise, if a login is recorded, it runs post-login setup on a background task. It also
 * subscribes to the data layer's login, logout and password-changed events. Login reloads user
 * settings and restarts the data service, while logout and password change share one Logout
 * teardown. InitializePostAppStart starts push notifications and a local HTTP listener once per
 * instance.
 */
using Facebook.Common.Helpers;
using Facebook.Common.UI.Transitions;
using Facebook.Data;
using Facebook.Extensions;
using Facebook.Helpers;
using Facebook.Models;
using Facebook.Notification.Services;
using Facebook.Services;
using Facebook.SocialIntergration;
using Facebook.SocialIntergration.Helpers;
using Facebook.Utils;
using Facebook.ViewModels;
using System;
using System.IO.IsolatedStorage;
using System.Runtime.Serialization.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Facebook.Common.UI.Services
{
    public class AuthenticationService
    {
        #region Private vars
        /// <summary>
        /// Backing field for Instance, created on first access and never reset in this class.
        /// </summary>
        private static AuthenticationService instance;
        /// <summary>
        /// Cleared by the first InitializePostAppStart call so push and in-app services start only
        /// once per instance.
        /// </summary>
        private bool RunAppStartOnce = true;
        #endregion

        /// <summary>
        /// Read from ServiceLocator.HeaderService at construction and passed to every
        /// FacebookData.Current.StartService call.
        /// </summary>
        private readonly IApiCallTracker apiCallTrackingService;
        /// <summary>
        /// Set by EnsureInAppCommunications and null until it runs; StopService stops whichever
        /// server it last holds.
        /// </summary>
        private HttpServer inApplicationHttpServer;

        private AuthenticationService()
        {
            apiCallTrackingService = ServiceLocator.HeaderService;
        }

        #region Public properties
        public static AuthenticationService Instance
        {
            get { return instance ?? (instance = new AuthenticationService()); }
        }

        public AppSettings AppSettings
        {
            get { return Facebook.Services.AppAndUserSettings.AppSettings; }
        }

        /// <summary>
        /// True only when both settings objects exist, the current user id is not blank and the
        /// decrypted token is not empty; the log reports whether the token is set, not its value.
        /// </summary>
        public bool HasUserLoggedIn
        {
            get
            {
                Log.Write("AppSettings: " + AppSettings);
                Log.Write("UserSettings: " + UserSettings);
                if (AppSettings != null)
                {
                    Log.Write("CurrentUserId: " + AppSettings.CurrentUserId);
                }
                if (UserSettings != null)
                {
                    Log.Write("DAT: " + (string.IsNullOrEmpty(UserSettings.DecryptedAccessToken) ? "<empty>" : "<set>"));
                }
                return AppSettings != null
                       && UserSettings != null
                       && !string.IsNullOrWhiteSpace(AppSettings.CurrentUserId)
                       && !string.IsNullOrEmpty(UserSettings.DecryptedAccessToken);
            }
        }

        public UserSettings UserSettings
        {
            get { return Facebook.Services.AppAndUserSettings.UserSettings; }
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Resets both first-sync flags, awaits removal of the OS social integration, then turns
        /// the user setting off and rewinds the last sync time to DateTime.MinValue.
        /// </summary>
        public static async Task ClearSocialIntegration()
        {
            SyncHelper.IsFirstSyncComplete = false;
            SyncHelper.IsFirstSyncWithPhotosComplete = false;
            await SocialIntegrationHelper.ClearOSSocialIntegration();

            Facebook.Services.AppAndUserSettings.UserSettings.SetSocialIntegration(false);
            Facebook.Services.AppAndUserSettings.UserSettings.SetLastSyncDateTime(DateTime.MinValue);
        }

        public void Save()
        {
            Facebook.Services.AppAndUserSettings.Save();
        }

        public void StopService()
        {
            if (this.inApplicationHttpServer != null)
            {
                this.inApplicationHttpServer.Stop();
            }
        }

        /// <summary>
        /// Can be called more than once; each call restarts the data service with the current
        /// settings.
        /// </summary>
        public void StartService()
        {
            Log.Write("Starting authentication service...");

            FacebookData.Current.StartService(UserSettings, AppSettings, this.apiCallTrackingService);

            // Start the asynchronous events to generate a machine ID
            if (!AppSettings.MachineIdRetrieved)
            {
                object deviceId;
                // DeviceUniqueId is read as a byte array and Base64-encoded before it is sent to
                // request a machine id; if the property is missing, no request is made.
                if (Microsoft.Phone.Info.DeviceExtendedProperties.TryGetValue("DeviceUniqueId", out deviceId))
                {
                    var convertedId = Convert.ToBase64String((byte[]) deviceId);
                    FacebookData.Current.GetMachineId(convertedId, (machineId, ex) =>
                    {
                        // On success the id is stored and the whole settings object is written
                        // under app.settings at once; otherwise the error is logged and an
                        // unknown-error message is shown on the UI thread after the 1000 delay
                        // passed to StartAction.
                        if (ex == null && AppSettings != null)
                        {
                            AppSettings.MachineId = machineId;

                            // Save app settings in case it gets terminated
                            "app.settings".SetApplicationSettingsValue(AppSettings);
                        }
                        else
                        {
                            Log.Write("Authentication StartService - " + ex.ToString());
                            ThreadActionHelper.Instance.StartAction(() =>
                            {
                                Deployment.Current.Dispatcher.BeginInvoke(() =>
                                {
                                    MessageBox.Show(Localization.StringLibrary.MessageUnknownError);
                                });
                            }, 1000);
                        }
                    });
                }
            }
            else if (UserSettings.HasLoggedIn)
            {
                // This branch runs only when the machine id was already retrieved and a login is
                // recorded, so post-login setup happens without waiting for a new login event.
                Task.Factory.StartNew(InitializePostLogin);
            }

            // Remove and add event handlers in case this method is called more than once
            FacebookData.Current.LoggedIn -= OnLogin;
            FacebookData.Current.LoggedOut -= OnLogout;
            FacebookData.Current.PasswordChanged -= OnPasswordChanged;

            FacebookData.Current.LoggedIn += OnLogin;
            FacebookData.Current.LoggedOut += OnLogout;
            FacebookData.Current.PasswordChanged += OnPasswordChanged;

        }

        public void CloseSplash()
        {
        }

        /// <summary>
        /// Only the first call per instance starts push and in-app communication; later calls do
        /// nothing.
        /// </summary>
        public void InitializePostAppStart()
        {
            if (RunAppStartOnce)
            {
                RunAppStartOnce = false;
                this.EnsurePushNotificationService();
                this.EnsureInAppCommunications();
            }
        }
        #endregion

        #region Init and teardown tasks
        /// <summary>
        /// Returns early while a server is active. Otherwise a background task tries ports 8081
        /// through 8099 in order, creating a new HttpServer for each and stopping at the first that
        /// reports IsActive after Start. For example, if 8081 fails and 8082 starts, the field
        /// holds the 8082 server.
        /// </summary>
        public void EnsureInAppCommunications()
        {
            if (this.inApplicationHttpServer != null && this.inApplicationHttpServer.IsActive)
            {
                return;
            }

            // Looks up the header service when each message arrives, so a service registered after
            // this call still receives messages.
            Action<string> invokeHeader = message =>
            {
                var headerSvc = ServiceLocator.HeaderService;
                if (headerSvc != null)
                {
                    headerSvc.Notify(message);
                }
            };

            Task.Factory.StartNew(async () =>
            {
                for (int port = 8081; port < 8100; port++)
                {
                    this.inApplicationHttpServer = new HttpServer(port, invokeHeader);
                    await this.inApplicationHttpServer.Start();
                    if (this.inApplicationHttpServer.IsActive)
                    {
                        break;
                    }
                }
            });
        }

        public void EnsurePushNotificationService()
        {
            // Looks up the header service when each update arrives rather than capturing it now.
            Action updateHeader = () =>
            {
                var headerSvc = ServiceLocator.HeaderService;
                if (headerSvc != null)
                {
                    headerSvc.Update();
                }
            };

            Task.Factory.StartNew(() =>
            {
                // The static callback is assigned before the push service starts, so updates that
                // arrive after start can refresh the header.
                PushNotificationService.NotificationUpdate = updateHeader;
                PushNotificationService.Instance.StartService();
            });
        }
        #endregion

        #region Event handlers
        private static void EnsureCurrentUserDetailsAreSet()
        {
            var currentUserVm = ViewModelLocator.CurrentUserViewModel;
            if (currentUserVm != null)
            {
                currentUserVm.Load(false);
            }
        }

        /// <summary>
        /// Needs AppSettings.CurrentUserId to be set. It passes that id to the view-model base,
        /// loads the current user's details and copies the user's cache expiration into
        /// Cache.CacheTimeout.
        /// </summary>
        private void InitializePostLogin()
        {
            ViewModelBase.EnsureLoggedInUserIsSet(Instance.AppSettings.CurrentUserId);
            EnsureCurrentUserDetailsAreSet();
            Facebook.Services.Cache.CacheTimeout = Facebook.Services.AppAndUserSettings.UserSettings.CacheExpirationInMinutes;
        }

        /// <summary>
        /// User settings are reloaded from the event's session and token values before the data
        /// service restarts, so StartService receives the new UserSettings. Post-login setup then
        /// runs on the thread that raised the event.
        /// </summary>
        private void OnLogin(object sender, LoginEventArgs e)
        {
            // Load user settings
            Facebook.Services.AppAndUserSettings.LoadUserSettings(e.UserSettings.SessionKey, e.UserSettings.SessionSecret, e.UserSettings.DecryptedAccessToken, e.ApplicationSettings.CurrentUserId);
            FacebookData.Current.StartService(UserSettings, e.ApplicationSettings, this.apiCallTrackingService);

            InitializePostLogin();
            Save();
        }

        /// <summary>
        /// Shows the invalid-token message, awaits the full logout, then opens the login page with
        /// clearBackStack.
        /// </summary>
        private async void OnPasswordChanged(object sender, EventArgs e)
        {
            // Logout
            MessageBox.Show(Localization.StringLibrary.MessageInvalidAccessTokenError);
            await Logout();
            FbNavService.Current.Navigate(new Uri("/Facebook.Common.UI;component/Views/Login.xaml?clearBackStack", UriKind.Relative), new TurnstileTransition());
        }

        private async void OnLogout(object sender, EventArgs e)
        {
            await Logout();
        }
        #endregion

        /// <summary>
        /// Order matters: social integration and the push channel are cleared first, while
        /// CurrentUserId and UserSettings still hold the signed-out user's values that
        /// ClosePushChannel receives. Only after that are the id and settings cleared and saved.
        /// </summary>
        private async Task Logout()
        {
            if (Facebook.Services.AppAndUserSettings.UserSettings.SocialIntegration)
            {
                await ClearSocialIntegration();
            }

            PushNotificationService.Instance.ClosePushChannel(AppSettings.CurrentUserId, UserSettings, null);

            AppSettings.CurrentUserId = string.Empty;
            Facebook.Services.AppAndUserSettings.ClearUserSettings();
            Facebook.Services.AppAndUserSettings.Save();

            // Blanks the stored last-logged-in id so it no longer names the signed-out user.
            Facebook.Extensions.IsoStorageFileExtensions.SetApplicationSettingsValue("LastLoggedInUserId", string.Empty);

            // Reset and/or clear cache
            FriendsService.Current.InvalidateCache(true);
            TileService.UnRegisterPrimaryTileWithCurrentUser();
            Cache.Current.ClearCache();
            FacebookData.Current.Reset();

            ViewModelLocator.HomePageViewModel.Reset();
            SyncHelper.CancelSync();
            BackgroundTaskHelper.StopBackgroundTask();
            Facebook.Utils.ToastHelper.ClearToastNotifications();
        }
    }
}
