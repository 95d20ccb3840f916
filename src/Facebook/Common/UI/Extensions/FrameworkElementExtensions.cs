/*
 * Visual-tree helpers for FrameworkElement: finding a text block, the root frame and page, or a
 * typed descendant, and checking that a moved point stays inside an element.
 */
using Microsoft.Phone.Controls;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Facebook.Common.UI.Extensions
{
    public static class FrameworkElementExtensions
    {
        public static FrameworkElement GetFirstTextBlock(this FrameworkElement element)
        {
            if (element is TextBlock)
            {
                return element as TextBlock;
            }

            // Search order is that of the toolkit's GetVisualDescendants; returns null when no
            // TextBlock exists.
            return element.GetVisualDescendants().OfType<TextBlock>().FirstOrDefault();
        }

        public static bool IsWithinBounds(FrameworkElement control, Point origin, Point translation)
        {
            // Edges are inclusive against ActualWidth and ActualHeight: origin (10,10) with translation
            // (-15,0) gives x = -5, so false; translation (5,0) gives 15, which is true if ActualWidth
            // is at least 15.
            bool ensureFitWidth = !(origin.X + translation.X > control.ActualWidth);
            bool ensureFitX = !(origin.X + translation.X < 0.0);
            bool ensureFitHeight = !(origin.Y + translation.Y > control.ActualHeight);
            bool ensureFitY = !(origin.Y + translation.Y < 0.0);

            if (ensureFitWidth && ensureFitX && ensureFitHeight && ensureFitY)
            {
                return true;
            }

            return false;
        }

        public static PhoneApplicationPage GetBasePage(this FrameworkElement element)
        {
            var applicationFrame = Application.Current.RootVisual as PhoneApplicationFrame;
            // The element argument is unused; this returns the first page found under the root
            // frame.
            return applicationFrame.GetVisualDescendants().OfType<PhoneApplicationPage>().FirstOrDefault();
        }

        internal static T GetFirstLogicalChildByType<T>(this FrameworkElement parent, bool applyTemplates) where T : FrameworkElement
        {
            // Breadth-first over visual children, so a shallower match wins; applying templates
            // first lets templated controls expose their parts to the search. The parent itself is
            // never returned, and default(T) comes back when nothing matches.
            var queue = new System.Collections.Generic.Queue<FrameworkElement>();
            queue.Enqueue(parent);

            while (queue.Count > 0)
            {
                var item = queue.Dequeue();

                var control = item as Control;
                if (applyTemplates && control != null)
                {
                    control.ApplyTemplate();
                }

                if (item is T && item != parent)
                {
                    return (T)item;
                }

                foreach (FrameworkElement child in item.GetVisualChildren().OfType<FrameworkElement>())
                {
                    queue.Enqueue(child);
                }
            }

            return default(T);
        }

        public static PhoneApplicationFrame GetRootFrame(this FrameworkElement element)
        {
            return Application.Current.RootVisual as PhoneApplicationFrame;
        }
    }
}
