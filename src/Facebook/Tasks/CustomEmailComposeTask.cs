/*
 * Wraps the platform EmailComposeTask so it can be launched through CustomLauncherBase. Body, Cc,
 * Subject and To read and write the wrapped task directly, and ShowInternal opens the compose
 * screen.
 */
using System;
using Microsoft.Phone.Tasks;


namespace Facebook.Tasks
{
    public class CustomEmailComposeTask : CustomLauncherBase
    {
        readonly EmailComposeTask launcher = new EmailComposeTask();

        public CustomEmailComposeTask()
        {
            // Sets a half-second LaunchTimeout, shorter than the three seconds the media player
            // launcher uses.
            LaunchTimeout = TimeSpan.FromSeconds(0.5);
        }

        public string Body
        {
            get { return launcher.Body; }
            set { launcher.Body = value; }
        }

        public string Cc
        {
            get { return launcher.Cc; }
            set { launcher.Cc = value; }
        }

        public string Subject
        {
            get { return launcher.Subject; }
            set { launcher.Subject = value; }
        }

        public string To
        {
            get { return launcher.To; }
            set { launcher.To = value; }
        }

        protected override void ShowInternal()
        {
            launcher.Show();
        }
    }
}
