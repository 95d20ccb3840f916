/*
 * Searches events by text and pages by widening a single request rather than appending. Load
 * starts at one page, while NextPage grows the limit by one page and fetches again from the start.
 * Reset clears the results and forgets the last query so the same text searches again.
 * LoadInternal skips the network while a request is pending, and also when the query is unchanged
 * and no refresh is forced. Results are sorted by name, and HasMoreEvents is inferred from whether
 * a full batch came back.
 */
using Facebook.Localization;
using Facebook.Models;
using Facebook.Services;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Facebook.ViewModels
{
    public class EventSearchVm : LoadableViewModel
    {
        /// <summary>
        /// Field list requested for each search result.
        /// </summary>
        const string EventFields = "id,name,start_time,end_time,description,owner,location";
        const int PageSize = 25;

        /// <summary>
        /// Total number of results requested; Load resets it to PageSize and NextPage grows it, for
        /// example 25, then 50, then 75.
        /// </summary>
        private int lastLimit;
        private List<Event> events;
        private bool hasMoreEvents;

        /// <summary>
        /// Text of the last search, compared against Query to skip repeat requests.
        /// </summary>
        private string lastQuery;

        #region Observable Properties

        public string Query { get; set; }

        public List<Event> EventResults
        {
            get { return events; }
            set
            {
                if (value == events)
                    return;

                events = value;
                if (events != null)
                    Status = events.Any() ? string.Empty : StringLibrary.MessageNoResults;

                RaisePropertyChanged(() => EventResults);
            }
        }

        public bool HasMoreEvents
        {
            get { return hasMoreEvents; }
            set
            {
                if (value == hasMoreEvents)
                    return;

                hasMoreEvents = value;
                RaisePropertyChanged(() => HasMoreEvents);
            }
        }

        #endregion

        public override void Load(bool isRefresh)
        {
            lastLimit = PageSize;
            LoadInternal(isRefresh);
        }

        public override void UnwireEventHandlers()
        {
        }

        public void NextPage()
        {
            // The whole list is fetched again at the larger limit and replaces the current
            // results.
            lastLimit += PageSize;
            LoadInternal(true);
        }

        public void Reset()
        {
            EventResults = new List<Event>();
            HasMoreEvents = false;
            Status = string.Empty;
            // With no last query, the next Load searches again even for unchanged text.
            lastQuery = null;
        }

        private void LoadInternal(bool isRefresh)
        {
            if (IsLoading)
                return;

            // An unchanged query only reruns when isRefresh is true; null counts as different from
            // any non-null text.
            if (Query != lastQuery || isRefresh)
            {
                EventResults = new List<Event>();
                Status = StringLibrary.MessageLoading;

                lastQuery = Query;
                IsLoading = true;
                HasMoreEvents = false;

                FacebookData.Current.Get("search", new Dictionary<string, string>
                {
                    {"q", Query},
                    {"type", "event" },
                    {"limit", lastLimit.ToString() },
                    {"fields", EventFields},
                }, (EventCollection results, Exception error) =>
                {
                    IsLoading = false;
                    if (error == null)
                    {
                        try
                        {
                            EventResults = results.Data.OrderBy(x => x.Name).Select(x => x.ToEvent()).ToList();
                            // A full batch suggests more remain: with a limit of 25, 25 results
                            // set this true and 24 set it false.
                            HasMoreEvents = EventResults.Count >= lastLimit;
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
                        // A request error replaces the loading message with the unknown-error
                        // text.
                        Status = StringLibrary.MessageUnknownError;
                        DataLoadFailed = true;
                    }
                });
            }
        }
    }
}
