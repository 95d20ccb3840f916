// Stand-in for the phone's System.Windows.Input event arguments the app uses (taps, mouse and manipulations).
// ICommand is the runtime's own (System.Windows.Input in System.ObjectModel).
using System;
using System.Windows;

namespace System.Windows.Input
{
    public class GestureEventArgs : RoutedEventArgs
    {
    }

    public class MouseEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// In this stub this is always (0, 0), unlike the phone, where it gives the pointer's
        /// position relative to the given element.
        /// </summary>
        public Point GetPosition(UIElement relativeTo)
        {
            return new Point();
        }
    }

    public class MouseButtonEventArgs : MouseEventArgs
    {
    }

    public sealed class ManipulationDelta
    {
        public Point Translation { get; set; }
    }

    public sealed class ManipulationVelocities
    {
        public Point LinearVelocity { get; set; }
    }

    public sealed class ManipulationStartedEventArgs : RoutedEventArgs
    {
    }

    public sealed class ManipulationDeltaEventArgs : RoutedEventArgs
    {
        public UIElement ManipulationContainer { get; set; }
        public ManipulationDelta DeltaManipulation { get; private set; }
    }

    public sealed class ManipulationCompletedEventArgs : RoutedEventArgs
    {
        public UIElement ManipulationContainer { get; set; }
        public ManipulationVelocities FinalVelocities { get; private set; }
        public bool IsInertial { get; set; }
        public bool Handled { get; set; }
    }
}
