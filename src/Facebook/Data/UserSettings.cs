namespace Facebook.Data
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.Serialization;
    using System.Security.Cryptography;
    using System.Text;
    using global::Facebook.Extensions;
    using global::Facebook.Models;

    /// <summary>
    /// User settings like token and account
    /// </summary>
    public class UserSettings : IBinarySerializable
    {
        #region Constants

        // This is alwas the current UserSettings Version
        // Please note that we will not be handling forward compat and we will lose settings if
        // the user ever downgrades, but that's a very fair scenario.
        public const int UserSettingsVersionConst = 4;
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the UserSettings class.
        /// </summary>
        public UserSettings()
        {
            // Set some defaults
            this.ConfirmExit = true;
            this.ShakeToRefresh = true;
            this.LastLocationDate = DateTime.MinValue;
            this.RecentFriends = new List<RecentFriendEntry>();
            this.CacheExpirationInMinutes = 10;
            this.TurnOnBannerImage = false;
            this.ShowTopStories = true;
            this.StartupFeedOptionsSet = false;
	        this.SocialIntegration = false;
            this.FirstIntegrateSync = true;
            this.FirstIntegrateSyncCompleted = false;
            this.SavedContacts = new List<string>();
            this.SavedContactsProfilePictures = new List<string>();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the User Settings version before serialization.
        /// </summary>  
        public int UserSettingsVersion { get; set; }

        /// <summary>
        /// Gets or sets the access token -- only used for serialization
        /// </summary>   
        public string AccessToken { get; set; }

        /// <summary>
        /// Gets or sets the access token as a byte array -- only used for serialization
        /// </summary>   
        public byte[] AccessTokenBytes { get; set; }
    
        /// <summary>
        /// Gets or sets the decrypted access token.
        /// </summary>  
        [IgnoreDataMember]
        public string DecryptedAccessToken
        {
            get
            {
                // For upgrades from WLS->WP8.1SL, we still have the token as a string, but not as bytes
                if (this.UserSettingsVersion < 4)
                {
                    return this.AccessToken;
                }

                if (this.AccessTokenBytes != null)
                {
                    var item = ProtectedData.Unprotect(this.AccessTokenBytes, null);
                    return Encoding.UTF8.GetString(item, 0, item.Length);
                }

                return null;
            }

            set
            {
                if (value != null)
                {
                    var tokenBytes = Encoding.UTF8.GetBytes(value);

                    // You can use either System.Security.Cryptography.ProtectedData or Windows.Security.Cryptography.DataProtectionProvider to protect/unprotect the data. 
                    // NOTE: Use ProtectedData only if you need compatibility with Windows Phone 8 (and higher) device or Windows Store 8.0 (and higher) device.
                    this.AccessTokenBytes = ProtectedData.Protect(tokenBytes, null);
                }
            }
        }

        /// <summary>
        /// Gets or sets user alert settings.
        /// </summary>
        public AlertSetting AlertSettings { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether user allows location access.
        /// </summary>
        public bool AllowLocationAccess { get; set; }

        /// <summary>
        /// Gets or sets the cache expiration in minutes.
        /// </summary>
        public int CacheExpirationInMinutes { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the user should be prompted when exiting the application.
        /// </summary>
        public bool ConfirmExit { get; set; }

        /// <summary>
        /// Gets or sets current user name.
        /// </summary>
        public string CurrentUserName { get; set; }

        /// <summary>
        /// Gets or sets the uri to the current user's profile picture.
        /// </summary>
        public string CurrentUserProfilePicUri { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether getting here now should be enabled.
        /// </summary>
        public bool GetHereNowEnabled { get; set; }

        /// <summary>
        /// Gets a value indicating whether user has logged in.
        /// </summary>
        public bool HasLoggedIn
        {
            get { return !string.IsNullOrEmpty(this.DecryptedAccessToken); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether push notifications are enabled.
        /// </summary>
        public bool IsPushEnabled { get; set; }

        /// <summary>
        /// Gets or sets the last known latitude.
        /// </summary>
        public double LastLatitude { get; set; }

        /// <summary>
        /// Gets or sets when the last location request was made
        /// </summary>
        public DateTime LastLocationDate { get; set; }

        /// <summary>
        /// Gets or sets the last known longitude.
        /// </summary>
        public double LastLongitude { get; set; }

        /// <summary>
        /// Gets or sets the current lock screen state.
        /// </summary>
        public LockScreenAlbumType LockScreenState { get; set; }

        /// <summary>
        /// Gets or sets the notification push channel state.
        /// </summary>
        public PushNotificationStates NotificationPushState { get; set; }

        /// <summary>
        /// Gets or sets the recent friend entries.
        /// </summary>
        public List<RecentFriendEntry> RecentFriends { get; set; }

        /// <summary>
        /// Gets or sets the session key.
        /// </summary>
        /// <remarks>not used anymore. kept for serialization purposes</remarks>
        public string SessionKey { get; set; }

        /// <summary>
        /// Gets or sets the session secret.
        /// </summary>
        /// <remarks>not used anymore. kept for serialization purposes</remarks>
        public string SessionSecret { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to allow shake to refresh.
        /// </summary>
        public bool ShakeToRefresh { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the user wishes to show top stories in the newsfeed
        /// </summary>
        public bool ShowTopStories { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the if users startup feed options were set.
        /// </summary>
        public bool StartupFeedOptionsSet { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the users startup feed options were set in the 8.1 version of the app.
        /// </summary>
        public bool StartupFeedOptionsSet81 { get; set; }

        /// <summary>
        /// Gets a value indicating whether user tagging is enabled for the current user.
        /// </summary>
        public bool TaggingOptInEnabled
        {
            get { return true; }
            set { }
        }

        /// <summary>
        /// Gets or sets the user's first name
        /// </summary>
        public string FirstName { get; set; }

        /// <summary>
        /// Gets or sets the user's last name
        /// </summary>
        public string LastName { get; set; }

        /// <summary>
        /// Gets or sets the picture square
        /// </summary>
        public string PictureSquare { get; set; }

        /// <summary>
        /// Gets or sets the big picture
        /// </summary>
        public string PictureBig { get; set; }

        /// <summary>
        /// Gets or sets the large picture
        /// </summary>
        public string PictureLarge { get; set; }  
   
        /// <summary>
        /// Gets or sets a value indicating whether the banner image is turned on
        /// </summary>
        public bool TurnOnBannerImage { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to get Social Intergration updates.
        /// </summary>
        public bool SocialIntegration { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to Run Sync only as first previous execution did not Run.
        /// </summary>
        public bool FirstIntegrateSync { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to Run Sync only as first previous execution did not Run.
        /// </summary>
        public bool FirstIntegrateSyncCompleted { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whetherto mark contact syncing is In Progress.
        /// </summary>
        public bool ContactsSyncing { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to Get Saved Contacts in Physical form.
        /// </summary>
        public List<string> SavedContacts { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether TO get Images Saved in Phone
        /// </summary>
        public List<string> SavedContactsProfilePictures { get; set; }

        /// <summary>
        /// Gets or sets a value indicating the Date and Time the Last Sync Ran.
        /// </summary>
        public DateTime LastSyncDateTime { get; set; }

        /// <summary>
        /// Gets or sets a value indicating when the application was last updated
        /// </summary>
        public string LastUpdated { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Sets whether to get Social Intergration updates.
        /// </summary>
        /// <param name="value">The new value.</param>
        public void SetSocialIntegration(bool value)
        {
            this.SocialIntegration = value;
        }

        /// <summary>
        /// Sets the Date and Time the Last Sync Ran.
        /// </summary>
        /// <param name="value">The new value.</param>
        public void SetLastSyncDateTime(DateTime value)
        {
            this.LastSyncDateTime = value;
        }

        #endregion

        #region IBinarySerializable

        /// <summary>
        /// Writes data to serialized UserSettings in Isolated Storage
        /// </summary>
        /// <param name="writer">Objec to write data to</param>
        public void Write(BinaryWriter writer)
        {
            writer.Write(this.UserSettingsVersion);

            writer.Write((int)this.NotificationPushState);
            writer.Write((int)this.LockScreenState);
            writer.WriteSafeString(this.CurrentUserName);
            writer.WriteSafeString(this.CurrentUserProfilePicUri);
            writer.WriteSafeString(this.DecryptedAccessToken);
            writer.WriteSafeString(this.SessionKey);
            writer.WriteSafeString(this.SessionSecret);
            writer.Write(this.ConfirmExit);
            writer.Write(this.ShakeToRefresh);
            writer.Write(this.AllowLocationAccess);
            writer.Write(this.TaggingOptInEnabled);
            writer.Write(this.GetHereNowEnabled);
            writer.WriteList(this.RecentFriends);
            writer.Write(this.LastLocationDate);
            writer.Write(this.CacheExpirationInMinutes);
            writer.Write(this.LastLatitude);
            writer.Write(this.LastLongitude);
            writer.Write(this.TurnOnBannerImage);
            writer.Write(this.StartupFeedOptionsSet);
	        writer.Write(this.AlertSettings);

            writer.Write(this.IsPushEnabled);
            writer.WriteSafeString(FirstName);
            writer.WriteSafeString(LastName);
            writer.WriteSafeString(PictureSquare);
            writer.WriteSafeString(PictureBig);
            writer.Write(SocialIntegration);
            writer.Write(FirstIntegrateSync);
            writer.Write(FirstIntegrateSyncCompleted);
            writer.Write(ContactsSyncing);          
            writer.WriteList(SavedContacts);
            writer.WriteList(SavedContactsProfilePictures);
            writer.Write(LastSyncDateTime);
            writer.WriteSafeString(LastUpdated);
            writer.WriteSafeString(PictureLarge);
        }

        /// <summary>
        /// Reads data from serialized UserSettings.
        /// </summary>
        /// <param name="reader">Object to read data from.</param>
        public void Read(BinaryReader reader)
        {
            var version = reader.ReadInt32();
            if (version == this.UserSettingsVersion)
            {
                this.NotificationPushState = (PushNotificationStates)reader.ReadInt32();
                this.LockScreenState = (LockScreenAlbumType)reader.ReadInt32();
                this.CurrentUserName = reader.ReadString();
   
                this.CurrentUserProfilePicUri = reader.ReadString();
                this.DecryptedAccessToken = reader.ReadString();
                this.SessionKey = reader.ReadString();
                this.SessionSecret = reader.ReadString();
                this.ConfirmExit = reader.ReadBoolean();
                this.ShakeToRefresh = reader.ReadBoolean();
                this.AllowLocationAccess = reader.ReadBoolean();
                this.TaggingOptInEnabled = reader.ReadBoolean();
                this.GetHereNowEnabled = reader.ReadBoolean();
                this.RecentFriends = reader.ReadList<RecentFriendEntry>();
                this.LastLocationDate = reader.ReadDateTime();
                this.CacheExpirationInMinutes = reader.ReadInt32();
                this.LastLatitude = reader.ReadDouble();
                this.LastLongitude = reader.ReadDouble();
                this.TurnOnBannerImage = reader.ReadBoolean();
                this.StartupFeedOptionsSet = reader.ReadBoolean();
	            this.AlertSettings = reader.ReadGeneric<AlertSetting>();

                this.IsPushEnabled = reader.ReadBoolean();

                this.FirstName = reader.ReadString();
                this.LastName = reader.ReadString();
                this.PictureSquare = reader.ReadString();
                this.PictureBig = reader.ReadString();
                this.SocialIntegration = reader.ReadBoolean();
                this.FirstIntegrateSync = reader.ReadBoolean();
                this.FirstIntegrateSyncCompleted = reader.ReadBoolean();
                this.ContactsSyncing = reader.ReadBoolean();
                this.SavedContacts = reader.ReadList();
                this.SavedContactsProfilePictures = reader.ReadList();
                this.LastSyncDateTime = reader.ReadDateTime();
                this.LastUpdated = reader.ReadString();
                this.PictureLarge = reader.ReadString();
            }
            else
            {
                throw new Exception(string.Format("User settings file version {0} doesn't match current code ({1}) and will be ignored.", version, UserSettingsVersion));
            }
        }

        #endregion
    }
}
