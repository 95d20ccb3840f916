/*
 * Mirrors the signed-in user's friend list into the phone's ContactStore through a full Sync, a
 * FinishSync that resumes one, and Update, UpdateContact and UpdateContactPicture, which refresh
 * entries. A full run creates or refreshes the me contact, writes each friend's fields with a
 * placeholder picture, downloads each stored contact's real picture, and then deletes stored
 * contacts that no friend matched. Friends and contacts are split round-robin into five lists that
 * are processed as concurrent tasks. Progress is kept in static fields and in
 * UserSettings.SavedContacts and SavedContactsProfilePictures, which are cleared only when a run
 * reaches its end, so FinishSync can skip work already done. The isUpdate flag decides whether
 * saved contacts are recorded in that progress list.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Windows.Storage;
using Windows.Storage.Streams;
using Facebook.Helpers;
using Facebook.Localization;
using Facebook.Models;
using Facebook.Services;
using static Facebook.Services.AppAndUserSettings;
using Facebook.ViewModels;
using PhoneVoIPApp.Agents.Helpers;
using Windows.Phone.PersonalInformation;
using Windows.Phone.PersonalInformation.Provisioning;

namespace PhoneVoIPApp.Agents.Sync
{
    public static class PhoneContacts
    {
        /// <summary>
        /// Extended-property key holding the picture URL last written to a contact;
        /// UpdateContactPicture compares it with the friend's BestPicture to decide whether to
        /// download again.
        /// </summary>
        private const string LargeProfilePictureExtendedPropertyName = "Facebook.CutomProperties.LargeProfilePictureUrl";
        /// <summary>
        /// Extended-property key holding the friend's UpdatedTime string as last stored;
        /// UpdateContact compares it with the incoming UpdatedTime.
        /// </summary>
        private const string LastUpdatedExtendedPropertyName = "Facebook.CutomProperties.LastUpdated";
        /// <summary>
        /// Stored contacts not yet matched to a friend during a run. SetupFriendContacts fills it
        /// with every stored contact and SaveContacts drops each match, so what remains goes to
        /// CleanUpNotFoundFriends for deletion. It is null until the first SetupFriendContacts call
        /// with a non-empty list.
        /// </summary>
        private static List<StoredContact> phoneContacts = null;
        /// <summary>
        /// Remote ids saved in this run. UpdateContactWithFriend appends to it only when isUpdate
        /// is false and persists it as UserSettings.SavedContacts, so FinishSync can skip those
        /// friends.
        /// </summary>
        private static List<string> savedFriends = null;
        /// <summary>
        /// Remote ids whose picture step has completed; persisted after each contact as
        /// UserSettings.SavedContactsProfilePictures.
        /// </summary>
        private static List<string> savedFriendsProfilePics = null;
        /// <summary>
        /// Newest friend UpdatedTime seen by SaveContacts; SetupFriendContacts stores it as
        /// AppSettings.LastContactSync, the threshold that Update compares against.
        /// </summary>
        private static DateTime lastSync = default(DateTime);
        /// <summary>
        /// True on the single-contact and incremental update paths, which keeps
        /// UpdateContactWithFriend from touching savedFriends; those paths do not initialise that
        /// list.
        /// </summary>
        private static bool isUpdate = false;

        /// <summary>
        /// Full sync that reports progress to PeopleHubSettingsVm at 20, 60 and 90 percent. It
        /// returns false only when an exception reaches its own catch; the helpers log and swallow
        /// most errors, so true does not mean every contact was written.
        /// </summary>
        public static async Task<bool> Sync(CancellationToken token = default(CancellationToken))
        {
            var resul = false;
            // ContactsSyncing is saved as true before any work and reset only at the end of the
            // try block; if the run throws, it stays true and the saved progress lists are kept
            // for FinishSync.
            UserSettings.ContactsSyncing = true;
            AppAndUserSettings.Save();
            resul = true;
            try
            {
                // Starts from DateTime's default value so that later friend times in SaveContacts
                // replace it.
                lastSync = new DateTime();
                isUpdate = false;
                // Fresh lists, so the progress recorded in this run starts empty; they are written
                // back to UserSettings as contacts and pictures are handled.
                savedFriends = new List<string>();
                savedFriendsProfilePics = new List<string>();
                var contactStore = await ContactStore.CreateOrOpenAsync();

                await PeopleHubSettingsVm.UpdateStatus(StringLibrary.SyncMyProfile);
                await SetupMeContact(contactStore);

                await PeopleHubSettingsVm.UpdateProgress(20);
                await PeopleHubSettingsVm.UpdateStatus(StringLibrary.SyncFriends);

                var friends = FriendsService.Current.Friends;
                await SetupFriendContacts(contactStore, friends, token);

                await PeopleHubSettingsVm.UpdateProgress(60);
                await PeopleHubSettingsVm.UpdateStatus(StringLibrary.SyncFriendsPhotos);

                // The query runs after friends are saved, so the picture pass sees newly created
                // contacts as well as the me contact and any contacts not yet deleted.
                var existingContactsQuery = contactStore.CreateContactQuery();
                var contacts = await existingContactsQuery.GetContactsAsync();
                await SetupFriendContactPictures(contactStore, contacts.ToList(), token);

                await PeopleHubSettingsVm.UpdateProgress(90);
                // phoneContacts now holds only stored contacts that SaveContacts did not match to
                // a friend, and CleanUpNotFoundFriends deletes all of them except the me contact.
                // If the friend list was empty, SetupFriendContacts left phoneContacts unchanged,
                // possibly null, and then nothing is deleted.
                await CleanUpNotFoundFriends(contactStore, phoneContacts, token);

                // Clearing the progress lists marks the run as finished, so a later FinishSync has
                // nothing to skip.
                UserSettings.SavedContacts = new List<string>();
                UserSettings.SavedContactsProfilePictures = new List<string>();
                UserSettings.ContactsSyncing = false;
                AppAndUserSettings.Save();
            }
            catch
            {
                resul = false;
            }

            return resul;
        }

        /// <summary>
        /// Resumes a sync from the ids recorded in UserSettings: friends whose id is not in
        /// SavedContacts are saved, and contacts whose RemoteId is not in
        /// SavedContactsProfilePictures get a picture. On success it also stamps LastSyncDateTime,
        /// refreshes the settings view and sets FirstIntegrateSyncCompleted.
        /// </summary>
        public static async Task<bool> FinishSync()
        {
            var resul = false;

            resul = true;
            // isUpdate must be false here so the friends saved now are appended to savedFriends,
            // which the clean-up filter below reads.
            isUpdate = false;
            UserSettings.ContactsSyncing = true;
            AppAndUserSettings.Save();

            try
            {
                var contactStore = await ContactStore.CreateOrOpenAsync();
                await SetupMeContact(contactStore);


                // Progress list left by Sync or by an earlier FinishSync; after a completed run it
                // is empty, and then every friend is saved again.
                savedFriends = UserSettings.SavedContacts;
                var notAddedFriends = new List<User>();
                foreach (var friend in FriendsService.Current.Friends)
                {
                    // found stays true only when no saved id equals this friend's id, meaning the
                    // friend still needs saving; with saved ids A and B, friend C is added and
                    // friend A is not.
                    var found = true;
                    foreach (var savedFriend in savedFriends)
                    {
                        if (savedFriend.Equals(friend.UserId))
                        {
                            found = false;
                        }
                    }

                    if (found)
                    {
                        notAddedFriends.Add(friend);
                    }
                }
                // Runs without a cancellation token. When notAddedFriends is empty,
                // SetupFriendContacts does nothing and leaves phoneContacts and LastContactSync
                // untouched. lastSync is not reset here, so the value written is the larger of its
                // current static value and the newly saved friends' times.
                await SetupFriendContacts(contactStore, notAddedFriends);


                // Picture progress from the earlier run; contacts listed here are skipped.
                savedFriendsProfilePics = UserSettings.SavedContactsProfilePictures;
                var notAddedProfilePics = new List<StoredContact>();
                var query = contactStore.CreateContactQuery();
                var friendContacts = await query.GetContactsAsync();
                foreach (var contact in friendContacts)
                {
                    // Same test as for friends: true means this contact's picture step has not
                    // been recorded.
                    var found = true;
                    foreach (var savedFriendsProfilePic in savedFriendsProfilePics)
                    {
                        if (savedFriendsProfilePic.Equals(contact.RemoteId))
                        {
                            found = false;
                        }
                    }

                    if (found)
                    {
                        notAddedProfilePics.Add(contact);
                    }
                }
                // Every stored contact whose RemoteId is unrecorded gets a picture, including the
                // me contact, which SetContactPictures handles from UserSettings.
                await SetupFriendContactPictures(contactStore, notAddedProfilePics);


                // Deletes leftover contacts from phoneContacts, skipping any whose RemoteId was
                // saved in this run or the earlier one. phoneContacts is refreshed only if the
                // SetupFriendContacts call above had friends to process; otherwise it is whatever
                // an earlier run in this process left, or null, which deletes nothing.
                await CleanUpNotFoundFriends(contactStore, phoneContacts?.Where(c => !savedFriends.Contains(c.RemoteId)).ToList());


                UserSettings.SavedContacts = new List<string>();
                UserSettings.SavedContactsProfilePictures = new List<string>();
                UserSettings.ContactsSyncing = false;
                UserSettings.LastSyncDateTime = DateTime.Now;
                PeopleHubSettingsVm.Current.UpdateUI();
                UserSettings.FirstIntegrateSyncCompleted = true;
                AppAndUserSettings.Save();
            }
            catch
            {
                resul = false;
            }

            return resul;
        }

        /// <summary>
        /// Updates a single contact
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        public static async Task<bool> UpdateContact(User user)
        {
            var resul = false;
            resul = true;
            // Keeps UpdateContactWithFriend from appending to savedFriends, which is still null
            // when no sync has run in this process.
            isUpdate = true;
            Log.Write("FACEBOOK Checking contact update");
            try
            {
                var contactStore = await ContactStore.CreateOrOpenAsync();

                var contact = await contactStore.FindContactByRemoteIdAsync(user.UserId);
                // A friend with no stored contact is ignored here; only the sync paths and Update
                // create contacts.
                if (contact != null)
                {
                    // A contact without the LastUpdated property is treated as changed. Otherwise
                    // it is refreshed only when the incoming time is strictly later: a stored time
                    // T with an incoming time equal to T skips the work.
                    bool hasUpdate = true;
                    var storedContactProps = await contact.GetExtendedPropertiesAsync();
                    if (storedContactProps.ContainsKey(LastUpdatedExtendedPropertyName))
                    {
                        DateTime storedDateTime = DateHelper.ConvertToDateTime(storedContactProps[LastUpdatedExtendedPropertyName].ToString());
                        hasUpdate = DateHelper.ConvertToDateTime(user.UpdatedTime) > storedDateTime;
                    }

                    if (hasUpdate)
                    {
                        //this friend has changed 
                        try
                        {
                            //get all the info again in case something has changed
                            await UpdateContactWithFriend(user, contact, new List<KeyValuePair<string, object>>() { new KeyValuePair<string, object>(LastUpdatedExtendedPropertyName, user.UpdatedTime) });

                            //set the image
                            await SetPictureOnContact(new Uri(user.BestPicture), contact, user.UpdatedTime);

                        }
                        catch (Exception exc)
                        {
                            // Failures of the refresh or of the picture download are logged and
                            // leave the result true.
                            Log.Write("FACEBOOK Contact Update Failed With This Exception: " + exc.Message);
                        }
                    }

                }

            }
            catch
            {
                resul = false;
            }

            return resul;
        }

        /// <summary>
        /// updates a single contact photo
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        public static async Task<bool> UpdateContactPicture(User user)
        {
            var resul = false;
            resul = true;
            Log.Write("FACEBOOK updating the contact: " + user.UserId);
            try
            {
                var contactStore = await ContactStore.CreateOrOpenAsync();

                var contact = await contactStore.FindContactByRemoteIdAsync(user.UserId);

                if (contact != null)
                {
                    // With no stored URL the picture is always downloaded; otherwise only when the
                    // stored URL and BestPicture differ ignoring case, so a stored ".../A.JPG" and
                    // a new ".../a.jpg" count as the same.
                    var hasUpdate = true;
                    var storedContactProps = await contact.GetExtendedPropertiesAsync();

                    if (storedContactProps.ContainsKey(LargeProfilePictureExtendedPropertyName))
                    {
                        var oldUrl = storedContactProps[LargeProfilePictureExtendedPropertyName].ToString();
                        var newUrl = user.BestPicture;

                        hasUpdate = string.Compare(oldUrl, newUrl, StringComparison.CurrentCultureIgnoreCase) != 0;
                    }

                    if (hasUpdate)
                    {
                        // The new URL is saved as an extended property in the same SaveAsync as
                        // the picture, so the next call compares against it. Only the picture is
                        // touched; the contact's other fields and its LastUpdated property are
                        // left unchanged.
                        await
                        SetPictureOnContact(new Uri(user.BestPicture), contact, user.UpdatedTime,
                            new[] { new KeyValuePair<string, object>(LargeProfilePictureExtendedPropertyName, user.BestPicture) }.ToList());
                    }

                }

            }
            catch (Exception exc)
            {
                // Here an error makes the method return false, and a download failure ends up here
                // because GetContactPicture runs outside SetPictureOnContact's try.
                Log.Write("FACEBOOK Contact Update Failed With This Exception: " + exc.Message);
                    resul = false;
            }

            return resul;
        }

        /// <summary>
        /// Incremental pass over all friends. Friends with no stored contact are created with
        /// fields and a picture, existing ones are refreshed only if their UpdatedTime is later
        /// than AppSettings.LastContactSync, and stored contacts matching no friend are deleted.
        /// </summary>
        public static async Task<bool> Update()
        {
            var resul = false;
            resul = true;
            // Keeps savedFriends untouched, since this path does not initialise it and records no
            // resume progress.
            isUpdate = true;

            UserSettings.ContactsSyncing = true;
            AppAndUserSettings.Save();

            Log.Write("FACEBOOK Checking for contact updates");
            try
            {
                var contactStore = await ContactStore.CreateOrOpenAsync();

                var existingContactsQuery = contactStore.CreateContactQuery();
                var contactList = await existingContactsQuery.GetContactsAsync();

                // Starts as every stored contact; each contact matched to a friend is removed, so
                // whatever is left after the loop has no friend and is deleted.
                var notFoundFriends = new List<StoredContact>(contactList);
                // Tracks the newest UpdatedTime among friends that already had a contact; newly
                // created contacts do not raise it. If none matched, the default DateTime is saved
                // below.
                var lastContactSync = new DateTime();
                foreach (var friend in FriendsService.Current.Friends)
                {
                    var contact = await contactStore.FindContactByRemoteIdAsync(friend.UserId);
                    // Creation is not wrapped in a per-friend try, so a failure here, such as a
                    // download error, jumps to the outer catch, ends the loop and leaves
                    // ContactsSyncing true with no clean-up.
                    if (contact == null)
                    {
                        //this friend has not been added to the phone yet
                        contact = new StoredContact(contactStore);

                        //get all the info
                        await UpdateContactWithFriend(friend, contact);

                        //set the image
                        await SetPictureOnContact(new Uri(friend.BestPicture), contact, friend.UpdatedTime);
                    }
                    else
                    {
                        notFoundFriends = notFoundFriends.RemoveContactFromList(contact);
                        var tempDateTime = DateHelper.ConvertToDateTime(friend.UpdatedTime);
                        lastContactSync = tempDateTime > lastContactSync ? tempDateTime : lastContactSync;

                        {
                            // Compared with the threshold saved by the previous run, not with the
                            // running maximum: with a stored threshold T, a friend updated at T is
                            // skipped and one updated after T is refreshed.
                            if (tempDateTime > AppSettings.LastContactSync)
                            {
                                //this friend has changed 
                                try
                                {
                                    //get all the info again in case something has changed
                                    await UpdateContactWithFriend(friend, contact);

                                    //set the image
                                    await SetPictureOnContact(new Uri(friend.BestPicture), contact, friend.UpdatedTime);

                                }
                                catch (Exception exc)
                                {
                                    // Logged and skipped so that one failing friend does not stop
                                    // the rest.
                                    Log.Write("FACEBOOK Contact Update Failed With This Exception: " + exc.Message);
                                }
                            }


                        }
                    }
                }

                // The new threshold is saved before clean-up runs, so it persists even if deletion
                // fails.
                UserSettings.ContactsSyncing = false;
                AppSettings.LastContactSync = lastContactSync;
                AppAndUserSettings.Save();

                // The me contact stays in notFoundFriends unless a friend shares its id, but
                // CleanUpNotFoundFriends skips it by RemoteId.
                await CleanUpNotFoundFriends(contactStore, notFoundFriends);

            }
            catch
            {
                resul = false;
            }

            return resul;
        }

        /// <summary>
        /// Finds the phone user's contact by AppSettings.CurrentUserId or creates it as the me
        /// contact, then sets its names from UserSettings and saves it. On any error it logs and
        /// returns false; the callers ignore the result.
        /// </summary>
        private static async Task<bool> SetupMeContact(ContactStore contactStore)
        {
            var resul = false;
            try
            {
                resul = true;
                StoredContact myContact = await contactStore.FindContactByRemoteIdAsync(AppSettings.CurrentUserId);

                if (myContact == null)
                {
                    // Create a Contact in the me contact list
                    myContact = await contactStore.CreateMeContactAsync(AppSettings.CurrentUserId);
                }

                // Set some identifying properties
                //this will show up in the people hub list
                myContact.GivenName = UserSettings.FirstName;
                myContact.FamilyName = UserSettings.LastName;

                //set phone dummy number so we can write to the extended properties on the contact

                // Set properties as a dictionary
                var storedContactProps = await myContact.GetPropertiesAsync();
                storedContactProps.AddOrUpdateKey(KnownContactProperties.MobileTelephone, "000");

                // Save the Contact
                await myContact.SaveAsync();
            }
            catch (Exception exc)
            {
                resul = false;
                Log.Write("CONTACT SYNC FAILED: Setup me contact failed with the following error: " + exc.Message);
            }

            return resul;
        }

        /// <summary>
        /// Saves friends into the store in five concurrent SaveContacts tasks, then records
        /// lastSync as AppSettings.LastContactSync and associates the store with the account of the
        /// current user. It does nothing for an empty list and logs rather than throws, so callers
        /// go on to the picture step.
        /// </summary>
        private static async Task SetupFriendContacts(ContactStore contactStore, List<User> friends, CancellationToken token = default(CancellationToken))
        {
            try
            {
                if (friends.Count > 0)
                {
                    var contact1 = new List<User>();
                    var contact2 = new List<User>();
                    var contact3 = new List<User>();
                    var contact4 = new List<User>();
                    var contact5 = new List<User>();

                    // Round-robin split: count cycles 0 to 4, so with seven friends, indices 0 to
                    // 4 go to contact1 to contact5 and indices 5 and 6 go to contact1 and
                    // contact2.
                    var count = 0;
                    for (var i = 0; i < friends.Count; i++)
                    {
                        if (count == 0)
                        {
                            contact1.Add(friends[i]);
                            count++;
                        }
                        else if (count == 1)
                        {
                            contact2.Add(friends[i]);
                            count++;
                        }
                        else if (count == 2)
                        {
                            contact3.Add(friends[i]);
                            count++;
                        }
                        else if (count == 3)
                        {
                            contact4.Add(friends[i]);
                            count++;
                        }
                        else
                        {
                            contact5.Add(friends[i]);
                            count = 0;
                        }
                    }

                    var existingContactsQuery = contactStore.CreateContactQuery();
                    var contacts = await existingContactsQuery.GetContactsAsync();
                    // phoneContacts is reset to every stored contact before the tasks start; each
                    // task drops the contacts it matches, leaving the unmatched ones for clean-up.
                    phoneContacts = new List<StoredContact>(contacts);

                    var t1 = SaveContacts(contactStore, contact1, token);
                    var t2 = SaveContacts(contactStore, contact2, token);
                    var t3 = SaveContacts(contactStore, contact3, token);
                    var t4 = SaveContacts(contactStore, contact4, token);
                    var t5 = SaveContacts(contactStore, contact5, token);

                    // Each task catches its own errors, so one list failing does not stop the
                    // others.
                    await Task.WhenAll(t1, t2, t3, t4, t5);



                    // Written only after all five tasks finish, so lastSync holds the newest
                    // UpdatedTime across every list.
                    AppSettings.LastContactSync = lastSync;
                    AppAndUserSettings.Save();

                    Log.Write("FACEBOOK app replacing native account");
                    // Runs after the contacts are saved, each time this method processes a
                    // non-empty list.
                    await ContactPartnerProvisioningManager.AssociateSocialNetworkAccountAsync(contactStore, "FB", AppSettings.CurrentUserId);




                }
            }
            catch (Exception exc)
            {
                Log.Write("FACEBOOK Failed to sync contacts with exception " + exc.Message);
            }
        }

        /// <summary>
        /// Uses the same five-way round-robin split as SetupFriendContacts, applied to stored
        /// contacts, with SetContactPictures downloading the pictures of each list concurrently. An
        /// empty list does nothing, and errors are logged, not thrown.
        /// </summary>
        private static async Task SetupFriendContactPictures(ContactStore contactStore, List<StoredContact> contacts, CancellationToken token = default(CancellationToken))
        {
            try
            {
                if (contacts.Count > 0)
                {

                    var contact1 = new List<StoredContact>();
                    var contact2 = new List<StoredContact>();
                    var contact3 = new List<StoredContact>();
                    var contact4 = new List<StoredContact>();
                    var contact5 = new List<StoredContact>();

                    var count = 0;
                    for (var i = 0; i < contacts.Count; i++)
                    {
                        if (count == 0)
                        {
                            contact1.Add(contacts[i]);
                            count++;
                        }
                        else if (count == 1)
                        {
                            contact2.Add(contacts[i]);
                            count++;
                        }
                        else if (count == 2)
                        {
                            contact3.Add(contacts[i]);
                            count++;
                        }
                        else if (count == 3)
                        {
                            contact4.Add(contacts[i]);
                            count++;
                        }
                        else
                        {
                            contact5.Add(contacts[i]);
                            count = 0;
                        }
                    }

                    var t1 = SetContactPictures(contactStore, contact1, token);
                    var t2 = SetContactPictures(contactStore, contact2, token);
                    var t3 = SetContactPictures(contactStore, contact3, token);
                    var t4 = SetContactPictures(contactStore, contact4, token);
                    var t5 = SetContactPictures(contactStore, contact5, token);

                    await Task.WhenAll(t1, t2, t3, t4, t5);
                }
            }
            catch (Exception exc)
            {
                Log.Write("FACEBOOK Failed to sync contact photos with exception " + exc.Message);
            }
        }

        /// <summary>
        /// Writes each friend in the list to the store, creating a contact when none has the
        /// friend's id, and otherwise reusing it and removing it from phoneContacts. Cancellation
        /// is checked before each friend and stops the rest of the list.
        /// </summary>
        private static async Task SaveContacts(ContactStore contactStore, List<User> friends, CancellationToken token)
        {
            try
            {
                foreach (var friend in friends)
                {

                    try
                    {
                        if (token.IsCancellationRequested)
                        {
                            break;
                        }

                        var contact = await contactStore.FindContactByRemoteIdAsync(friend.UserId);

                        // Raised before the save, so a friend whose save fails still counts toward
                        // the lastSync threshold.
                        var tempLastSync = DateHelper.ConvertToDateTime(friend.UpdatedTime);
                        lastSync = tempLastSync > lastSync ? tempLastSync : lastSync;

                        if (contact == null)
                        {
                            //this friend has not been added to the phone yet
                            contact = new StoredContact(contactStore);
                        }
                        else
                        {
                            // A matched contact is taken out of the deletion candidates; the
                            // returned list replaces phoneContacts.
                            phoneContacts = phoneContacts.RemoveContactFromList(contact);
                        }

                        //get all the info
                        await UpdateContactWithFriend(friend, contact);



                    }
                    catch (Exception saveContactException)
                    {
                        // The per-friend catch keeps one bad record from stopping the list.
                        Log.Write("FACEBOOK Failed to sync contact with exception " + saveContactException.Message);

                    }
                }
            }
            catch (Exception exc)
            {
                Log.Write("FACEBOOK Failed to sync contact with exception " + exc.Message);
            }
        }

        /// <summary>
        /// Deletes each given contact by its store Id, except the one whose RemoteId is the current
        /// user. A null list does nothing and returns true; cancellation or an error returns false
        /// and leaves the remaining contacts in place.
        /// </summary>
        private static async Task<bool> CleanUpNotFoundFriends(ContactStore contactStore, List<StoredContact> notFoundFriends, CancellationToken token = default(CancellationToken))
        {
            var resul = true;
            try
            {

                if (notFoundFriends != null)
                {
                    for (var i = 0; i < notFoundFriends.Count; i++)
                    {
                        {
                            if (token.IsCancellationRequested)
                            {
                                resul = false;
                                break;
                            }

                            if (notFoundFriends[i].RemoteId != AppSettings.CurrentUserId)
                            {
                                //this contact was removed from facebook or the user was deleted(their account will not
                                //  show up in the users friends); so we need to remove them from the contacts here
                                await contactStore.DeleteContactAsync(notFoundFriends[i].Id);
                            }
                        }
                    }
                }
            }
            catch
            {
                resul = false;
            }

            return resul;
        }

        /// <summary>
        /// Sets the contact's display picture from a packaged file without saving the contact;
        /// UpdateContactWithFriend saves afterwards. Errors while opening the file are outside the
        /// try and reach the caller, while errors setting the picture are logged and return false.
        /// </summary>
        private static async Task<bool> SetDefaultPictureOnContact(StoredContact storedContact, StorageFile file)
        {
            var resul = true;
            using (var sourceStream = await file.OpenStreamForReadAsync())
            using (var innputStream = sourceStream.AsInputStream())
            {
                try
                {
                    await storedContact.SetDisplayPictureAsync(innputStream);
                }
                catch (Exception saveexc)
                {
                    Log.Write("FACEBOOK EXCEPTION : SAVE PICTURE EXCEPTION" + saveexc.Message);
                    resul = false;
                }
            }

            return resul;

        }

        /// <summary>
        /// Downloads the picture, sets it with a DisplayPictureDate derived from lastUpdated,
        /// writes any extra extended properties and saves the contact. The download happens before
        /// the try, so network errors reach the caller; only failures while setting or saving are
        /// logged and returned as false.
        /// </summary>
        private static async Task<bool> SetPictureOnContact(Uri pictureUri, StoredContact storedContact, string lastUpdated, List<KeyValuePair<string, object>> customPropsToUpdate = null)
        {
            var resul = true;

            using (var outputStream = await GetContactPicture(pictureUri))
            {
                using (var inputStream = outputStream.AsInputStream())
                {
                    try
                    {
                        storedContact.DisplayPictureDate = DateHelper.ConvertToDateTime(lastUpdated, DateTime.Now);

                        await storedContact.SetDisplayPictureAsync(inputStream);

                        //we also want to store the largest url so we can check for changes
                        if (customPropsToUpdate != null && customPropsToUpdate.Any())
                        {
                            IDictionary<string, object> storedContactProps = await storedContact.GetExtendedPropertiesAsync();
                            customPropsToUpdate.ForEach(cp => storedContactProps.AddOrUpdateKey(cp.Key, cp.Value));
                        }                                        

                        await storedContact.SaveAsync();
                    }
                    catch (Exception exc)
                    {
                        Log.Write("FACEBOOK EXCEPTION : SAVE PICTURE EXCEPTION" + exc.Message);
                        resul = false;
                    }
                }
            }

            return resul;
        }

        /// <summary>
        /// For each stored contact, sets the matching friend's BestPicture, or for the me contact
        /// the large picture from UserSettings; contacts matching neither keep their picture.
        /// Cancellation is checked before each contact.
        /// </summary>
        private static async Task SetContactPictures(ContactStore store, List<StoredContact> contacts, CancellationToken token)
        {
            try
            {
                foreach (var contact in contacts)
                {
                    try
                    {
                        if (token.IsCancellationRequested)
                        {
                            break;
                        }

                        // Linear search of the friend list for each contact, matching UserId
                        // against RemoteId.
                        var friend = FriendsService.Current.Friends.FirstOrDefault(p => p.UserId == contact.RemoteId);
                        if (friend != null)
                        {
                            await SetPictureOnContact(new Uri(friend.BestPicture), contact, friend.UpdatedTime);
                        }
                        else
                        {
                            //if you don't show up in your friend list
                            if (contact.RemoteId == AppSettings.CurrentUserId)
                            {
                                // The me contact's picture is set only when UserSettings exists
                                // and has non-empty PictureBig and LastUpdated; the large URL is
                                // also stored as an extended property.
                                if (UserSettings != null && !string.IsNullOrEmpty(UserSettings.PictureBig) &&
                                    !string.IsNullOrEmpty(UserSettings.LastUpdated))
                                {
                                    //this is for this phone user
                                    await
                                        SetPictureOnContact(new Uri(UserSettings.PictureLarge), contact, UserSettings.LastUpdated,
                                            new[] { new KeyValuePair<string, object>(LargeProfilePictureExtendedPropertyName, UserSettings.PictureLarge) }.ToList());
                                }
                            }
                        }

                        // The id is recorded even when no picture was set, but not when
                        // SetPictureOnContact threw, because the throw skips to the catch below,
                        // so FinishSync retries only contacts whose step threw or was never
                        // reached. Settings are saved after every contact.
                        savedFriendsProfilePics.Add(contact.RemoteId);
                        AppAndUserSettings.UserSettings.SavedContactsProfilePictures = savedFriendsProfilePics;
                        AppAndUserSettings.Save();
                    }
                    catch (Exception setPicExc)
                    {
                        Log.Write("FACEBOOK Failed to sync contact photos with exception " + setPicExc.Message);
                    }
                }
            }
            catch (Exception exc)
            {
                Log.Write("FACEBOOK Failed to sync contact photos with exception " + exc.Message);
            }
        }

        /// <summary>
        /// Builds a GET request that accepts gzip and follows redirects, and returns the response
        /// as a stream that SetPictureOnContact disposes.
        /// </summary>
        private static async Task<Stream> GetContactPicture(Uri url)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "GET";
            request.Headers[HttpRequestHeader.AcceptEncoding] = "gzip";
            request.AllowAutoRedirect = true;

            return await request.ExecuteAsStream(true);
        }

        /// <summary>
        /// Copies a friend's id, names, email, middle name, birthday, phones and address into the
        /// contact, resets its picture to the packaged placeholder and saves it. Because the
        /// placeholder replaces any existing picture, callers that want the real picture call
        /// SetPictureOnContact afterwards, or in Sync the later picture pass does. Errors are
        /// logged, not thrown.
        /// </summary>
        private static async Task UpdateContactWithFriend(User friend, StoredContact contact, List<KeyValuePair<string, object>> customPropsToUpdate = null)
        {
            try
            {
                // Every other method finds contacts by RemoteId, so it has to be set before the
                // first save.
                contact.RemoteId = friend.UserId; // Sets the Unique FB UID
                contact.GivenName = friend.FirstName;
                contact.FamilyName = friend.LastName;
                // Set properties as a dictionary
                IDictionary<string, object> storedContactProps = await contact.GetPropertiesAsync();

                storedContactProps.AddOrUpdateKey(KnownContactProperties.Email, friend.Email);
                storedContactProps.AddOrUpdateKey(KnownContactProperties.AdditionalName, friend.MiddleName);

                //we also want to store the largest url so we can check for changes
                if (customPropsToUpdate!=null && customPropsToUpdate.Any())
                {
                    // UpdateContact passes the LastUpdated property here, so it is saved together
                    // with the fields.
                    IDictionary<string, object> extendedProps = await contact.GetExtendedPropertiesAsync();
                    customPropsToUpdate.ForEach(cp => extendedProps.AddOrUpdateKey(cp.Key, cp.Value));   
                }                

                if (friend.BirthdayDate != null)
                {
                    //If a friend DOESNT show there birth YEAR birthday then 1753 is put in the value
                    //Due to the fact that 1753 is the minimum year acceptable for c# datetimeoffset
                    DateTime dateTime;
                    if (DateTime.TryParse(friend.BirthdayDate, out dateTime))
                    {
                        //Wp Smashes a Date time to previous day if the Year is 1753...
                        //So to remedy that we have to check to see if is an unknow birthday before we set the date.
                        dateTime = (DateTime.Now.Year == dateTime.Year) ? new DateTime(1753, dateTime.Month, dateTime.Day, 0, 0, 0, DateTimeKind.Utc) : new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, 0, 0, 0, DateTimeKind.Utc);
                        // A month and day with no year parses to the current year and is stored as
                        // that month and day in 1753 at UTC midnight; a full date keeps its year.
                        // A UTC kind gives the DateTimeOffset a zero offset.
                        storedContactProps.AddOrUpdateKey(KnownContactProperties.Birthdate, new DateTimeOffset(dateTime));
                    }
                }


                // Phones
                if (friend.Phones != null)
                {
                    // Only the types Mobile, Home and Work are mapped; phones of any other type
                    // are ignored.
                    foreach (var phone in friend.Phones)
                    {
                        if (phone.PhoneType == "Mobile")
                        {
                            storedContactProps.AddOrUpdateKey(KnownContactProperties.MobileTelephone, phone.ToString());
                        }
                        else if (phone.PhoneType == "Home")
                        {
                            storedContactProps.AddOrUpdateKey(KnownContactProperties.Telephone, phone.ToString());
                        }
                        else if (phone.PhoneType == "Work")
                        {
                            storedContactProps.AddOrUpdateKey(KnownContactProperties.WorkTelephone, phone.ToString());
                        }
                    }
                }

                if (friend.CurrentAddress != null)
                {
                    // Only street and city are copied, with missing values stored as empty
                    // strings.
                    var address = new ContactAddress();
                    address.StreetAddress = friend.CurrentAddress.Street ?? string.Empty;
                    address.Locality = friend.CurrentAddress.City ?? string.Empty;

                    storedContactProps.AddOrUpdateKey(KnownContactProperties.Address, address);
                }

                //put in a default pic
                try
                {
                    var defaultImageUri = new Uri("ms-appx:///Assets/Image Placeholders/portrait_small.jpg", UriKind.Absolute);
                    var file = await StorageFile.GetFileFromApplicationUriAsync(defaultImageUri);
                    await SetDefaultPictureOnContact(contact, file);
                }
                catch (Exception setPicExc)
                {
                    Log.Write("FACEBOOK failed while trying to set the default picture on a contact with exception: " + setPicExc.Message);
                }

                // Saved after the placeholder is set, so fields and picture are written in one
                // save.
                await contact.SaveAsync();
                // During full or resumed syncs the id is appended and settings are saved after
                // each friend, so a run that stops early can resume from this list.
                if (!isUpdate)
                {
                    savedFriends.Add(contact.RemoteId);
                    UserSettings.SavedContacts = savedFriends;
                    AppAndUserSettings.Save();
                }
            }
            catch (Exception exc)
            {
                Log.Write("FACEBOOK Failed to save contact with exception " + exc.Message);

            }
        }
    }
}
