using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading;
using System.Threading.Tasks;
using Facebook.Models;
using Facebook.Services;
using Facebook.SocialIntergration.Helpers;
using Windows.ApplicationModel.Appointments;

namespace Facebook.SocialIntergration.Sync
{
    /// <summary>
    /// This classs takes care of syncing the calendar for both AppAndUserSettings.CurrentUserId and its attending events
    /// </summary>
    public class Calendars
    {
        /// <summary>
        /// Calendar name for attending calendar
        /// </summary>
        internal const string AttendingCalendarName = "Attending";

        /// <summary>
        /// Calendar name for invited calendar
        /// </summary>
        internal const string InvitedCalendarName = "Invited";

        /// <summary>
        /// Birthdays calendar name.
        /// </summary>
        internal const string BirthdaysCalendarName = "Birthdays";

        /// <summary>
        /// Cancellation token used to cancel operations
        /// </summary>
        private CancellationToken cancellationToken;

        /// <summary>
        /// List of appointments to update. This list is used to track the current local appointment ids
        /// </summary>
        private IList<Appointment> invitedAppointments;

        /// <summary>
        /// List of appointments to update. This list is used to track the current local appointment ids
        /// </summary>
        private IList<Appointment> attendingAppointments;

        /// <summary>
        /// Handle to the invited calendar
        /// </summary>
        private AppointmentCalendar invitedCalendar;

        /// <summary>
        /// Handle to the attending calendar
        /// </summary>
        private AppointmentCalendar attendingCalendar;

        /// <summary>
        /// Sync's app user's events with calendar
        /// </summary>
        public async Task<bool> Sync(CancellationToken token = default(CancellationToken))
        {
            this.cancellationToken = token;
            return await this.SyncCalendars();
        }

        /// <summary>
        /// This method updates the appointments for a list of events
        /// </summary>
        /// <param name="events">List<Event> representing the latest events</param>
        /// <returns>True/False if the calendar was successfully updated</returns>
        public async Task<bool> UpdateEventsList(List<Event> events, CancellationToken token = default(CancellationToken))
        {
            this.cancellationToken = token;
            return await this.EventsReturned(events, false);
        }

        private object lockObject = new object();

        /// <summary>
        /// Gets or creates the calendar with the specified name
        /// </summary>
        /// <param name="store">AppointmentStore object</param>
        /// <param name="calendarName">Name of calendar to be returned or created</param>
        public static async Task<AppointmentCalendar> GetOrCreateCalendar(AppointmentStore store, string calendarName)
        {
            var currentCalendars = await store.FindAppointmentCalendarsAsync(FindAppointmentCalendarsOptions.IncludeHidden).AsTask();
            return await GetOrCreateCalendar(store, currentCalendars, calendarName);
        }

        /// <summary>
        /// Gets or creates the calendar with the specified name
        /// </summary>
        /// <param name="store">AppointmentStore object</param>
        /// <param name="currentCalendars">List of current calendars. This can be used to create a cache of calendars so that we are not back and forth due to querying for calendars every time</param>
        /// <param name="calendarName">Name of calendar to be returned or created</param>
        private static async Task<AppointmentCalendar> GetOrCreateCalendar(AppointmentStore store, IReadOnlyList<AppointmentCalendar> currentCalendars, string calendarName)
        {
            var invitedCalendar = currentCalendars.FirstOrDefault(calendar => string.Compare(calendar.DisplayName, calendarName, StringComparison.OrdinalIgnoreCase) == 0);

            if (invitedCalendar == null)
            {
                invitedCalendar = await store.CreateAppointmentCalendarAsync(calendarName).AsTask();
                invitedCalendar.OtherAppWriteAccess = AppointmentCalendarOtherAppWriteAccess.None;
                invitedCalendar.SummaryCardView = AppointmentSummaryCardView.App;

                await invitedCalendar.SaveAsync().AsTask();
            }

            return invitedCalendar;
        }

