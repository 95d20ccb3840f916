// Stand-in for the phone's Microsoft.Phone.Controls (page, frame, pivot, and the phone toolkit's context menu and
// visual-tree helpers) and the page chrome of Microsoft.Phone.Shell (application bar, system tray, progress indicator).
// The frame is the real navigation frame of System.Windows.Controls.Frame; BackKey presses the hardware back key.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Navigation;
using Microsoft.Phone.Shell;

namespace Microsoft.Phone.Controls
{
    /// <summary>
    /// Imitates the phone's page, frame and chrome types on top of WPF.
    /// PhoneApplicationFrame.Obscure and BackKey let callers raise the obscured and back-key events
    /// by hand: BackKey runs the page's handler, then the frame's, then goes back unless one of
    /// them cancelled. Unlike the phone, SupportedPageOrientation has only Portrait, and pages stay
    /// portrait because OrientationChanged is never raised.
    /// </summary>
    public enum SupportedPageOrientation
    {
        Portrait = 1
    }

    public class OrientationChangedEventArgs : EventArgs
    {
        public PageOrientation Orientation { get; private set; }
    }

    public sealed class ObscuredEventArgs : EventArgs
    {
    }

    public class PhoneApplicationPage : Page
    {
        public PhoneApplicationPage()
        {
            State = new Dictionary<string, object>();
            Orientation = PageOrientation.PortraitUp;
            SupportedOrientations = SupportedPageOrientation.Portrait;
        }

        public IApplicationBar ApplicationBar { get; set; }
        public PageOrientation Orientation { get; set; }
        public SupportedPageOrientation SupportedOrientations { get; set; }
        public IDictionary<string, object> State { get; private set; }

        public event EventHandler<OrientationChangedEventArgs> OrientationChanged;
        public event EventHandler<CancelEventArgs> BackKeyPress;

        protected virtual void OnBackKeyPress(CancelEventArgs e)
        {
            if (BackKeyPress != null)
            {
                BackKeyPress(this, e);
            }
        }

        internal void RaiseBackKeyPress(CancelEventArgs e)
        {
            OnBackKeyPress(e);
        }
    }

    public class PhoneApplicationFrame : Frame
    {
        public event EventHandler<ObscuredEventArgs> Obscured;
        public event EventHandler Unobscured;
        public event EventHandler<CancelEventArgs> BackKeyPress;

        /// <summary>The lock screen (or a call) covers the app (true) or leaves it again (false), as the phone raises it.</summary>
        public void Obscure(bool obscured)
        {
            if (obscured && Obscured != null)
            {
                Obscured(this, new ObscuredEventArgs());
            }
            else if (!obscured && Unobscured != null)
            {
                Unobscured(this, EventArgs.Empty);
            }
        }

        /// <summary>Presses the hardware back key as the phone does (on the dispatcher): the page's OnBackKeyPress and the
        /// frame's BackKeyPress may cancel; otherwise the frame goes back. False when nothing is left to go back to
        /// (the phone would close the app).</summary>
        public bool BackKey()
        {
            bool handled = false;
            Dispatcher.Invoke(() =>
            {
                var args = new CancelEventArgs();
                var page = Content as PhoneApplicationPage;
                if (page != null)
                {
                    page.RaiseBackKeyPress(args);
                }
                if (!args.Cancel && BackKeyPress != null)
                {
                    BackKeyPress(this, args);
                }
                handled = args.Cancel || CanGoBack;
                if (!args.Cancel && CanGoBack)
                {
                    GoBack();
                }
            });
            return handled;
        }
    }

    public class PivotItem : ContentControl
    {
    }

    public class PivotItemEventArgs : EventArgs
    {
        public PivotItem Item { get; private set; }
    }

    /// <summary>The pivot the pages refer to (no page here builds one).</summary>
    public class Pivot : System.Windows.Controls.Primitives.Selector
    {
        public event EventHandler<PivotItemEventArgs> LoadingPivotItem;
    }

    /// <summary>The phone toolkit's context menu (nobody holds a finger on anything here, so it opens only when told).</summary>
    public class ContextMenu : ItemsControl
    {
        private bool isOpen;

