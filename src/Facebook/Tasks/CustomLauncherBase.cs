using Facebook.Helpers;
using Microsoft.Phone.Controls;
using System;
using System.Windows;
using System.Windows.Navigation;

namespace Facebook.Tasks
{
    public abstract class CustomLauncherBase
    {
        private PhoneApplicationPage launchedFromPage;

        private bool frameNavigated;
        
        public event EventHandler Completed;

        protected TimeSpan LaunchTimeout
        {
            private get;
            set;
        }

        public void Show()
        {
            // hook root frame navigated so we can auto close ourself when the page is changed
            var rootFrame = Application.Current.RootVisual as PhoneApplicationFrame;

            if (rootFrame != null)
            {
                launchedFromPage = rootFrame.Content as PhoneApplicationPage;
                if (launchedFromPage != null)
                {
                    launchedFromPage.NavigationService.Navigated += this.RootFrameNavigated;
                }
            }

            // abstract method to subclasses can show their modal pages
            this.ShowInternal();

            // start our timeout timer in case we somehow can't fire the completed event
            new Timeout(this.TimeoutEnded, this.LaunchTimeout);
        }

        protected abstract void ShowInternal();

        protected virtual void OnTimeoutEnded()
        {
        }

        private void RootFrameNavigated(object sender, NavigationEventArgs e)
        {
            this.frameNavigated = true;

            // check to see if the new frame content is the same page that launched us
            if (e.Content == this.launchedFromPage)
            {
                this.FireCompleted();
            }
        }

        private void TimeoutEnded()
        {
            // if the frame navigated, we should have closed already
            if (this.frameNavigated)
            {
                return;
            }

            this.OnTimeoutEnded();

            this.FireCompleted();
        }

        private void FireCompleted()
        {
            // remove our hook from root frame navigated
            this.launchedFromPage.NavigationService.Navigated -= this.RootFrameNavigated;

            // fire complete
            if (this.Completed != null)
            {
                this.Completed(this, EventArgs.Empty);
            }
        }
    }
}
