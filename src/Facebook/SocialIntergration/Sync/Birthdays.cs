/*
 * Copies friends' birthdays into the app's "Birthdays" calendar as yearly all-day appointments and
 * deletes them again by user. Each appointment is keyed by the roaming id "user:" plus the user
 * id. Sync passes to SyncBirthdays, which splits the friends into chunks and runs
 * SyncPartialAppointments on each chunk at the same time. For each user, a chunk looks up the
 * existing appointment and saves it only when it is new, when forced, or when the start time
 * differs. The chunks share one progress counter guarded by a lock, and failures are shown as
 * toasts and returned as false.
 */
using Facebook.Data;
using Facebook.Models;
using Facebook.Services;
using Facebook.SocialIntergration.Helpers;
using Facebook.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Windows.ApplicationModel.Appointments;
using Windows.Foundation;
using Windows.Graphics.Imaging;
using Windows.Storage;
using Windows.Storage.Streams;
using Windows.System;
using Windows.UI.Notifications;
using Windows.UI.Xaml.Media.Imaging;

namespace Facebook.SocialIntergration.Sync
{
    public class Birthdays
    {
        /// <summary>
        /// Progress counter shared by all concurrent chunk tasks; it is only incremented inside
        /// countLock.
        /// </summary>
        int count = 0;
        object countLock = new object();

        /// <summary>
        /// Seeds count with startIndex so progress toasts go on from an earlier position; force
        /// makes every existing appointment be rewritten and skips the forced garbage collections.
        /// </summary>
        public async Task<bool> Sync(List<User> friends, bool force, CancellationToken token = default(CancellationToken), int startIndex = 0)
        {
            //can throw anything
            count = startIndex; // for debug
            return await SyncBirthdays(friends, token, force);
        }

        public async Task<bool> RemoveBirthdaysForUsers(IList<string> userIds)
        {
            bool result = true;
            try
            {
                // A null or empty list returns true without opening the appointment store.
                if (userIds != null && userIds.Any())
                {
                    AppointmentStore appointmentStore = await AppointmentManager.RequestStoreAsync(AppointmentStoreAccessType.AppCalendarsReadWrite);
                    AppointmentCalendar birthdaysCalendar = await Calendars.GetOrCreateCalendar(appointmentStore, "Birthdays");
                    foreach (var userId in userIds)
                    {
                        try
                        {
                            // Re-reads every unexpanded appointment in the calendar for each user
                            // and deletes only the first one whose roaming id matches.
                            var birthday = (await birthdaysCalendar.FindUnexpandedAppointmentsAsync()).FirstOrDefault(a => a.RoamingId == GetRoamingId(userId));
                            if (birthday != null)
                                await birthdaysCalendar.DeleteAppointmentAsync(birthday.LocalId);
                        }
                        catch (Exception ex)
                        {
                            SyncHelper.ShowToast("Remove bday failed: " + userId + ", " + ex.ToString());
                            // A failure for one user does not stop the loop; it only makes the
                            // overall result false.
                            result = false;
                        }
                    }
                }
            } catch (Exception ex) {
                SyncHelper.ShowToast("Remove birthdays failed: " + ex.ToString());
                result = false;
            }
            return result;
        }
        

        // "user:[id]"
        private static string GetRoamingId(string userId)
        {
            // For example, user id "123" gives "user:123". Lookup, delete and save all build the
            // key here, so they must stay identical.
            return ("user:" + userId);
        }

        // force on initial sync to make sure all are added properly
        private async Task<bool> SyncBirthdays(List<User> friends, CancellationToken token, bool force)
        {
            try
            {
                if (friends != null)
                {
                    AppointmentStore appointmentStore = await AppointmentManager.RequestStoreAsync(AppointmentStoreAccessType.AppCalendarsReadWrite);
                    AppointmentCalendar birthdaysCalendar = await Calendars.GetOrCreateCalendar(appointmentStore, "Birthdays");

                    // A null list skips the store entirely, but an empty list still requests the
                    // store and creates the calendar.
                    if (friends.Any())
                    {
                        if (token.IsCancellationRequested) return false;

                        // Every chunk works on the same store and calendar at the same time.
                        List<List<User>> friendChunks = friends.Split(4); // 4 cores
                        var tasks = new List<Task>();
                        for (int i = 0; i < friendChunks.Count; i++)
                        {
                            tasks.Add(SyncPartialAppointments(appointmentStore, birthdaysCalendar, friendChunks[i], token, force));
                        }
                        // Waits for every chunk; a chunk reports its own errors by toast, and its
                        // bool result is not read here.
                        await Task.WhenAll(tasks.ToArray());
                    }
                }

                // GC per sync: bad for user when active, but good for preventing memfails while in background
                if (!force)
                {
                    GC.Collect();
                }
            } catch (Exception ex) {
                SyncHelper.ShowToast("SyncBirthdays failed: " + ex.ToString());
                return false;
            }
            return true;
        }
        


