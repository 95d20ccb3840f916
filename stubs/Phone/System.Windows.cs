// Stand-in for the phone's Silverlight System.Windows types the app uses: values, a minimal dependency-property
// system, elements with names, a visual tree with DataContext inheritance and Loaded/Unloaded, the application
// (resources, LoadComponent) and its dispatcher. Nothing is drawn; layout sizes come from Width/Height.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace System.Windows
{
    public enum Visibility
    {
        Visible,
        Collapsed
    }

    public enum FlowDirection
    {
        LeftToRight,
        RightToLeft
    }

    public enum HorizontalAlignment { Left, Right = 2, Stretch = 3 }

    public enum VerticalAlignment { Top, Stretch = 3 }

    public enum MessageBoxResult { OK = 1 }

    public enum MessageBoxButton { OK = 0, OKCancel = 1 }

    public struct Thickness
    {
        public Thickness(double uniform) : this(uniform, uniform, uniform, uniform)
        {
        }

        public Thickness(double left, double top, double right, double bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
    }

    public struct CornerRadius
    {
        public CornerRadius(double uniformRadius) : this()
        {
            TopLeft = TopRight = BottomRight = BottomLeft = uniformRadius;
        }

        public double TopLeft { get; set; }
        public double TopRight { get; set; }
        public double BottomRight { get; set; }
        public double BottomLeft { get; set; }
    }

    public struct Point
    {
        public Point(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }
        public double Y { get; set; }
    }

    public struct Size
    {
        public Size(double width, double height)
        {
            Width = width;
            Height = height;
        }

        public double Width { get; set; }
        public double Height { get; set; }
    }

    public struct Rect
    {
        public Rect(double x, double y, double width, double height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public double Top { get { return Y; } }
        public double Bottom { get { return Y + Height; } }
    }

    public enum GridUnitType { Auto, Pixel, Star }

    public struct GridLength
    {
        public GridLength(double pixels) : this(pixels, GridUnitType.Pixel)
        {
        }

        public GridLength(double value, GridUnitType type) : this()
        {
            Value = value;
            GridUnitType = type;
        }

        public static GridLength Auto { get { return new GridLength(1, GridUnitType.Auto); } }
        public double Value { get; private set; }
        public GridUnitType GridUnitType { get; private set; }
    }

    public struct Duration
    {
        public Duration(TimeSpan timeSpan) : this()
        {
            TimeSpan = timeSpan;
            HasTimeSpan = true;
        }

        public static Duration Automatic { get { return new Duration(); } }
        public TimeSpan TimeSpan { get; private set; }
        public bool HasTimeSpan { get; private set; }
    }

    public struct FontWeight
    {
        internal FontWeight(int weight) : this()
        {
            Weight = weight;
        }

        internal int Weight { get; private set; }

        public override bool Equals(object obj) { return obj is FontWeight && ((FontWeight)obj).Weight == Weight; }
        public override int GetHashCode() { return Weight; }
    }

    public static class FontWeights
    {
        public static FontWeight Normal { get { return new FontWeight(400); } }
        public static FontWeight Bold { get { return new FontWeight(700); } }
    }

    public delegate void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e);

    public class DependencyPropertyChangedEventArgs : EventArgs
    {
        public DependencyPropertyChangedEventArgs(DependencyProperty property, object oldValue, object newValue)
        {
            Property = property;
            OldValue = oldValue;
            NewValue = newValue;
        }

        public DependencyProperty Property { get; private set; }
        public object OldValue { get; private set; }
        public object NewValue { get; private set; }
    }

    public class PropertyMetadata
    {
        public PropertyMetadata(object defaultValue) : this(defaultValue, null)
        {
        }

        public PropertyMetadata(PropertyChangedCallback propertyChangedCallback) : this(null, propertyChangedCallback)
        {
        }

        public PropertyMetadata(object defaultValue, PropertyChangedCallback propertyChangedCallback)
        {
            DefaultValue = defaultValue;
            PropertyChangedCallback = propertyChangedCallback;
        }

        public object DefaultValue { get; private set; }
        public PropertyChangedCallback PropertyChangedCallback { get; private set; }
    }

    public class DependencyProperty
    {
        private DependencyProperty(string name, Type propertyType, Type ownerType, PropertyMetadata metadata)
        {
            Name = name;
            PropertyType = propertyType;
            OwnerType = ownerType;
            Metadata = metadata ?? new PropertyMetadata(null);
        }

        public string Name { get; private set; }
        public Type PropertyType { get; private set; }
        public Type OwnerType { get; private set; }
        internal PropertyMetadata Metadata { get; private set; }

        internal object DefaultValue
        {
            get
            {
                if (Metadata.DefaultValue == null && PropertyType.IsValueType)
                {
                    return Activator.CreateInstance(PropertyType);
                }
                return Metadata.DefaultValue;
            }
        }

        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata)
        {
            return new DependencyProperty(name, propertyType, ownerType, typeMetadata);
        }

        public static DependencyProperty RegisterAttached(string name, Type propertyType, Type ownerType, PropertyMetadata defaultMetadata)
        {
            return new DependencyProperty(name, propertyType, ownerType, defaultMetadata);
        }
    }

    /// <summary>Keeps local values per property; attached properties are simply values keyed by a foreign property.</summary>
    public class DependencyObject
    {
        private readonly Dictionary<DependencyProperty, object> values = new Dictionary<DependencyProperty, object>();

        public Dispatcher Dispatcher
        {
            get { return Deployment.Current.Dispatcher; }
        }

        /// <summary>
        /// No thread check is made here, so any thread may read or set values. On the phone,
        /// reading or setting a dependency object's value off the UI thread throws an invalid
        /// cross-thread access error.
        /// </summary>
        public object GetValue(DependencyProperty dp)
        {
            object value;
            return values.TryGetValue(dp, out value) ? value : dp.DefaultValue;
        }

        public void SetValue(DependencyProperty dp, object value)
        {
            object oldValue = GetValue(dp);
            values[dp] = value;
            Changed(dp, oldValue, value);
        }

        private void Changed(DependencyProperty dp, object oldValue, object newValue)
        {
            if (!Equals(oldValue, newValue) && dp.Metadata.PropertyChangedCallback != null)
            {
                dp.Metadata.PropertyChangedCallback(this, new DependencyPropertyChangedEventArgs(dp, oldValue, newValue));
            }
        }
    }

    public class RoutedEventArgs : EventArgs
    {
        public object OriginalSource { get; set; }
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public sealed class RoutedEvent
    {
        internal RoutedEvent()
        {
        }
    }

    public class ExceptionRoutedEventArgs : RoutedEventArgs
    {
        public ExceptionRoutedEventArgs(Exception errorException)
        {
            ErrorException = errorException;
        }

        public Exception ErrorException { get; private set; }
    }

    public class SizeChangedEventArgs : RoutedEventArgs
    {
    }

    public delegate void SizeChangedEventHandler(object sender, SizeChangedEventArgs e);

    /// <summary>An element of the visual tree. A tree is live when its top is the application's RootVisual
    /// or an open popup; elements entering a live tree get their templates applied and Loaded raised (on the dispatcher).</summary>
    public class UIElement : DependencyObject
    {
        public static readonly RoutedEvent ManipulationCompletedEvent = new RoutedEvent();

        internal readonly List<UIElement> visualChildren = new List<UIElement>();
        private readonly Dictionary<RoutedEvent, Delegate> handlers = new Dictionary<RoutedEvent, Delegate>();

        public Visibility Visibility { get; set; }
        public double Opacity { get; set; } = 1.0;
        public bool IsHitTestVisible { get; set; } = true;
        public Transform RenderTransform { get; set; }
        public Geometry Clip { get; set; }
        public Projection Projection { get; set; }
        public Size DesiredSize { get; private set; }
        public Size RenderSize { get { return new Size(LayoutWidth, LayoutHeight); } }

        internal UIElement VisualParent { get; private set; }
        internal virtual double LayoutWidth { get { return 0; } }
        internal virtual double LayoutHeight { get { return 0; } }

        /// <summary>
        /// Touch is not simulated, so nothing in this stub raises Tap, ManipulationStarted or
        /// ManipulationDelta. On the phone, touch input raises them.
        /// </summary>
        public event EventHandler<GestureEventArgs> Tap;
        public event EventHandler<ManipulationStartedEventArgs> ManipulationStarted;
        public event EventHandler<ManipulationDeltaEventArgs> ManipulationDelta;

        /// <summary>
        /// The handledEventsToo argument is ignored. Handlers added here are stored per event but
        /// never invoked by this stub, unlike the phone, which calls them as the routed event
        /// occurs.
        /// </summary>
        public void AddHandler(RoutedEvent routedEvent, Delegate handler, bool handledEventsToo)
        {
            Delegate existing;
            handlers.TryGetValue(routedEvent, out existing);
            handlers[routedEvent] = Delegate.Combine(existing, handler);
        }

        public void RemoveHandler(RoutedEvent routedEvent, Delegate handler)
        {
            Delegate existing;
            if (handlers.TryGetValue(routedEvent, out existing))
            {
                handlers[routedEvent] = Delegate.Remove(existing, handler);
            }
        }

        public void Measure(Size availableSize)
        {
            // DesiredSize is only this element's own Width and Height clipped to the space
            // offered, with children ignored. On the phone, Measure measures the content.
            DesiredSize = new Size(Math.Min(LayoutWidth, availableSize.Width), Math.Min(LayoutHeight, availableSize.Height));
        }

        /// <summary>
        /// Arrange, UpdateLayout, InvalidateMeasure and InvalidateArrange do nothing here, because
        /// no layout pass exists. On the phone they position elements and schedule layout.
        /// </summary>
        public void Arrange(Rect finalRect)
        {
        }

        public void UpdateLayout()
        {
        }

        public void InvalidateMeasure()
        {
        }

        public void InvalidateArrange()
        {
        }

        public GeneralTransform TransformToVisual(UIElement visual)
        {
            // This returns a new TranslateTransform whatever the two elements' positions are. On
            // the phone the transform maps between the elements' actual coordinates.
            return new TranslateTransform();
        }

        internal bool IsLive
        {
            get
            {
                var top = this;
                while (top.VisualParent != null)
                {
                    top = top.VisualParent;
                }
                var app = Application.Current;
                return (app != null && top == app.RootVisual) || (top is System.Windows.Controls.Primitives.Popup && ((System.Windows.Controls.Primitives.Popup)top).IsOpen);
            }
        }

        internal void AttachVisualChild(UIElement child)
        {
            if (child == null)
            {
                return;
            }
            if (child.VisualParent != null)
            {
                child.VisualParent.DetachVisualChild(child);
            }
            child.VisualParent = this;
            visualChildren.Add(child);
            if (IsLive)
            {
                child.EnterLiveTree();
            }
        }

        internal void DetachVisualChild(UIElement child)
        {
            if (child != null && visualChildren.Remove(child))
            {
                child.VisualParent = null;
                child.LeaveLiveTree();
            }
        }

        internal virtual void EnterLiveTree()
        {
            foreach (var child in visualChildren.ToList())
            {
                child.EnterLiveTree();
            }
        }

        internal virtual void LeaveLiveTree()
        {
            foreach (var child in visualChildren.ToList())
            {
                child.LeaveLiveTree();
            }
        }
    }

    public class FrameworkElement : UIElement
    {
        private object dataContext;
        private bool hasDataContext;
        private bool isLoaded;
        private bool loadQueued;
        private ResourceDictionary resources;

        public string Name { get; set; }
        public double Width { get; set; } = double.NaN;
        public double Height { get; set; } = double.NaN;
        public double MaxHeight { get; set; } = double.PositiveInfinity;
        /// <summary>
        /// Actual sizes are just Width and Height, with 0 when unset. On the phone they are the
        /// sizes computed by layout.
        /// </summary>
        public double ActualWidth { get { return double.IsNaN(Width) ? 0 : Width; } }
        public double ActualHeight { get { return double.IsNaN(Height) ? 0 : Height; } }
        public Thickness Margin { get; set; }
        public HorizontalAlignment HorizontalAlignment { get; set; }
        public VerticalAlignment VerticalAlignment { get; set; }
        public FlowDirection FlowDirection { get; set; }
        public XmlLanguage Language { get; set; }
        public Style Style { get; set; }

        /// <summary>The names registered by the XAML this element was loaded from (its name scope).</summary>
        internal Dictionary<string, object> NameScope { get; set; }

        internal override double LayoutWidth { get { return ActualWidth; } }
        internal override double LayoutHeight { get { return ActualHeight; } }

        /// <summary>The local DataContext, or the nearest ancestor's.</summary>
        public object DataContext
        {
            get
            {
                for (UIElement element = this; element != null; element = element.VisualParent)
                {
                    var framework = element as FrameworkElement;
                    if (framework != null && framework.hasDataContext)
                    {
                        return framework.dataContext;
                    }
                }
                return null;
            }
            set
            {
                dataContext = value;
                hasDataContext = true;
            }
        }

        public ResourceDictionary Resources
        {
            get { return resources ?? (resources = new ResourceDictionary()); }
            set { resources = value; }
        }

        public event RoutedEventHandler Loaded;
        public event RoutedEventHandler Unloaded;
        /// <summary>
        /// Nothing in this stub raises SizeChanged. On the phone it follows each change of the
        /// element's laid-out size.
        /// </summary>
        public event SizeChangedEventHandler SizeChanged;
        public event EventHandler LayoutUpdated;

        /// <summary>
        /// Besides the name scope, this matches the element's own Name and searches its visual
        /// children. On the phone, FindName looks only in the XAML name scope.
        /// </summary>
        public object FindName(string name)
        {
            object found;
            if (NameScope != null && NameScope.TryGetValue(name, out found))
            {
                return found;
            }
            if (Name == name)
            {
                return this;
            }
            foreach (var child in visualChildren.OfType<FrameworkElement>())
            {
                found = child.FindName(name);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        internal override void EnterLiveTree()
        {
            base.EnterLiveTree();
            if (isLoaded || loadQueued)
            {
                return;
            }
            loadQueued = true;
            Dispatcher.BeginInvoke(() =>
            {
                loadQueued = false;
                if (isLoaded || !IsLive)
                {
                    return;
                }
                isLoaded = true;
                if (Loaded != null)
                {
                    Loaded(this, new RoutedEventArgs { OriginalSource = this });
                }
                // LayoutUpdated is raised once here, right after Loaded. On the phone it is raised
                // after every layout pass.
                if (LayoutUpdated != null)
                {
                    LayoutUpdated(this, EventArgs.Empty);
                }
            });
        }

        internal override void LeaveLiveTree()
        {
            base.LeaveLiveTree();
            if (!isLoaded)
            {
                return;
            }
            isLoaded = false;
            Dispatcher.BeginInvoke(() =>
            {
                if (Unloaded != null)
                {
                    Unloaded(this, new RoutedEventArgs { OriginalSource = this });
                }
            });
        }
    }

    public sealed class ResourceDictionary : Dictionary<object, object>
    {
        /// <summary>A missing key gives null, as on the phone.</summary>
        public new object this[object key]
        {
            get
            {
                object value;
                return TryGetValue(key, out value) ? value : null;
            }
            set { base[key] = value; }
        }
    }

    public sealed class Style : DependencyObject
    {
        public Type TargetType { get; set; }
    }

    /// <summary>A template keeps a factory made by the XAML reader; Build makes a fresh element tree.</summary>
    public abstract class FrameworkTemplate : DependencyObject
    {
        internal Func<FrameworkElement> Factory { get; set; }

        internal FrameworkElement Build()
        {
            return Factory == null ? null : Factory();
        }
    }

    public class DataTemplate : FrameworkTemplate
    {
    }

    public sealed class PropertyPath : DependencyObject
    {
        /// <summary>
        /// The path parameters are ignored and not kept.
        /// </summary>
        public PropertyPath(string path, params object[] pathParameters)
        {
            Path = path;
        }

        public string Path { get; private set; }
    }

    public sealed class VisualStateChangedEventArgs : EventArgs
    {
        public VisualState OldState { get; set; }
        public VisualState NewState { get; set; }
        public Control Control { get; set; }
    }

    [ContentProperty("Storyboard")]
    public sealed class VisualState : DependencyObject
    {
        public string Name { get; set; }
        public Storyboard Storyboard { get; set; }
    }

    [ContentProperty("States")]
    public sealed class VisualStateGroup : DependencyObject
    {
        public string Name { get; set; }
        public IList States { get; private set; }
        public VisualState CurrentState { get; internal set; }

        public event EventHandler<VisualStateChangedEventArgs> CurrentStateChanging;
        public event EventHandler<VisualStateChangedEventArgs> CurrentStateChanged;

        internal void GoTo(Control control, VisualState state)
        {
            var args = new VisualStateChangedEventArgs { OldState = CurrentState, NewState = state, Control = control };
            if (CurrentStateChanging != null)
            {
                CurrentStateChanging(this, args);
            }
            CurrentState = state;
            if (state.Storyboard != null)
            {
                state.Storyboard.Begin();
            }
            if (CurrentStateChanged != null)
            {
                CurrentStateChanged(this, args);
            }
        }
    }

    /// <summary>Visual states live on the root of a control's template (or its first child); going to a state
    /// begins its storyboard, which completes at once.</summary>
    public class VisualStateManager : DependencyObject
    {
        public static readonly DependencyProperty VisualStateGroupsProperty =
            DependencyProperty.RegisterAttached("VisualStateGroups", typeof(IList), typeof(VisualStateManager), null);

        public static IList GetVisualStateGroups(FrameworkElement obj)
        {
            // A null element gives a new empty list here. On the phone a null argument throws
            // ArgumentNullException.
            if (obj == null)
            {
                return new List<VisualStateGroup>();
            }
            var groups = obj.GetValue(VisualStateGroupsProperty) as IList;
            if (groups == null)
            {
                groups = new List<VisualStateGroup>();
                obj.SetValue(VisualStateGroupsProperty, groups);
            }
            return groups;
        }

        /// <summary>
        /// The useTransitions argument is ignored, and no transitions are played.
        /// </summary>
        public static bool GoToState(Control control, string stateName, bool useTransitions)
        {
            var root = control.visualChildren.FirstOrDefault() as FrameworkElement;
            if (root == null)
            {
                return false;
            }
            foreach (VisualStateGroup group in GetVisualStateGroups(root))
            {
                foreach (VisualState state in group.States)
                {
                    if (state.Name == stateName)
                    {
                        group.GoTo(control, state);
                        return true;
                    }
                }
            }
            return false;
        }
    }

    /// <summary>A message box: the text goes to the console and the answer is OK (no one is there to tap).</summary>
    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText)
        {
            return Show(messageBoxText, string.Empty, MessageBoxButton.OK);
        }

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            Console.WriteLine("[MessageBox] " + (string.IsNullOrEmpty(caption) ? string.Empty : caption + ": ") + messageBoxText);
            return MessageBoxResult.OK;
        }
    }

    /// <summary>Nothing here reads the clipboard, so the text set is not kept.</summary>
    public static class Clipboard
    {
        public static void SetText(string value)
        {
        }
    }

    public interface IApplicationService
    {
        void StartService(ApplicationServiceContext context);
        void StopService();
    }

    public sealed class ApplicationServiceContext
    {
        public ApplicationServiceContext()
        {
            ApplicationInitParams = new Dictionary<string, string>();
        }

        public Dictionary<string, string> ApplicationInitParams { get; private set; }
    }

    public class Application
    {
        private UIElement rootVisual;

        public Application()
        {
            Current = this;
            Host = new SilverlightHost();
            Resources = new ResourceDictionary();
            ApplicationLifetimeObjects = new List<object>();
        }

        public static Application Current { get; private set; }

        public SilverlightHost Host { get; private set; }

        public ResourceDictionary Resources { get; set; }

        public IList ApplicationLifetimeObjects { get; private set; }

        /// <summary>Setting the root visual makes its tree live: templates are applied and Loaded follows.</summary>
        public UIElement RootVisual
        {
            get
            {
                return rootVisual;
            }
            set
            {
                if (rootVisual != null)
                {
                    rootVisual.LeaveLiveTree();
                }
                rootVisual = value;
                if (value != null)
                {
                    value.EnterLiveTree();
                }
            }
        }

        /// <summary>Loads "/Asm;component/Path.xaml" (found by its path under the program's folder) into the component.</summary>
        public static void LoadComponent(object component, Uri resourceLocator)
        {
            XamlReader.LoadInto(component, XamlReader.ReadComponentFile(resourceLocator));
        }
    }

    /// <summary>The running application's deployment; its dispatcher is the one UI thread.</summary>
    public class Deployment
    {
        private static readonly Deployment current = new Deployment();

        private readonly Dispatcher dispatcher = new Dispatcher();

        public static Deployment Current
        {
            get { return current; }
        }

        public Dispatcher Dispatcher
        {
            get { return dispatcher; }
        }
    }
}

