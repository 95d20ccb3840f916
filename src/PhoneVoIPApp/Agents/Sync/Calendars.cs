/*
 * Mirrors a loaded event list into app-owned appointment calendars in the system appointment
 * store. SyncCalendar loads the events, gets or creates each calendar by display name, reads every
 * existing appointment from two of them, then updates or creates one appointment per named event.
 * Each matched appointment is removed from a working list, so whatever is left afterwards is
 * deleted as no longer present. Calendar lookup goes through GetOrCreateCalendar, and each
 * appointment is keyed by an "event:" roaming id that both GetRoamingId and UpdateAppointment
 * build the same way.
 */
using Facebook.Models;
using Facebook.Services;
using Facebook.ViewModels;
using PhoneVoIPApp.Agents.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Windows.ApplicationModel.Appointments;
using Windows.Foundation;
using Extensions = PhoneVoIPApp.Agents.Helpers.Extensions;

namespace PhoneVoIPApp.Agents.Sync
{
    public static class Calendars
    {
        /// <summary>
        /// Display names used both to find existing calendars (case-insensitive) and to name newly
        /// created ones.
        /// </summary>
        internal const string AttendingCalendarName = "Attending";
        internal const string InvitedCalendarName = "Invited";
        internal const string BirthdaysCalendarName = "Birthdays";

        /// <summary>
        /// Public entry point that never throws: any failure is written to the log and the task
        /// completes normally.
        /// </summary>
        public static async Task Sync(CancellationToken token = default(CancellationToken))
        {
            try
            {
                await SyncCalendar(token);
            }
            catch (Exception ex)
            {
                global::Facebook.Services.Log.Write("FACEBOOK : [CS] Calendar sync failed with error {0}", ex.Message);
            }
        }

        /// <summary>
        /// Queries the store once and reuses that list for all three lookups; the tuple order is
        /// invited, attending, birthdays.
        /// </summary>
        public async static Task<Tuple<AppointmentCalendar, AppointmentCalendar, AppointmentCalendar>> GetCalendars(AppointmentStore store)
        {
            IReadOnlyList<AppointmentCalendar> currentCalendars = await store.FindAppointmentCalendarsAsync();
            AppointmentCalendar invitedCalendar = await Calendars.GetOrCreateCalendar(store, currentCalendars, Calendars.InvitedCalendarName);
            AppointmentCalendar attendingCalendar = await Calendars.GetOrCreateCalendar(store, currentCalendars, Calendars.AttendingCalendarName);
            AppointmentCalendar birthdaysCalendar = await Calendars.GetOrCreateCalendar(store, currentCalendars, Calendars.BirthdaysCalendarName);
            return new Tuple<AppointmentCalendar, AppointmentCalendar, AppointmentCalendar>(invitedCalendar, attendingCalendar, birthdaysCalendar);
        }

        /// <summary>
        /// Fetches a fresh calendar list on every call, so each of the three calls in SyncCalendar
        /// queries the store separately.
        /// </summary>
        public async static Task<AppointmentCalendar> GetOrCreateCalendar(AppointmentStore store, string calendarName)
        {
            var currentCalendars = await store.FindAppointmentCalendarsAsync();
            var calendar = await GetOrCreateCalendar(store, currentCalendars, calendarName);

            return calendar;
        }

        private async static Task<AppointmentCalendar> GetOrCreateCalendar(AppointmentStore store, IReadOnlyList<AppointmentCalendar> currentCalendars, string calendarName)
        {
            // First calendar whose display name equals the requested name under current-culture,
            // case-insensitive comparison; "invited" would match "Invited".
            AppointmentCalendar result = currentCalendars.FirstOrDefault((AppointmentCalendar calendar) => string.Compare(calendar.DisplayName, calendarName, StringComparison.CurrentCultureIgnoreCase) == 0);
            if (result == null)
            {
                // A new calendar blocks writes from other apps and shows this app's summary card,
                // and it is saved before being returned so later lookups find it.
                result = await store.CreateAppointmentCalendarAsync(calendarName);
                result.OtherAppWriteAccess = AppointmentCalendarOtherAppWriteAccess.None;
                result.SummaryCardView = AppointmentSummaryCardView.App;
                await result.SaveAsync();
            }
            return result;
        }

