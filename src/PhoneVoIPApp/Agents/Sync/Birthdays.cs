/*
 * Keeps an app-owned "Birthdays" calendar in step with the friend list from FriendsService, giving
 * each friend with a known next birthday one all-day appointment tagged with a roaming id built
 * from the user id. Sync is the entry point and logs any failure instead of rethrowing it.
 * SyncBirthdays opens the app calendar store and loads the friends. It then creates missing
 * appointments, rewrites those whose start time no longer matches, and deletes those with no
 * matching friend, checking the token before each write.
 */
namespace PhoneVoIPApp.Agents.Sync
{
    using Facebook.Localization;
    using Facebook.Models;
    using Facebook.Services;

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    using Windows.ApplicationModel.Appointments;

    public static class Birthdays
    {
        /// <summary>
        /// The default token is never cancelled; errors are logged, not rethrown, so the returned
        /// task does not fault on a failed sync.
        /// </summary>
        public static async Task Sync(CancellationToken token = new CancellationToken())
        {
            try
            {
                await SyncBirthdays(token).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Log.Write("FACEBOOK : [BS] Birthday sync failed with error {0}", ex.Message);
            }
        }

        private static async Task SyncBirthdays(CancellationToken token)
        {
            try
            {
                var store = await AppointmentManager.RequestStoreAsync(AppointmentStoreAccessType.AppCalendarsReadWrite);
                var birthdaysCalendar = await Calendars.GetOrCreateCalendar(store, "Birthdays");

                // Runs only after LoadAsync below has filled FriendsService.Current.Friends.
                async Task ProcessBirthdays()
                {
                    // An empty friend list returns before the delete step, so existing
                    // appointments are kept rather than all removed.
                    if (!FriendsService.Current.Friends.Any())
                    {
                        return;
                    }

                    // Friends whose sort date is DateTime.MinValue have no usable birthday;
                    // leaving them out puts any appointment they already have into the delete set.
                    var facebookFriends = FriendsService.Current.Friends.Where(f => f.NextBirthdayFromMonthStartDateTimeSort != DateTime.MinValue).ToList();

                    // Searches from 1970 over 36500 days, about a century, so every appointment
                    // this code has saved is found.
                    var existingBirthdayAppontments =
                        (await
                            birthdaysCalendar.FindAppointmentsAsync(new DateTime(1970, 1, 1), TimeSpan.FromDays(365 * 100)))
                            .ToList();


                    // Hash sets make each membership test in the queries below a constant-time
                    // lookup.
                    var appointmentRoamingIds = new HashSet<string>(existingBirthdayAppontments.Select(b => b.RoamingId));
                    var friendsRoamingIds = new HashSet<string>(facebookFriends.Select(f => GetRoamingId(f.UserId)));

                    // create birthdays for facebook friends without appointment
                    var newBirthdays = facebookFriends.Where(f => !appointmentRoamingIds.Contains(GetRoamingId(f.UserId)));

                    // udpate the "dates" for facebook friends with existing appointment, if needed
                    var existingFriendsWithUpdatedBirthdays =
                        facebookFriends
                                .Join(
                                    existingBirthdayAppontments,
                                    friend => GetRoamingId(friend.UserId),
                                    appointment => appointment.RoamingId,
                                    (friend, appointment) => new { friend, appointment })
                                .Where(b => b.appointment.StartTime != b.friend.NextBirthdayDateTimeSort)
                                .Select(b => b.friend);

                    // remove birthdays for non-facebook friends
                    var appointmentsWithoutFriend = existingBirthdayAppontments.Where(a => !friendsRoamingIds.Contains(a.RoamingId));

                    // The three queries are lazy and run here, over the lists captured above, so
                    // saves and deletes in these loops do not change what they yield.
                    foreach (var newBirthday in newBirthdays)
                    {
                        // Cancelling stops quietly; writes already made stay in the calendar.
                        if (token.IsCancellationRequested)
                        {
                            return;
                        }

                        await CreateOrUpdateBirthdayAppointment(birthdaysCalendar, newBirthday, new Appointment());
                    }

                    foreach (var updatedBirthday in existingFriendsWithUpdatedBirthdays)
                    {
                        if (token.IsCancellationRequested)
                        {
                            return;
                        }

                        var existingAppointment = existingBirthdayAppontments.FirstOrDefault(appt => appt.RoamingId == GetRoamingId(updatedBirthday.UserId)) ?? new Appointment();
                        await CreateOrUpdateBirthdayAppointment(birthdaysCalendar, updatedBirthday, existingAppointment);
                    }

                    foreach (var appointment in appointmentsWithoutFriend)
                    {
                        if (token.IsCancellationRequested)
                        {
                            return;
                        }

                        // Deletes by the appointment's LocalId.
                        await birthdaysCalendar.DeleteAppointmentAsync(appointment.LocalId);
                    }
                }

                await FriendsService.Current.LoadAsync();
                await ProcessBirthdays();
            }
            catch (Exception ex)
            {
                Log.Write("FACEBOOK Failed to sync birhtdays with exception " + ex.Message);
            }
        }

        /// <summary>
        /// Fills the given appointment in place: a new Appointment is saved as a new entry, an
        /// existing one is overwritten.
        /// </summary>
        private static async Task CreateOrUpdateBirthdayAppointment(AppointmentCalendar calendar, User user, Appointment appointment)
        {
            appointment.RoamingId = GetRoamingId(user.UserId);

            appointment.StartTime = user.NextBirthdayDateTimeSort;
            appointment.AllDay = true;
            appointment.BusyStatus = AppointmentBusyStatus.Free;
            appointment.UserResponse = AppointmentParticipantResponse.None;
            appointment.Subject = string.Format(StringLibrary.CalendarBirthdaySubject, user.Name);
            // The "m" format gives the start date as month and day only, in the current culture.
            appointment.Details = string.Format(StringLibrary.CalendarBirthdayDetails, user.Name, appointment.StartTime.ToString("m"));
            // Twelve hours before an all-day start is midday of the day before.
            appointment.Reminder = TimeSpan.FromHours(12);
            await calendar.SaveAppointmentAsync(appointment);
        }

        /// <summary>
        /// For user id "42" this returns "user:42", the key that ties an appointment to its friend
        /// across syncs.
        /// </summary>
        private static string GetRoamingId(string userId)
        {
            return "user:" + userId;
        }
    }
}
