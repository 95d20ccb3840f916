/*
 * Looks up a named element under a visual root, first in the root's own name scope and then in the
 * scope of each immediate visual child. GetVisualChildren provides that one-level enumeration for
 * any DependencyObject. The search goes only one level deep, so deeper descendants are found only
 * if one of those scopes registers them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace Facebook.Common
{
    public static class Extensions
    {
        public static FrameworkElement FindVisualChild(this FrameworkElement root, string name)
        {
            var element = root.FindName(name) as FrameworkElement;

            if (element != null)
            {
                return element;
            }

            // The foreach casts each direct child to FrameworkElement, so a child of another type
            // throws InvalidCastException.
            foreach (FrameworkElement child in root.GetVisualChildren())
            {
                element = child.FindName(name) as FrameworkElement;

                if (element != null)
                {
                    return element;
                }
            }

            // Reached only when neither the root nor any direct child's scope resolves the name.
            return null;
        }

        public static IEnumerable<DependencyObject> GetVisualChildren(this DependencyObject element)
        {
            // The check runs eagerly here because the iterator below is lazy, and a null would
            // otherwise surface only on first enumeration.
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            // Skip(1) drops the root, which the iterator yields first, leaving only the direct
            // children.
            return element.GetVisualChildrenAndSelfIterator().Skip(1);
        }

        // iterate root and its immediate children. Yields root first, then the immediate children.
        private static IEnumerable<DependencyObject> GetVisualChildrenAndSelfIterator(this DependencyObject element)
        {
            yield return element;

            int childrenCount = VisualTreeHelper.GetChildrenCount(element);

            for (int childIndex = 0; childIndex < childrenCount; childIndex++)
            {
                yield return VisualTreeHelper.GetChild(element, childIndex);
            }
        }
    }
}
