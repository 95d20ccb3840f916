/*
 * Shows or hides a status-tray progress indicator on the page currently in the root frame,
 * creating and attaching one if the page has none. The work is queued to the UI dispatcher, so the
 * method can be called from any thread and takes effect later.
 */
using Windows.UI.ViewManagement;
using Microsoft.Phone.Shell;
using System.Windows;
using Microsoft.Phone.Controls;

namespace Facebook.Common.Helpers
{
    public static class ProgressIndicatorHelper
    {
        public static void UpdateSystemtray(string text, bool isVisible)
        {
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                ProgressIndicator progressIndicator = SystemTray.GetProgressIndicator(GetActivePage(Application.Current));

                if (progressIndicator == null)
                {
                    progressIndicator = new ProgressIndicator();
                    SystemTray.SetProgressIndicator(GetActivePage(Application.Current), progressIndicator);
                }

                // isVisible drives both IsIndeterminate and IsVisible, so hiding the indicator
                // also stops its animation; text is set either way.
                progressIndicator.IsIndeterminate = isVisible;
                progressIndicator.Text = text;
                progressIndicator.IsVisible = isVisible;

            });
        }

        /// <summary>
        /// Returns null when there is no application, the root visual is not a
        /// PhoneApplicationFrame, or its content is not a PhoneApplicationPage.
        /// </summary>
        private static PhoneApplicationPage GetActivePage(Application application)
        {
            PhoneApplicationPage activePage = null;
            if (application != null)
            {
                PhoneApplicationFrame rootFrame = application.RootVisual as PhoneApplicationFrame;
                if (rootFrame != null)
                {
                    activePage = rootFrame.Content as PhoneApplicationPage;
                }
            }
            return activePage;
        }
    }
}