        /// <summary>
        /// Processes one chunk in order; it returns false only when an exception escapes the
        /// per-user steps.
        /// </summary>
        private async Task<bool> SyncPartialAppointments(AppointmentStore appointmentStore, AppointmentCalendar birthdaysCalendar, List<User> userList, CancellationToken token, bool force = false)
        {
            try
            {
                foreach (var user in userList)
                {
                    // Cancellation is checked only between users and ends this chunk with a true
                    // result.
                    if (token.IsCancellationRequested)
                        break;

                    // A MinValue date is treated as an unknown birthday: no appointment is
                    // touched, but the user still counts toward progress.
                    if (user.NextBirthdayDateTimeSort != DateTime.MinValue)
                    {
                        string eventRoamingId = GetRoamingId(user.UserId);

                        Appointment birthdayAppointment = await GetBirthdayAppointment(birthdaysCalendar, eventRoamingId, user.NextBirthdayDateTimeSort);
                        
                        bool requiresAdd = true;
                        if (birthdayAppointment == null)
                        {
                            birthdayAppointment = new Appointment();
                        }
                        else
                        {
                            // An appointment that was found is saved again only under force or
                            // when its stored start differs from the next-birthday value.
                            requiresAdd = force || user.NextBirthdayDateTimeSort != birthdayAppointment.StartTime;
                        }

                        if (requiresAdd)
                        {
                            await CreateOrUpdateBirthdayAppointment(birthdaysCalendar, user, birthdayAppointment);
                        }
                        birthdayAppointment = null;
                    }

                    lock (countLock)
                    {
                        count++;
                        // With rr = 20, a toast appears at counts 20, 40, 60 and so on. For
                        // example, startIndex 15 gives the first toast after 5 users.
                        const int rr = 10 * 2;
                        if (count % rr == 0) {
                            // Bytes are converted to whole megabytes, so 52428800 shows as "50".
                            SyncHelper.ShowToast(string.Format("{0} bdays complete, {1}mb", count, (MemoryManager.AppMemoryUsage / 1024d / 1024d).ToString("0")));
                        }
                    }

                    if (!force)
                    {
                        GC.Collect(); // if this causes problems I'm gonna query when app opened and if open, don't GC
                    }
                }
            }
            catch(Exception ex)
            {
                SyncHelper.ShowToast("Bday sync error: " + ex.ToString());
                return false;
            }
            return true;
        }

        private async Task<Appointment> GetBirthdayAppointment(AppointmentCalendar birthdaysCalendar, string eventRoamingId, DateTime nextBirthday)
        {
            Appointment result = null;
            try
            {
                // Scans the whole calendar on every call, so a sync takes one full read per user;
                // the first roaming id match wins.
                var result2 = await birthdaysCalendar.FindUnexpandedAppointmentsAsync();
                if (result2 != null && result2.Any())
                {
                    foreach (Appointment existinglocal in result2)
                    {
                        if (existinglocal.RoamingId == eventRoamingId)
                        {
                            result = existinglocal;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // On error the result stays null, so the caller builds and saves a new
                // appointment.
                SyncHelper.ShowToast("Failed to get birthday: " + ex.ToString());
            }

            return result;
        }


        private async Task CreateOrUpdateBirthdayAppointment(AppointmentCalendar calendar, User user, Appointment appointment)
        {
            try
            {
                // required fields for all
                appointment.RoamingId = GetRoamingId(user.UserId);
                // Start is one year before the next birthday, so the next birthday falls on the
                // following yearly occurrence. AddYears turns 29 February into 28 February in a
                // non-leap year.
                appointment.StartTime = user.NextBirthdayDateTimeSort.AddYears(-1);

                // dont set endtime...date takes priority.

                appointment.AllDay = true; // very important: otherwise start time doesnt get set corrrectly, and the recurrence causes extra calendar entries

                // Marked free and with no response, so the birthday does not block time in the
                // calendar.
                appointment.BusyStatus = AppointmentBusyStatus.Free;
                appointment.UserResponse = AppointmentParticipantResponse.None;

                // not required, but good fluff:
                appointment.Subject = string.Format(ReswHelper.GetResource("CalendarBirthdaySubject"), user.Name);
                // The "m" pattern gives month and day only. The subject resource takes one
                // placeholder and the details resource takes two.
                appointment.Details = string.Format(ReswHelper.GetResource("CalendarBirthdayDetails"), user.Name, appointment.StartTime.ToString("m")); //"MMMM dd"

                // annual recurrence
                if (appointment.Recurrence == null || appointment.Recurrence.RecurrenceType == RecurrenceType.Master)
                {
                    // if its never been saved, or it is the series GetBirthdayAppointment found by its roaming id: the recurrence follows the birthday's day and month.

                    appointment.Recurrence = new AppointmentRecurrence()
                    {
                        Unit = AppointmentRecurrenceUnit.Yearly,
                        Day = (uint)appointment.StartTime.Day,
                        Month = (uint)appointment.StartTime.Month,
                        Interval = 1 // repeat once a year
                    };
                }

                // Reminder is a lead time before StartTime, set to 12 hours.
                appointment.Reminder = TimeSpan.FromHours(12); // notify at 12 noon

                // One call both inserts a new appointment and updates an existing one with the
                // same object.
                await calendar.SaveAppointmentAsync(appointment);
            } catch (Exception ex) {
                // Failures are only logged, not shown as toasts or returned, so the caller still
                // counts the user as done.
                Log.Write("FACEBOOK : [BS] Create or update birthday failed with exception: {0}", ex.ToString());
            }
        }


    }
}
