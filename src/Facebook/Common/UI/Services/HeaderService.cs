/*
 * Drives the system tray progress indicator and an in-page bar named LoadingProgressBar, and
 * periodically refreshes notification counts. API calls reported through IApiCallTracker raise and
 * lower a counter. The indicator shows while the counter is above zero and hides when it returns
 * to zero, unless an upload is running, in which case upload progress is shown instead. A
 * DispatcherTimer reloads jewel data each interval and is paused while the frame is obscured.
 * SetRootFrame hooks the frame's navigation and transition events, so the counter resets on each
 * navigation and the indicator is reattached to each new page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Navigation;
using System.Windows.Threading;
using Facebook.Common.Helpers;
using Facebook.Common.UI.Controls;
using Facebook.Common.UI.Extensions;
using Facebook.Common.UI.Views;
using Facebook.Data;
using Facebook.Localization;
using Facebook.Models;
using Facebook.Services;
using Facebook.ViewModels;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace Facebook.Common.UI.Services
{
    public class HeaderService : IApplicationService, IApiCallTracker
    {
        public Facebook.ViewModels.NotificationListVm Notifications
        {
            get { return notifications; }
        }

        public IUploadable UploadableItem
        {
            get; set;
        }

        #region Public Methods

        /// <summary>
        /// The counter never drops below zero, so completions arriving after a navigation reset are
        /// absorbed. Hiding is dispatched to the UI thread and is skipped while an upload runs, so
        /// its progress stays visible.
        /// </summary>
        public void DecrementLoadingCount()
        {
            if (apiCallCount > 0)
                apiCallCount--;

            if (apiCallCount == 0)
            {
                if (UploadableItem == null || !UploadableItem.IsUploading)
                    Deployment.Current.Dispatcher.BeginInvoke(HideLoadingBox);
            }
        }

        /// <summary>
        /// Needs the indicator that StartService creates.
        /// </summary>
        public void HideLoadingBox()
        {
            if (indicator != null)
                ShowHideIndicator(false, string.Empty);
        }

        /// <summary>
        /// Each call queues a show on the UI thread, even when the box is already visible.
        /// </summary>
        public void IncrementLoadingCount()
        {
            apiCallCount++;
            Deployment.Current.Dispatcher.BeginInvoke(ShowLoadingBox);
        }

        public void RaiseCallCompleted()
        {
            DecrementLoadingCount();
        }

        public void RaiseCallStarted()
        {
            IncrementLoadingCount();
        }

        /// <summary>
        /// Does nothing during an upload, so the generic box does not replace the upload text.
        /// </summary>
        public void ShowLoadingBox()
        {
            if (UploadableItem != null && UploadableItem.IsUploading)
                return;

            ShowLoadingBox(string.Empty);
        }

        /// <summary>
        /// Needs both the indicator and the page's LoadingProgressBar; otherwise the call is
        /// ignored.
        /// </summary>
        public void ShowLoadingBox(string message)
        {
            if (indicator != null && LoadingProgressBar != null)
                ShowHideIndicator(true, message);
        }

        /// <summary>
        /// The timer starts here, and the indicator used by the show and hide methods is created
        /// here.
        /// </summary>
        public void StartService(ApplicationServiceContext context)
        {
            FacebookData.Current.LoggedIn += OnLogin;

            StartNotificationsTimer();

            indicator = new ProgressIndicator();
        }

        /// <summary>
        /// Detaches the login, tick, obscured and unobscured handlers; the navigation and
        /// transition handlers added by SetRootFrame remain attached.
        /// </summary>
        public void StopService()
        {
            FacebookData.Current.LoggedIn -= OnLogin;

            timer.Tick -= OnTick;

            var frame = Application.Current.RootVisual as PhoneApplicationFrame;
            if (frame != null)
            {
                frame.Obscured -= RootFrameObscured;
                frame.Unobscured -= RootFrameUnobscured;
            }
        }

        #endregion

        private readonly Brush darkLoadingIndicatorBrush = Application.Current.Resources["FacebookChromeBrush"] as Brush;
        private readonly Brush lightLoadingIndicatorBrush = new SolidColorBrush(Colors.White);
        private readonly List<string> darkLoadingIndicatorPages = new List<string>
												{
													"/Views/PostComments.xaml",
                                                    "/Views/NoteDetail.xaml",
		                                        };
        private readonly Facebook.ViewModels.NotificationListVm notifications = new Facebook.ViewModels.NotificationListVm();
        /// <summary>
        /// Raises OnTick once per notifications cache lifetime to refresh the jewel data.
        /// </summary>
        private readonly DispatcherTimer timer = new DispatcherTimer
        {
            Interval = Constants.CacheLifetimes.Notifications,
        };


        private ProgressIndicator indicator;
        /// <summary>
        /// Number of API calls in flight as reported through IApiCallTracker; reset to zero on
        /// every navigation.
        /// </summary>
        private int apiCallCount;
        private string currentUri;
        /// <summary>
        /// Set by the first completed transition, so the delayed notifications load runs once.
        /// </summary>
        private bool hasNavigated;
        private ProgressBar progressBar;
        private PhoneApplicationFrame rootFrame;
        /// <summary>
        /// Records whether the timer was running when the frame was obscured, which decides whether
        /// Unobscured restarts it.
        /// </summary>
        private bool timerWasRunning;

        #region Public Methods

        /// <summary>
        /// Refreshes the jewel counts, then reloads the shown page's view model if the notification
        /// concerns it.
        /// </summary>
        internal void Notify(string message)
        {
            Update();

            RefreshViewModelForNotification(message);
        }

        public void Update()
        {
            ViewModelLocator.CurrentUserViewModel.LoadJewelsData(refresh:true);
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Only a shown BasePage whose view model implements IRefreshOnNotification and accepts the
        /// message is reloaded; every other page ignores notifications.
        /// </summary>
        private void RefreshViewModelForNotification(string message)
        {
            if (rootFrame != null)
            {
                var page = rootFrame.GetBasePage() as BasePage;
                if (page != null)
                {
                    var refreshResult = page.CurrentViewModel as IRefreshOnNotification;
                    if (refreshResult != null && refreshResult.IsRelevantNotification(message))
                    {
                        page.CurrentViewModel.Load(isRefresh:true);
                    }
                }
            }
        }

        /// <summary>
        /// Stores the upload and shows the uploading label on the UI thread; ShowLoadingBox() stays
        /// silent until the upload ends.
        /// </summary>
        public void SetUploadProgressDataContext(IUploadable uploadableItem)
        {
            UploadableItem = uploadableItem;

            Deployment.Current.Dispatcher.BeginInvoke(() => ShowLoadingBox(StringLibrary.LabelUploadingPictures));
        }

        /// <summary>
        /// Runs on the UI thread. For an upload with steps, the indicator follows IsUploading and
        /// the bar switches to determinate mode; the Steps above zero check also keeps the division
        /// below from dividing by zero. Once the upload has ended, the value and text are cleared.
        /// </summary>
        public void UpdateProgressBar()
        {
            Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    if (UploadableItem != null && indicator != null && LoadingProgressBar != null && UploadableItem.Steps > 0)
                    {
                        indicator.IsVisible = UploadableItem.IsUploading;
                        LoadingProgressBar.IsIndeterminate = false;

                        if (UploadableItem.IsUploading)
                        {
                            var steps = UploadableItem.StepsCompleted / UploadableItem.Steps * 100;
                            LoadingProgressBar.Value = steps;
                            indicator.Text = StringLibrary.LabelUploadingPictures;
                        }
                        else
                        {
                            LoadingProgressBar.Value = 0;
                            indicator.Text = string.Empty;
                        }
                    }
                }
            );
        }

        /// <summary>
        /// Searches the frame's visual tree for the ProgressBar named LoadingProgressBar and caches
        /// the first match; a miss stays null, so the search repeats on the next access.
        /// </summary>
        private ProgressBar LoadingProgressBar
        {
            get
            {
                if (progressBar == null && RootFrame != null)
                {
                    progressBar = RootFrame.GetVisualDescendants()
                        .OfType<ProgressBar>()
                        .Where(p => p.Name.Equals("LoadingProgressBar"))
                        .FirstOrDefault();
                }

                return progressBar;
            }
        }

        /// <summary>
        /// Falls back to the root visual when SetRootFrame has not supplied a frame.
        /// </summary>
        private PhoneApplicationFrame RootFrame
        {
            get
            {
                return rootFrame ?? (rootFrame = Application.Current.RootVisual as PhoneApplicationFrame);
            }
        }

        /// <summary>
        /// Navigation events go to the given frame, while Obscured and Unobscured are hooked on the
        /// root visual. The frame is cast to CustomApplicationFrame for its TransitionComplete
        /// event.
        /// </summary>
        public void SetRootFrame(PhoneApplicationFrame frame)
        {
            rootFrame = frame;

            if (rootFrame != null)
            {
                rootFrame.Navigating += RootFrameNavigating;
                rootFrame.Navigated += RootFrameNavigated;

                var phoneApplicationFrame = Application.Current.RootVisual as PhoneApplicationFrame;
                phoneApplicationFrame.Obscured += RootFrameObscured;
                phoneApplicationFrame.Unobscured += RootFrameUnobscured;

                var frameCustom = rootFrame as CustomApplicationFrame;
                frameCustom.TransitionComplete+=HeaderService_TransitionComplete;

                AttachProgressIndicator();
            }
        }

        /// <summary>
        /// The first transition starts a notifications load through ThreadActionHelper with a 4000
        /// delay. Every transition reattaches the indicator, because SystemTray's progress
        /// indicator is set per page.
        /// </summary>
        void HeaderService_TransitionComplete(object sender, EventArgs e)
        {
            if (!hasNavigated)
            {
                hasNavigated = true;
                ThreadActionHelper.Instance.StartAction(() => notifications.Load(false), 4000);
            }
            AttachProgressIndicator();
        }

        private void OnLogin(object sender, EventArgs args)
        {
        }

        private void OnTick(object sender, EventArgs e)
        {
            Update();
        }

        /// <summary>
        /// Keeps the path without its query, so "/Views/NoteDetail.xaml?id=5" becomes
        /// "/Views/NoteDetail.xaml".
        /// </summary>
        private void RootFrameNavigated(object sender, NavigationEventArgs e)
        {
            currentUri = e.Uri.OriginalString.Split('?')[0];
        }

        /// <summary>
        /// Calls still counted for the page being left must not keep the box visible on the new
        /// page.
        /// </summary>
        private void RootFrameNavigating(object sender, NavigatingCancelEventArgs e)
        {
            apiCallCount = 0;
            HideLoadingBox();
        }

        /// <summary>
        /// Stops the notification refresh while the frame is obscured and remembers whether it had
        /// been running.
        /// </summary>
        private void RootFrameObscured(object sender, ObscuredEventArgs e)
        {
            timerWasRunning = timer.IsEnabled;
            if (timer.IsEnabled)
                timer.Stop();
        }

        private void RootFrameUnobscured(object sender, EventArgs e)
        {
            if (timerWasRunning)
                timer.Start();
        }

        private void StartNotificationsTimer()
        {
            timer.Tick += OnTick;
            timer.Start();
        }

        /// <summary>
        /// Reads the rootFrame field directly, so SetRootFrame must have supplied a frame first.
        /// </summary>
        private void AttachProgressIndicator()
        {
            var phoneApplicationPage = rootFrame.Content as PhoneApplicationPage;
            if (phoneApplicationPage != null)
            {
                phoneApplicationPage.SetValue(SystemTray.ProgressIndicatorProperty, indicator);
            }
        }

        /// <summary>
        /// While shown, the bar is visible and indeterminate. On hide, the bar collapses and
        /// UpdateProgressBar runs, which makes the tray indicator visible again with upload text if
        /// an upload with steps is still running.
        /// </summary>
        private void ShowHideIndicator(bool isVisible, string text)
        {
            indicator.Text = text;
            indicator.IsVisible = isVisible;

            if (LoadingProgressBar != null)
            {
                LoadingProgressBar.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
                LoadingProgressBar.IsIndeterminate = isVisible;

                if (!isVisible)
                    UpdateProgressBar();
            }
        }
        #endregion
    }
}
