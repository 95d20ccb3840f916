using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace Facebook.Common.UI.Extensions
{
    public static class TransformExtensions
    {
        /// <summary>
        /// Returns the element's render transform of type T, or the first T inside its
        /// TransformGroup. When none exists and mode has Create, a new T is made: it is added to an
        /// existing group (AddToGroup), combined with another existing transform into a new group
        /// (AddToGroup or CombineIntoGroup), or else set as the render transform. Without Create it
        /// returns null.
        /// </summary>
        public static T GetTransform<T>(this UIElement element, TransformCreationMode mode) where T : Transform, new()
        {
            var current = element.RenderTransform;
            var found = current as T;
            if (found != null)
            {
                return found;
            }

            var group = current as TransformGroup;
            if (group != null)
            {
                found = group.Children.OfType<T>().FirstOrDefault();
                if (found != null)
                {
                    return found;
                }
            }

            if ((mode & TransformCreationMode.Create) == 0)
            {
                return null;
            }

            found = new T();
            if (group != null && (mode & TransformCreationMode.AddToGroup) != 0)
            {
                group.Children.Add(found);
            }
            else if (current != null && (mode & (TransformCreationMode.AddToGroup | TransformCreationMode.CombineIntoGroup)) != 0)
            {
                group = new TransformGroup();
                group.Children.Add(current);
                group.Children.Add(found);
                element.RenderTransform = group;
            }
            else
            {
                element.RenderTransform = found;
            }

            return found;
        }
    }
}
