/*
 * Wraps the platform MediaPlayerLauncher so it can be launched through CustomLauncherBase. It
 * passes the media URI, location type and playback controls through to the wrapped launcher, and
 * overrides the OnTimeoutEnded hook to show a localized message.
 */
using System;
using System.Windows;
using Microsoft.Phone.Tasks;
using Facebook.Localization;


namespace Facebook.Tasks
{
    public class CustomMediaPlayerLauncher : CustomLauncherBase
    {
        readonly MediaPlayerLauncher launcher = new MediaPlayerLauncher();

        public CustomMediaPlayerLauncher()
        {
            LaunchTimeout = TimeSpan.FromSeconds(3);
        }

        public MediaPlaybackControls Controls
        {
            get { return launcher.Controls; }
            set { launcher.Controls = value; }
        }

        public MediaLocationType Location
        {
            // This property is write-only, so the value goes to the wrapped launcher and cannot be
            // read back through this class.
            set { launcher.Location = value; }
        }

        public Uri Media
        {
            get { return launcher.Media; }
            set { launcher.Media = value; }
        }

        protected override void ShowInternal()
        {
            launcher.Show();
        }

        protected override void OnTimeoutEnded()
        {
            MessageBox.Show(StringLibrary.MessageUnableToLoadMedia);
        }
    }
}
