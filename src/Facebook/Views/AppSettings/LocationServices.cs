#region

using Facebook.Common.UI.Views;
using Facebook.Services;

#endregion

namespace Facebook.Views.AppSettings
{
    /// <summary>
    /// The location settings page: its switch allows the app to use the phone's position (the places pages then start the location service).
    /// </summary>
    public class LocationServices : BasePage
    {
        public bool AllowLocationAccess
        {
            get { return AppAndUserSettings.UserSettings.AllowLocationAccess; }
            set { AppAndUserSettings.UserSettings.AllowLocationAccess = value; }
        }
    }
}
