/*
 * Builds toast notifications by filling one- or two-line XML templates with HTML-encoded text,
 * parsing the result into an XmlDocument and wrapping it in a ToastNotification, then shows it
 * through a notifier created for a fixed application id. Failures in parsing or showing are
 * written to Log rather than thrown, and a separate call clears the notification history.
 */
namespace Facebook.Utils
{
    using System;
    using System.Net;
    using Services;
    using Windows.Data.Xml.Dom;
    using Windows.UI.Notifications;

    public static class ToastHelper
    {
        private const string FacebookProductId = "{APP_PRODUCT_ID}";
        private const string ToastTemplate =
            "<toast launch=\"{0}\"><visual><binding template=\"ToastText01\"><text id=\"1\">{1}</text></binding></visual></toast>";
        private const string ToastTemplate2 =
            "<toast launch=\"{0}\"><visual><binding template=\"ToastText02\"><text id=\"1\">{1}</text><text id=\"2\">{2}</text></binding></visual></toast>";

        public static ToastNotification GenerateTextToastNotification(string navigateUrl, string message)
        {
            // HtmlEncode keeps markup characters in the text from breaking the XML, e.g. 'A & B'
            // becomes 'A &amp; B'.
            var xml = string.Format(ToastTemplate, string.Empty, WebUtility.HtmlEncode(message));
            return LoadToastXml(xml);
        }

        public static ToastNotification GenerateTextToastNotification(string navigateUrl, string title, string message)
        {
            // Title and message are encoded separately into the two text elements of the
            // ToastText02 template.
            var xml = string.Format(ToastTemplate2, string.Empty, WebUtility.HtmlEncode(title), WebUtility.HtmlEncode(message));
            return LoadToastXml(xml);
        }

        public static void ShowToast(string navigateUrl, string message)
        {
            var toastNotification = GenerateTextToastNotification(string.Empty, message);
            ShowToast(toastNotification);
        }

        public static void ShowToast(string navigateUrl, string title, string message)
        {
            var toastNotification = GenerateTextToastNotification(string.Empty, title, message);
            ShowToast(toastNotification);
        }

        public static void ClearToastNotifications()
        {
            // Removes all toasts from the history kept for this app.
            ToastNotificationManager.History.Clear();
        }

        private static void ShowToast(ToastNotification toastNotification)
        {
            try
            {
                // Creating the notifier or showing the toast can throw; the exception text is
                // logged and the toast is dropped.
                var toastNotifier = ToastNotificationManager.CreateToastNotifier(FacebookProductId);
                toastNotifier.Show(toastNotification);
            }
            catch (Exception exception)
            {
                Log.Write(exception.ToString());
            }
        }

        private static ToastNotification LoadToastXml(string xml)
        {
            var xmlDoc = new XmlDocument();
            try
            {
                xmlDoc.LoadXml(xml);
            }
            catch (Exception ex)
            {
                // After a parse error the notification is still built from the document as it
                // stands, so callers always get a ToastNotification object.
                Log.Write("Failed to load xml for toast notification with error: " + ex);
            }

            return new ToastNotification(xmlDoc);
        }
    }
}
