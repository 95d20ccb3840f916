/*
 * Notify parses the push body and drops it if it has no text. It then loads the saved settings and
 * drops the push unless a user has logged in. A toast is shown unless NotificationPushState is
 * TileOnly, and either way Notify blocks until the tile counts are updated.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Facebook.Models;
using Facebook.Notification;
using Facebook.Services;
using PushNotification = Facebook.Models.PushNotifications.Notification;

namespace PhoneVoIPApp.Agents
{
    /// <summary>
    /// Shows a push that came in over the VoIP channel. The body is the push service's notification:
    /// &lt;wp:Notification xmlns:wp="WPNotification"&gt;&lt;Name&gt;text&lt;/Name&gt;&lt;Number&gt;deep link&lt;/Number&gt;&lt;/wp:Notification&gt;;
    /// a body that is not such XML is shown as plain text.
    /// </summary>
    public class NotifyRtProxy
    {
        private const string DefaultLink = "/Views/Home.xaml";
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(PushNotification));

        public void Notify(string messageBody)
        {
            PushNotification notification = Parse(messageBody);
            // An empty body parses to an empty notification, so it ends here.
            if (string.IsNullOrWhiteSpace(notification.Name))
            {
                return;
            }

            AppAndUserSettings.Load();
            if (AppAndUserSettings.UserSettings == null || !AppAndUserSettings.UserSettings.HasLoggedIn)
            {
                return;
            }

            if (AppAndUserSettings.UserSettings.NotificationPushState != PushNotificationStates.TileOnly)
            {
                IShellToast toast = new FacebookShellToast();
                toast.Title = "Facebook";
                toast.Content = notification.Name;
                // Number carries the deep link as a relative URI; when it is blank the toast opens
                // DefaultLink.
                toast.NavigationUri = new Uri(string.IsNullOrWhiteSpace(notification.Number) ? DefaultLink : notification.Number, UriKind.Relative);
                toast.Show();
            }

            // Wait blocks the calling thread, and a failed update surfaces as an
            // AggregateException.
            NotificationService.UpdateTileCounts().Wait();
        }

        private static PushNotification Parse(string messageBody)
        {
            if (string.IsNullOrWhiteSpace(messageBody))
            {
                return new PushNotification();
            }

            try
            {
                using (var reader = new StringReader(messageBody))
                {
                    return (PushNotification)Serializer.Deserialize(reader);
                }
            }
            catch (InvalidOperationException)
            {
                // XmlSerializer wraps malformed XML in InvalidOperationException, so a plain body
                // such as " New photo " becomes Name "New photo" with no link.
                return new PushNotification { Name = messageBody.Trim() };
            }
        }
    }
}
