/*
 * Searches pages for a query through FacebookData and exposes the results sorted by name. Load
 * resets the request limit to 25 and NextPage raises it by 25 with a forced refresh; both go
 * through LoadInternal, which drops calls while a request is in flight and skips a repeat of the
 * last query unless refreshing. More results are fetched by asking again for the whole list with a
 * larger limit, not by requesting an offset. Reset clears results and the remembered query so the
 * next Load runs again.
 */
using Facebook.Localization;
using Facebook.Models;
using Facebook.Services;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Facebook.ViewModels
{
    public class PageSearchVm : LoadableViewModel
    {
        private List<Page> pages;
        private bool hasMorePages;
        /// <summary>
        /// Limit sent with the latest request, growing 25, 50, 75 as NextPage is called.
        /// </summary>
        private int lastLimit;
        /// <summary>
        /// Query of the last issued request, compared in LoadInternal to skip a non-refresh load of
        /// the same text.
        /// </summary>
        private string lastQuery;

        private const int PageSize = 25;

        public bool HasMorePages
        {
            get
            {
                return this.hasMorePages;
            }

            set
            {
                if (value != this.hasMorePages)
                {
                    this.hasMorePages = value;
                    this.RaisePropertyChanged(() => this.HasMorePages);
                }
            }
        }

        public List<Page> PageResults
        {
           get
            {
                return this.pages;
            }

           set
            {
                if (value != this.pages)
                {
                    this.pages = value;
                    // Status changes only for a non-null list: an empty list shows the no-results
                    // message, a non-empty one clears it.
                    if (this.pages != null)
                    {
                        this.Status = this.pages.Count > 0 ? string.Empty : StringLibrary.MessageNoResults;
                    }
                    
                    this.RaisePropertyChanged(() => this.PageResults);
                }
            }
        }

        public string Query { get; set; }

        public override void Load(bool isRefresh)
        {
            this.lastLimit = PageSize;
            LoadInternal(isRefresh);
        }

        public override void UnwireEventHandlers()
        {
        }

        public void NextPage()
        {
            // The forced refresh lets the unchanged query pass the lastQuery check; the whole list
            // is fetched again with, say, limit 50.
            this.lastLimit += PageSize;
            this.LoadInternal(true);
        }

        public  void Reset()
        {
            this.PageResults = new List<Page>();
            this.HasMorePages = false;
            this.Status = string.Empty;
            // With lastQuery cleared, the next non-refresh Load runs even if Query has not
            // changed.
            this.lastQuery = null;
        }

        private  void LoadInternal(bool isRefresh)
        {
            if (this.IsLoading)
            {
                // lastLimit has already been raised when NextPage reaches here, so the larger
                // limit is used by the next load that runs.
                return;
            }

            if ((this.Query == this.lastQuery) && !isRefresh)
            {
                return;
            }

            // Captured for the callback so HasMorePages compares against the limit this request
            // used, even if lastLimit changes before the reply.
            int requestedLimit = this.lastLimit;

            this.PageResults = new List<Page>();
            // Clearing the list above sets the no-results message, so the loading message has to
            // be assigned after it.
            this.Status = StringLibrary.MessageLoading;
            this.lastQuery = this.Query;
            this.IsLoading = true;
            this.HasMorePages = false;

            FacebookData.Current.Get<PageCollection>("search", new Dictionary<string, string>() {
                { "q", Query },
                { "type", "page" },
                { "limit", this.lastLimit.ToString() }
            }, (results, error) => {

                this.IsLoading = false;
                if (error == null)
                {
                    try
                    {
                        this.PageResults = results.Data.OrderBy(x => x.Name).ToList();
                        // A reply that fills the limit suggests more: limit 50 with 50 results
                        // gives true, with 37 gives false.
                        this.HasMorePages = this.PageResults.Count >= requestedLimit;
                    }
                    catch (Exception ex)
                    {
                        // Failures while reading the reply only set DataLoadFailed; Status is not
                        // changed on this path.
                        Log.Write(ex.ToString());
                        this.DataLoadFailed = true;
                    }
                }
                else
                {
                    Log.Write(error.ToString());
                    this.Status = StringLibrary.MessageUnknownError;
                    this.DataLoadFailed = true;
                }
            });
        }
    }
}
