// Stand-in for the WinRT toast notifications and XML document the app uses: a shown toast is recorded
// in PhoneStore.Toasts for the host to list; clearing the history empties it.
using System;
using System.Collections.Generic;
using Phone.Stubs;
using Windows.Data.Xml.Dom;

namespace Windows.Data.Xml.Dom
{
    public class XmlDocument
    {
        private readonly global::System.Xml.XmlDocument document = new global::System.Xml.XmlDocument();

        public void LoadXml(string xml)
        {
            document.LoadXml(xml);
        }

        public string GetXml()
        {
            return document.OuterXml;
        }
    }
}

namespace Windows.UI.Notifications
{
    public class ToastNotification
    {
        public ToastNotification(XmlDocument content)
        {
            Content = content;
        }

        public XmlDocument Content { get; private set; }
    }

    public class ToastNotifier
    {
        internal ToastNotifier()
        {
        }

        /// <summary>
        /// This stub displays nothing: only the toast's XML is added to PhoneStore.Toasts.
        /// </summary>
        public void Show(ToastNotification notification)
        {
            PhoneStore.Record(PhoneStore.Toasts, notification.Content.GetXml());
        }
    }

    public class ToastNotificationHistory
    {
        public void Clear()
        {
            lock (PhoneStore.Toasts)
            {
                PhoneStore.Toasts.Clear();
            }
        }
    }

    public static class ToastNotificationManager
    {
        private static readonly ToastNotificationHistory history = new ToastNotificationHistory();

        public static ToastNotificationHistory History
        {
            get { return history; }
        }

        /// <summary>
        /// The application id is ignored here, unlike WinRT, which makes a notifier for the named
        /// app.
        /// </summary>
        public static ToastNotifier CreateToastNotifier(string applicationId)
        {
            return new ToastNotifier();
        }
    }
}