        private async static Task SyncCalendar(CancellationToken token)
        {
            try
            {
                var eventListVm = new EventListVm();
                // If the event list does not load, the method returns before touching the store,
                // so existing appointments are kept as they are.
                var eventsLoaded = await eventListVm.AwaitLoad();

                if (!eventsLoaded)
                {
                    return;
                }

                AppointmentStore store = await AppointmentManager.RequestStoreAsync(AppointmentStoreAccessType.AppCalendarsReadWrite);
                AppointmentCalendar attendingCalendar = await Calendars.GetOrCreateCalendar(store, Calendars.InvitedCalendarName);
                AppointmentCalendar invitedCalendar = await Calendars.GetOrCreateCalendar(store, Calendars.AttendingCalendarName);
                AppointmentCalendar birthdaysCalendar = await Calendars.GetOrCreateCalendar(store, Calendars.BirthdaysCalendarName);
                // The window starts on 1 January 1970 and spans 36500 days, about a century, so it
                // reads effectively every appointment. Copying the results into lists lets matched
                // items be removed while the leftovers are kept for deletion.
                IList<Appointment> appointments2 = (from a in await attendingCalendar.FindAppointmentsAsync(new DateTime(1970, 1, 1), TimeSpan.FromDays(36500.0))
                                                    select a).ToList<Appointment>();
                IList<Appointment> appointments3 = (from a in await invitedCalendar.FindAppointmentsAsync(new DateTime(1970, 1, 1), TimeSpan.FromDays(36500.0))
                                                    select a).ToList<Appointment>();
                foreach (Event eventItem in eventListVm.Events)
                {
                    // Cancelling returns at once and skips the deletion and save steps below, so
                    // stale appointments stay until a later complete run.
                    if (token.IsCancellationRequested)
                    {
                        return;
                    }
                    try
                    {
                        // Events without a name are skipped; they are not removed from the working
                        // lists, so their old appointments get deleted below.
                        if (!string.IsNullOrEmpty(eventItem.Name))
                        {
                            string roamingId = Calendars.GetRoamingId(eventItem.EventId);
                            AppointmentCalendar moveDestinationCalendar = null;
                            // Looks up the appointment by roaming id in the first list and then in
                            // the second. The list it came from becomes the source calendar, which
                            // decides whether a move is needed.
                            Appointment appointment = appointments2.GetAppointment(roamingId);
                            if (appointment != null)
                            {
                                moveDestinationCalendar = attendingCalendar;
                                appointments2.Remove(appointment);                                
                            }
                            else
                            {
                                appointment = appointments3.GetAppointment(roamingId);
                                if (appointment != null)
                                {
                                    moveDestinationCalendar = invitedCalendar;
                                    appointments3.Remove(appointment);
                                }
                            }
                            // With no existing match, a new appointment is built and the null
                            // source means it is only saved, never moved.
                            if (appointment == null)
                            {
                                appointment = new Appointment();
                                moveDestinationCalendar = null;
                            }
                            Calendars.UpdateAppointment(eventItem, appointment);
                            await Calendars.CreateOrUpdateAppointment(store, appointment, attendingCalendar, invitedCalendar, moveDestinationCalendar);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure on one event is logged and the loop goes on with the next
                        // event.
                        global::Facebook.Services.Log.Write("FACEBOOK Failed to save event with exception " + ex.Message);
                    }
                }
                // Anything still in the lists had no matching named event in this run, so it is
                // deleted. An ArgumentException from a delete is ignored so the remaining
                // deletions still run.
                foreach (Appointment appointment2 in appointments2)
                {
                    try
                    {
                        await attendingCalendar.DeleteAppointmentAsync(appointment2.LocalId);
                    }
                    catch (ArgumentException)
                    {
                    }
                }
                foreach (Appointment appointment3 in appointments3)
                {
                    try
                    {
                        await invitedCalendar.DeleteAppointmentAsync(appointment3.LocalId);
                    }
                    catch (ArgumentException)
                    {
                    }
                }
                await attendingCalendar.SaveAsync();
                await invitedCalendar.SaveAsync();
            }
            catch (Exception ex)
            {
                global::Facebook.Services.Log.Write("FACEBOOK Failed to sync calendars with exception " + ex.Message);
            }
        }

        private async static Task CreateOrUpdateAppointment(AppointmentStore store, Appointment appointment, AppointmentCalendar invitedCalendar, AppointmentCalendar attendingCalendar, AppointmentCalendar sourceCalendar)
        {
            // Uses the attendingCalendar parameter when UserResponse is Tentative, which
            // UpdateAppointment sets for attending events, and the invitedCalendar parameter
            // otherwise. An existing appointment found in another calendar is moved there first
            // and then saved.
            AppointmentCalendar selectedCalendar = (appointment.UserResponse == AppointmentParticipantResponse.Tentative) ? attendingCalendar : invitedCalendar;
            if (sourceCalendar != null && sourceCalendar != selectedCalendar)
                await store.MoveAppointmentAsync(appointment, selectedCalendar);
            await Calendars.SaveAppointment(appointment, selectedCalendar);                                
        }

        private async static Task SaveAppointment(Appointment appointment, AppointmentCalendar calendar)
        {
            await calendar.SaveAppointmentAsync(appointment);
        }

        private static void UpdateAppointment(Event eventItem, Appointment appointment)
        {
            // The roaming id matches GetRoamingId, which is what lets the next sync find this
            // appointment again.
            appointment.RoamingId = "event:" + eventItem.EventId;
            // An event with an EndTime uses EndTime minus StartTime. With no EndTime, a start at
            // exactly midnight gets 24 hours, and any other start gets 3 hours. For example, a
            // start at 19:30 with no end lasts until 22:30.
            appointment.Duration = ((eventItem.EndTime != DateTime.MinValue) ?
                (eventItem.EndTime - eventItem.StartTime) :
                ((eventItem.StartTime.TimeOfDay == TimeSpan.FromSeconds(0.0)) ? TimeSpan.FromHours(24.0) : new TimeSpan(0, 3, 0, 0)));
            appointment.StartTime = eventItem.StartTime;
            appointment.Location = (eventItem.Location ?? string.Empty);
            // Attending events become Busy with a Tentative response, and all other RSVP values
            // become Tentative busy status with a Declined response.
            appointment.BusyStatus = ((eventItem.Rsvp == RsvpType.Attending) ? AppointmentBusyStatus.Busy : AppointmentBusyStatus.Tentative);
            appointment.UserResponse = ((eventItem.Rsvp == RsvpType.Attending) ? AppointmentParticipantResponse.Tentative : AppointmentParticipantResponse.Declined);
            appointment.Subject = eventItem.Name;
            appointment.Details = (eventItem.Description ?? string.Empty);
            // Every synced appointment gets a 15-minute reminder, replacing any earlier reminder
            // on that appointment.
            appointment.Reminder = new TimeSpan?(TimeSpan.FromMinutes(15.0));
            AppointmentOrganizer organizer = new AppointmentOrganizer();
            organizer.DisplayName = (eventItem.Host ?? string.Empty);
            organizer.Address = string.Empty;
            // The organizer address ends up as the venue's string form, or empty when there is no
            // venue.
            organizer.Address = ((eventItem.Venue != null) ? eventItem.Venue.ToString() : string.Empty);
            appointment.Organizer = organizer;
        }

        private static string GetRoamingId(string eventId)
        {
            return "event:" + eventId;
        }
    }
}
