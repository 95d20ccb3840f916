/*
 * Copies a list of users into the phone's contact store, creating or updating one stored contact
 * per user with the user's id as its remote id. It can also refresh a "me" contact for the
 * signed-in user. SyncMetaData and SyncDelta both go through Sync, which opens the store,
 * optionally sets up the me contact, then runs one DoPartialSync task per sublist of friends
 * concurrently. Each task calls FindContact and UpdateContact for its users, and all tasks share
 * the count field under countLock for progress toasts. CleanUpNotFoundFriends is separate: it
 * deletes stored contacts whose remote id is no longer in a given list.
 */
namespace Facebook.SocialIntergration.Sync
{
    using System;
    using System.Collections.Generic;
    using System.Net;
    using System.Net.Http;
    using System.Runtime.InteropServices.WindowsRuntime;
    using System.Threading;
    using System.Threading.Tasks;

    using Facebook.Helpers;
    using Facebook.Models;
    using Helpers;
    using Services;
    using static Facebook.Services.AppAndUserSettings;
    using System.IO;
    using Windows.Phone.PersonalInformation;
    using Windows.Phone.PersonalInformation.Provisioning;
    using Windows.Storage;
    using Windows.Storage.Streams;
    using Windows.System;
    using Windows.UI.Xaml.Media.Imaging;
    using User = Models.User;

    public class PhoneContacts
    {
        /// <summary>
        /// Running number of processed users. Sync resets it to startIndex, and the concurrent
        /// DoPartialSync tasks increment it, so it must only be touched while holding countLock.
        /// </summary>
        private int count;
        private object countLock = new object();

        /// <summary>
        /// Runs Sync with isDeltaSync false, so the list is split with 6 and no photos are
        /// downloaded, neither for the me contact nor for friends. Force is left false, so
        /// UpdateContact only rewrites names and properties.
        /// </summary>
        public async Task<bool> SyncMetaData(List<User> friends, bool associateOnCompletion = false, bool syncMe = true, CancellationToken token = default(CancellationToken), int startIndex = 0)
        {
            SyncHelper.ShowToast("SyncMetaData started");
            var completed = await Sync(friends, false, associateOnCompletion, syncMe, token: token, startIndex: startIndex);

            return completed;
        }

        /// <summary>
        /// Runs Sync with isDeltaSync true, so the list is split with 2 and photos are fetched for
        /// users whose update time is newer. The force flag is passed through so every contact is
        /// rewritten and re-photographed.
        /// </summary>
        public async Task<bool> SyncDelta(List<User> friends, bool associateOnCompletion = false, bool syncMe = true, bool force = false, CancellationToken token = default(CancellationToken), int startIndex = 0)
        {
            SyncHelper.ShowToast("Delta Sync started");
            var completed = await Sync(friends, true, associateOnCompletion, syncMe, force, token, startIndex: startIndex);

            return completed;
        }

        /// <summary>
        /// If you send something that requires more time - don't await it to make sure the function
        /// exits as a result
        /// </summary>
        private async Task<bool> Sync(List<User> friends, bool isDeltaSync=true, bool associateOnCompletion = false, bool syncMe = true, bool force=false, CancellationToken token = default(CancellationToken), int startIndex = 0)
        {
            // Progress numbering continues from startIndex. For example, a batch started at 40
            // shows its first progress toast after 20 users, when count reaches 60.
            count = startIndex;

            var contactStore = await ContactStore.CreateOrOpenAsync();

            if (syncMe)
            {
                // isDeltaSync is used as the photo flag. SetupMeContact catches its own errors and
                // returns false, and that result is ignored, so the friend sync runs even if the
                // me contact fails.
                await SetupMeContact(contactStore, isDeltaSync);
                SyncHelper.ShowToast("Sync Me completed");
            }

            var allTasks = new List<Task>();
            // The argument passed to Split is 2 for delta and 6 for metadata syncs. Each resulting
            // sublist becomes one concurrent task below.
            var splitUsers = friends.Split(isDeltaSync ? 2 : 6);


            for (var i = 0; i < splitUsers.Count; i++)
                allTasks.Add(DoPartialSync(contactStore, splitUsers[i], token, isDeltaSync, force));

            // Each task checks the token before every user, so after cancellation this waits only
            // for the users already in progress.
            await Task.WhenAll(allTasks.ToArray());
            allTasks.Clear();
            splitUsers = null;
            // A cancelled run returns false and skips both the completion toast and the account
            // association.
            if (token.IsCancellationRequested)
                return false;

            SyncHelper.ShowToast(
                String.Format("Sync {0} complete: ",
                    startIndex));

            if (associateOnCompletion)
            {
                Log.Write("Replacing native account");
                // This call is not awaited, so Sync returns true without waiting for the
                // association to finish, as the summary comment describes.
                ContactPartnerProvisioningManager.AssociateSocialNetworkAccountAsync(contactStore, "FB",
                    AppSettings.CurrentUserId);
            }

            return true;
        }

