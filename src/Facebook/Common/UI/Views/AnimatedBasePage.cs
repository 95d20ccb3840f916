/*
 * Delays page navigation so that an outro or intro transition can play first. On leaving,
 * OnBackKeyPress or OnNavigatingFrom cancels the real navigation, records the mode and target, and
 * calls RunAnimation. When the storyboard finishes, OnTransitionAnimationCompleted replays the
 * navigation through FbNavService. On arriving, OnNavigatedTo picks a forward or backward intro,
 * which starts once Loaded fires. Flags block back presses and navigations while a transition
 * runs, and the static fromUri passes the leaving page's address to the next page instance.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Navigation;

using Facebook.Common.UI.Services;
using Facebook.Common.UI.Transitions;
using Microsoft.Phone.Controls;

namespace Facebook.Common.UI.Views
{
    public abstract class AnimatedBasePage : PhoneApplicationPage
    {
        /// <summary>
        /// These keys store values in the page's State dictionary, so arrivedFromUri and nextUri
        /// can be restored when the fields are empty.
        /// </summary>
        private const string ArrivedFromUriKey = "AnimatedBasePage_ArrivedFromUri";
        private const string HasBeenOpenedKey = "AnimatedBasePage_HasBeenOpened";
        private const string NextUriKey = "AnimatedBasePage_NextUri";
        /// <summary>
        /// Set in OnNavigatingFrom to the leaving page's CurrentSource, and read by the next page
        /// as the source of its forward intro.
        /// </summary>
        private static Uri fromUri;
        /// <summary>
        /// Static and so shared by every page; while it is true, CanAnimate returns false and back
        /// presses are canceled.
        /// </summary>
        private static bool isNavigating;
        private Uri arrivedFromUri;
        private AnimationType currentAnimationType;
        private NavigationMode? currentNavigationMode;
        private bool hasInitialized;

        private bool isAnimating;
        private bool isForwardNavigation;
        private bool isLoaded;
        private AnimatorHelperBase lastTransitionAnimation;
        /// <summary>
        /// True from a not-yet-loaded arrival until its intro completes; blocks leaving the page in
        /// the middle of the intro.
        /// </summary>
        private bool loadingAndAnimatingIn;
        /// <summary>
        /// Set on each arrival and cleared when the outro starts, so the OnNavigatingFrom raised by
        /// the replayed navigation lets it through instead of animating again.
        /// </summary>
        private bool needsOutroAnimation;
        private Uri nextUri;
        private bool wasCanceled;

        private bool previousNavWasReset;

        public static readonly DependencyProperty AnimationContextProperty =
            DependencyProperty.Register("AnimationContext", typeof (FrameworkElement), typeof (AnimatedBasePage),
                                        new PropertyMetadata(null));

        /// <summary>
        /// Target reported when the app navigates away to another app; OnNavigatingFrom compares
        /// e.Uri with it by value.
        /// </summary>
        private static readonly Uri ExternalUri = new Uri("app://external/");

        protected AnimatedBasePage()
        {
            // Sets the page language from the UI culture so that bindings format values for that
            // culture.
            Language = XmlLanguage.GetLanguage(Thread.CurrentThread.CurrentUICulture.Name);
            // Starts true and becomes false for good once OnNavigatedTo finds HasBeenOpenedKey in
            // State.
            isForwardNavigation = true;

            Unloaded += AnimatedBasePageUnloaded;
        }

        public FrameworkElement AnimationContext
        {
            get { return (FrameworkElement) GetValue(AnimationContextProperty); }
            // The outgoing element's opacity is reset to 1 and passed on to the new one. Example:
            // replacing a context that is at 0 before its intro leaves the old one at 1 and the
            // new one at 0.
            set
            {
                if (AnimationContext != null)
                {
                    double oldOpacity = AnimationContext.Opacity;

                    AnimationContext.Opacity = 1;

                    if (value != null)
                        value.Opacity = oldOpacity;
                }

                SetValue(AnimationContextProperty, value);
            }
        }

        public TextBlock ContinuumTextTarget { get; set; }
        public object CurrentList { get; set; }
        public object CurrentPopup { get; set; }

        protected bool HasInitialized
        {
            get { return hasInitialized; }
        }

        protected bool HasUserLoggedIn
        {
            get { return AuthenticationService.Instance.HasUserLoggedIn; }
        }

        public static event EventHandler<AnimationCompleteEventArgs> AnimationComplete;

        public static event EventHandler BackNavigating;

        /// <summary>
        /// Clears the blocking flags. wasCanceled makes the completion handler undo the last
        /// transition and makes ReturingFromExternalLocation return false.
        /// </summary>
        public void CancelNavigation()
        {
            isNavigating = false;
            isAnimating = false;
            loadingAndAnimatingIn = false;
            wasCanceled = true;
        }

        protected virtual void AnimationsComplete(AnimationType animationType)
        {
        }

        protected virtual void Initialize()
        {
            // The application bar is shown only when a user is logged in.
            if (ApplicationBar != null)
                ApplicationBar.IsVisible = HasUserLoggedIn;

            hasInitialized = true;
        }

        protected override void OnBackKeyPress(CancelEventArgs e)
        {
            base.OnBackKeyPress(e);

            wasCanceled = false;

            // FbNavService gets the first chance to cancel the press; the checks below run only if
            // it did not.
            FbNavService.Current.OnBackKeyPress(e);

            if (e.Cancel)
                return;

            if (CurrentPopup != null)
            {
                e.Cancel = true;
                return;
            }

            if (isNavigating)
            {
                e.Cancel = true;
                return;
            }

            // Without an AnimationContext the press goes ahead with no animation.
            if (!CanAnimate())
                return;

            if (isAnimating)
            {
                e.Cancel = true;
                return;
            }

            if (loadingAndAnimatingIn)
            {
                e.Cancel = true;
                return;
            }

            // With no back stack the default back behaviour runs unanimated.
            if (!NavigationService.CanGoBack)
                return;

            // The press is canceled and replayed through GoBackInternal after the outro finishes.
            // needsOutroAnimation is cleared so that replay is not animated again.
            isNavigating = true;
            e.Cancel = true;
            needsOutroAnimation = false;

            currentAnimationType = AnimationType.NavigateBackwardOut;
            currentNavigationMode = NavigationMode.Back;

            if (BackNavigating != null)
                BackNavigating(this, EventArgs.Empty);

            RunAnimation();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // A Reset arrival skips all animation setup, and the flag makes the next
            // OnNavigatingFrom do nothing as well.
            if (e.NavigationMode == NavigationMode.Reset)
            {
                previousNavWasReset = true;
                return;
            }

            previousNavWasReset = false;

            currentNavigationMode = null;

            // The first arrival stores the key. Any later arrival whose State already holds it
            // counts as backward.
            if (State.ContainsKey(HasBeenOpenedKey))
            {
                isForwardNavigation = false;
            }
            else
            {
                State[HasBeenOpenedKey] = true;
            }

            // Restores the saved URIs only when the field is empty.
            if (arrivedFromUri == null && State.ContainsKey(ArrivedFromUriKey))
            {
                arrivedFromUri = (Uri)State[ArrivedFromUriKey];
                nextUri = (Uri)State[NextUriKey];
            }

            if (isForwardNavigation)
            {
                currentAnimationType = AnimationType.NavigateForwardIn;
                // The previous page's address is copied into a new relative Uri built from its
                // OriginalString.
                arrivedFromUri = fromUri != null ? new Uri(fromUri.OriginalString, UriKind.Relative) : null;
            }
            else
            {
                currentAnimationType = AnimationType.NavigateBackwardIn;
            }

            needsOutroAnimation = true;

            // If the page is already loaded, no intro is scheduled here. Otherwise FbNavService's
            // action for this direction runs now and the intro waits for Loaded.
            if (!isLoaded)
            {
                if (CanAnimate() && !ReturingFromExternalLocation())
                {
                    var action = isForwardNavigation
                                     ? FbNavService.Current.GetTransitionForwardNavigatedToAction()
                                     : FbNavService.Current.GetTransitionBackwardNavigatedToAction();
                    if (action != null)
                        action(this);
                }
                loadingAndAnimatingIn = true;
                Loaded += AnimatedBasePageLoaded;
            }
        }

        protected override void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
            wasCanceled = false;

            base.OnNavigatingFrom(e);

            if (!previousNavWasReset)
            {
                // Leaving for another app saves both URIs and goes unanimated, so a later arrival
                // can restore them from State.
                if (e.Uri == ExternalUri)
                {
                    State[ArrivedFromUriKey] = arrivedFromUri;
                    State[NextUriKey] = e.Uri;
                    return;
                }

                if (isAnimating)
                {
                    e.Cancel = true;
                    return;
                }
                if (loadingAndAnimatingIn)
                {
                    e.Cancel = true;
                    return;
                }
                // Recorded before the outro checks, so the next page sees it even when no
                // animation plays.
                fromUri = NavigationService.CurrentSource;

                if (needsOutroAnimation)
                {
                    needsOutroAnimation = false;

                    if (!CanAnimate())
                        return;

                    if (isNavigating)
                    {
                        e.Cancel = true;
                        return;
                    }

                    // A back navigation with nothing to go back to proceeds unanimated.
                    if (!NavigationService.CanGoBack && e.NavigationMode == NavigationMode.Back)
                        return;

                    // The navigation is canceled here and replayed by
                    // OnTransitionAnimationCompleted using the mode and URI saved below.
                    e.Cancel = true;

                    nextUri = e.Uri;
                    State[ArrivedFromUriKey] = arrivedFromUri;
                    State[NextUriKey] = nextUri;

                    // New and Forward both play the forward outro. Other modes keep the previous
                    // animation type.
                    switch (e.NavigationMode)
                    {
                        case NavigationMode.New:
                            currentAnimationType = AnimationType.NavigateForwardOut;
                            break;
                        case NavigationMode.Back:
                            currentAnimationType = AnimationType.NavigateBackwardOut;
                            break;
                        case NavigationMode.Forward:
                            currentAnimationType = AnimationType.NavigateForwardOut;
                            break;
                    }

                    currentNavigationMode = e.NavigationMode;
                    RunAnimation();
                }
            }
        }

        /// <summary>
        /// Runs only once per load; it unsubscribes itself, and isLoaded guards against a repeat.
        /// </summary>
        private void AnimatedBasePageLoaded(object sender, RoutedEventArgs e)
        {
            if (isLoaded)
                return;

            isLoaded = true;
            Loaded -= AnimatedBasePageLoaded;

            // No intro is played in this case; the page initializes directly and stops blocking
            // navigation.
            if (ReturingFromExternalLocation())
            {
                Initialize();
                loadingAndAnimatingIn = false;
            }
            else if (CanAnimate())
            {
                RunAnimation();
            }
            else
            {
                // With no AnimationContext the completion path still runs, so Initialize is still
                // called.
                OnTransitionAnimationCompleted();
            }
        }

        private void AnimatedBasePageUnloaded(object sender, RoutedEventArgs e)
        {
            isLoaded = false;
        }

        private bool CanAnimate()
        {
            if (isNavigating)
                return false;

            if (AnimationContext == null)
                return false;

            return true;
        }


        /// <summary>
        /// Flag resets, the navigation replay and the AnimationComplete event are queued on the
        /// dispatcher. AnimationsComplete and the first Initialize run synchronously before that
        /// queued work.
        /// </summary>
        private void OnTransitionAnimationCompleted()
        {
            Dispatcher.BeginInvoke(() =>
            {
                try
                {
                    isAnimating = false;
                    loadingAndAnimatingIn = false;

                    // After a CancelNavigation, the last transition is undone through Undo.
                    if (wasCanceled && lastTransitionAnimation != null)
                    {
                        lastTransitionAnimation.Undo(this);
                    }

                    // OnNavigatedTo sets the mode to null for intros, so finishing an intro
                    // navigates nowhere.
                    switch (currentNavigationMode)
                    {
                        case NavigationMode.Forward:
                            FbNavService.Current.GoForward();
                            break;
                        case NavigationMode.Back:
                            FbNavService.Current.GoBackInternal();
                            break;
                        case NavigationMode.New:
                            FbNavService.Current.NavigateInternal(nextUri);
                            break;
                    }

                    if (AnimationComplete != null)
                    {
                        AnimationComplete(this, new AnimationCompleteEventArgs
                        {
                            AnimationType = currentAnimationType
                        });
                    }
                }
                catch (Exception)
                {
                }
                // Placed after the try block, so the shared flag is cleared even when the replay
                // throws.
                isNavigating = false;
            });

            AnimationsComplete(currentAnimationType);

            if (!hasInitialized)
                Initialize();
        }

        private bool ReturingFromExternalLocation()
        {
            if (wasCanceled)
                return false;

            // Example: a forward arrival on an instance whose nextUri was restored as ExternalUri
            // returns true, so Loaded initializes it without an intro.
            return currentAnimationType == AnimationType.NavigateForwardIn && nextUri == ExternalUri;
        }

        /// <summary>
        /// Chooses the storyboard's related address by animation type: the previous page for a
        /// forward intro, the page being returned to for a backward outro, and nextUri otherwise.
        /// The lookup happens now and the start is queued; a null storyboard completes at once.
        /// </summary>
        private void RunAnimation()
        {
            isAnimating = true;

            AnimatorHelperBase animation;

            switch (currentAnimationType)
            {
                case AnimationType.NavigateForwardIn:
                    animation = FbNavService.Current.GetTransitionStoryboard(currentAnimationType, this, fromUri);
                    break;
                case AnimationType.NavigateBackwardOut:
                    animation = FbNavService.Current.GetTransitionStoryboard(currentAnimationType, this, arrivedFromUri);
                    break;
                default:
                    animation = FbNavService.Current.GetTransitionStoryboard(currentAnimationType, this, nextUri);
                    break;
            }

            Dispatcher.BeginInvoke(() =>
            {
                if (animation == null)
                {
                    OnTransitionAnimationCompleted();
                    return;
                }

                // Kept so that a later cancel can undo it.
                lastTransitionAnimation = animation;
                lastTransitionAnimation.Begin(this, OnTransitionAnimationCompleted);
            });
        }
    }
}
