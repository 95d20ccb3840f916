// Stand-in for the phone's navigation (System.Windows.Navigation, and the Frame and Page of System.Windows.Controls):
// a real navigation frame. Navigate maps the URI with the UriMapper, creates the page from the mapped path, calls
// OnNavigatingFrom/OnNavigatedFrom on the old page and OnNavigatedTo on the new, keeps a back (and forward) stack of
// pages, fills NavigationContext.QueryString, and raises Navigating/Navigated/NavigationFailed/NavigationStopped.
// OnNavigatingFrom and Navigating are raised within Navigate, GoBack and GoForward (a handler can cancel there); the
// navigation then completes on the application's dispatcher, in the order it was asked for.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Navigation;

namespace System.Windows.Navigation
{
    public enum NavigationMode
    {
        New,
        Back,
        Forward,
        Refresh,
        Reset
    }

    public class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(object content, Uri uri)
        {
            Content = content;
            Uri = uri;
        }

        public object Content { get; private set; }
        public Uri Uri { get; private set; }
        public NavigationMode NavigationMode { get; internal set; }
        public bool IsNavigationInitiator { get; internal set; }
    }

    public sealed class NavigatingCancelEventArgs : CancelEventArgs
    {
        public NavigatingCancelEventArgs(Uri uri, NavigationMode mode)
        {
            Uri = uri;
            NavigationMode = mode;
            // The stub always sets IsCancelable and IsNavigationInitiator to true. On the phone
            // they are set per navigation, and some navigations, such as leaving the application,
            // cannot be cancelled.
            IsCancelable = true;
            IsNavigationInitiator = true;
        }

        public Uri Uri { get; private set; }
        public NavigationMode NavigationMode { get; private set; }
        public bool IsCancelable { get; private set; }
        public bool IsNavigationInitiator { get; private set; }
    }

    public sealed class NavigationFailedEventArgs : EventArgs
    {
        public NavigationFailedEventArgs(Uri uri, Exception exception)
        {
            Uri = uri;
            Exception = exception;
        }

        public Uri Uri { get; private set; }
        public Exception Exception { get; private set; }
    }

    public delegate void NavigatedEventHandler(object sender, NavigationEventArgs e);

    public delegate void NavigatingCancelEventHandler(object sender, NavigatingCancelEventArgs e);

    public delegate void NavigationFailedEventHandler(object sender, NavigationFailedEventArgs e);

    public delegate void NavigationStoppedEventHandler(object sender, NavigationEventArgs e);

    public abstract class UriMapperBase
    {
        public abstract Uri MapUri(Uri uri);
    }

    /// <summary>A page visited before: its (unmapped) address, and the page instance kept to come back to.</summary>
    public sealed class JournalEntry : DependencyObject
    {
        internal JournalEntry(Uri source, System.Windows.Controls.Page page)
        {
            Source = source;
            Page = page;
        }

        public Uri Source { get; private set; }
        internal System.Windows.Controls.Page Page { get; private set; }
    }

    public sealed class NavigationContext
    {
        internal NavigationContext(IDictionary<string, string> queryString)
        {
            QueryString = queryString;
        }

        public IDictionary<string, string> QueryString { get; private set; }
    }

    /// <summary>A page's view of its frame.</summary>
    public sealed class NavigationService
    {
        private readonly System.Windows.Controls.Frame frame;

        internal NavigationService(System.Windows.Controls.Frame frame)
        {
            this.frame = frame;
        }

        public bool CanGoBack { get { return frame.CanGoBack; } }
        public Uri CurrentSource { get { return frame.CurrentSource; } }
        public bool PauseOnBack { get; set; }

        public event NavigatedEventHandler Navigated
        {
            add { frame.Navigated += value; }
            remove { frame.Navigated -= value; }
        }

        public JournalEntry RemoveBackEntry()
        {
            return frame.RemoveBackEntry();
        }
    }
}

