/*
 * Keeps one named push channel for the app and registers or removes the device with a push web
 * service by sending it an HTTP request. OpenPushChannel stores the user id, settings and error
 * callbacks in fields, then finds or creates the channel. It attaches handlers once per channel
 * object. It then either opens a new channel, whose URI update leads to Subscribe, or subscribes
 * straight away with the URI it already knows. Subscribe and ClosePushChannel both go through
 * SendSubscription. Subscribe sets UserSettings.IsPushEnabled when the request succeeds, and
 * ClosePushChannel clears it. Toast and raw pushes are forwarded to the static NotificationUpdate
 * action.
 */
namespace Facebook.Services
{
    using System;
    using System.Globalization;
    using System.Net;
    using System.Threading.Tasks;

    using Facebook.Common;
    using Facebook.Data;
    using Facebook.Models;

    using Microsoft.Phone.Notification;

    /// <summary>
    /// Opens and closes the app's push channel and (un)subscribes the device with the push service.
    /// </summary>
    public class PushNotificationService
    {
        private static PushNotificationService instance;

        private HttpNotificationChannel channel;

        /// <summary>
        /// The channel object that already has the event handlers attached, so a later
        /// OpenPushChannel on the same channel does not add them a second time.
        /// </summary>
        private HttpNotificationChannel wiredChannel;

        /// <summary>
        /// These four fields are read by the channel handlers when the events fire, so the values
        /// from the latest OpenPushChannel call apply, not those from when the handlers were
        /// attached.
        /// </summary>
        private string userId;

        private UserSettings userSettings;

        private Action onChannelError;

        private Action onSubscribeError;

        private PushNotificationService()
        {
        }

        public static PushNotificationService Instance
        {
            get { return instance ?? (instance = new PushNotificationService()); }
        }

        /// <summary>
        /// Called when a push arrives while the app runs, so the header can refresh its counts.
        /// </summary>
        public static Action NotificationUpdate { get; set; }

        /// <summary>
        /// Opens the channel at start when the signed-in user has push notifications turned on.
        /// </summary>
        public void StartService()
        {
            UserSettings userSettings = AppAndUserSettings.UserSettings;
            if (AppAndUserSettings.AppSettings == null || userSettings == null || !userSettings.HasLoggedIn)
            {
                return;
            }

            // Push counts as wanted if it was enabled before or if the state is TileOnly or
            // ToastsAndTiles. No error callbacks are given here, so failures are only logged.
            if (userSettings.IsPushEnabled
                || userSettings.NotificationPushState == PushNotificationStates.TileOnly
                || userSettings.NotificationPushState == PushNotificationStates.ToastsAndTiles)
            {
                this.OpenPushChannel(AppAndUserSettings.AppSettings.CurrentUserId, userSettings, null, null);
            }
        }

        public void OpenPushChannel(string userId, UserSettings userSettings, Action onChannelError, Action onSubscribeError)
        {
            this.userId = userId;
            this.userSettings = userSettings;
            this.onChannelError = onChannelError;
            this.onSubscribeError = onSubscribeError;
            try
            {
                // Find returns the channel that already exists under this name, or null. In that
                // case a new one is created below.
                this.channel = HttpNotificationChannel.Find(Constants.App.PushChannelName);
                bool isNew = this.channel == null;
                if (isNew)
                {
                    this.channel = new HttpNotificationChannel(Constants.App.PushChannelName);
                }

                if (this.wiredChannel != this.channel)
                {
                    this.wiredChannel = this.channel;
                    // A new channel has no URI until this event fires, so subscribing on a new
                    // channel happens here and not right after Open.
                    this.channel.ChannelUriUpdated += (s, e) => this.Subscribe(this.userId, this.userSettings, e.ChannelUri, this.onSubscribeError);
                    this.channel.ErrorOccurred += (s, e) =>
                    {
                        Log.Write("Push channel error {0}: {1}", e.ErrorType, e.Message);
                        if (this.onChannelError != null)
                        {
                            this.onChannelError();
                        }
                    };
                    this.channel.ShellToastNotificationReceived += (s, e) => OnNotificationReceived();
                    this.channel.HttpNotificationReceived += (s, e) => OnNotificationReceived();
                }

                // A channel that was found and already has a URI is subscribed again at once,
                // because ChannelUriUpdated may not fire for it. A found channel with no URI waits
                // for the event.
                if (isNew)
                {
                    this.channel.Open();
                }
                else if (this.channel.ChannelUri != null)
                {
                    this.Subscribe(userId, userSettings, this.channel.ChannelUri, onSubscribeError);
                }

                if (!this.channel.IsShellTileBound)
                {
                    this.channel.BindToShellTile();
                }

                // Every state except TileOnly binds toasts, and TileOnly removes a toast binding
                // that is already there, so the binding follows the current setting.
                bool wantsToasts = userSettings.NotificationPushState != PushNotificationStates.TileOnly;
                if (wantsToasts && !this.channel.IsShellToastBound)
                {
                    this.channel.BindToShellToast();
                }
                else if (!wantsToasts && this.channel.IsShellToastBound)
                {
                    this.channel.UnbindToShellToast();
                }
            }
            catch (Exception ex)
            {
                // A failure in any of the channel calls above ends the whole setup, and the caller
                // is told through onChannelError.
                Log.LogPushNotificationException(ex);
                if (onChannelError != null)
                {
                    onChannelError();
                }
            }
        }

