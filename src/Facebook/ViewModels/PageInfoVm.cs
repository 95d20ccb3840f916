/*
 * Loads a page's details and the user's friends who are fans of it, showing cached data first and
 * refreshing from a query when needed. Load checks the in-memory cache, falls back to the per-user
 * disk cache, and shows whatever it found. It queries when asked to refresh, when nothing was
 * cached or when the disk copy is expired. The query result is shown and stored as one CachedPage
 * in both caches. Page and FanFriends raise no change events themselves, so NotifyChanges must
 * follow any change to them.
 */
using System;
using System.Collections.Generic;
using static Facebook.Common.Constants;
using Facebook.Data;
using Facebook.Extensions;
using Facebook.Helpers;
using Facebook.Localization;
using Facebook.Models;
using Facebook.Services;

namespace Facebook.ViewModels
{
    public class PageInfoVm : LoadableViewModel
    {
        public string FanCount
        {
            get
            {
                // Formatted with group separators, so 12345 gives "12,345" under an en-US culture.
                // A missing page or a zero count gives an empty string.
                return Page == null || Page.FanCount == 0 ? String.Empty : Page.FanCount.ToString("n0");
            }
        }

        public List<User> FanFriends
        {
            get;
            set;
        }

        public Page Page 
        {
            get;
            set;
        }

        public string PageId
        {
            get;
            set;
        }

        public string TalkingAboutCount
        {
            get
            {
                return Page == null || Page.TalkingAboutCount == 0 ? String.Empty : Page.TalkingAboutCount.ToString("n0");
            }
        }

        public override void Load(bool isRefresh)
        {
            bool experited = false;
            CachedPage cachedPage;
            bool isInCache = Cache.Current.TryGet<CachedPage>(String.Format("Page_{0}", PageId), out cachedPage);
            if (!isInCache)
            {
                DateTime filetime;
                IsoStorageFileExtensions.TryReadCache<CachedPage>(String.Format("Page_{0}", PageId), LoggedInUserId, out cachedPage, out filetime);
                // Only a disk read can mark data as expired. A memory hit leaves experited false,
                // so memory data is refreshed only on request.
                experited = filetime <= DateTime.Now;
            }

            // Recomputed so that a disk hit also counts as cached.
            isInCache = cachedPage != null;
            if (isInCache)
            {
                this.Page = cachedPage.Page;
                this.FanFriends = cachedPage.FanFriends;
                NotifyChanges();
            }

            if (isRefresh || !isInCache || experited)
            {
                // With nothing cached, the previous page is cleared so it is not shown while
                // loading.
                if (!isInCache)
                {
                    this.Page = null;
                    NotifyChanges();
                }
                IsLoading = true;
                Status = StringLibrary.MessageLoading;

                FacebookData.Current.Multiquery(FqlQueries.GetPage(PageId, LoggedInUserId, 4),
                    (List<object> results, Exception error) =>
                    {
                        IsLoading = false;
                        Status = String.Empty;
                        if (error == null)
                        {
                            try
                            {
                                // Results arrive in query order: the page, the user's fan record,
                                // the fan friends, then photos. An empty pages list throws on
                                // pages[0], and the catch logs it as a failed load.
                                var pages = (List<Page>)results[0];
                                var fanPages = (List<Page>)results[1];
                                var fanFriends = (List<User>)results[2];
                                var photos = (List<Photo>)results[3];


                                this.Page = pages[0];
                                this.FanFriends = fanFriends;
                                NotifyChanges();

                                // CurrentUserIsFan is true when the fan query returned any row.
                                cachedPage = new CachedPage
                                                 {
                                                     Page = pages[0],
                                                     CurrentUserIsFan = fanPages.Count == 0 ? false : true,
                                                     FanFriends = fanFriends,
                                                     Photos = photos
                                                 };
                                // The memory copy has no expiry, while the disk copy uses the
                                // default lifetime.
                                Cache.Current.Set(String.Format("Page_{0}", PageId), cachedPage);
                                Extensions.IsoStorageFileExtensions.WriteCache(String.Format("Page_{0}", PageId), cachedPage, CacheLifetimes.Default, LoggedInUserId);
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
                    }, null);
            }
        }

        public override void UnwireEventHandlers()
        {
            
        }

        private void NotifyChanges()
        {
            RaisePropertyChanged(() => Page);
            RaisePropertyChanged(() => FanFriends);
            RaisePropertyChanged(() => FanCount);
            RaisePropertyChanged(() => TalkingAboutCount);
        }
    }
}
