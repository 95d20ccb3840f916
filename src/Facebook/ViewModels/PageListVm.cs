/*
 * Loads the list of pages for a user and keeps it sorted and grouped by category for display. Load
 * first shows any cached list, trying the in-memory cache and then isolated storage under a key
 * built from UserId, and only queries the server when refreshing or when the cache has expired. A
 * successful query is sorted by name, written back to both caches and assigned to Pages, whose
 * setter rebuilds the category grouping and raises change notifications.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using Facebook.Api;
using Facebook.Data;
using Facebook.Extensions;
using Facebook.Helpers;
using Facebook.Localization;
using Facebook.Models;
using Facebook.Services;

#endregion

namespace Facebook.ViewModels
{
	public class PageListVm : LoadableViewModel
	{
		public const string PageFields = "id,name";

		private List<Page> pages;

		public List<Page> EmptyPageList
		{
			get
			{
				// With no pages this falls back to a one-item list holding a blank Page, so the
				// result is never empty.
				if (Pages != null && Pages.Count > 0)
				{
					return Pages;
				}

				var emptyPage = new Page();
				return new List<Page> {emptyPage};
			}
		}

		public List<Page> Pages
		{
			get
			{
				return pages;
			}
			set
			{
				if (value != pages)
				{
					pages = value;
					if (pages != null)
					{
						// Status is only set for a non-null list; a null list still rebuilds
						// PagesByCategory, which then comes out empty.
						Status = pages.Count > 0 ? string.Empty : StringLibrary.MessageNoPages;
					}
					PagesByCategory = new PagesByCategory(pages);
					RaisePropertyChanged(() => Pages);
					RaisePropertyChanged(() => PagesByCategory);
				}
			}
		}

		public PagesByCategory PagesByCategory { get; private set; }

		public string UserId { get; set; }

		public override void Load(bool isRefresh)
		{
			if (IsLoading)
			{
				return;
			}

			List<Page> cachedPages;
			bool isExpired;
			DateTime expiration;
			var cacheKey = string.Format("PageList_{0}", UserId);
			if (Cache.Current.TryGet(cacheKey, out cachedPages, out isExpired))
			{
				Pages = cachedPages;
			}
			else if (IsoStorageFileExtensions.TryReadCache<Page>(cacheKey, LoggedInUserId, out cachedPages, out expiration, out isExpired))
			{
				Pages = cachedPages;
			}
			if (isRefresh || isExpired)
			{
				Status = StringLibrary.MessageLoading;
				IsLoading = true;
				FacebookData.Current.Multiquery(FqlQueries.GetPages(UserId),
					(results, error) =>
					{
						IsLoading = false;
						if (error == null)
						{
							try
							{
								// The page list is the third multiquery result; if it is missing,
								// OrderBy throws and the catch turns that into DataLoadFailed.
								var pages = results[2] as List<Page>;
								// order them alphabetically
								pages = pages.OrderBy(p => p.Name).ToList();
								Cache.Current.Set(cacheKey, pages);
								IsoStorageFileExtensions.WriteCache(cacheKey, pages, Common.Constants.CacheLifetimes.HomePage, LoggedInUserId);
								Pages = pages;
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
					});
			}
		}

		public override void UnwireEventHandlers()
		{
		}

		public void Reset()
		{
			Pages = new List<Page>();
			UserId = null;
		}
	}
}
