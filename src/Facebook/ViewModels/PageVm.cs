/*
 * Drives the screen for a single page: its details, whether the current user is a fan, its photos
 * and its timeline feed. LoadAsync first shows a cached entry from memory or isolated storage,
 * then on refresh, missing cache or expiry clears Page and runs a multiquery whose five results
 * fill the properties and are written back to both caches. The feed and info view models are
 * created lazily and take PageId when created, and the feed's change events are passed on as this
 * model's own. Liking and unliking post to the server and reload the page on success.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Facebook.Api;
using Facebook.Data;
using Facebook.Extensions;
using Facebook.Helpers;
using Facebook.Localization;
using Facebook.Models;
using Facebook.Services;
using Facebook.Utils;
using Action = System.Action;

namespace Facebook.ViewModels
{
	public class PageVm : LoadableViewModel
	{
		private TimelineFeedVm feedVm;

		private PageInfoVm infoVm;

		private bool isFullRefresh;

		private PostFilter postFilter;

		public bool CanAddPage { get; set; }

		public bool CurrentUserIsFan { get; set; }

		/// <summary>
		/// Casts the fan count to int before formatting it together with the current user's fan
		/// state.
		/// </summary>
		public string FanCountDisplay
		{
			get
			{
				if (Page == null)
				{
					return string.Empty;
				}
				return ((int)Page.FanCount).YouLikeCountLabel(CurrentUserIsFan);
			}
		}

		public GroupedFeed Feed
		{
			get { return FeedVm.Feed; }
		}

		public int NewStoriesCount
		{
			get
			{
				return FeedVm.NewStoriesCount;
			}
		}

		/// <summary>
		/// Created on first use with the current PageId and PostFilter, so PageId should be set
		/// before anything reads this; a later change to PageId does not reach an existing feed.
		/// </summary>
		public TimelineFeedVm FeedVm
		{
			get
			{
				if (feedVm == null)
				{
					feedVm = new TimelineFeedVm
					{
						FeedType = FeedType.Timeline,
						FeedSourceId = PageId,
						PostFilter = PostFilter
					};
					feedVm.PropertyChanged += FeedVm_PropertyChanged;
				}
				return feedVm;
			}
		}

		public PageInfoVm InfoVm
		{
			get
			{
				if (infoVm == null)
				{
					infoVm = new PageInfoVm
					{
						PageId = PageId
					};
				}
				return infoVm;
			}
		}

		public bool IsFullRefresh
		{
			get { return isFullRefresh; }
			set
			{
				isFullRefresh = value;
				RaisePropertyChanged(() => IsFullRefresh);
			}
		}

		public Page Page { get; set; }

		public string PageId { get; set; }

		public List<Photo> Photos { get; set; }

		/// <summary>
		/// Setting the filter also creates FeedVm if needed and passes the value on to it.
		/// </summary>
		public PostFilter PostFilter
		{
			get
			{
				return postFilter;
			}
			set
			{
				postFilter = value;
				FeedVm.PostFilter = value;
			}
		}

		public string TalkingAboutDisplay
		{
			get
			{
				if (Page == null)
				{
					return string.Empty;
				}
				return string.Format(StringLibrary.LabelTalkingAbout, Page.TalkingAboutCount.ToString("N0"));
			}
		}

		public string TogglePostFilterText
		{
			get
			{
				if (FeedVm.PostFilter == PostFilter.All)
				{
					return StringLibrary.LabelContentFromOtherUsers;
				}
				return StringLibrary.LabelContentFromPage;
			}
		}

		/// <summary>
		/// CanAddPage is cleared before the request, so a second call while one is pending returns
		/// at once; AddPageComplete sets it back on failure.
		/// </summary>
		public void AddPage(Action<bool, bool> onComplete)
		{
			if (!CanAddPage)
			{
				return;
			}
			CanAddPage = false;
			FacebookData.Current.Post<BooleanResponse>("pages.AddFan", new Dictionary<string, string>
			{
				{"page_id", PageId}
			}, (r, e, h) => AddPageComplete(r, e, h, onComplete));
		}

		public void RemovePage(Action<bool, bool> onComplete)
		{
			// Only sent when the user is currently a fan; the outcome reaches onComplete through
			// RemovePageComplete.
			if (!CurrentUserIsFan)
			{
				return;
			}
			FacebookData.Current.Post<BooleanResponse>("pages.removefan", new Dictionary<string, string>
			{
				{"page_id", PageId}
			}, (r, e, h) => RemovePageComplete(r, e, h, onComplete));
		}

		public override void Load(bool isRefresh)
		{
			LoadAsync(isRefresh);
		}

		public async Task LoadAsync(bool isRefresh)
		{
			Action<List<object>, Exception> onLoadComplete = null;
			CachedPage cachedPage;
			bool isExpired = false;
			// isExpired stays false on a memory cache hit, so only an entry read from isolated
			// storage can trigger a reload by expiry.
			bool hadCache = Cache.Current.TryGet("Page_" + PageId, out cachedPage);
			if (!hadCache)
			{
				DateTime expiration;
				IsoStorageFileExtensions.TryReadCache("Page_" + PageId, LoggedInUserId, out cachedPage, out expiration);
				isExpired = expiration <= DateTime.Now;
			}
			// Recomputed because the storage read may also leave cachedPage null.
			hadCache = cachedPage != null;
			if (hadCache)
			{
				Page = cachedPage.Page;
				CurrentUserIsFan = cachedPage.CurrentUserIsFan;
				CanAddPage = !CurrentUserIsFan;
				NotifyChanges();
				NotifyLoadComplete(true);
			}
			if (isRefresh || !hadCache || isExpired)
			{
				// A failed load shows the cached page again, if there was one.
				Action onLoadFailed = () =>
				{
					if (hadCache)
					{
						Page = cachedPage.Page;
						CurrentUserIsFan = cachedPage.CurrentUserIsFan;
						CanAddPage = !CurrentUserIsFan;
					}
					IsLoading = false;
					IsFullRefresh = false;
					NotifyChanges();
					DataLoadFailed = true;
					NotifyLoadComplete(false);
				};
				onLoadComplete = (results, error) =>
				{
					IsLoading = false;
					Status = string.Empty;
					if (error == null)
					{
						try
						{
							// Results arrive in fixed positions: page details, a list that is
							// non-empty when the logged-in user is a fan, friends, photos and
							// admins. A wrong type or missing index throws and falls back to
							// onLoadFailed.
							var d0 = (List<Page>)results[0];
							var d1 = (List<Page>)results[1];
							var friends = (List<User>)results[2];
							var photos = (List<Photo>)results[3];
							var admins = (List<User>)results[4];

							Page = d0.FirstOrDefault();

							// Any admin row marks the logged-in user as a content admin, an empty
							// list marks them as not one, and a null list leaves the flag
							// untouched.
							if (Page != null && admins != null)
							{
								var matchingAdmin = admins.FirstOrDefault();
								if (matchingAdmin == null)
								{
									Page.IsLoggedInUserContentAdmin = false;
								}
								else
								{
									Page.IsLoggedInUserContentAdmin = true;
								}
							}

							CurrentUserIsFan = d1.Count != 0;
							CanAddPage = !CurrentUserIsFan;
							Photos = photos;

							IsLoading = false;
							IsFullRefresh = false;
							NotifyChanges();
							NotifyLoadComplete(true);

							// The entry saved here is what the start of LoadAsync reads back on
							// the next visit.
							cachedPage = new CachedPage
							{
								Page = Page,
								CurrentUserIsFan = d1.Count != 0,
								FanFriends = friends,
								Photos = photos
							};

							Cache.Current.Set("Page_" + PageId, cachedPage);
							IsoStorageFileExtensions.WriteCache("Page_" + PageId, cachedPage, Common.Constants.CacheLifetimes.Default, LoggedInUserId);
						}
						catch (Exception ex)
						{
							Log.Write(ex.ToString());
							onLoadFailed();
						}
					}
					else
					{
						Log.Write(error.ToString());
						onLoadFailed();
					}
				};

				// Page is cleared while loading, so the cached page shown above gives way to the
				// loading state until the query returns or onLoadFailed restores it.
				Page = null;
				IsLoading = true;
				IsFullRefresh = true;
				Status = StringLibrary.MessageLoading;
				FacebookData.Current.Multiquery(FqlQueries.GetPage(PageId, LoggedInUserId, 4), onLoadComplete);
			}
			// The feed starts loading right after the page query is sent, because Multiquery
			// reports back through its callback rather than being awaited.
			await FeedVm.AwaitLoad(isRefresh);
		}

		public override void UnwireEventHandlers()
		{
		}


		public void TogglePostFilter()
		{
			// Flips between All and WallPosts, then reloads the feed with a refresh.
			PostFilter = PostFilter == PostFilter.All ? PostFilter.WallPosts : PostFilter.All;
			FeedVm.Load(true);
		}

		/// <summary>
		/// A NewStoriesCount change is forwarded on its own; a Feed change raises Feed and
		/// TogglePostFilterText; other names and a null name are ignored.
		/// </summary>
		private void FeedVm_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			string propertyName;
			if ((propertyName = e.PropertyName) != null)
			{
				if (!(propertyName == "NewStoriesCount"))
				{
					if (!(propertyName == "Feed"))
					{
						return;
					}
				}
				else
				{
					RaisePropertyChanged(() => NewStoriesCount);
					return;
				}
				RaisePropertyChanged(() => Feed);
				RaisePropertyChanged(() => TogglePostFilterText);
			}
		}


		private void AddPageComplete(BooleanResponse response, Exception error, bool handledError, Action<bool, bool> onComplete)
		{
			// A false Result counts as failure and re-enables CanAddPage; on success the page
			// reloads with a refresh so the fan state comes from the server.
			if (error == null && response.Result)
			{
				try
				{
					Load(true);
					if (onComplete != null)
					{
						// onComplete always runs through the UI dispatcher, with the handled-error
						// flag passed through from the request.
						Deployment.Current.Dispatcher.BeginInvoke(() => onComplete(true, handledError));
					}
				}
				catch (Exception ex)
				{
					Log.Write(ex.ToString());
					CanAddPage = true;
					if (onComplete != null)
					{
						Deployment.Current.Dispatcher.BeginInvoke(() => onComplete(false, handledError));
					}
				}
			}
			else
			{
				if (error != null)
				{
					Log.Write(error.ToString());
				}
				CanAddPage = true;
				if (onComplete != null)
				{
					Deployment.Current.Dispatcher.BeginInvoke(() => onComplete(false, handledError));
				}
			}
		}

		private void RemovePageComplete(BooleanResponse response, Exception error, bool handledError, Action<bool, bool> onComplete)
		{
			var success = false;
			// Failure covers an error, a null response or a false Result; in that case success
			// stays false.
			if (error != null || response == null || !response.Result)
			{
				if (error != null)
				{
					Log.Write(error.ToString());
				}
			}
			else
			{
				try
				{
					// success is set before Load, so onComplete reports true even if Load throws.
					success = true;
					Load(true);
				}
				catch (Exception ex)
				{
					Log.Write(ex.ToString());
				}
			}
			if (onComplete != null)
			{
				Deployment.Current.Dispatcher.BeginInvoke(() => onComplete(success, handledError));
			}
		}

		/// <summary>
		/// Raises change notifications for the page, the fan state, the photos and the display
		/// strings built from them, so bindings refresh together.
		/// </summary>
		private void NotifyChanges()
		{
			RaisePropertyChanged(() => Page);
			RaisePropertyChanged(() => CurrentUserIsFan);
			RaisePropertyChanged(() => CanAddPage);
			RaisePropertyChanged(() => FanCountDisplay);
			RaisePropertyChanged(() => TalkingAboutDisplay);
			RaisePropertyChanged(() => Photos);
			RaisePropertyChanged(() => CanAddPage);
			RaisePropertyChanged(() => TogglePostFilterText);
		}
	}
}
