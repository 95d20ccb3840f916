/*
 * Coordinates page navigation on the phone's root frame with transition animations and system
 * tasks. A lazily created single instance holds the ITransition chosen for the current navigation
 * and a stack of transitions, one pushed per forward navigation, which back navigation reads
 * again. Flags block new navigations, tasks and the back key while the frame is navigating, a task
 * is open, or a transition runs. Frame events set and clear the navigating flag, and page
 * animation events clear the transition flag. On deactivation the stack is saved as names in
 * PhoneApplicationService state, and it is rebuilt from them on activation or StartService.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Facebook.Common.UI.Controls;
using Facebook.Common.UI.Transitions;
using Facebook.Common.UI.Views;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using Facebook.Services;
using Facebook.Tasks;

namespace Facebook.Common.UI.Services
{
    public class FbNavService
    {
        #region Singleton

        /// <summary>
        /// Created on first access to Current; the constructor subscribes to
        /// PhoneApplicationService.Current at that moment, so that object must already exist.
        /// </summary>
        private static FbNavService instance;

        public static FbNavService Current
        {
            get
            {
                return instance ?? (instance = new FbNavService());
            }
        }

        private FbNavService()
        {
            var phoneService = PhoneApplicationService.Current;
            phoneService.Deactivated += OnAppDeactivated;
            phoneService.Activated += OnAppActivated;

            // Static page events: BackNavigating selects the stack-top transition for a back
            // navigation, and AnimationComplete ends the transitioning state.
            AnimatedBasePage.BackNavigating += OnBackNavigating;
            AnimatedBasePage.AnimationComplete += OnAnimationComplete;
        }

        #endregion

        #region Constants

        /// <summary>
        /// Key in PhoneApplicationService.State under which SaveTransitionStack stores the stack as
        /// a list of names.
        /// </summary>
        public const string TransitionNamesKey = "TransitionNames";
        #endregion

        /// <summary>
        /// One entry per navigation made through NavigateInternal, holding the transition used for
        /// it, possibly null; the top is the transition of the latest such navigation.
        /// </summary>
        private readonly Stack<ITransition> transitionStack = new Stack<ITransition>();

        /// <summary>
        /// Transition for the navigation in progress; set by Navigate and OnBackNavigating and read
        /// by the GetTransition methods.
        /// </summary>
        private ITransition currentTransition;
        /// <summary>
        /// Keeps EnsureListeningToNavigation from attaching the frame handlers more than once.
        /// </summary>
        private bool listeningToNavEvents;
        /// <summary>
        /// True from the frame's Navigating event until its Navigated, NavigationStopped or
        /// NavigationFailed event.
        /// </summary>
        private bool frameIsNavigating;
        /// <summary>
        /// Cleared by Navigate, OnBackNavigating, OnAnimationComplete and CancelNavigation; it
        /// blocks tasks and the back key but is not checked by CanNavigate.
        /// </summary>
        private bool isNavigatingAndTransitioning;
        /// <summary>
        /// Set while a launcher or chooser is shown; cleared by a Completed event, a failing Show,
        /// or a half-second timeout for tasks whose completion is not observed.
        /// </summary>
        private bool taskIsOpen;


        #region Public Properties

        public bool IsNavigating
        {
            get { return isNavigatingAndTransitioning; }
        }

        #endregion

        #region Public Methods

        public void ClearTransitionStack()
        {
            transitionStack.Clear();
        }

        public Action<PhoneApplicationPage> GetTransitionBackwardNavigatedToAction()
        {
            // Returns the method bound to the current transition, or null when the navigation has
            // no transition, so callers can test before invoking.
            return currentTransition == null ? (Action<PhoneApplicationPage>)null : currentTransition.OnBackwardNavigatedTo;
        }

        public Action<PhoneApplicationPage> GetTransitionForwardNavigatedToAction()
        {
            return currentTransition == null ? (Action<PhoneApplicationPage>)null : currentTransition.OnForwardNavigatedTo;
        }

        /// <summary>
        /// Maps the animation type to the matching storyboard of the current transition;
        /// NavigateBackwardOut and any other value fall to the default branch and get
        /// BackwardOutStoryboard. Returns null when no transition is set.
        /// </summary>
        public AnimatorHelperBase GetTransitionStoryboard(AnimationType transitionType, AnimatedBasePage currentPage, Uri otherPageUri)
        {
            if (currentTransition == null)
                return null;

            switch (transitionType)
            {
                case AnimationType.NavigateForwardOut:
                    return currentTransition.ForwardOutStoryboard;
                case AnimationType.NavigateForwardIn:
                    return currentTransition.ForwardInStoryboard;
                case AnimationType.NavigateBackwardIn:
                    return currentTransition.BackwardInStoryboard;
                default:
                    return currentTransition.BackwardOutStoryboard;
            }
        }

        /// <summary>
        /// Uses the frame's back stack when it can, and with goHomeIfBackIsUnavailable falls back
        /// to the home page. The source is captured first so the later check can tell whether the
        /// frame has left the page; if not, home is requested again and Navigate's own guards
        /// decide whether that proceeds.
        /// </summary>
        public void GoBack(bool goHomeIfBackIsUnavailable = false)
        {
            EnsureListeningToNavigation();

            var frame = (PhoneApplicationFrame)Application.Current.RootVisual;

            // Nothing happens while the frame is navigating or a task is open.
            if (!CanNavigate())
                return;
            
            var uri = frame.CurrentSource;
            if (frame.CanGoBack)
                frame.GoBack();
            else if (goHomeIfBackIsUnavailable)
                Navigate(new Uri("/Views/Home.xaml", UriKind.Relative), null);

            if (frame.CurrentSource == uri && goHomeIfBackIsUnavailable)
                Navigate(new Uri("/Views/Home.xaml", UriKind.Relative), null);
        }
        
        /// <summary>
        /// Pops the transition of the navigation being undone before going back, so the transition
        /// stack shrinks together with the frame's back stack.
        /// </summary>
        public void GoBackInternal()
        {
            if (transitionStack.Any())
                transitionStack.Pop();

            var frame = Application.Current.RootVisual as PhoneApplicationFrame;

            frame.GoBack();
        }

        /// <summary>
        /// Same guards as GoBack; does nothing when the frame has no forward entry.
        /// </summary>
        public void GoForward()
        {
            EnsureListeningToNavigation();

            var frame = (PhoneApplicationFrame)Application.Current.RootVisual;

            if (!CanNavigate())
                return;

            if (frame.CanGoForward)
                frame.GoForward();
        }

        /// <summary>
        /// Records the transition for this navigation and starts it; once the root visual raises
        /// Navigating, frameIsNavigating blocks further calls until the navigation ends.
        /// </summary>
        public void Navigate(Uri uri, ITransition transition)
        {
            EnsureListeningToNavigation();

            var frame = ServiceLocator.RootFrame;

            if (!CanNavigate())
                return;

            // Skips a null frame or URI and a request for the page already shown. The test
            // compares OriginalString, so query strings count: "/Views/Home.xaml" and
            // "/Views/Home.xaml?x=1" are different pages here.
            if (frame == null || uri == null || (frame.CurrentSource != null && uri.OriginalString == frame.CurrentSource.OriginalString))
                return;

            isNavigatingAndTransitioning = false;
            currentTransition = transition;

            frame.Navigate(uri);
        }

        /// <summary>
        /// Pushes the current transition before navigating so a later back navigation can peek at
        /// it in OnBackNavigating; unlike Navigate it applies no guards.
        /// </summary>
        public void NavigateInternal(Uri uri)
        {
            transitionStack.Push(currentTransition);

            var rootVisual = Application.Current.RootVisual as PhoneApplicationFrame;

            rootVisual.Navigate(uri);
        }

        /// <summary>
        /// Cancels the hardware back key while a task is open, the frame is navigating or a
        /// transition is running.
        /// </summary>
        public void OnBackKeyPress(CancelEventArgs e)
        {
            if (taskIsOpen || frameIsNavigating || isNavigatingAndTransitioning)
                e.Cancel = true;
        }

        public void RemoveLastTransition()
        {
            if (transitionStack.Any())
                transitionStack.Pop();
        }

        /// <summary>
        /// Refuses to open a task while another task, a navigation or a transition is active. The
        /// flag is set before Show so that CanNavigate blocks navigation while the task is up.
        /// Completed clears it, and a failing Show is logged and clears it at once.
        /// </summary>
        public void ShowTask(CustomLauncherBase task)
        {
            if (taskIsOpen || frameIsNavigating || isNavigatingAndTransitioning)
                return;

            taskIsOpen = true;
           

            task.Completed += Task_Completed;

            try
            {
                task.Show();
            }
            catch (Exception ex)
            {
                Log.Write("Error showing task: " + ex);

                taskIsOpen = false;
            }
        }

        void Task_Completed(object sender, EventArgs e)
        {
            taskIsOpen = false;
        }

        /// <summary>
        /// No completion event is subscribed for this task, so a Timeout with half a second clears
        /// the flag whether or not Show succeeded.
        /// </summary>
        public void ShowTask(PhoneCallTask task)
        {
            if (taskIsOpen || frameIsNavigating || isNavigatingAndTransitioning)
                return;

            taskIsOpen = true;

            try
            {
                task.Show();
            }
            catch (Exception ex)
            {
                Log.Write("Error showing task: " + ex);
            }

            new Facebook.Helpers.Timeout(() => taskIsOpen = false, TimeSpan.FromSeconds(0.5));
        }

        /// <summary>
        /// Same half-second release as the PhoneCallTask overload.
        /// </summary>
        public void ShowTask(WebBrowserTask task)
        {
            if (taskIsOpen || frameIsNavigating || isNavigatingAndTransitioning)
                return;

            taskIsOpen = true;

            try
            {
                task.Show();
            }
            catch (Exception ex)
            {
                Log.Write("Error showing task: " + ex);
            }

            new Facebook.Helpers.Timeout(() => taskIsOpen = false, TimeSpan.FromSeconds(0.5));
        }

        /// <summary>
        /// The flag is cleared by the CustomPhotoResult overload of Task_Completed.
        /// </summary>
        public void ShowTask(CustomPhotoChooserTask task)
        {
            if (taskIsOpen || frameIsNavigating || isNavigatingAndTransitioning)
                return;

            taskIsOpen = true;

            task.Completed += Task_Completed;

            try
            {
                task.Show();
            }
            catch (Exception ex)
            {
                Log.Write("Error showing task: " + ex);

                taskIsOpen = false;
            }
        }

        void Task_Completed(object sender, CustomPhotoResult e)
        {
            taskIsOpen = false;
        }

        /// <summary>
        /// Rebuilds the transition stack from saved state, but only when the stack is empty.
        /// </summary>
        public void StartService()
        {
            RestoreTransitionStack();
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Same pattern as the CustomLauncherBase overload: flag set first, cleared on Completed or
        /// on a failing Show.
        /// </summary>
        internal void ShowTask(CustomMediaPlayerLauncher task)
        {
            if (taskIsOpen || frameIsNavigating || isNavigatingAndTransitioning)
                return;

            taskIsOpen = true;

            task.Completed += Task_Completed;

            try
            {
                task.Show();
            }
            catch (Exception ex)
            {
                Log.Write("Error showing task: " + ex);

                taskIsOpen = false;
            }
        }

        /// <summary>
        /// Checks the root visual rather than ServiceLocator.RootFrame and does not look at
        /// isNavigatingAndTransitioning.
        /// </summary>
        private bool CanNavigate()
        {
            var frame = (PhoneApplicationFrame)Application.Current.RootVisual;

            return frame != null && !frameIsNavigating && !taskIsOpen;
        }

        /// <summary>
        /// Resets both navigation flags and lets the shown AnimatedBasePage stop its own
        /// navigation; a page of any other type is left alone.
        /// </summary>
        private void CancelNavigation()
        {
            isNavigatingAndTransitioning = false;
            frameIsNavigating = false;

            var page = (Application.Current.RootVisual as PhoneApplicationFrame).Content as AnimatedBasePage;

            if (page != null)
            {
                page.CancelNavigation();
            }
        }

        /// <summary>
        /// Attached lazily on the first GoBack, GoForward or Navigate call, by which time the root
        /// visual must be a PhoneApplicationFrame.
        /// </summary>
        private void EnsureListeningToNavigation()
        {
            if (listeningToNavEvents)
                return;

            var frame = (PhoneApplicationFrame)Application.Current.RootVisual;

            frame.Navigating += Frame_Navigating;
            frame.Navigated += Frame_Navigated;
            frame.NavigationStopped += Frame_NavigationStopped;
            frame.NavigationFailed += Frame_NavigationFailed;

            listeningToNavEvents = true;
        }

        void Frame_NavigationFailed(object sender, System.Windows.Navigation.NavigationFailedEventArgs e)
        {
            frameIsNavigating = false;
        }

        void Frame_NavigationStopped(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            frameIsNavigating = false;
        }

        void Frame_Navigated(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            frameIsNavigating = false;
        }

        void Frame_Navigating(object sender, System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
            frameIsNavigating = true;
        }

        /// <summary>
        /// Only the BackwardOut and ForwardIn completions end the transitioning state; ForwardOut
        /// and BackwardIn leave it unchanged.
        /// </summary>
        private void OnAnimationComplete(object sender, AnimationCompleteEventArgs e)
        {
            if (e.AnimationType == AnimationType.NavigateBackwardOut
                || e.AnimationType == AnimationType.NavigateForwardIn)
            {
                isNavigatingAndTransitioning = false;
            }
        }

        private void OnAppActivated(object sender, ActivatedEventArgs e)
        {
            RestoreTransitionStack();
        }

        /// <summary>
        /// A transition in progress is cancelled before the stack is saved.
        /// </summary>
        private void OnAppDeactivated(object sender, DeactivatedEventArgs e)
        {
            if (isNavigatingAndTransitioning)
                CancelNavigation();

            SaveTransitionStack();
        }

        /// <summary>
        /// Selects the stack-top transition for the back navigation without removing it;
        /// GoBackInternal or RemoveLastTransition performs the pop.
        /// </summary>
        private void OnBackNavigating(object sender, EventArgs e)
        {
            isNavigatingAndTransitioning = false;

            if (transitionStack.Any())
                currentTransition = transitionStack.Peek();
        }

        /// <summary>
        /// An existing in-memory stack takes precedence, so the saved names are used only when the
        /// stack is empty.
        /// </summary>
        private void RestoreTransitionStack()
        {
            if (transitionStack.Any())
                return;

            object obj;
            if(!PhoneApplicationService.Current.State.TryGetValue(TransitionNamesKey,out obj))
                return;

            var transitionNames = (List<string>)obj;

            // Names were saved top first, in Stack enumeration order; reversing them pushes the
            // bottom first. Example: pushing turnstile and then slide saves [slide, turnstile],
            // which reverses to [turnstile, slide], so slide is on top again. Reverse modifies the
            // list held in State itself.
            transitionNames.Reverse();

            foreach (var name in transitionNames)
            {
                // Restored transitions are new instances, and the continuum kinds get null for
                // every constructor argument; an unknown name throws NotImplementedException
                // partway through the rebuild.
                if (name == "null")
                    transitionStack.Push(null);
                else if (name == "turnstile")
                    transitionStack.Push(new TurnstileTransition());
                else if (name == "continuum")
                    transitionStack.Push(new ContinuumTransition(null));
                else if (name == "homeContinuum")
                    transitionStack.Push(new HomeContinuumTransition(null,null,null,null,null,null));
                else if (name == "slide")
                    transitionStack.Push(new SlideTransition());
                else if (name == "photoCommentSlide")
                    transitionStack.Push(new PhotoCommentSlideTransition());
                else if (name == "photoSlide")
                    transitionStack.Push(new PhotoSlideTransition());
                else
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// The type checks run in order, so a transition matching several checks gets the first
        /// name. A type with no name throws NotImplementedException, and then nothing is stored.
        /// </summary>
        private void SaveTransitionStack()
        {
            var names = new List<string>();
            foreach (var transition in transitionStack)
            {
                if (transition == null)
                    names.Add("null");
                else if (transition is TurnstileTransition)
                    names.Add("turnstile");
                else if (transition is ContinuumTransition)
                    names.Add("continuum");
                else if (transition is HomeContinuumTransition)
                    names.Add("homeContinuum");
                else if (transition is SlideTransition)
                    names.Add("slide");
                else if (transition is PhotoCommentSlideTransition)
                    names.Add("photoCommentSlide");
                else if (transition is PhotoSlideTransition)
                    names.Add("photoSlide");
                else
                    throw new NotImplementedException();
            }

            // Replaces any names saved by an earlier deactivation.
            PhoneApplicationService.Current.State[TransitionNamesKey] = names;
        }
        #endregion
    }
}
