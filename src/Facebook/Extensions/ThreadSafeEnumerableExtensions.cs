namespace Facebook.Extensions
{
    using System;
    using System.Collections.Generic;
    using System.Linq.Expressions;
    using System.Linq;

    public static class ThreadSafeEnumerableExtensions
    {
        /// <summary>
        /// Returns the first element of a sequence, or a default value 
        /// if the sequence contains no elements.
        /// </summary>
        /// <typeparam name="T">The type of the elements of source.</typeparam>
        /// <param name="data">The IEnumerable to return the first element of.</param>
        /// <returns>default(TSource) if source is empty; otherwise, the first 
        /// element in source.</returns>
        public static T FirstOrDefaultSafe<T>(this IEnumerable<T> data)
        {
            try
            {
                return data.FirstOrDefault();
            }
            catch (ArgumentOutOfRangeException)
            {
                return default(T);
            }
        }

        /// <summary>
        /// Returns the first element of a sequence, or a default value 
        /// if the sequence contains no elements.
        /// </summary>
        /// <typeparam name="T">The type of the elements of source.</typeparam>
        /// <param name="data">The IEnumerable to return the first element of.</param>
        /// <returns>default(TSource) if source is empty; otherwise, the first 
        /// element in source.</returns>
        public static T FirstOrDefaultSafe<T>(
            this IEnumerable<T> data, Func<T, bool> predicate)
        {
            try
            {
                return data.FirstOrDefault(predicate);
            }
            catch (ArgumentOutOfRangeException)
            {
                return default(T);
            }
        }

        /// <summary>
        /// Returns the last element of a sequence, or a specified default value if
        /// the sequence contains no elements.
        /// </summary>
        /// <typeparam name="T">The type of the elements of source.</typeparam>
        /// <param name="data">The IEnumerable to return the last element of.</param>
        /// <returns>default(T) if the source sequence is empty; otherwise, the last 
        /// element in the sequence.</returns>
        public static T LastOrDefaultSafe<T>(this IEnumerable<T> data)
        {
            try
            {
                return data.LastOrDefault();
            }
            catch (ArgumentOutOfRangeException)
            {
                return default(T);
            }
        }
    }
}
