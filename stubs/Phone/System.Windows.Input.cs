// Stand-in for the phone's System.Windows.Input event arguments the app uses (taps, mouse and manipulations).
// ICommand is the runtime's own (System.Windows.Input in System.ObjectModel).
using System;
using System.Windows;

namespace System.Windows.Input
{
    public class GestureEventArgs : RoutedEventArgs
    {
        public bool Handled { get; set; }

        public Point GetPosition(UIElement relativeTo)
        {
            return new Point();
        }
    }

    public class MouseEventArgs : RoutedEventArgs
    {
        public Point GetPosition(UIElement relativeTo)
        {
            return new Point();
        }
    }

    public class MouseButtonEventArgs : MouseEventArgs
    {
        public bool Handled { get; set; }
    }

    public delegate void MouseEventHandler(object sender, MouseEventArgs e);

    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);

    public sealed class ManipulationDelta
    {
        public Point Translation { get; set; }
        public Point Scale { get; set; }
    }

    public sealed class ManipulationVelocities
    {
        public Point LinearVelocity { get; set; }
        public Point ExpansionVelocity { get; set; }
    }

    public sealed class ManipulationStartedEventArgs : RoutedEventArgs
    {
        public UIElement ManipulationContainer { get; set; }
        public bool Handled { get; set; }
    }

    public sealed class ManipulationDeltaEventArgs : RoutedEventArgs
    {
        public ManipulationDeltaEventArgs()
        {
            DeltaManipulation = new ManipulationDelta();
            CumulativeManipulation = new ManipulationDelta();
        }

        public UIElement ManipulationContainer { get; set; }
        public ManipulationDelta DeltaManipulation { get; private set; }
        public ManipulationDelta CumulativeManipulation { get; private set; }
        public bool Handled { get; set; }
    }

    public sealed class ManipulationCompletedEventArgs : RoutedEventArgs
    {
        public ManipulationCompletedEventArgs()
        {
            FinalVelocities = new ManipulationVelocities();
            TotalManipulation = new ManipulationDelta();
        }

        public UIElement ManipulationContainer { get; set; }
        public ManipulationVelocities FinalVelocities { get; private set; }
        public ManipulationDelta TotalManipulation { get; private set; }
        public bool IsInertial { get; set; }
        public bool Handled { get; set; }
    }
}
