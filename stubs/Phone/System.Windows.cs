// Stand-in for the phone's Silverlight System.Windows types the app uses: values, a minimal dependency-property
// system, elements with names and children, the application and its dispatcher. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Threading;
using System.Windows.Interop;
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
        public static readonly object UnsetValue = new object();

        private DependencyProperty(string name, Type propertyType, PropertyMetadata metadata)
        {
            Name = name;
            PropertyType = propertyType;
            Metadata = metadata ?? new PropertyMetadata(null);
        }

        public string Name { get; private set; }
        public Type PropertyType { get; private set; }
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
            return new DependencyProperty(name, propertyType, typeMetadata);
        }

        public static DependencyProperty RegisterAttached(string name, Type propertyType, Type ownerType, PropertyMetadata defaultMetadata)
        {
            return new DependencyProperty(name, propertyType, defaultMetadata);
        }
    }

    public class DependencyObject
    {
        private readonly Dictionary<DependencyProperty, object> values = new Dictionary<DependencyProperty, object>();

        public Dispatcher Dispatcher
        {
            get { return Deployment.Current.Dispatcher; }
        }

        public object GetValue(DependencyProperty dp)
        {
            object value;
            return values.TryGetValue(dp, out value) ? value : dp.DefaultValue;
        }

        public void SetValue(DependencyProperty dp, object value)
        {
            object oldValue = GetValue(dp);
            values[dp] = value;
            if (!Equals(oldValue, value) && dp.Metadata.PropertyChangedCallback != null)
            {
                dp.Metadata.PropertyChangedCallback(this, new DependencyPropertyChangedEventArgs(dp, oldValue, value));
            }
        }

        public void ClearValue(DependencyProperty dp)
        {
            values.Remove(dp);
        }

        public bool CheckAccess()
        {
            return Dispatcher.CheckAccess();
        }
    }

    public class UIElement : DependencyObject
    {
        public Visibility Visibility { get; set; }
        public double Opacity { get; set; } = 1.0;
        public bool IsHitTestVisible { get; set; } = true;
    }

    public class FrameworkElement : UIElement
    {
        private readonly List<FrameworkElement> children = new List<FrameworkElement>();

        public string Name { get; set; }
        public object DataContext { get; set; }
        public object Tag { get; set; }
        public double Width { get; set; } = double.NaN;
        public double Height { get; set; } = double.NaN;
        public double ActualWidth { get { return double.IsNaN(Width) ? 0 : Width; } }
        public double ActualHeight { get { return double.IsNaN(Height) ? 0 : Height; } }
        public Thickness Margin { get; set; }
        public FrameworkElement Parent { get; private set; }

        /// <summary>The element's visual children, in order (the stand-in's visual tree).</summary>
        public IList<FrameworkElement> VisualChildren
        {
            get { return children; }
        }

        public void AddVisualChild(FrameworkElement child)
        {
            child.Parent = this;
            children.Add(child);
        }

        public object FindName(string name)
        {
            if (Name == name)
            {
                return this;
            }
            foreach (var child in children)
            {
                var found = child.FindName(name);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }

    public class Application
    {
        public Application()
        {
            Current = this;
            Host = new SilverlightHost();
        }

        public static Application Current { get; private set; }

        public SilverlightHost Host { get; private set; }

        public UIElement RootVisual { get; set; }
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
        public int ScaleFactor { get; set; } = 100;
        public double ActualWidth { get; set; } = 480;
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

        public void BeginInvoke(Delegate method, params object[] args)
        {
            queue.Add(() => method.DynamicInvoke(args));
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

        /// <summary>Waits until every action queued so far has run.</summary>
        public void Flush()
        {
            Invoke(() => { });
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

    public class UnhandledWorkEventArgs : EventArgs
    {
        public UnhandledWorkEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; private set; }
    }
}

namespace System.Windows.Controls
{
    // The app imports this namespace in parts that use no type of it yet; the marker keeps the namespace in the assembly.
    internal static class NamespaceMarker
    {
    }
}
