using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Facebook.Api;
using Facebook.Services;

namespace Facebook.Data.Scheduling
{
    /// <summary>
    /// This class manages a queue of BatchRequests that are scheduled to execute on an interval. 
    /// The idea is that these BatchRequests are executed in a single web request. It is the job 
    /// of the ScheduledRequest class to make sure that these web requests come back as serialized 
    /// events.
    /// </summary>
    internal class ApiRequestScheduler
    {
        private readonly IFacebookData dataAccess;

        internal ApiRequestScheduler(IFacebookData dataAccess)
        {
            this.dataAccess = dataAccess;
            this.ScheduledRequests = new List<ScheduledRequest>();
        }

        internal List<ScheduledRequest> ScheduledRequests { get; set; }

        /// <summary>
        /// Executes all scheduled requests using a batch query.
        /// </summary>
        internal async Task ExecuteScheduledRequests()
        {
            IList<ScheduledRequest> requests = GetReadyToExecuteRequests();
            if (requests.Any())
            {
                try
                {
                    var batch = requests.Select(q => q.Request);
                    var additionalOptions = batch.Where(r => r.AdditionalOptions != null)
                        .SelectMany(r => r.AdditionalOptions)
                        .GroupBy(pair => pair.Key)
                        .ToDictionary(g => g.Key, g => g.First().Value);
                    var responses = await dataAccess.BatchQuery(batch, additionalOptions);
                    var responseList = responses != null ? responses.ToList() : new List<GraphApiBatchResponse>();
                    MapResponsesToRequests(requests, responseList);
                }
                catch (Exception ex)
                {
                    SetErrorResultForAllRequests(requests, ex);
                    throw;
                }
            }
        }


        /// <summary>
        /// We send a list of requests to facebook and we assume the response list has the same number of items 
        /// in the same order. This method does the sanity checks and reports any error responses from the server.
        /// </summary>
         internal void MapResponsesToRequests(IList<ScheduledRequest> requests, IList<GraphApiBatchResponse> responses)
        {
            if (requests.Count != responses.Count)
            {
                Exception errorIfResponseCountDoesntMatchRequestCount = new ScheduledRequestException(String.Format("Received {0} batch responses for {1} batch requests. Can't map responses to requests.",
                                                                                                         responses.Count, requests.Count));
                SetErrorResultForAllRequests(requests, errorIfResponseCountDoesntMatchRequestCount);
                return;
            }
            for (int i = 0; i < responses.Count; i++)
            {
                ScheduledRequest request = requests[i];
                GraphApiBatchResponse response = responses[i];
                SetResultForRequest(response, request);
            }
        }

        internal IList<ScheduledRequest> GetReadyToExecuteRequests()
        {
            List<ScheduledRequest> requests = ScheduledRequests.Where(r => r.NextExecutionTime < DateTime.UtcNow).ToList();
            return requests;
        }

        private static void SetResultForRequest(GraphApiBatchResponse response, ScheduledRequest request)
        {
            if (response == null)
            {
                request.SetResults(null, new ScheduledRequestException("No response received for scheduled request. This is likely a timeout."));
                return;
            }
            if (response.Code != 200)
            {
                request.SetResults(null, new ScheduledRequestException("Non 200 response code received from scheduled request.", response));
                return;
            }
            request.SetResults(response.Body, null);
        }

        private void SetErrorResultForAllRequests(IEnumerable<ScheduledRequest> requests, Exception exception)
        {
            Exception ex = new ScheduledRequestException("An error occured processing scheduled requests.",
                exception);
            foreach (ScheduledRequest request in requests)
            {
                request.SetResults(null, ex);
            }
        }
    }
}
