/*
 * Provides three independent helpers: an insert-or-overwrite for string-keyed dictionaries, a
 * lookup of an appointment by RoamingId, and a round-robin split of a list into a fixed number of
 * buckets.
 */
using System.Collections.Generic;
using System.Linq;
using Windows.ApplicationModel.Appointments;

namespace Facebook.SocialIntergration.Helpers
{
	using System;

	internal static class Extensions
	{
		internal static void AddOrUpdateKey(this IDictionary<string, object> dictionary, string key, object value)
		{
			// Checking the key first lets an existing key be overwritten, where a plain Add would
			// throw.
			if (dictionary.ContainsKey(key))
			{
				dictionary[key] = value;
			}
			else
			{
				dictionary.Add(key, value);
			}
		}
		internal static Appointment GetAppointment(this IList<Appointment> list, string itemId)
		{
			// Returns the first appointment whose RoamingId equals itemId, or null when none
			// match.
			return (from appt in list
					where appt.RoamingId == itemId
					select appt).FirstOrDefault<Appointment>();
		}
		internal static List<List<T>> Split<T>(this List<T> items, int numberOfBuckets)
		{
			var splitedList = new List<List<T>>();
			for (int outputListIndex = 0; outputListIndex < numberOfBuckets; outputListIndex++)
			{
				splitedList.Add(new List<T>());
			}

			var outputListIndexCounter = 0;
			for (int outputItemIndex = 0; outputItemIndex < items.Count; outputItemIndex++)
			{
				// Wraps back to the first bucket, so 5 items in 2 buckets give [0,2,4] and [1,3].
				if (outputListIndexCounter >= splitedList.Count)
				{
					outputListIndexCounter = 0;
				}
				splitedList[outputListIndexCounter].Add(items[outputItemIndex]);
				outputListIndexCounter++;
			}
			return splitedList;

		}
	}
}
