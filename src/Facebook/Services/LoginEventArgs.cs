using System;
using Facebook.Data;

namespace Facebook.Services
{
    /// <summary>
    /// Raised with FacebookData.LoggedIn: the signed-in user, the new session's settings and the app settings.
    /// </summary>
    public class LoginEventArgs : EventArgs
    {
        public string UserId { get; set; }

        public UserSettings UserSettings { get; set; }

        public AppSettings ApplicationSettings { get; set; }
    }
}
