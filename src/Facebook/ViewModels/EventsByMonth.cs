/*
 * Splits events into four labelled buckets: today, tomorrow, later this month, and from next month
 * on. The buckets are added in the order of the Group enum, so each is filled by casting its enum
 * value to a list index. Events that start before today fall into no bucket.
 */
using Facebook.Localization;
using Facebook.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Facebook.ViewModels
{
    public class EventsByMonth : List<EventsInGroup>
    {
        private enum Group
        {
            EventsToday,
            EventsTomorrow,
            EventsThisMonth,
            EventsInFuture
        }

        public EventsByMonth(IEnumerable<Event> events)
        {
            var nextMonthDate = DateTime.Now.AddMonths(1);
            // On a month's last day, tomorrow is already the 1st of next month and goes in the
            // tomorrow bucket, so the future bucket starts on the 2nd; on any other day it starts
            // on the 1st.
            var dayOffset = DateTime.Now.Date.AddDays(1).Month == nextMonthDate.Month ? 2 : 1;
            var futureStartDate = new DateTime(nextMonthDate.Year, nextMonthDate.Month, dayOffset);

            // Each query is deferred and reads the clock only when AddRange enumerates it below.
            var eventsToday = events.Where(e => e.StartTime.Date == DateTime.Now.Date);
            var eventsTomorrow = events.Where(e => e.StartTime.Date == DateTime.Now.Date.AddDays(1));
            var eventsThisMonth = events.Where(e => e.StartTime.Date > DateTime.Now.Date.AddDays(1) && e.StartTime.Month == DateTime.Now.Month && e.StartTime.Year == DateTime.Now.Year);
            var eventsInFuture = events.Where(e => e.StartTime.Date >= futureStartDate);

            // Order extremely important, items are accessed by index later
            Add(new EventsInGroup(StringLibrary.LabelEventsToday));
            Add(new EventsInGroup(StringLibrary.LabelEventsTomorrow));
            Add(new EventsInGroup(StringLibrary.LabelEventsThisMonth));
            Add(new EventsInGroup(StringLibrary.LabelEventsFutureEvents));

            // Casting a Group value to int gives the index of its bucket, which only works while
            // the Add calls above keep the enum's order.
            this[(int)Group.EventsToday].AddRange(eventsToday);
            this[(int)Group.EventsTomorrow].AddRange(eventsTomorrow);
            this[(int)Group.EventsThisMonth].AddRange(eventsThisMonth);
            this[(int)Group.EventsInFuture].AddRange(eventsInFuture);
        }
    }
}