namespace System.Windows.Interop
{
    public class SilverlightHost
    {
        public SilverlightHost()
        {
            Content = new Content();
        }

        public Content Content { get; private set; }
    }

    public class Content
    {
        /// <summary>
        /// These are fixed defaults that can be set by hand. On the phone, ScaleFactor and
        /// ActualHeight come from the device's screen.
        /// </summary>
        public int ScaleFactor { get; set; } = 100;
        public double ActualHeight { get; set; } = 800;
    }
}

namespace System.Windows.Threading
{
    /// <summary>A real single-thread dispatcher: work queued with BeginInvoke runs in order on one UI thread.</summary>
    public class Dispatcher
    {
        private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        private readonly Thread thread;

        public Dispatcher()
        {
            thread = new Thread(Run) { IsBackground = true, Name = "UI" };
            thread.Start();
        }

        public bool CheckAccess()
        {
            return Thread.CurrentThread == thread;
        }

        public void BeginInvoke(Action action)
        {
            queue.Add(action);
        }

        /// <summary>Runs the action on the UI thread and waits for it (the host's way to act as a tap would).</summary>
        public void Invoke(Action action)
        {
            if (CheckAccess())
            {
                action();
                return;
            }
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                queue.Add(() =>
                {
                    try { action(); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            if (error != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
            }
        }

        /// <summary>Raised with the exception when queued work throws; the work goes on.</summary>
        public static event EventHandler<UnhandledWorkEventArgs> UnhandledException;

        private void Run()
        {
            foreach (var action in queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    // A throwing action never stops this dispatcher. On the phone, an exception
                    // left unhandled on the UI thread reaches Application.UnhandledException, and
                    // the app closes unless that handler marks it handled.
                    var handler = UnhandledException;
                    if (handler != null)
                    {
                        handler(this, new UnhandledWorkEventArgs(e));
                    }
                    else
                    {
                        Console.Error.WriteLine("UI thread: " + e);
                    }
                }
            }
        }
    }

    /// <summary>A timer whose Tick runs on the application's dispatcher.</summary>
    public class DispatcherTimer
    {
        private Timer timer;
        private int generation;

        public TimeSpan Interval { get; set; }

        public bool IsEnabled
        {
            get { return timer != null; }
        }

        public event EventHandler Tick;

        public void Start()
        {
            Stop();
            int current = generation;
            var period = Interval <= TimeSpan.Zero ? TimeSpan.FromMilliseconds(1) : Interval;
            timer = new Timer(_ => Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                if (current == generation && Tick != null)
                {
                    Tick(this, EventArgs.Empty);
                }
            }), null, period, period);
        }

        public void Stop()
        {
            generation++;
            if (timer != null)
            {
                timer.Dispose();
                timer = null;
            }
        }
    }

    public class UnhandledWorkEventArgs : EventArgs
    {
        public UnhandledWorkEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; private set; }
    }
}

namespace System.Windows.Ink
{
    // The app imports this namespace without using a type of it; the marker keeps the namespace in the assembly.
    internal static class NamespaceMarker
    {
    }
}
