/*
 * Shows the logged-in user's notes a page at a time, with a "more" control driven by HasMore. Load
 * resets the request size to one page and goes through LoadInternal. LoadInternal uses the
 * in-memory cache, then the per-user disk cache, and only then the web. A refresh or NextPage goes
 * straight to the web with a larger limit. Each web result is assigned to Notes, whose setter
 * derives Status and HasMore, and only its first page is written back to both caches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static Facebook.Common.Constants;
using Facebook.Data;
using Facebook.Extensions;
using Facebook.Helpers;
using Facebook.Localization;
using Facebook.Models;
using Facebook.Services;
using System.Windows;
namespace Facebook.ViewModels
{
    public class NotesPageVm : LoadableViewModel
    {
        private const int PageSize = 25;
        private bool hasMore;
        /// <summary>
        /// Number of notes asked for in the latest web query. It grows by PageSize on each NextPage
        /// and is reset to PageSize by Load.
        /// </summary>
        private int lastLimit;
        private List<Note> notes;
        private string cacheKey;
        
        public bool HasMore
        {
            get { return hasMore; }
            set
            {
                if (hasMore != value)
                {
                    hasMore = value;
                    RaisePropertyChanged(() => HasMore);
                    RaisePropertyChanged(() => HasMoreVisibility);
                }
            }
        }
        public Visibility HasMoreVisibility
        {
            get { return hasMore ? Visibility.Visible: Visibility.Collapsed; }            
        }
        public List<Note> Notes
        {
            get
            {
                return notes;
            }
            set
            {
                if (value != notes)
                {
                    notes = value;
                    if (notes != null)
                    {
                        Status = notes.Count > 0 ? String.Empty : StringLibrary.MessageNoNotes;
                        // A full answer means more may exist. With lastLimit 25, 25 notes give
                        // HasMore true and 18 give false. After NextPage raises the limit to 50,
                        // 37 notes turn it off.
                        HasMore = notes.Count >= lastLimit;
                    }
                    RaisePropertyChanged(() => Notes);
                }
            }
        }
        public override void Load(bool isRefresh)
        {
            cacheKey = String.Format("Notes_{0}", LoggedInUserId);
            lastLimit = PageSize;
            LoadInternal(isRefresh);
        }

        public override void UnwireEventHandlers()
        {
            
        }

        public void NextPage()
        {
            lastLimit += PageSize;
            LoadInternal(true);
        }

        private void LoadFromWeb()
        {
            Status = StringLibrary.MessageLoading;
            IsLoading = true;
            // Hides the more control until the result decides HasMore again.
            HasMore = false;
            FacebookData.Current.Query(FqlQueries.GetNotes(lastLimit), (List<Note> noteCollection, Exception error) =>
            {
                IsLoading = false;
                Status = String.Empty;
                if (error == null)
                {
                    try
                    {
                        // Both caches get only the first PageSize notes. A later cached load
                        // therefore shows one page, and notes beyond it come from the web.
                        IsoStorageFileExtensions.WriteCache(cacheKey, noteCollection.Take(PageSize).ToList(), CacheLifetimes.Notes, LoggedInUserId);
                        Cache.Current.Set(cacheKey, noteCollection.Take(PageSize).ToList(), DateTime.UtcNow + CacheLifetimes.Notes);

                        Notes = noteCollection;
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

        private void LoadInternal(bool isRefresh)
        {
            if (IsLoading)
                return;
            if (isRefresh)
            {
                LoadFromWeb();
            }
            else
            {
                List<Note> recentNotes;
                if (Cache.Current.TryGet<List<Note>>(cacheKey, out recentNotes))
                {       
                    // A list already shown is kept; cached data only fills an empty view.
                    if (notes == null || !notes.Any())
                    {
                        Notes = recentNotes;
                    }
                }
                else
                {
                    DateTime experitionDate;                    
                    if (Extensions.IsoStorageFileExtensions.TryReadCache<Note>(cacheKey, LoggedInUserId, out recentNotes, out experitionDate))
                    {
                        if (notes == null || !notes.Any())
                        {               
                            // Copies the disk data into memory with the disk file's expiry, so the
                            // next Load finds it without reading storage.
                            Cache.Current.Set(cacheKey, recentNotes, experitionDate);
                            Notes = recentNotes;
                        }
                    }
                    else
                    {
                        LoadFromWeb();
                    }
                }
            }
        }
    }
}