        /// <summary>
        /// Do the actual syncing
        /// </summary>
        private async Task<bool> DoPartialSync(ContactStore contactStore, List<User> userList,
            CancellationToken token, bool syncPhotos, bool force=false)
        {
            // Users in one sublist are handled one at a time. Parallelism comes only from the
            // multiple sublists.
            foreach (var fbUser in userList)
            {
                if (token.IsCancellationRequested)
                    break;

                // FindContact returns null both when no contact matches and when the lookup
                // throws. In either case a new contact is created with the user's id as its remote
                // id.
                var contact = await FindContact(contactStore, fbUser.UserId);
                if(contact == null)
                {
                    contact = new StoredContact(contactStore);
                    contact.RemoteId = fbUser.UserId;
                }
               
                    // The bool result is ignored: UpdateContact reports failures itself through a
                    // toast, and the counter below still advances.
                    await UpdateContact(fbUser, contact, syncPhotos, force);

                lock (countLock)
                {
                    count++;
                    // The check runs inside the lock, so exactly one task shows a toast at each
                    // multiple of 20, counted across all tasks.
                    if (count % 20 == 0)
                        SyncHelper.ShowToast(String.Format("{0} complete, {1}mb",
                        count, (MemoryManager.AppMemoryUsage / (1024.00)).ToString("00.00"))); 
                }
            }

            return true;
        }

        private async Task<StoredContact> FindContact(ContactStore contactStore, string userId)
        {
            StoredContact fbUserContact = null;
            try
            {
                // A null store or an empty id skips the query and returns null. An exception is
                // shown in a toast and also yields null.
                if (contactStore != null && !string.IsNullOrEmpty(userId))
                    fbUserContact = await contactStore.FindContactByRemoteIdAsync(userId);
            }
            catch (Exception e)
            {
                SyncHelper.ShowToast("Could not find contact: " + userId + ". ex: " + e.ToString());
            }

            return fbUserContact;
        }
        
        /// <summary>
        /// Set some initial metdata for your contact
        /// </summary>
        internal async Task<bool> UpdateContact(User fbUser, StoredContact contact, bool updatePhoto, bool force=false, bool useBestPicture=false)
        {
            var result = false;
            var updated = false;
         
            try
            {
                DateTimeOffset lastUpdatedTime = DateHelper.ConvertToDateTime(fbUser.UpdatedTime);
                // Clamps a future update time to now, so the date later stored on the contact is
                // never ahead of the clock.
                if (lastUpdatedTime > DateTimeOffset.Now)
                    lastUpdatedTime = DateTimeOffset.Now;
                
                var initialProperties = await contact.GetPropertiesAsync();
                // When force is set, metadata is rewritten even if the contact is already current.
                if (lastUpdatedTime > contact.DisplayPictureDate || force)
                {
                    updated = true;

                    contact.GivenName = fbUser.FirstName;
                    contact.FamilyName = fbUser.LastName;
                    

                    initialProperties.AddOrUpdateKey(KnownContactProperties.Email, fbUser.Email);
                    
                    //to the middle name slot that is. 
                    initialProperties.AddOrUpdateKey(KnownContactProperties.AdditionalName, fbUser.MiddleName);

                    DateTime dTime;
                    if (DateTime.TryParse(fbUser.BirthdayDate, out dTime))
                    {
                        var now = DateTime.Now;
                        // A birthday whose year equals the current year, as DateTime.TryParse
                        // produces for a month-and-day string such as "05/14", is stored with the
                        // fixed year 1753. Other birthdays keep their year, and both are set to
                        // midnight UTC.
                        if (now.Year == dTime.Year)
                            dTime = new DateTime(1753, dTime.Month, dTime.Day, 0, 0, 0, DateTimeKind.Utc);
                        else
                            dTime = new DateTime(dTime.Year, dTime.Month, dTime.Day, 0, 0, 0, DateTimeKind.Utc);

                        initialProperties.AddOrUpdateKey(KnownContactProperties.Birthdate, new DateTimeOffset(dTime));
                    }

                    if (fbUser.Phones != null)
                    {
                        foreach (var phone in fbUser.Phones)
                        {
                            // Type names are compared exactly. Other phone types are skipped, and
                            // a later phone of the same type overwrites an earlier one.
                            if (phone.PhoneType == "Mobile")
                                initialProperties.AddOrUpdateKey(KnownContactProperties.MobileTelephone, phone.ToString());
                            else if (phone.PhoneType == "Home")
                                initialProperties.AddOrUpdateKey(KnownContactProperties.Telephone, phone.ToString());
                            else if (phone.PhoneType == "Work")
                                initialProperties.AddOrUpdateKey(KnownContactProperties.WorkTelephone, phone.ToString());
                        }
                    }

                    if (fbUser.CurrentAddress != null)
                    {
                        var fbAddress = new ContactAddress();
                        // A null street or city is stored as an empty string rather than null.
                        fbAddress.StreetAddress = fbUser.CurrentAddress.Street ?? string.Empty;
                        fbAddress.Locality = fbUser.CurrentAddress.City ?? string.Empty;
                        initialProperties.AddOrUpdateKey(KnownContactProperties.Address, fbAddress);
                    }


                }

                if (updatePhoto)
                {
                    //No point in changing the picture, if it is up to date
                    if (lastUpdatedTime <= contact.DisplayPictureDate && SyncHelper.IsFirstSyncComplete)
                        updatePhoto = false;
                }

                // force downloads the picture even for a metadata sync, where updatePhoto is
                // false.
                if (updatePhoto || force)
                {
                    try
                    {
                        await SetContactPicture(contact, (useBestPicture ? fbUser.BestPicture : fbUser.PictureLarge), force);
                        updated = true;

                        // The date is set only after the picture succeeds. A failed download is
                        // swallowed, so the contact keeps its old date and the next sync tries
                        // again.
                        contact.DisplayPictureDate = lastUpdatedTime;
                    }
                    catch (Exception e)
                    {

                    }
                 
                }

                // Nothing is saved when neither metadata nor picture changed, which leaves the
                // stored contact untouched.
                if (updated)
                    await contact.SaveAsync();

                result = true;
            }
            catch (Exception exception)
            {
                SyncHelper.ShowToast("Save contact failed: " + exception.Message);
                result = false;
            }

            //Just do a simple cleanup here, you're not doing anything huge anyway
            if(force == false)
                GC.Collect();

            return result;
        }

