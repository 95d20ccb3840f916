using System;
using Facebook.Api;

namespace Facebook.Data.Scheduling
{
    /// <summary> 
    /// A batch request that has the result of passed in as the callback response.
    /// Also fires an event with the parsed results of the request.
    /// This request is designed to be used with the /method/fql or /method/fql.query
    /// endpoints or any other endpoints that return a plain JSON response instead of {"data":[{data}]}
    /// </summary>
    public class ScheduledQueryRequest<T> : ScheduledRequest where T : class
    {
        /// <summary>
        /// Constructs a request to hit the /fql endpoint. This request will execute the 'query' at
        /// a frequency 'frequency'.
        /// </summary>
        public ScheduledQueryRequest(ScheduledRequestFrequency frequency, string query)
            : base(frequency)
        {
            this.Request = new Services.BatchRequest(query);
        }

        internal override void SetResults(object jsonData, Exception error)
        {
            object data = jsonData;
            string dataString = jsonData as string;
            if (dataString != null)
            {
                data = JSONHelper.DeserializeResponse<T>(dataString);
            }
            base.SetResults(data, error);
        }
    }
}
