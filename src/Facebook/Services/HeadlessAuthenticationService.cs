/*
 * Exposes the shared app and user settings through one lazily created instance, so background code
 * can read settings, check sign-in and save through a single object. HasUserLoggedIn reads both
 * settings on every call. StartService stores the given tracker and starts the data service with
 * the current settings.
 */
using System;
using Facebook.Data;
using Facebook.Models;
using Facebook.Utils;

namespace Facebook.Services
{
    /// <summary>
    /// AuthenticationService for the headless part.
    /// </summary>
    public class HeadlessAuthenticationService
    {
        /// <summary>
        /// Created on the first read of Instance and reused after that.
        /// </summary>
        private static HeadlessAuthenticationService instance;
        /// <summary>
        /// Holds the tracker passed to StartService.
        /// </summary>
        private IApiCallTracker apiCallTrackingService;
        private HeadlessAuthenticationService()
        {
        }

        /// <summary>
        /// Gets the common instance for this object
        /// </summary>
        public static HeadlessAuthenticationService Instance
        {
            get { return instance ?? (instance = new HeadlessAuthenticationService()); }
        }

        /// <summary>
        /// Gets the app settings.
        /// </summary>
        public AppSettings AppSettings
        {
            get { return AppAndUserSettings.AppSettings; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has user logged in.
        /// </summary>
        public bool HasUserLoggedIn
        {
            get
            {
                // Signed in means both settings objects exist, the user id has a non-whitespace
                // character and the access token is non-empty.
                return AppSettings != null && UserSettings != null &&
                    !string.IsNullOrWhiteSpace(AppSettings.CurrentUserId) && !string.IsNullOrEmpty(UserSettings.DecryptedAccessToken);
            }
        }

        /// <summary>
        /// Gets the user settings.
        /// </summary>
        public UserSettings UserSettings
        {
            get { return AppAndUserSettings.UserSettings; }
        }

        /// <summary>
        /// Save this instance.
        /// </summary>
        public void Save()
        {
            AppAndUserSettings.Save();
        }

        /// <summary>
        /// Starts the call service.
        /// </summary>
        /// <param name="callTracker">Call tracker service.</param>
        public void StartService(IApiCallTracker callTracker)
        {
            Log.Write(String.Format("Starting HeadlessAuthentication service..."));
            this.apiCallTrackingService = callTracker;
            // The tracker is kept on this instance and is not passed on; the data service gets the
            // settings and null.
            FacebookData.Current.StartService(UserSettings, AppSettings, null);
            
        }
        
    }    
    
    /// <summary>
    /// Every method is empty, so calls and progress reports are silently ignored.
    /// </summary>
    public class HeadlessApiTracker : IApiCallTracker
    {
        public void RaiseCallStarted()
        {
            
        }

        public void RaiseCallCompleted()
        {
            
        }

        public void UpdateProgressBar()
        {
            
        }
    }
}
