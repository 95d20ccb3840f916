// Stand-in for the phone's push channel: a channel opened gets a stand-in URI (kept in the data folder,
// push-channels.json, so Find sees it after a restart); the host delivers pushes with Receive and ReceiveToast.
using System;
using System.Collections.Generic;
using Phone.Stubs;

namespace Microsoft.Phone.Notification
{
    public enum ChannelErrorType
    {
        ChannelOpenFailed,
        PayloadFormatError,
        MessageBadContent,
        NotificationRateTooHigh,
        PowerLevelChanged
    }

    public class NotificationChannelUriEventArgs : EventArgs
    {
        public NotificationChannelUriEventArgs(Uri channelUri)
        {
            ChannelUri = channelUri;
        }

        public Uri ChannelUri { get; private set; }
    }

    public class NotificationChannelErrorEventArgs : EventArgs
    {
        public ChannelErrorType ErrorType { get; set; }
        public string Message { get; set; }
    }

    public class NotificationEventArgs : EventArgs
    {
        public NotificationEventArgs(IDictionary<string, string> collection)
        {
            Collection = collection;
        }

        public IDictionary<string, string> Collection { get; private set; }
    }

    public class HttpNotification
    {
        public byte[] Body { get; set; }
    }

    public class HttpNotificationEventArgs : EventArgs
    {
        public HttpNotificationEventArgs(HttpNotification notification)
        {
            Notification = notification;
        }

        public HttpNotification Notification { get; private set; }
    }

    public class HttpNotificationChannel
    {
        private const string FileName = "push-channels.json";
        private static readonly Dictionary<string, HttpNotificationChannel> channels = new Dictionary<string, HttpNotificationChannel>();

        public HttpNotificationChannel(string channelName)
        {
            ChannelName = channelName;
        }

        public string ChannelName { get; private set; }
        public Uri ChannelUri { get; private set; }
        public bool IsShellTileBound { get; private set; }
        public bool IsShellToastBound { get; private set; }

        public event EventHandler<NotificationChannelUriEventArgs> ChannelUriUpdated;
        public event EventHandler<NotificationChannelErrorEventArgs> ErrorOccurred;
        public event EventHandler<NotificationEventArgs> ShellToastNotificationReceived;
        public event EventHandler<HttpNotificationEventArgs> HttpNotificationReceived;

        /// <summary>The open channel of that name, or null.</summary>
        public static HttpNotificationChannel Find(string channelName)
        {
            lock (channels)
            {
                HttpNotificationChannel channel;
                if (!channels.TryGetValue(channelName, out channel))
                {
                    string[] saved;
                    if (PhoneData.Load<Dictionary<string, string[]>>(FileName).TryGetValue(channelName, out saved))
                    {
                        channel = channels[channelName] = new HttpNotificationChannel(channelName)
                        {
                            ChannelUri = new Uri(saved[0]),
                            IsShellTileBound = saved[1] == "True",
                            IsShellToastBound = saved[2] == "True"
                        };
                    }
                }
                return channel;
            }
        }

        public void Open()
        {
            lock (channels)
            {
                if (channels.ContainsKey(ChannelName))
                {
                    throw new InvalidOperationException("A channel named " + ChannelName + " is already open.");
                }
                ChannelUri = new Uri("http://push.phone-stand-in.invalid/channel/" + Guid.NewGuid().ToString("N"));
                channels[ChannelName] = this;
                Save();
            }
            var handler = ChannelUriUpdated;
            if (handler != null)
            {
                handler(this, new NotificationChannelUriEventArgs(ChannelUri));
            }
        }

        public void Close()
        {
            lock (channels)
            {
                channels.Remove(ChannelName);
                var saved = PhoneData.Load<Dictionary<string, string[]>>(FileName);
                saved.Remove(ChannelName);
                PhoneData.Save(FileName, saved);
            }
        }

        public void BindToShellTile()
        {
            IsShellTileBound = true;
            Save();
        }

        public void BindToShellToast()
        {
            IsShellToastBound = true;
            Save();
        }

        public void UnbindToShellToast()
        {
            IsShellToastBound = false;
            Save();
        }

        /// <summary>The host's entry: a raw push arrives while the app runs.</summary>
        public void Receive(byte[] body)
        {
            var handler = HttpNotificationReceived;
            if (handler != null)
            {
                handler(this, new HttpNotificationEventArgs(new HttpNotification { Body = body }));
            }
        }

        /// <summary>The host's entry: a toast push arrives while the app runs (keys wp:Text1, wp:Text2, wp:Param).</summary>
        public void ReceiveToast(IDictionary<string, string> collection)
        {
            var handler = ShellToastNotificationReceived;
            if (handler != null)
            {
                handler(this, new NotificationEventArgs(collection));
            }
        }

        private void Save()
        {
            if (ChannelUri == null)
            {
                return;
            }
            lock (channels)
            {
                var saved = PhoneData.Load<Dictionary<string, string[]>>(FileName);
                saved[ChannelName] = new[] { ChannelUri != null ? ChannelUri.ToString() : string.Empty, IsShellTileBound.ToString(), IsShellToastBound.ToString() };
                PhoneData.Save(FileName, saved);
            }
        }
    }
}
