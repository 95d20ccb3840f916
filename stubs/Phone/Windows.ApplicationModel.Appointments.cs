// Stand-in for the phone's appointment store: the app's calendars and their appointments kept in memory and saved
// as JSON in the data folder (appointments.json) on every change. Appointments handed out are copies, as on the phone.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using Phone.Stubs;
using Windows.Foundation;

namespace Windows.ApplicationModel.Appointments
{
    /// <summary>
    /// The store is one shared instance, loaded from the data file on first use. Every change made
    /// through the store or a calendar is written back under the store's lock, except the calendar
    /// property setters, which wait for SaveAsync. Unlike the phone's store, this stub hands out
    /// the same read-write store whatever access type is asked for. It also ignores every options
    /// argument and expands only yearly recurrences.
    /// </summary>
    public enum AppointmentStoreAccessType
    {
        AppCalendarsReadWrite = 0
    }

    [Flags]
    public enum FindAppointmentCalendarsOptions
    {
        None = 0,
        IncludeHidden = 1
    }

    public enum AppointmentCalendarOtherAppWriteAccess
    {
        None = 0
    }

    public enum AppointmentSummaryCardView
    {
        App = 1
    }

    public enum AppointmentBusyStatus
    {
        Busy = 0,
        Tentative = 1,
        Free = 2
    }

    public enum AppointmentParticipantResponse
    {
        None = 0,
        Tentative = 1,
        Accepted = 2,
        Declined = 3,
        Unknown = 4
    }

    public enum AppointmentRecurrenceUnit
    {
        Yearly = 4
    }

    public enum RecurrenceType
    {
        Master = 0
    }

    public sealed class AppointmentOrganizer
    {
        public string DisplayName { get; set; }
        public string Address { get; set; }
    }

    public sealed class AppointmentRecurrence
    {
        public AppointmentRecurrenceUnit Unit { get; set; }
        public uint Interval { get; set; }
        public uint Day { get; set; }
        public uint Month { get; set; }
        public RecurrenceType RecurrenceType { get; set; }
    }

    public sealed class FindAppointmentsOptions
    {
        public bool IncludeHidden { get; set; }
    }

    public sealed class Appointment
    {
        public Appointment()
        {
            Duration = TimeSpan.FromMinutes(30);
        }

        [JsonInclude]
        public string LocalId { get; internal set; }

        [JsonInclude]
        public string CalendarId { get; internal set; }

        public string RoamingId { get; set; }
        public DateTimeOffset StartTime { get; set; }
        public TimeSpan Duration { get; set; }
        public bool AllDay { get; set; }
        public string Location { get; set; }
        public string Subject { get; set; }
        public string Details { get; set; }
        public TimeSpan? Reminder { get; set; }
        public AppointmentBusyStatus BusyStatus { get; set; }
        public AppointmentParticipantResponse UserResponse { get; set; }
        public AppointmentOrganizer Organizer { get; set; }
        public AppointmentRecurrence Recurrence { get; set; }

        internal Appointment Copy()
        {
            return JsonSerializer.Deserialize<Appointment>(JsonSerializer.Serialize(this));
        }

        /// <summary>Whether this appointment, or a yearly occurrence of it, overlaps [start, end).</summary>
        internal bool OccursWithin(DateTimeOffset start, DateTimeOffset end)
        {
            TimeSpan length = AllDay && Duration == TimeSpan.Zero ? TimeSpan.FromDays(1) : Duration;
            if (Recurrence == null || Recurrence.Unit != AppointmentRecurrenceUnit.Yearly)
            {
                return Overlaps(StartTime, length, start, end);
            }
            for (int year = Math.Max(StartTime.Year, start.Year - 1); year <= end.Year; year++)
            {
                int day = Math.Min(StartTime.Day, DateTime.DaysInMonth(year, StartTime.Month));
                var occurrence = new DateTimeOffset(year, StartTime.Month, day, StartTime.Hour, StartTime.Minute, StartTime.Second, StartTime.Offset);
                if ((year - StartTime.Year) % Math.Max(1, (int)Recurrence.Interval) == 0 && Overlaps(occurrence, length, start, end))
                {
                    return true;
                }
            }
            return false;
        }

        private static bool Overlaps(DateTimeOffset from, TimeSpan length, DateTimeOffset start, DateTimeOffset end)
        {
            return length == TimeSpan.Zero ? from >= start && from < end : from < end && from + length > start;
        }
    }

    public static class AppointmentManager
    {
        /// <summary>
        /// The access type is ignored and every caller gets the same shared store, whereas the
        /// phone grants access according to the type asked for.
        /// </summary>
        public static IAsyncOperation<AppointmentStore> RequestStoreAsync(AppointmentStoreAccessType options)
        {
            return Async.Result(AppointmentStore.Instance);
        }
    }

    public sealed class AppointmentStore
    {
        private const string FileName = "appointments.json";
        private static AppointmentStore instance;

        internal readonly object Padlock = new object();
        internal readonly List<AppointmentCalendar> Calendars;

        private AppointmentStore()
        {
            Calendars = PhoneData.Load<List<AppointmentCalendar.Saved>>(FileName).Select(saved => new AppointmentCalendar(this, saved)).ToList();
        }

        internal static AppointmentStore Instance
        {
            get { lock (FileName) { return instance ?? (instance = new AppointmentStore()); } }
        }

