/*
 * Posts a new note with a subject and message to "{userId}/notes". When the request finishes, it
 * clears the cached notes in both the in-memory cache and isolated storage so the next load
 * fetches fresh data. It reports success and the handled-error flag to the caller on the UI
 * dispatcher.
 */
using Facebook.Extensions;
using Facebook.Models;
using Facebook.Services;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Facebook.ViewModels
{
    /// <summary>
    /// Create New Notes
    /// </summary>
    public class NewNoteVm : ViewModelBase
    {

        /// <summary>
        /// Create a new note
        /// </summary>
        public void CreateNewNote(string subject, string message, Action<bool, bool> onComplete)
        {
            // When either field is empty, the method returns without posting and without ever
            // calling onComplete, so the caller gets no callback.
            if (string.IsNullOrEmpty(message) || string.IsNullOrEmpty(subject)) return;

            // Call OnNoteCreated when the post request completes.
            FacebookData.Current.Post<Note>(string.Format("{0}/notes", LoggedInUserId),
                new Dictionary<string, string> { { "subject", subject }, { "message", message } },
                (Note n, Exception e, bool h) => OnNoteCreated(n, e, h, onComplete));
        }

        /// <summary>
        /// Clear the cached notes and report the result
        /// </summary>
        private void OnNoteCreated(Note note, Exception error, bool handledError, Action<bool, bool> onComplete)
        {
            // handledError is passed to onComplete unchanged in every branch.
            if (error == null)
            {
                try
                {
                    // Invalidate the cache
                    string key = String.Format("Notes_{0}", LoggedInUserId);
                    // The same "Notes_{userId}" key is cleared from memory and from isolated
                    // storage, so neither layer serves the note list from before this post.
                    Cache.Current.Invalidate(key);

                    IsoStorageFileExtensions.DeleteCache(key, LoggedInUserId);

                    // onComplete is always run through the dispatcher, so its handler can update
                    // the UI directly.
                    if (onComplete != null) Deployment.Current.Dispatcher.BeginInvoke(() => onComplete(true, handledError));
                }
                catch (Exception e)
                {
                    // A cache-clearing failure reports false even though the note itself was
                    // posted.
                    Log.Write(e.ToString());
                    if (onComplete != null) Deployment.Current.Dispatcher.BeginInvoke(() => onComplete(false, handledError));
                }
            }
            else
            {
                Log.Write(error.ToString());
                if (onComplete != null) Deployment.Current.Dispatcher.BeginInvoke(() => onComplete(false, handledError));
            }
        }

        /// <summary>
        /// Unwire the event handlers
        /// </summary>
        public override void UnwireEventHandlers()
        {

        }

    }
}
