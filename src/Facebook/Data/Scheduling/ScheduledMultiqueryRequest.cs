using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Facebook.Api;
using Facebook.Services;

namespace Facebook.Data.Scheduling
{
    /// <summary>
    /// This is a ScheduledRequest that hits the "/fql?method=multiquery" endpoint on facebook.
    /// </summary>
    public class ScheduledMultiqueryRequest : ScheduledRequest
    {
        [SuppressMessage("Microsoft.Performance", "CA1805:DoNotInitializeUnnecessarily", Justification = "Cleaner to have default value initialization here.")]
        private readonly List<FqlMultiQueryInfo> queries;

        /// <summary>
        /// Constructs a request to hit the /fql?method=multiquery endpoint. This request will execute 
        /// the 'queries' at a frequency 'frequency'.
        /// </summary>
        public ScheduledMultiqueryRequest(List<FqlMultiQueryInfo> queries, ScheduledRequestFrequency frequency, Dictionary<string, string> additionalOptions)
            : base(frequency)
        {
            this.queries = queries;
            this.Request = new BatchRequest(queries, additionalOptions);
        }

        internal override void SetResults(object jsonData, Exception error)
        {
            object data = jsonData;
            string dataString = jsonData as string;
            if (dataString != null)
            {
                data = JSONHelper.DeserializeFqlMultiquery(dataString, this.queries);
            }
            base.SetResults(data, error);
        }
    }
}
