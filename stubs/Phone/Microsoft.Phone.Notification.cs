// Stand-in for the phone's push channel: a channel opened gets a stand-in URI (kept in the data folder,
// push-channels.json, so Find sees it after a restart); the host delivers toast or raw pushes to an open channel.
using System;
using System.Collections.Generic;
using Phone.Stubs;

namespace Microsoft.Phone.Notification
{
    /// <summary>
    /// No members here, unlike the phone's ChannelErrorType, which names the kinds of channel
    /// failure.
    /// </summary>
    public enum ChannelErrorType
    {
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

    /// <summary>
    /// Carries nothing here, unlike the phone's, whose Collection property holds the toast's fields
    /// by name.
    /// </summary>
    public class NotificationEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Empty here, unlike the phone's, whose Notification property holds the raw push payload.
    /// </summary>
    public class HttpNotificationEventArgs : EventArgs
    {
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
        /// <summary>
        /// Never raised in this stub; the phone's channel raises it when opening or delivery fails.
        /// </summary>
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
                // A made-up URI is set at once, and ChannelUriUpdated is raised before Open
                // returns; the phone's Open asks the push service, and the URI arrives later
                // through that event.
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

        /// <summary>The push service delivers to this channel while the app runs (the host's part): a toast or a raw notification.</summary>
        public void RaiseReceived(bool toast)
        {
            if (toast)
            {
                var handler = ShellToastNotificationReceived;
                if (handler != null)
                {
                    handler(this, new NotificationEventArgs());
                }
            }
            else
            {
                var handler = HttpNotificationReceived;
                if (handler != null)
                {
                    handler(this, new HttpNotificationEventArgs());
                }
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
