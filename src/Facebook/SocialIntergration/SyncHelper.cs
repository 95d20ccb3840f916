/*
 * Copies Facebook friends, birthdays and events into the phone's contact and calendar stores,
 * keeping progress and timing in local application settings. Sync takes a named cross-process
 * mutex and pages friends 500 at a time from the persisted FriendOffset. It runs a metadata-only
 * first pass when no first sync has finished, then a full pass, then calendars and clean-up.
 * GetNextFriendsList adds every fetched friend ID to the static friendIdList, which Sync must
 * create first and later hands to contact clean-up. Every message logged through ShowToast also
 * stamps LastSyncActivity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Windows.Phone.PersonalInformation;
using Windows.UI.Notifications;
using Facebook.Helpers;
using Windows.Storage;
using Facebook.Services;
using static Facebook.Services.AppAndUserSettings;
using Facebook.Models;
using Facebook.SocialIntergration.Sync;
using Windows.UI.Popups;

namespace Facebook.SocialIntergration
{
    public static class SyncHelper
    {
        #region Public Members
        /// <summary>
        /// Page size for friend queries; a page shorter than this marks the last page. It is also
        /// reused as the mutex wait timeout in milliseconds.
        /// </summary>
        public const int MaxFriendsBatchSize = 500;
        /// <summary>
        /// Name of the system-wide mutex, so a sync in another process and one in this process
        /// exclude each other.
        /// </summary>
        public const string CrossProcessMutexName = "Facebook Social Integration Sync";

        /// <summary>
        /// Persisted flag set once a metadata-only first pass succeeds; reads as false when the
        /// setting has never been written.
        /// </summary>
        public static bool IsFirstSyncComplete
        {
            get
            {
                object value = false;
                if (!ApplicationData.Current.LocalSettings.Values.TryGetValue("FirstSyncCompleted", out value))
                    value = false;
                return (bool)value;
            }
            set
            {
                ApplicationData.Current.LocalSettings.Values["FirstSyncCompleted"] = value;
            }
        }

        /// <summary>
        /// Stored as a tick count; reads as DateTime.MinValue when nothing has been logged yet.
        /// </summary>
        public static DateTime LastSyncActivity
        {
            get
            {
                object value = null;
                DateTime returnVal = DateTime.MinValue;
                if (ApplicationData.Current.LocalSettings.Values.TryGetValue("LastSyncActivity", out value))
                    returnVal = new DateTime((long)value);
                
                return returnVal;
            }
            set
            {
                ApplicationData.Current.LocalSettings.Values["LastSyncActivity"] = value.Ticks;
            }
        }

        /// <summary>
        /// Set by Sync after a full contact pass succeeds; reads as false when the setting is
        /// absent.
        /// </summary>
        public static bool IsFirstSyncWithPhotosComplete
        {
            get
            {
                object value = false;
                if (!ApplicationData.Current.LocalSettings.Values.TryGetValue("FirstSyncWithPhotosCompleted", out value))
                    value = false;
                return (bool)value;
            }
            set
            {
                ApplicationData.Current.LocalSettings.Values["FirstSyncWithPhotosCompleted"] = value;
            }
        }

        /// <summary>
        /// Start position of the next friend page query; persisted so a later run resumes where
        /// paging stopped, and reset to 0 after a successful contact pass. Reads as 0 when absent.
        /// </summary>
        public static int FriendOffset
        {
            get
            {
                object value = 0;
                int returnVal = 0;
                if (ApplicationData.Current.LocalSettings.Values.TryGetValue("FriendOffset", out value))
                    returnVal = (int)value;

                return returnVal;
            }
            set
            {
                ApplicationData.Current.LocalSettings.Values["FriendOffset"] = value;
            }
        }

        /// <summary>
        /// Created for each Sync run and cleared by Complete, so CancelSync can only reach a run in
        /// progress.
        /// </summary>
        static CancellationTokenSource tokenSource;
        static Object lockObject;
        /// <summary>
        /// IDs of every friend fetched during the current Sync, without duplicates; replaced with a
        /// new list at the start of each run.
        /// </summary>
        static List<string> friendIdList;

        /// <summary>Returns true if it believes another sync is running. Not necessarily accurate</summary>
        public static async Task<bool> CheckIsSyncRunning()
        {
            // Probes the mutex with a wait of up to 500 ms and releases it at once when obtained,
            // so true only means the mutex was held at that moment. The method awaits nothing, so
            // it completes synchronously.
            using (var mutex = new Mutex(false, CrossProcessMutexName))
            {
                if (!mutex.WaitOne(MaxFriendsBatchSize))
                {
                    ShowToast("Already running a sync");
                    return true;
                }
                mutex.ReleaseMutex();
            }

            return false;
        }

        /// <summary>Syncs contacts, birthdays and calendars</summary>
        public static async Task<bool> Sync(bool force = false)
        {
            ShowToast("Starting sync");

            using (var mutex = new Mutex(false, CrossProcessMutexName))
            {
                // If another holder keeps the mutex past the 500 ms wait, the run returns false
                // before changing any state and without going through Complete.
                if (!mutex.WaitOne(MaxFriendsBatchSize))
                {
                    ShowToast("Already running a sync");
                    return false;
                }
                bool success = true;
                try
                {
                        tokenSource = new CancellationTokenSource();
                        
                        // Only a forced run gets the cancellable token; an unforced run gets a
                        // default token that never signals, so CancelSync cannot stop it.
                        CancellationToken cancellationToken = !force ? new CancellationToken() : tokenSource.Token;
                        // Must exist before the first GetNextFriendsList call, which adds to it.
                        friendIdList = new List<string>();

                        // Get list of friends
                        List<Facebook.Models.User> friends = await GetNextFriendsList();
                        bool success2 = true;

                        // Do First time sync if necessary
                        if (!IsFirstSyncComplete && !force)
                        {
                            // SyncFirstTime advances FriendOffset as it pages. On success the
                            // offset is reset and the list dropped, so the full pass re-reads from
                            // the first page. Example: 1200 friends leave the offset at 1200 after
                            // the first pass; it goes back to 0 and the page at offset 0 is
                            // fetched again.
                            success2 = await SyncFirstTime(friends, force, cancellationToken);

                            // If the first sync succeeded, start over for the full sync
                            if (success2)
                            {
                                friends = null;
                                FriendOffset = 0;
                            }

                        }

                        // Get the friends again if the list was reset.
                        if (friends == null)
                        {
                            friends = await GetNextFriendsList();
                        }

                        ShowToast("Starting delta sync");

                        // A full page means more friends may follow, so the chunked path takes
                        // over and keeps querying until a page comes back empty.
                        try
                        {
                            // Determine whether to do full sync with photos.  If less than a 500 were returned then we know we're at the end.
                            if (friends.Count < MaxFriendsBatchSize)
                            {
                                // Go get the people, and if need be the pictures
                                success2 = await SyncContacts(friends, force, cancellationToken);
                            }
                            else
                            {
                                success2 = await SyncContactsInChunks(friends, force, cancellationToken);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Contact failures are logged and recorded here, so calendars and
                            // clean-up below still run.
                            ShowToast("PeopleSync.EX: " + ex.ToString());
                            success2 = false;
                        }

                        // Mark the sync with photos as complete if successful
                        if (success2)
                        {
                            IsFirstSyncWithPhotosComplete = true;
                        }

                        ShowToast("Starting calendars");

                        Facebook.SocialIntergration.Sync.Calendars calendar = new Facebook.SocialIntergration.Sync.Calendars();
                        // Calendar sync runs whether or not the contact pass succeeded; its result
                        // only feeds the overall outcome.
                        bool calSuccess = await calendar.Sync(cancellationToken);
                        calendar = null;

                        if (!force)
                        {
                            GC.Collect();
                        }

                        ShowToast("Calendars complete");

                        ShowToast("Contact Clean up started");

                        // friendIdList holds every friend fetched in this run, across both passes
                        // when a first sync ran. The list returned here drives birthday removal
                        // below, which is skipped when the list is null or empty.
                        List<string> validUsers = await Facebook.SocialIntergration.Sync.PhoneContacts.CleanUpNotFoundFriends(friendIdList);

                        ShowToast("Contact Clean up completed");

                        //Birthday Clean up
                        if (validUsers != null && validUsers.Any())
                        {
                            ShowToast("Birthday Clean up started");

                            Facebook.SocialIntergration.Sync.Birthdays calendars = new Facebook.SocialIntergration.Sync.Birthdays();
                            await calendars.RemoveBirthdaysForUsers(validUsers);

                            ShowToast("Birthday Clean up completed");
                        }

                        // The offset is reset only after a successful contact pass; on failure it
                        // stays where paging stopped, and the next run's first query starts there.
                        if (success2)
                            FriendOffset = 0;

                        // The last sync time in user settings is written only when contacts and
                        // calendars both succeeded; a failure in either makes the result false.
                        if (!calSuccess || !success2)
                            success = false;
                        else
                            UserSettings.SetLastSyncDateTime(DateTime.Now);

                }
                catch (System.Threading.ThreadAbortException)
                {
                    ShowToast("Foreground sync aborted");
                    success = false;
                }
                catch (Exception ex)
                {
                    // Any other exception still reaches the final log line and Complete, so the
                    // token source is cleared and false is returned.
                    ShowToast("Failed: " + ex.Message);
                    success = false;
                }

                ShowToast("Background sync completed");
                
                return Complete(success);
            }
        }

        private static async Task<List<Facebook.Models.User>> GetNextFriendsList()
        {
            ShowToast("Getting friends from " + FriendOffset);

            // The page start comes from FriendOffset, so callers must advance the offset between
            // calls or the same page comes back.
            List<Facebook.Models.User> friendList = await FacebookData.Current.Query<List<Facebook.Models.User>>(FqlQueries.GetFriends(SyncHelper.MaxFriendsBatchSize, SyncHelper.FriendOffset, AppSettings.CurrentUserId), true);

            ShowToast(string.Format("Got {0} friends", friendList.Count));

            foreach (Facebook.Models.User user in friendList)
            {
                // Duplicate IDs are skipped, which matters when Sync re-reads pages after the
                // first pass.
                if (!friendIdList.Contains(user.UserId))
                    friendIdList.Add(user.UserId);
            }

            return friendList;
        }

        /// <summary>Does the first sync, storing only the contact metadata</summary>
        private static async Task<bool> SyncFirstTime(List<Facebook.Models.User> friends, bool force, CancellationToken cancellationToken)
        {
            ShowToast("Starting first sync");
            bool success = true;

            // On the first sync, we only sync contact metadata
            try
            {

                // If we don't have 500 people from Facebook, just do 1 pass
                if (friends.Count < MaxFriendsBatchSize)
                {
                    // The trailing true selects metadata-only mode, which skips birthdays and
                    // stores only contact details.
                    success = await SyncContacts(friends, force, cancellationToken, true);
                }
                else
                {
                    success = await SyncContactsInChunks(friends, force, cancellationToken, true);
                }
            }
            catch (Exception ex)
            {
                ShowToast("PeopleSync.EX: " + ex.ToString());
                success = false;
            }


            // IsFirstSyncComplete is set only on success, so a failed first pass runs again on the
            // next unforced Sync.
            if (success)
            {
                IsFirstSyncComplete = true;
                ShowToast("First sync completed");
            }

            return success;
        }

        /// <summary>Syncs birthdays and contacts for a single batch of friends</summary>
        private static async Task<bool> SyncContacts(List<Facebook.Models.User> friends, bool force, CancellationToken cancellationToken, bool justContactMetadata = false)
        {

            bool success = true;
   
            // Birthdays are skipped in metadata-only mode; otherwise their result is combined with
            // the contact result at the end. Offset 0 is passed whatever FriendOffset holds.
            if (!justContactMetadata)
            {
                // Birthdays must be synced first because people look up their info
                Facebook.SocialIntergration.Sync.Birthdays calendars = new Facebook.SocialIntergration.Sync.Birthdays();
                success = await calendars.Sync(friends, force, cancellationToken, 0);

                calendars = null;
                ShowToast(string.Format("Birthdays done. success: {0}", success));
            }

            if (!force)
            {
                GC.Collect();
            }

           

            bool success2 = true;

            // Sync for People
            Facebook.SocialIntergration.Sync.PhoneContacts people = new Facebook.SocialIntergration.Sync.PhoneContacts();

            if (justContactMetadata)
            {
                // Both flags are true because a single pass is both the first and the last chunk;
                // the chunked path sets the same flags only for its first chunk and its last page.
                success2 = await people.SyncMetaData(friends, true, true, cancellationToken, 0);
            }
            else
            {
                // The second flag is true only while IsFirstSyncComplete is unset, that is, on
                // forced runs or after a failed first pass.
                success2 = await people.SyncDelta(friends, !IsFirstSyncComplete, true, force, cancellationToken, 0);
            }

            people = null;


            if (!force)
            {
                GC.Collect();
            }
            
            return success && success2;
        }

        /// <summary>Handles chunking of contacts and their pictures into blocks of 500</summary>
        private static async Task<bool> SyncContactsInChunks(List<Facebook.Models.User> friends, bool force, CancellationToken cancellationToken, bool justContactMetadata = false)
        {
            // The flag for first-chunk work is true only for the first chunk, and only when paging
            // began at offset 0; a run resumed from a saved offset never sets it.
            bool syncCalendars = FriendOffset == 0;
            bool success = true;
            bool success2 = true;
            // Ends when a page comes back empty. Example: 1200 friends from offset 0 give pages of
            // 500, 500 and 200. The 200 page is flagged as last, the offset ends at 1200, and the
            // fourth query returns no friends.
            while (friends.Count > 0)
            {
                if (!justContactMetadata)
                {
                    bool success3 = true;
                    // Get all the calendars
                    try
                    {
                        // Birthdays must be synced first because people look up their info
                        Facebook.SocialIntergration.Sync.Birthdays calendars = new Facebook.SocialIntergration.Sync.Birthdays();
                        success3 = await calendars.Sync(friends, force, cancellationToken, FriendOffset);

                        calendars = null;
                    }
                    catch (Exception ex)
                    {
                        success3 = false;
                        ShowToast("SiC.Bday.EX: " + ex.ToString());
                    }
                    finally
                    {
                        // A birthday failure is logged and kept in the overall result, but it does
                        // not stop the people sync or later chunks.
                        success = success && success3;
                    }
                }

                if (!force)
                {
                    GC.Collect();
                }

                // Get all the people
                try
                {
                    Facebook.SocialIntergration.Sync.PhoneContacts people = new Facebook.SocialIntergration.Sync.PhoneContacts();

                    if (justContactMetadata)
                    {
                        success2 = await people.SyncMetaData(friends, friends.Count < SyncHelper.MaxFriendsBatchSize, syncCalendars, cancellationToken,FriendOffset);
                    }
                    else
                    {
                        success2 = await people.SyncDelta(friends, friends.Count < SyncHelper.MaxFriendsBatchSize && !SyncHelper.IsFirstSyncComplete, syncCalendars, force, cancellationToken, FriendOffset);
                    }
                }
                catch (Exception ex)
                {
                    success2 = false;
                    ShowToast("SiC.Bday.EX: " + ex.ToString());
                }
                finally
                {
                    // Cleared in finally so later chunks never repeat the first-chunk work, even
                    // if this chunk threw.
                    syncCalendars = false;
                    success = success && success2;
                }

                // The offset advances whether or not the chunk succeeded, so a failed page is not
                // retried within this loop.
                FriendOffset += friends.Count;
                friends = await GetNextFriendsList();

                if (!force)
                {
                    GC.Collect();
                }

            }

            ShowToast("Chunking finished, success:" + (success && success2).ToString());

            return success && success2;

        }

        /// <summary>Clears the cancellation source and returns the result</summary>
        public static bool Complete(bool result)
        {
            // Dropping the source makes a later CancelSync do nothing.
            tokenSource = null;
            return result;
        }

        /// <summary>Writes the log file and records the sync activity time</summary>
        public static void ShowToast(string message)
        {
            // Every progress message updates LastSyncActivity, so that setting shows when the sync
            // last made progress, not when it finished.
            Log.Write(message);
            LastSyncActivity = DateTime.Now;
        }

        /// <summary>If sync is in process, cancel it</summary>
        public static void CancelSync()
        {
            // Does nothing when no run holds a source.
            if (tokenSource != null)
                tokenSource.Cancel();
        }


        /// <summary> 
        /// Only used if friend is missing from the phone store
        /// Very inefficent updating process
        /// </summary>
        public static async Task<bool> SyncContact(Facebook.Models.User fbUser)
        {

            Boolean success = true;

            try
            {
                // The contact is matched by its remote ID, the Facebook user ID. When no match is
                // found, nothing is written and true is returned. A null fbUser throws inside the
                // try and yields false.
                ContactStore contactStore = await ContactStore.CreateOrOpenAsync();
                StoredContact contact = await contactStore.FindContactByRemoteIdAsync(fbUser.UserId);

                // If the contact is found update it.
                // Metadata update is already taken care of at this point, but we need to update the profile pic.
                if (contact != null)
                {
                    Facebook.SocialIntergration.Sync.PhoneContacts phoneContact = new Facebook.SocialIntergration.Sync.PhoneContacts();
                    success = await phoneContact.UpdateContact(fbUser, contact, true, true, true);
                    phoneContact = null;
                }
            }
            catch (Exception ex)
            {
                Facebook.Services.Log.Write("SyncContact failed: " + ex.ToString());
                success = false;
            }

            return success;
        }

        /// <summary> 
        /// Only used if Event is missing from the phone store
        /// Very inefficent updating process
        /// </summary>
        public static async Task<bool> SyncEvent(Facebook.Models.Event fbEvent)
        {

            Boolean success = true;

            // A null event counts as success with no work done.
            if (fbEvent != null)
            {
                try
                {
                    Facebook.SocialIntergration.Sync.Calendars calendar = new Facebook.SocialIntergration.Sync.Calendars();
                    List<Facebook.Models.Event> events = new List<Facebook.Models.Event>();
                    events.Add(fbEvent);
                    // The single event goes through the batch update with a default token, so
                    // CancelSync cannot stop it.
                    success = await calendar.UpdateEventsList(events, new CancellationToken());
                    calendar = null;
                }
                catch (Exception ex)
                {
                    Facebook.Services.Log.Write("SyncEvent failed: " + ex.ToString());
                    success = false;
                }
            }

            return success;
        }
        #endregion
    }
}
