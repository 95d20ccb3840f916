/*
 * Wraps the platform WebBrowserTask and exposes its target address as a string.
 */
using System;
using Microsoft.Phone.Tasks;


namespace Facebook.Tasks
{
    public class CustomWebBrowserTask : CustomLauncherBase
    {
        private readonly WebBrowserTask launcher = new WebBrowserTask();

        public string Url
        {
            get { return launcher.Uri.OriginalString; }
            // new Uri throws on null or relative text, so Url needs an absolute address.
            set { launcher.Uri = new Uri(value); }
        }

        protected override void ShowInternal()
        {
            launcher.Show();
        }
    }
}