        /// <summary>
        /// Downloads the image at url and streams it into the contact's display picture. Request or
        /// download errors are not caught here, so they propagate to the caller, which catches
        /// them.
        /// </summary>
        private async Task SetContactPicture(StoredContact storedContact, string url, bool force=false)
        {
            WebRequest request = WebRequest.Create(url);
            using (WebResponse response = await request.GetResponseAsync())
            using (Stream stream = response.GetResponseStream())
            {
                await storedContact.SetDisplayPictureAsync(stream.AsInputStream());
                await stream.FlushAsync();
            }
        }

        /// <summary>
        /// Finds the contact whose remote id is the current user id, or creates it as the me
        /// contact. It then fills the names from UserSettings, sets a mobile number, optionally
        /// sets the picture and saves. Any error is logged and returns false.
        /// </summary>
        private async Task<bool> SetupMeContact(ContactStore contactStore, bool syncPhoto=true)
        {
            try
            {
                var me = await contactStore.FindContactByRemoteIdAsync(AppSettings.CurrentUserId);
                if (me == null)
                    me = await contactStore.CreateMeContactAsync(AppSettings.CurrentUserId);

                me.GivenName = UserSettings.FirstName;
                me.FamilyName = UserSettings.LastName;
                var initialProperties = await me.GetPropertiesAsync();
                initialProperties.AddOrUpdateKey(KnownContactProperties.MobileTelephone, "000");

                if(syncPhoto)
                    await SetContactPicture(me, UserSettings.PictureLarge);

                await me.SaveAsync();
                return true;
            }
            catch (Exception e)
            {
                Log.Write("CONTACT SYNC FAILED: Setup me contact failed with the following error: " + e.ToString());
                return false;
            }
        }

        /// <summary>
        /// Opens the store independently of any sync, requesting only the remote id field. It
        /// deletes every contact whose remote id is missing from friendIds, except the signed-in
        /// user's own contact, and returns the ids removed.
        /// </summary>
        public static async Task<List<string>> CleanUpNotFoundFriends(List<string> friendIds)
        {
            var idsRemoved = new List<string>();

            try
            {
                var store = await ContactStore.CreateOrOpenAsync();

                var queryOptions = new ContactQueryOptions();
                queryOptions.DesiredFields.Add("RemoteID");
                var contacts = await store.CreateContactQuery(queryOptions).GetContactsAsync();

                foreach (var item in contacts)
                {
                    // friendIds.Contains is a linear search, so the loop costs roughly contacts
                    // times ids.
                    if (!friendIds.Contains(item.RemoteId) && item.RemoteId != AppSettings.CurrentUserId)
                    {
                        idsRemoved.Add(item.RemoteId);
                        await store.DeleteContactAsync(item.Id);
                    }
                }
            }
            catch (Exception e)
            {
                // On failure the loop stops, and only the ids already deleted before the error are
                // returned.
                SyncHelper.ShowToast("Clean up failed: " + e.ToString());
            }

            return idsRemoved;
        }
    }
}