        public IAsyncOperation<IReadOnlyList<AppointmentCalendar>> FindAppointmentCalendarsAsync()
        {
            return FindAppointmentCalendarsAsync(FindAppointmentCalendarsOptions.None);
        }

        /// <summary>
        /// The options are ignored, so IncludeHidden changes nothing here; on the phone, hidden
        /// calendars are left out unless it is set.
        /// </summary>
        public IAsyncOperation<IReadOnlyList<AppointmentCalendar>> FindAppointmentCalendarsAsync(FindAppointmentCalendarsOptions options)
        {
            lock (Padlock)
            {
                return Async.Result<IReadOnlyList<AppointmentCalendar>>(Calendars.ToList());
            }
        }

        public IAsyncOperation<AppointmentCalendar> CreateAppointmentCalendarAsync(string name)
        {
            lock (Padlock)
            {
                var calendar = new AppointmentCalendar(this, new AppointmentCalendar.Saved { LocalId = Guid.NewGuid().ToString("N"), DisplayName = name });
                Calendars.Add(calendar);
                Save();
                return Async.Result(calendar);
            }
        }

        public IAsyncAction MoveAppointmentAsync(Appointment appointment, AppointmentCalendar destinationCalendar)
        {
            return Async.Do(() =>
            {
                lock (Padlock)
                {
                    foreach (var calendar in Calendars)
                    {
                        calendar.Data.Appointments.RemoveAll(a => a.LocalId == appointment.LocalId);
                    }
                    appointment.CalendarId = destinationCalendar.LocalId;
                    destinationCalendar.Data.Appointments.Add(appointment.Copy());
                    Save();
                }
            });
        }

        internal void Save()
        {
            PhoneData.Save(FileName, Calendars.Select(c => c.Data).ToList());
        }
    }

    public sealed class AppointmentCalendar
    {
        private readonly AppointmentStore store;

        internal AppointmentCalendar(AppointmentStore store, Saved data)
        {
            this.store = store;
            Data = data;
        }

        internal Saved Data { get; private set; }

        public string LocalId
        {
            get { return Data.LocalId; }
        }

        public string DisplayName
        {
            get { return Data.DisplayName; }
        }

        public AppointmentCalendarOtherAppWriteAccess OtherAppWriteAccess
        {
            get { return Data.OtherAppWriteAccess; }
            set { Data.OtherAppWriteAccess = value; }
        }

        public AppointmentSummaryCardView SummaryCardView
        {
            get { return Data.SummaryCardView; }
            set { Data.SummaryCardView = value; }
        }

        public IAsyncAction SaveAsync()
        {
            return Async.Do(() => { lock (store.Padlock) { store.Save(); } });
        }

        public IAsyncAction DeleteAsync()
        {
            return Async.Do(() =>
            {
                lock (store.Padlock)
                {
                    store.Calendars.Remove(this);
                    store.Save();
                }
            });
        }

        public IAsyncAction SaveAppointmentAsync(Appointment appointment)
        {
            return Async.Do(() =>
            {
                lock (store.Padlock)
                {
                    if (appointment.LocalId == null)
                    {
                        appointment.LocalId = Guid.NewGuid().ToString("N");
                    }
                    appointment.CalendarId = LocalId;
                    Data.Appointments.RemoveAll(a => a.LocalId == appointment.LocalId);
                    Data.Appointments.Add(appointment.Copy());
                    store.Save();
                }
            });
        }

        public IAsyncAction DeleteAppointmentAsync(string localId)
        {
            return Async.Do(() =>
            {
                lock (store.Padlock)
                {
                    if (Data.Appointments.RemoveAll(a => a.LocalId == localId) > 0)
                    {
                        store.Save();
                    }
                }
            });
        }

        public IAsyncOperation<IReadOnlyList<Appointment>> FindUnexpandedAppointmentsAsync()
        {
            lock (store.Padlock)
            {
                return Async.Result<IReadOnlyList<Appointment>>(Data.Appointments.Select(a => a.Copy()).ToList());
            }
        }

        public IAsyncOperation<IReadOnlyList<Appointment>> FindAppointmentsAsync(DateTimeOffset rangeStart, TimeSpan rangeLength)
        {
            return FindAppointmentsAsync(rangeStart, rangeLength, new FindAppointmentsOptions());
        }

        /// <summary>
        /// On the phone, each occurrence of a recurring appointment in the range comes back as its
        /// own instance. This stub instead returns the stored appointment once, with its first
        /// start time, if any occurrence overlaps. It expands only yearly recurrence and matches
        /// other recurrences on their first occurrence alone. The options are ignored.
        /// </summary>
        public IAsyncOperation<IReadOnlyList<Appointment>> FindAppointmentsAsync(DateTimeOffset rangeStart, TimeSpan rangeLength, FindAppointmentsOptions options)
        {
            lock (store.Padlock)
            {
                DateTimeOffset rangeEnd = rangeStart + rangeLength;
                return Async.Result<IReadOnlyList<Appointment>>(Data.Appointments.Where(a => a.OccursWithin(rangeStart, rangeEnd)).Select(a => a.Copy()).ToList());
            }
        }

        /// <summary>What is saved of a calendar.</summary>
        internal sealed class Saved
        {
            public string LocalId { get; set; }
            public string DisplayName { get; set; }
            public AppointmentCalendarOtherAppWriteAccess OtherAppWriteAccess { get; set; }
            public AppointmentSummaryCardView SummaryCardView { get; set; }
            public List<Appointment> Appointments { get; set; } = new List<Appointment>();
        }
    }
}