namespace System.Windows.Controls
{
    public class Page : UserControl
    {
        public NavigationService NavigationService { get; internal set; }
        public NavigationContext NavigationContext { get; internal set; }

        protected virtual void OnNavigatedTo(NavigationEventArgs e)
        {
        }

        protected virtual void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
        }

        protected virtual void OnNavigatedFrom(NavigationEventArgs e)
        {
        }

        internal void RaiseNavigatedTo(NavigationEventArgs e)
        {
            OnNavigatedTo(e);
        }

        internal void RaiseNavigatingFrom(NavigatingCancelEventArgs e)
        {
            OnNavigatingFrom(e);
        }

        internal void RaiseNavigatedFrom(NavigationEventArgs e)
        {
            OnNavigatedFrom(e);
        }

        /// <summary>
        /// This is empty, so removing a back entry reaches no page override. On the phone, removing
        /// the entry calls the page's OnRemovedFromJournal.
        /// </summary>
        internal virtual void RaiseRemovedFromJournal(JournalEntry entry)
        {
        }
    }

    /// <summary>The navigation frame. Page types come from the mapped path: "/Asm.Name;component/Views/Login.xaml" is
    /// Asm.Name.Views.Login and "/Views/Home.xaml" is {root}.Views.Home, {root} being the first part of the running
    /// Application subclass's namespace; all loaded assemblies are searched.</summary>
    public class Frame : ContentControl
    {
        private readonly Stack<JournalEntry> backStack = new Stack<JournalEntry>();
        private readonly Stack<JournalEntry> forwardStack = new Stack<JournalEntry>();
        private JournalEntry current;

        public Frame()
        {
            NavigationService = new NavigationService(this);
        }

        internal NavigationService NavigationService { get; private set; }

        public UriMapperBase UriMapper { get; set; }
        /// <summary>
        /// Setting Source here only stores the address and does not navigate. On the phone, setting
        /// a frame's Source starts a navigation to it.
        /// </summary>
        public Uri Source { get; set; }
        public Uri CurrentSource { get; private set; }
        public bool CanGoBack { get { return backStack.Count > 0; } }
        public bool CanGoForward { get { return forwardStack.Count > 0; } }

        public event NavigatedEventHandler Navigated;
        public event NavigatingCancelEventHandler Navigating;
        public event NavigationFailedEventHandler NavigationFailed;
        public event NavigationStoppedEventHandler NavigationStopped;

        public bool Navigate(Uri source)
        {
            if (!RaiseNavigating(source, NavigationMode.New))
            {
                return false;
            }
            Dispatcher.BeginInvoke(() => NavigateCore(source, NavigationMode.New));
            return true;
        }

        public void GoBack()
        {
            GoTo(backStack, NavigationMode.Back);
        }

        public void GoForward()
        {
            GoTo(forwardStack, NavigationMode.Forward);
        }

        public JournalEntry RemoveBackEntry()
        {
            if (!CanGoBack)
            {
                return null;
            }
            var entry = backStack.Pop();
            if (entry.Page != null)
            {
                entry.Page.RaiseRemovedFromJournal(entry);
            }
            return entry;
        }

        /// <summary>Navigates to the top entry of the back or forward journal (Navigating in the call, the rest on the dispatcher).</summary>
        private void GoTo(Stack<JournalEntry> journal, NavigationMode mode)
        {
            if (journal.Count == 0)
            {
                throw new InvalidOperationException("There is no page to go " + mode.ToString().ToLowerInvariant() + " to.");
            }
            if (!RaiseNavigating(journal.Peek().Source, mode))
            {
                return;
            }
            Dispatcher.BeginInvoke(() =>
            {
                if (journal.Count > 0)
                {
                    NavigateCore(journal.Peek().Source, mode);
                }
            });
        }

        /// <summary>Raises the old page's OnNavigatingFrom and Navigating; false (and NavigationStopped) when one cancels.</summary>
        private bool RaiseNavigating(Uri uri, NavigationMode mode)
        {
            var oldPage = Content as Page;
            var navigating = new NavigatingCancelEventArgs(uri, mode);
            if (oldPage != null)
            {
                oldPage.RaiseNavigatingFrom(navigating);
            }
            if (!navigating.Cancel && Navigating != null)
            {
                Navigating(this, navigating);
            }
            if (navigating.Cancel)
            {
                if (NavigationStopped != null)
                {
                    NavigationStopped(this, new NavigationEventArgs(null, uri) { NavigationMode = mode });
                }
                return false;
            }
            return true;
        }

        private void NavigateCore(Uri uri, NavigationMode mode)
        {
            var oldPage = Content as Page;
            var mapped = UriMapper == null ? uri : UriMapper.MapUri(uri) ?? uri;
            var stack = mode == NavigationMode.Back ? backStack : mode == NavigationMode.Forward ? forwardStack : null;
            Page page = stack == null ? null : stack.Peek().Page;
            if (page == null)
            {
                try
                {
                    page = CreatePage(mapped);
                }
                catch (Exception error)
                {
                    var failed = new NavigationFailedEventArgs(uri, error);
                    if (NavigationFailed == null)
                    {
                        throw;
                    }
                    NavigationFailed(this, failed);
                    return;
                }
            }

            var args = new NavigationEventArgs(page, uri) { NavigationMode = mode, IsNavigationInitiator = true };
            if (oldPage != null)
            {
                oldPage.RaiseNavigatedFrom(args);
            }
            if (stack != null)
            {
                stack.Pop();
            }
            if (current != null && mode != NavigationMode.Refresh)
            {
                (mode == NavigationMode.Back ? forwardStack : backStack).Push(current);
            }
            if (mode == NavigationMode.New)
            {
                forwardStack.Clear();
            }
            current = new JournalEntry(uri, page);

            page.NavigationService = NavigationService;
            if (page.NavigationContext == null || stack == null)
            {
                page.NavigationContext = new NavigationContext(ParseQuery(mapped));
            }
            CurrentSource = uri;
            Source = uri;
            Content = page;
            if (Navigated != null)
            {
                Navigated(this, args);
            }
            page.RaiseNavigatedTo(args);
        }

        private static Page CreatePage(Uri mapped)
        {
            if (mapped.IsAbsoluteUri)
            {
                throw new InvalidOperationException("Not a page of this application: " + mapped);
            }
            var path = mapped.OriginalString.Split('?', '#')[0];
            string typeName;
            int component = path.IndexOf(";component/", StringComparison.Ordinal);
            if (component >= 0)
            {
                typeName = path.Substring(0, component).TrimStart('/') + "." + path.Substring(component + ";component/".Length);
            }
            else
            {
                var root = Application.Current == null || Application.Current.GetType().Namespace == null
                    ? string.Empty
                    : Application.Current.GetType().Namespace.Split('.')[0] + ".";
                typeName = root + path.TrimStart('/');
            }
            if (typeName.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase))
            {
                typeName = typeName.Substring(0, typeName.Length - ".xaml".Length);
            }
            typeName = typeName.Replace('/', '.');
            var type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(typeName)).FirstOrDefault(t => t != null);
            if (type == null || !typeof(Page).IsAssignableFrom(type))
            {
                throw new InvalidOperationException("No page " + typeName + " for " + mapped);
            }
            return (Page)Activator.CreateInstance(type);
        }

        private static IDictionary<string, string> ParseQuery(Uri mapped)
        {
            var query = new Dictionary<string, string>();
            var text = mapped.OriginalString;
            int start = text.IndexOf('?');
            if (start < 0)
            {
                return query;
            }
            foreach (var pair in text.Substring(start + 1).Split('#')[0].Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int equals = pair.IndexOf('=');
                var key = Uri.UnescapeDataString(equals < 0 ? pair : pair.Substring(0, equals));
                query[key] = equals < 0 ? string.Empty : Uri.UnescapeDataString(pair.Substring(equals + 1));
            }
            return query;
        }
    }
}
