/*
 * Loads one note for display, picked by NoteId. Load first looks in the in-memory cache under a
 * key built from that id. On a hit it shows the cached note unless one is already shown. On a miss
 * or a refresh it runs a query and stores the first result in that cache before showing it, and
 * the Note setter then clears the loading message.
 */
using System;
using System.Collections.Generic;
using Facebook.Data;
using Facebook.Extensions;
using Facebook.Helpers;
using Facebook.Localization;
using Facebook.Models;
using Facebook.Services;

namespace Facebook.ViewModels
{
    public class NoteDetailPageVm : LoadableViewModel
    {
        /// <summary>
        /// Setting a non-null note clears Status. Setting null leaves Status alone, so Load can
        /// clear the note and still show its loading message.
        /// </summary>
        public Note Note
        {
            get { return note; }
            set
            {
                if (note != value)
                {
                    note = value;
                    if (note != null)
                        Status = String.Empty;
                    RaisePropertyChanged("Note");
                }
            }
        }
        private Note note;

        public string NoteId
        {
            get;
            set;
        }

        public override void Load(bool isRefresh)
        {
            // While a query is in flight, further calls return at once instead of starting a
            // second query.
            if (IsLoading)
                return;

            object path;
            // The key depends on NoteId, so NoteId must be set before Load. The same key string is
            // built again when the result is stored.
            bool isInCache = Cache.Current.TryGet(String.Format("Note_{0}", NoteId), out path);

            if (isRefresh || !isInCache)
            {
                // Clearing the note first keeps a refresh from showing the old note next to the
                // loading message.
                Note = null;
                Status = StringLibrary.MessageLoading;
                IsLoading = true;
                FacebookData.Current.Query(FqlQueries.GetNote(NoteId), (List<Note> results, Exception error) =>
                                                                         {
                                                                             IsLoading = false;
                                                                             if (error == null)
                                                                             {
                                                                                 try
                                                                                 {
                                                                                     // Only the first result is kept. An empty result
                                                                                     // list makes results[0] throw, and the catch below
                                                                                     // turns that into DataLoadFailed.
                                                                                     Cache.Current.Set(String.Format("Note_{0}", NoteId),
                                                                                                       results[0]);
                                                                                     Note = results[0];
                                                                                 }
                                                                                 catch (Exception ex)
                                                                                 {
                                                                                     Log.Write(ex.ToString());
                                                                                     DataLoadFailed = true;
                                                                                 }
                                                                             }
                                                                             else
                                                                             {
                                                                                 Log.Write(error.ToString());
                                                                                 DataLoadFailed = true;
                                                                             }
                                                                         }
                    );
            }
            else
            {
                // On a cache hit a note already shown is kept, so a repeated non-refresh Load does
                // not replace it. Status is not touched on this path.
                if (Note == null)
                    Note = (Note)path;
            }
        }

        public override void UnwireEventHandlers()
        {

        }
    }
}
