/*
 * Runs a people search two ways at the same time: a paged web search over all users and a local
 * search over the user's friends. Each result list sets its own status text through its setter,
 * and each status setter also refreshes the matching visibility property. Load starts a new search
 * with one page, NextPage widens the limit and searches again, and Reset clears everything and
 * forgets the last query so the same text can be resubmitted.
 */
using Facebook.Helpers;
using Facebook.Localization;
using Facebook.Models;
using Facebook.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Facebook.ViewModels
{
    public class SearchVm : LoadableViewModel
    {
        /// <summary>
        /// Both the first request size and the step by which NextPage widens the limit.
        /// </summary>
        private const int PageSize = 25;

        private List<User> everyoneResults;
        private string everyoneStatus;
        private List<User> friendResults;
        private string friendStatus;
        private bool hasMoreEveryone;
        /// <summary>
        /// The web search re-fetches the whole result set at a growing limit: 25, then 50 after one
        /// NextPage, then 75.
        /// </summary>
        private int lastLimit;
        private string lastQuery;

        public SearchVm()
        {
        }

        public List<User> EveryoneResults
        {
            get
            {
                return this.everyoneResults;
            }
            set
            {
                if (value != this.everyoneResults)
                {
                    this.everyoneResults = value;

                    if (this.everyoneResults != null)
                    {
                        // A null list leaves the status unchanged. Any non-null list sets it to
                        // empty or to the no-results message.
                        this.EveryoneStatus = (this.everyoneResults.Count > 0) ? string.Empty : StringLibrary.MessageNoResults;
                    }

                    base.RaisePropertyChanged(() => this.EveryoneResults);
                }
            }
        }

        public string EveryoneStatus
        {
            get
            {
                return this.everyoneStatus;
            }
            set
            {
                this.everyoneStatus = value;
                base.RaisePropertyChanged(() => this.EveryoneStatus);
                // Visibility depends only on the status text, so it must be re-raised whenever the
                // status changes.
                base.RaisePropertyChanged(() => this.EveryoneStatusVisibility);
            }
        }

        public Visibility EveryoneStatusVisibility
        {
            get
            {
                return !string.IsNullOrEmpty(this.everyoneStatus) ?
                    Visibility.Visible :
                    Visibility.Collapsed;
            }
        }

        public List<User> FriendResults
        {
            get
            {
                return this.friendResults;
            }
            set
            {
                if (value != this.friendResults)
                {
                    this.friendResults = value;

                    if (this.friendResults != null)
                    {
                        this.FriendStatus = (this.friendResults.Count > 0) ? string.Empty : StringLibrary.MessageNoResults;
                    }

                    base.RaisePropertyChanged(() => this.FriendResults);
                }
            }
        }

        public string FriendStatus
        {
            get
            {
                return this.friendStatus;
            }
            set
            {
                this.friendStatus = value;
                base.RaisePropertyChanged(() => this.FriendStatus);
                base.RaisePropertyChanged(() => this.FriendStatusVisibility);
            }
        }

        public Visibility FriendStatusVisibility
        {
            get
            {
                return !string.IsNullOrEmpty(this.friendStatus) ?
                    Visibility.Visible :
                    Visibility.Collapsed;
            }
        }

        public bool HasMoreEveryone
        {
            get
            {
                return this.hasMoreEveryone;
            }
            set
            {
                if (value != this.hasMoreEveryone)
                {
                    this.hasMoreEveryone = value;
                    base.RaisePropertyChanged(() => this.HasMoreEveryone);
                }
            }
        }

        public string Query { get; set; }

        public override void Load(bool isRefresh)
        {
            // A new search always starts back at one page.
            this.lastLimit = PageSize;
            this.LoadInternal(isRefresh);
        }

        public override void UnwireEventHandlers()
        {
        }

        public void NextPage()
        {
            // Passing true gets past the same-query check in LoadInternal, which would otherwise
            // stop a repeat of the current query.
            this.lastLimit += PageSize;
            this.LoadInternal(true);
        }

        public void Reset()
        {
            // Assigning empty lists sets the no-results status through the setters, so the
            // statuses are cleared after them.
            this.FriendResults = new List<User>();
            this.EveryoneResults = new List<User>();
            this.HasMoreEveryone = false;
            this.FriendStatus = string.Empty;
            this.EveryoneStatus = string.Empty;

            // allows the user to resubmit a previous search to get fresher results
            this.lastQuery = null;
        }

        private void LoadInternal(bool isRefresh)
        {
            // IsLoading tracks only the web search, because only its callback clears the flag.
            if (this.IsLoading)
            {
                return;
            }

            // allow opportunity to bypass reloading if search query is the same
            if (this.Query == this.lastQuery && !isRefresh)
            {
                return;
            }


            // The empty lists are assigned before the loading messages because their setters would
            // otherwise overwrite those messages with the no-results text.
            this.EveryoneResults = new List<User>();
            this.FriendResults = new List<User>();

            this.FriendStatus = StringLibrary.MessageLoading;
            this.EveryoneStatus = StringLibrary.MessageLoading;

            // Recorded before the request goes out, so a second call with the same query returns
            // early while results are still pending.
            this.lastQuery = this.Query;

            this.IsLoading = true;
            this.HasMoreEveryone = false;

            // load everything search
            FacebookData.Current.Get("search", new Dictionary<string, string>
            {
                { "q", this.Query },
                { "type", "user" },
                { "limit", this.lastLimit.ToString() }
            },
            (UserCollection results, Exception error) =>
            {
                this.IsLoading = false;

                if (error == null)
                {
                    try
                    {
                        // everyone search results
                        var everyoneResults = results.Data.OrderBy(x => x.Name).ToList();

                        this.EveryoneResults = everyoneResults;
                        // A full page means more may exist. With a limit of 50, 50 results turn
                        // HasMoreEveryone on and 37 results turn it off.
                        this.HasMoreEveryone = this.EveryoneResults.Count >= this.lastLimit;
                    }
                    catch (Exception ex)
                    {
                        Log.Write(ex.ToString());

                        this.DataLoadFailed = true;
                    }
                }
                else
                {
                    Log.Write(error.ToString());

                    this.EveryoneStatus = StringLibrary.MessageUnknownError;

                    this.DataLoadFailed = true;
                }
            });

            // load friend search in parallel
            FriendsService.Current.Load(delegate
            {
                // Any non-empty status text from the friends service is treated as a failure and
                // shown as the unknown-error message.
                if (!string.IsNullOrEmpty(FriendsService.Current.FriendsStatus))
                {
                    this.FriendStatus = StringLibrary.MessageUnknownError;
                    return;
                }

                // Friends are filtered locally by the current query and sorted by name, like the
                // web results.
                var friendResults = FriendsService.Current.Search(this.Query).OrderBy(x => x.Name).ToList();

                this.FriendResults = friendResults;
            });
        }
    }
}