        /// <summary>
        /// Sync the Facebook calendars
        /// </summary>
        private Task<bool> SyncCalendars()
        {
            Action<List<object>, Exception> action = null;
            var taskCompletionSource = new TaskCompletionSource<bool>();
            try
            {
                var fql = FacebookData.Current;
                var fqlMultiQueries = Facebook.Helpers.FqlQueries.GetUpcomingEvents(AppAndUserSettings.AppSettings.CurrentUserId);

                if( action == null )
                    action = async (events, exception) => taskCompletionSource.SetResult(await EventsReturned(events, exception));

                fql.Multiquery(fqlMultiQueries, action);
            }
            catch (Exception ex)
            {
                Log.Write("FACEBOOK : [CS] Calendar sync failed with error {0}", ex.ToString());
                taskCompletionSource.SetResult(false);
            }

            return taskCompletionSource.Task;
        }

        private async Task<bool> EventsReturned(List<object> events, Exception ex)
        {
            bool result = false;

            if (ex == null && events != null && events.Count > 0)
            {
                if (events[0] is List<Event>) // Event list
                {
                    try
                    {
                        var eventsList = (List<Event>)events[0];

                        if (events.Count > 1 && events[1] is List<EventMember>) // Check if second result is event member
                        {
                            // If this is an event member result. Iterate through user and update rsvp status of corresponding events
                            var userEventStatuses = (List<EventMember>)events[1];
                            eventsList.ForEach(e =>
                            {
                                var user = userEventStatuses.FirstOrDefault(u => u.EventId == e.EventId);
                                if (user != null)
                                {
                                    e.Rsvp = user.RsvpStatus;
                                }
                            });
                        }

                        result = await EventsReturned(eventsList, true);
                    }
                    catch (Exception e)
                    {
                        Log.Write("FACEBOOK Failed to sync calendars with exception " + e);
                        result = false;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Deletes appointments with the specified local ID from the specified calendar.
        /// </summary>
        /// <param name="calendar">Calendar to delete the appointments from.</param>
        /// <param name="id">Local ID of the appointment.</param>
        private async Task DeleteAppointments(AppointmentCalendar calendar, string id)
        {
            try
            {
                await calendar.DeleteAppointmentAsync(id);
            }
            catch (Exception e)
            {
                Log.Write("Failed to delete appointment with exception: " + e.ToString());
            }
        }

        /// <summary>
        /// Saves the returned events to the calendars
        /// </summary>
        /// <param name="eventsList">List of events</param>
        private async Task<bool> EventsReturned(List<Event> eventsList, bool cleanUp = true)
        {
            bool result = true;

            try
            {
                var store = await AppointmentManager.RequestStoreAsync(AppointmentStoreAccessType.AppCalendarsReadWrite);
                this.invitedCalendar = await GetOrCreateCalendar(store, InvitedCalendarName);
                this.attendingCalendar = await GetOrCreateCalendar(store, AttendingCalendarName);

                this.invitedAppointments = (await this.invitedCalendar.FindUnexpandedAppointmentsAsync()).ToList();
                this.attendingAppointments = (await this.attendingCalendar.FindUnexpandedAppointmentsAsync()).ToList();

                List<Task> tasks = new List<Task>();

                if (eventsList != null)
                {
                    foreach (var e in eventsList)
                    {
                        if (this.cancellationToken.IsCancellationRequested)
                        {
                            return false;
                        }

                        tasks.Add(this.CreateOrUpdateAppointment(store, e));
                    }

                    await Task.WhenAll(tasks);
                    tasks.Clear();
                }

                if(cleanUp)
                {
                    foreach (var appointment in this.invitedAppointments)
                    {
                        tasks.Add(this.DeleteAppointments(this.invitedCalendar, appointment.LocalId));
                    }

                    foreach (var appointment in this.attendingAppointments)
                    {
                        tasks.Add(this.DeleteAppointments(this.attendingCalendar, appointment.LocalId));
                    }

                    await Task.WhenAll(tasks);
                }
            }
            catch (Exception e)
            {
                Log.Write("FACEBOOK Failed to sync calendars with exception " + e.ToString());
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Saves or updates an event to the calendar
        /// </summary>
        /// <param name="store">AppointmentStore object</param>
        /// <param name="eventItem">Event object</param>
        private async Task CreateOrUpdateAppointment(AppointmentStore store, Event eventItem)
        {
            try
            {
                if (!String.IsNullOrEmpty(eventItem.Name))
                {
                    string roamingId = this.GetRoamingId(eventItem.EventId);

                    AppointmentCalendar source = null;

                    var appointment = this.invitedAppointments.GetAppointment(roamingId);

                    if (appointment != null)
                    {
                        source = this.invitedCalendar;
                        this.RemoveItemFromList(this.invitedAppointments, appointment);
                    }
                    else
                    {
                        appointment = this.attendingAppointments.GetAppointment(roamingId);

                        if (appointment != null)
                        {
                            source = this.attendingCalendar;
                            this.RemoveItemFromList(this.attendingAppointments, appointment);
                        }
                    }

                    if (appointment == null)
                    {
                        appointment = new Appointment();
                        source = null;
                    }

                    this.UpdateAppointmentDetails(eventItem, appointment);

                    var destination = appointment.UserResponse == AppointmentParticipantResponse.Accepted ? this.attendingCalendar : this.invitedCalendar;

                    // Move appointment if it's moving between calendars
                    if (source != null && source != destination)
                    {
                        await store.MoveAppointmentAsync(appointment, destination);
                    }

                    await destination.SaveAppointmentAsync(appointment);
                }
            }
            catch (Exception e)
            {
                Log.Write("FACEBOOK Failed to save event with exception " + e.ToString());
            }
        }

        /// <summary>
        /// Update appointment with event details
        /// </summary>
        /// <param name="eventItem">Event object from Facebook</param>
        /// <param name="appointment">Appointment to be updated</param>
        private void UpdateAppointmentDetails(Event eventItem, Appointment appointment)
        {
            appointment.RoamingId = this.GetRoamingId(eventItem.EventId);
            appointment.Duration = eventItem.EndTime != DateTime.MinValue ? eventItem.EndTime - eventItem.StartTime : eventItem.StartTime.Subtract(eventItem.StartTime.Date) == TimeSpan.FromSeconds(0) ? TimeSpan.FromHours(24) : new TimeSpan(0, 3, 0, 0);
            appointment.StartTime = eventItem.StartTime;
            appointment.Location = eventItem.Location ?? string.Empty;
            appointment.BusyStatus = eventItem.Rsvp == RsvpType.Attending ? AppointmentBusyStatus.Busy : eventItem.Rsvp == RsvpType.Declined ? AppointmentBusyStatus.Free : AppointmentBusyStatus.Tentative;
            appointment.UserResponse = eventItem.Rsvp == RsvpType.Attending ? AppointmentParticipantResponse.Accepted : eventItem.Rsvp == RsvpType.Unsure ? AppointmentParticipantResponse.Tentative : eventItem.Rsvp == RsvpType.Declined ? AppointmentParticipantResponse.Declined : AppointmentParticipantResponse.Unknown;
            appointment.Subject = eventItem.Name;
            appointment.Details = eventItem.Description ?? string.Empty;
            appointment.Reminder = TimeSpan.FromMinutes(15);

            var organizer = new AppointmentOrganizer();
            organizer.DisplayName = eventItem.Host ?? string.Empty;
            organizer.Address = string.Empty;
            organizer.Address = eventItem.Venue != null ? eventItem.Venue.ToString() : string.Empty;

            appointment.Organizer = organizer;
        }

        /// <summary>
        /// Thread safe removal of item from appointments collection
        /// </summary>
        private void RemoveItemFromList(IList<Appointment> appointmentList, Appointment appointment)
        {
            lock (this.lockObject)
            {
                appointmentList.Remove(appointment);
            }
        }

        /// <summary>
        /// Gets the roaming identifier.
        /// </summary>
        /// <param name="eventId">The event identifier.</param>
        /// <returns><see cref="string"/> value containing the roaming identifier.</returns>
        private string GetRoamingId(string eventId)
        {
            return "event:" + eventId;
        }
    }
}