        public void ClosePushChannel(string userId, UserSettings userSettings, Action onUnsubscribeError)
        {
            // Falls back to looking up the channel by name, so a channel left open by an earlier
            // run of the app can still be closed.
            HttpNotificationChannel existing = this.channel ?? HttpNotificationChannel.Find(Constants.App.PushChannelName);
            this.channel = null;
            if (userSettings != null)
            {
                // The flag is cleared even when no channel exists, so the settings never show push
                // as on after a close.
                userSettings.IsPushEnabled = false;
            }

            if (existing == null)
            {
                return;
            }

            // The URI is read before Close, because the DELETE request below still needs it to
            // name the registration.
            string channelUri = existing.ChannelUri != null ? existing.ChannelUri.ToString() : string.Empty;
            try
            {
                existing.Close();
            }
            catch (Exception ex)
            {
                Log.LogPushNotificationException(ex, false);
            }

            if (!string.IsNullOrEmpty(userId))
            {
                // The unsubscribe request always sends tileOnly as false. SendSubscription turns
                // every exception into false, so t.Result does not throw here.
                SendSubscription("DELETE", userId, false, channelUri).ContinueWith(t =>
                {
                    if (!t.Result && onUnsubscribeError != null)
                    {
                        onUnsubscribeError();
                    }
                });
            }
        }

        private void Subscribe(string userId, UserSettings userSettings, Uri channelUri, Action onSubscribeError)
        {
            if (channelUri == null || string.IsNullOrEmpty(userId))
            {
                return;
            }

            // The service is told tile-only when the user picked TileOnly. With no settings, it is
            // told false.
            bool tileOnly = userSettings != null && userSettings.NotificationPushState == PushNotificationStates.TileOnly;
            // "GET" registers the device, and ClosePushChannel uses "DELETE" on the same address
            // to remove it.
            SendSubscription("GET", userId, tileOnly, channelUri.ToString()).ContinueWith(t =>
            {
                if (t.Result)
                {
                    if (userSettings != null)
                    {
                        // The flag is saved only after the service confirmed the registration, so
                        // a failed request leaves it unchanged.
                        userSettings.IsPushEnabled = true;
                        AppAndUserSettings.Save();
                    }
                }
                else if (onSubscribeError != null)
                {
                    onSubscribeError();
                }
            });
        }

        private static async Task<bool> SendSubscription(string method, string userId, bool tileOnly, string channelUri)
        {
            try
            {
                string machineId = AppAndUserSettings.AppSettings != null ? AppAndUserSettings.AppSettings.MachineId : string.Empty;
                // The format is filled with the user id, "1" or "0" for tile-only, then the
                // escaped channel URI, OS version and machine id. A null URI or machine id becomes
                // an empty string.
                string uri = string.Format(
                    CultureInfo.InvariantCulture,
                    Constants.RealTimeUpdates.PushServiceLocation,
                    userId,
                    tileOnly ? "1" : "0",
                    Uri.EscapeDataString(channelUri ?? string.Empty),
                    Uri.EscapeDataString(Environment.OSVersion.Version.ToString()),
                    Uri.EscapeDataString(machineId ?? string.Empty));
                var request = WebRequest.Create(uri);
                request.Method = method;
                using (var response = (HttpWebResponse)await Task.Factory.FromAsync<WebResponse>(request.BeginGetResponse, request.EndGetResponse, null))
                {
                    // Only 200 counts as success. HttpWebRequest throws for error statuses, and
                    // the catch below turns that into false.
                    return response.StatusCode == HttpStatusCode.OK;
                }
            }
            catch (Exception ex)
            {
                Log.LogPushNotificationException(ex, false);
                return false;
            }
        }

        private static void OnNotificationReceived()
        {
            // The action is copied first, so it cannot be set to null between the check and the
            // call.
            Action update = NotificationUpdate;
            if (update != null)
            {
                update();
            }
        }
    }
}