        public bool IsOpen
        {
            get
            {
                return isOpen;
            }
            set
            {
                if (isOpen == value)
                {
                    return;
                }
                isOpen = value;
                var handler = value ? Opened : Closed;
                if (handler != null)
                {
                    handler(this, new RoutedEventArgs { OriginalSource = this });
                }
            }
        }

        public event RoutedEventHandler Opened;
        public event RoutedEventHandler Closed;
    }

    public static class ContextMenuService
    {
        public static readonly DependencyProperty ContextMenuProperty =
            DependencyProperty.RegisterAttached("ContextMenu", typeof(ContextMenu), typeof(ContextMenuService), null);

        public static ContextMenu GetContextMenu(DependencyObject element)
        {
            return (ContextMenu)element.GetValue(ContextMenuProperty);
        }

        public static void SetContextMenu(DependencyObject element, ContextMenu value)
        {
            element.SetValue(ContextMenuProperty, value);
        }
    }

    /// <summary>The phone toolkit's visual-tree helpers.</summary>
    public static class VisualTreeExtensions
    {
        /// <summary>The element's descendants, breadth first.</summary>
        public static IEnumerable<DependencyObject> GetVisualDescendants(this DependencyObject element)
        {
            var remaining = new Queue<DependencyObject>();
            remaining.Enqueue(element);
            while (remaining.Count > 0)
            {
                var current = remaining.Dequeue();
                if (current != element)
                {
                    yield return current;
                }
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(current); i++)
                {
                    remaining.Enqueue(VisualTreeHelper.GetChild(current, i));
                }
            }
        }
    }
}

namespace Microsoft.Phone.Shell
{
    public enum ApplicationBarMode
    {
        /// <summary>
        /// Only Default exists here; the phone's ApplicationBarMode also has Minimized.
        /// </summary>
        Default
    }

    public interface IApplicationBar
    {
        bool IsVisible { get; set; }
    }

    public class ApplicationBar : IApplicationBar
    {
        public ApplicationBar()
        {
            Buttons = new List<object>();
            MenuItems = new List<object>();
            IsVisible = true;
            IsMenuEnabled = true;
            Opacity = 1.0;
        }

        public bool IsVisible { get; set; }
        public double Opacity { get; set; }
        public bool IsMenuEnabled { get; set; }
        public ApplicationBarMode Mode { get; set; }
        public IList Buttons { get; private set; }
        public IList MenuItems { get; private set; }
        public Color BackgroundColor { get; set; }
        public Color ForegroundColor { get; set; }
    }

    public class ProgressIndicator : DependencyObject
    {
        /// <summary>
        /// These are plain properties here, while the phone's ProgressIndicator exposes them as
        /// dependency properties, so here they cannot be binding targets as they can on the phone.
        /// </summary>
        public bool IsIndeterminate { get; set; }
        public bool IsVisible { get; set; }
        public string Text { get; set; }
    }

    /// <summary>The system tray's settings per page (attached properties).</summary>
    public static class SystemTray
    {
        public static readonly DependencyProperty IsVisibleProperty =
            DependencyProperty.RegisterAttached("IsVisible", typeof(bool), typeof(SystemTray), new PropertyMetadata(true));

        public static readonly DependencyProperty OpacityProperty =
            DependencyProperty.RegisterAttached("Opacity", typeof(double), typeof(SystemTray), new PropertyMetadata(1.0));

        public static readonly DependencyProperty ProgressIndicatorProperty =
            DependencyProperty.RegisterAttached("ProgressIndicator", typeof(ProgressIndicator), typeof(SystemTray), null);

        public static bool GetIsVisible(DependencyObject element)
        {
            return (bool)element.GetValue(IsVisibleProperty);
        }

        public static void SetIsVisible(DependencyObject element, bool isVisible)
        {
            element.SetValue(IsVisibleProperty, isVisible);
        }

        public static double GetOpacity(DependencyObject element)
        {
            return (double)element.GetValue(OpacityProperty);
        }

        public static ProgressIndicator GetProgressIndicator(DependencyObject element)
        {
            return (ProgressIndicator)element.GetValue(ProgressIndicatorProperty);
        }

        public static void SetProgressIndicator(DependencyObject element, ProgressIndicator progressIndicator)
        {
            element.SetValue(ProgressIndicatorProperty, progressIndicator);
        }
    }
}
