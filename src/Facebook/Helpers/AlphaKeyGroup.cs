using System;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.Phone.Globalization;

namespace Facebook.Helpers
{
    public class AlphaKeyGroup<T>
        : List<T>
    {
        /// <summary>
        /// The delegate that is used to get the key information.
        /// 
        /// Contains one parameter: The object to retrieve the key information
        /// from.
        /// 
        /// On output, returns the key used to group items. This string is
        /// also displayed as the header for each group when data binding. 
        /// </summary> 
        public delegate string GetKeyDelegate(T item);
        public delegate string GetCompareDelegate(T item);

        public AlphaKeyGroup(string key)
        {
            Key = key;
        }

        public bool HasItems
        {
            get { return Count > 0; }
        }

        public string Key { get; private set; }

        /// <summary>
        /// Create a list of AlphaGroup objects with key values 'A' through 'Z' 
        /// plus the default key specified by the SortedLocaleGrouping 
        /// object based on the specified culture info.
        /// </summary>
        public static List<AlphaKeyGroup<T>> CreateGroups(
            IEnumerable<T> items,
            CultureInfo ci,
            GetKeyDelegate getKey, 
            GetCompareDelegate getCompare,
            bool sort)
        {
            SortedLocaleGrouping slg = new SortedLocaleGrouping(ci);
            List<AlphaKeyGroup<T>> list = CreateGroups(slg);
            PopulateGroups(list, items, getKey, slg);

            if (sort)
            {
                // sort each group
                foreach (AlphaKeyGroup<T> group in list)
                {
                    group.Sort(
                        delegate(T c0, T c1)
                        {
                            return ci.CompareInfo.Compare(getCompare(c0), getCompare(c1));    
                        });
                }
            }

            return list;
        }

        /// <summary>
        /// Create a list of AlphaGroup objects with key values 'A' through 'Z' 
        /// plus the default key specified by the SortedLocaleGrouping 
        /// object based on the specified culture info.
        /// </summary> 
        private static List<AlphaKeyGroup<T>> CreateGroups(SortedLocaleGrouping slg)
        {
            List<AlphaKeyGroup<T>> list = new List<AlphaKeyGroup<T>>();
            foreach (string key in slg.GroupDisplayNames)
            {
                if (key == "..." || key == "*")
                    list.Add(new AlphaKeyGroup<T>(GlobeGroupKey));
                else
                    list.Add(new AlphaKeyGroup<T>(key));
            }

            return list;
        }

        public const string GlobeGroupKey = "🌐";

        /// <summary>
        /// Populates the Items property according to the grouping rules.
        /// </summary>
        /// <param name="groups"
        ///     Collection that contains AlphaGroup objects for `A` through `Z` 
        ///     and the default group.
        ///</param>
        /// <param name="items">Collection of items.</param>
        /// <param name="getKey">The lambda expression that returns the key
        ///     from each object.</param>
        private static void PopulateGroups(
            List<AlphaKeyGroup<T>> groups, 
            IEnumerable<T> items, 
            GetKeyDelegate getKey, 
            SortedLocaleGrouping slg)
        {
            // Add each item to the correct group according 
            // to the value provided by the method delegate
            foreach (T item in items)
            {
                int groupIndex = 0;
                if (slg.SupportsPhonetics)
                {
                    //Takes the 1st char and converts a hiragana to the matching katakana.
                    char curGroupChar = JapanesePhoneticSupport.GetGroupChar(getKey(item));
                    groupIndex = slg.GetGroupIndex(curGroupChar.ToString());
                }

                // we didn't match a phonetic character, check the display name.
                if (groupIndex == 0)
                {
                    groupIndex = slg.GetGroupIndex(getKey(item));
                }

                if (groupIndex >= 0 && groupIndex < groups.Count)
                {
                    groups[groupIndex].Add(item);
                }
            }
        }
    }
}
