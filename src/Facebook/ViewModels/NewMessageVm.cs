/*
 * A view model for composing a message to friends and email addresses, with optional attached
 * pictures. The property setters raise change notifications for CanPost and related flags so that
 * bound controls re-evaluate. CreateNewMessage first checks CanPost and sets IsLoading. It then
 * posts to "{userId}/threads", as a plain post when there are no pictures or as a JPEG file upload
 * when there are. On success it clears the pictures and records the friend recipients as recent
 * friends. IsLoading is reset in a finally block.
 */
using System;
using System.Linq;
using System.Globalization;
using System.Windows;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Facebook.Models;
using Facebook.Models.Messaging;
using Facebook.Services;
using Facebook.Localization;
using System.Collections.Generic;

namespace Facebook.ViewModels
{
    public class NewMessageVm : ViewModelBase
    {
        private string message = string.Empty;
        /// <summary>
        /// Both recipient lists are readonly, and their setters copy items into them instead of
        /// swapping the instance, so every getter returns the same list object; passing null to a
        /// setter throws from AddRange after the list has already been cleared.
        /// </summary>
        private readonly List<string> emailRecipients = new List<string>();
        private readonly List<string> recipients = new List<string>();
        private ObservableCollection<PictureInfo> selectedPictures = new ObservableCollection<PictureInfo>();

        public ObservableCollection<PictureInfo> SelectedPictures
        {
            get { return selectedPictures; }
            set
            {
                if (value != selectedPictures)
                {
                    selectedPictures = value;
                    // HasSelectedPictures is derived from this collection, so it is notified
                    // together with it; in-place changes to the collection are notified by the
                    // methods below instead.
                    RaisePropertyChanged(() => SelectedPictures);
                    RaisePropertyChanged(() => HasSelectedPictures);
                }
            }
        }

        public bool HasSelectedPictures
        {
            get { return SelectedPictures != null && SelectedPictures.Count > 0; }
        }

        public string Message
        {
            get { return message; }
            set
            {
                message = value;
                RaisePropertyChanged("Message");
                RaisePropertyChanged("CanPost");
            }
        }

        public List<string> Recipients
        {
            get { return recipients; }
            set
            {
                recipients.Clear();
                recipients.AddRange(value);
                RaisePropertyChanged("Recipients");
                RaisePropertyChanged("CanPost");
            }
        }

        public List<string> EmailRecipients
        {
            get { return emailRecipients; }
            set
            {
                emailRecipients.Clear();
                emailRecipients.AddRange(value);
                RaisePropertyChanged("EmailRecipients");
                RaisePropertyChanged("CanPost");
            }
        }

        public List<string> AllRecipients
        {
            // Union drops duplicates and keeps friends before email addresses, e.g. ["a","b"] and
            // ["b","c"] give ["a","b","c"].
            get { return Recipients.Union(EmailRecipients).ToList(); }
        }

        public bool CanPost
        {
            get
            {
                // A message of only whitespace counts as empty, so "  " with no pictures makes
                // CanPost false; Message must not be null here because Trim is called on it.
                bool hasContent = !String.IsNullOrEmpty(Message.Trim()) || (SelectedPictures != null && SelectedPictures.Count > 0);
                bool hasRecipients = this.Recipients.Count > 0 || emailRecipients.Count > 0;
                // IsLoading blocks a second post while a request is in flight.
                return !IsLoading && hasContent && hasRecipients;
            }
        }

        public bool CanAttachImage
        {
            get { return !IsLoading; }
        }

        private bool isLoading;
        public bool IsLoading
        {
            get { return isLoading; }
            set
            {
                // CanPost and CanAttachImage both read IsLoading, so they are re-notified on every
                // change.
                isLoading = value;
                RaisePropertyChanged(() => IsLoading);
                RaisePropertyChanged(() => CanPost);
                RaisePropertyChanged(() => CanAttachImage);
            }
        }

        public string Watermark
        {
            get { return StringLibrary.LabelNewMessageWatermark; }
        }

        public async Task<bool> CreateNewMessage()
        {
            // Returns false without any network call when posting is not allowed.
            if (!CanPost) return false;

            IsLoading = true;

            try
            {
                // "\r\n" is replaced before a lone "\r" so that a Windows line break becomes one
                // "\n" rather than two; "a\r\nb\rc" becomes "a\nb\nc".
                var parameters = new Dictionary<string, string>()
                {
                    { "message",  this.Message.Replace("\r\n", "\n").Replace("\r", "\n") },
                    { "to", FacebookData.Current.Serialize(this.AllRecipients) }
                };

                var url = string.Format(CultureInfo.InvariantCulture, "{0}/threads", LoggedInUserId);

                if (SelectedPictures.Count <= 0)
                {
                    await FacebookData.Current.Post<NewMessageResponse>(url, parameters);
                }
                else
                {
                    var filesToUpload = new Queue<byte[]>();
                    // The picture bytes are queued in the display order of SelectedPictures.
                    SelectedPictures.Select(p => p.Bytes).ToList().ForEach(data => filesToUpload.Enqueue(data));

                    await FacebookData.Current.UploadFiles<NewMessageResponse>(url, parameters, filesToUpload, "image/jpeg");

                    // Pictures are cleared only after the upload returns; an exception jumps to
                    // the catch block and leaves them in place for another attempt.
                    SelectedPictures.Clear();
                    RaisePropertyChanged(() => HasSelectedPictures);
                    RaisePropertyChanged(() => CanPost);
                }

                // Only the friend recipients are passed, not the email addresses.
                FriendsService.Current.AddRecentFriends(recipients);
                return true;
            }
            catch (Exception e)
            {
                // Any failure is logged and reported as false; the finally block clears IsLoading
                // in both outcomes.
                Log.Write(e.ToString());
                return false;
            }
            finally
            {
                IsLoading = false;
            }
        }

        public void RemoveSelectedPicture(string imageId)
        {
            // The matches are copied to an array first, so removing them does not change the
            // collection while it is being enumerated; every picture with that Id is removed.
            var pics = SelectedPictures.Where(p => p.Id == imageId).ToArray();
            foreach (var pic in pics)
            {
                SelectedPictures.Remove(pic);
            }

            RaisePropertyChanged(() => HasSelectedPictures);
            RaisePropertyChanged(() => CanPost);
        }

        public void AddSelectedPictures(ObservableCollection<PictureInfo> selected)
        {
            SelectedPictures.Clear();

            for (int i = 0; i < selected.Count; i++)
            {
                var newPic = selected[i];
                // The incoming PictureInfo objects are modified in place: their Ids are renumbered
                // "0", "1", … by position, and RemoveSelectedPicture matches on these values.
                newPic.Id = i.ToString();

                SelectedPictures.Add(newPic);
            }
            RaisePropertyChanged(() => HasSelectedPictures);
            RaisePropertyChanged(() => CanPost);
        }


        /// <summary>
        /// No event handlers are attached, so there is nothing to detach.
        /// </summary>
        public override void UnwireEventHandlers()
        {
        }
    }
}
