namespace Facebook.Extensions
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;

    /// <summary>
    /// Extension methods for sequences and collections.
    /// </summary>
    public static class CollectionExtensions
    {
        /// <summary>
        /// Copies the elements of a sequence into a new observable collection.
        /// </summary>
        /// <typeparam name="T">The type of the elements.</typeparam>
        /// <param name="source">The sequence to copy.</param>
        /// <returns>A new observable collection holding the elements in the same order.</returns>
        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> source)
        {
            return new ObservableCollection<T>(source);
        }

        /// <summary>
        /// Copies the elements of a sequence into a new observable collection.
        /// </summary>
        /// <typeparam name="T">The type of the elements.</typeparam>
        /// <param name="source">The sequence to copy.</param>
        /// <returns>A new observable collection holding the elements in the same order.</returns>
        public static ObservableCollection<T> CopyToObservableCollection<T>(this IEnumerable<T> source)
        {
            return source.ToObservableCollection();
        }

        /// <summary>
        /// Copies the elements of a sequence into a new LLSObservableCollection.
        /// </summary>
        /// <typeparam name="T">The type of the elements.</typeparam>
        /// <param name="source">The sequence to copy.</param>
        /// <returns>A new collection holding the elements in the same order.</returns>
        public static LLSObservableCollection<T> ToLLSObservableCollection<T>(this IEnumerable<T> source)
        {
            var collection = new LLSObservableCollection<T>();
            collection.AddRange(source);
            return collection;
        }

        /// <summary>
        /// Adds the elements of a sequence to the end of an observable collection, then calls onComplete.
        /// </summary>
        /// <typeparam name="T">The type of the elements.</typeparam>
        /// <param name="collection">The collection to add to.</param>
        /// <param name="items">The elements to add, in order.</param>
        /// <param name="onComplete">Called once all elements are added; may be null.</param>
        public static void AddRange<T>(this ObservableCollection<T> collection, IEnumerable<T> items, Action onComplete = null)
        {
            foreach (T item in items)
            {
                collection.Add(item);
            }

            if (onComplete != null)
            {
                onComplete();
            }
        }

        /// <summary>
        /// Removes every element that matches the predicate.
        /// </summary>
        /// <typeparam name="T">The type of the elements.</typeparam>
        /// <param name="collection">The collection to remove from.</param>
        /// <param name="predicate">The condition an element to remove meets.</param>
        /// <returns>The number of elements removed.</returns>
        public static int Remove<T>(this ICollection<T> collection, Func<T, bool> predicate)
        {
            var toRemove = collection.Where(predicate).ToList();
            foreach (T item in toRemove)
            {
                collection.Remove(item);
            }

            return toRemove.Count;
        }

        /// <summary>
        /// Performs the action on each element of a sequence, in order.
        /// </summary>
        /// <typeparam name="T">The type of the elements.</typeparam>
        /// <param name="source">The sequence.</param>
        /// <param name="action">The action to perform.</param>
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (T item in source)
            {
                action(item);
            }
        }

        /// <summary>
        /// Performs the action on the value unless it is null.
        /// </summary>
        /// <typeparam name="T">The type of the value.</typeparam>
        /// <param name="value">The value.</param>
        /// <param name="action">The action to perform.</param>
        public static void IfNotNull<T>(this T value, Action<T> action) where T : class
        {
            if (value != null)
            {
                action(value);
            }
        }
    }
}
