/*
 * Holds one entry of a combined server request and writes it out as JSON text. The general
 * constructors set the fields directly, while the query constructors chain to them with "POST" and
 * empty strings and then overwrite RelativeUrl with a single or multiple query address.
 * GetRequestData builds the text by hand and does not use the JsonProperty names that Json.NET
 * would apply.
 */
namespace Facebook.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using Newtonsoft.Json;
    using Api;

    [JsonObject]
    public class BatchRequest 
    {

        public BatchRequest(string method, string name, string relativeUrl, string body, Dictionary<string,string> additionalOptions)
        {
            Method = method;
            Name = name;
            RelativeUrl = relativeUrl;
            Body = body;
            AdditionalOptions = additionalOptions;

        }

        /// <summary>
        /// Chaining supplies an empty options dictionary, so AdditionalOptions is not null when
        /// this constructor is used.
        /// </summary>
        public BatchRequest(string method, string name, string relativeUrl,
            string body)
            : this(method, name, relativeUrl, body, new Dictionary<string, string>())
        {
            Method = method;
            Name = name;
            RelativeUrl = relativeUrl;
            Body = body;
        }

        public BatchRequest(IEnumerable<FqlMultiQueryInfo> queries, Dictionary<string, string> additionalOptions)
            : this("POST", string.Empty, string.Empty, string.Empty, additionalOptions)
        {
            // Each query Key must be distinct, because Dictionary.Add throws ArgumentException on
            // a duplicate. Queries keyed "a" and "b" become one queries parameter built from both
            // pairs.
            var queryDictionary = new Dictionary<string, string>();
            foreach (var query in queries)
            {
                queryDictionary.Add(query.Key, query.Query);
            }

            RelativeUrl = string.Format("method/fql.multiquery?queries={0}", JSONHelper.ConvertToJSONAssociativeArray(queryDictionary));
        }

        public BatchRequest(string query) : this("POST", string.Empty, string.Empty, string.Empty,new Dictionary<string,string>())
        {
            // The query text is inserted into the address as given, with no escaping.
            RelativeUrl = string.Format("method/fql.query?query={0}", query);
        }

        [JsonProperty(PropertyName = "method")] public string Method { get; set; }

        [JsonProperty(PropertyName = "name")] public string Name { get; set; }

        [JsonProperty(PropertyName = "relative_url")]
        public string RelativeUrl { get; set; }

        [JsonProperty(PropertyName = "depends_on")]
        public string DependsOn { get; set; }

        [JsonProperty(PropertyName = "body")] public string Body { get; set; }

        /// <summary>
        /// Json.NET still serializes this under its property name, because JsonObject includes
        /// public members by default, but GetRequestData leaves it out.
        /// </summary>
        public Dictionary<string, string> AdditionalOptions { get; set; } 

        /// <summary>
        /// Returns the JSON string representation of this object.
        /// </summary>
        public string GetRequestData()
        {
            // The name field appears only when Name is non-empty. DependsOn is never written. Null
            // values format as empty text, so Method "GET" with RelativeUrl "me" and a null Body
            // gives {"method":"GET", "relative_url":"me", "body":""}.
            StringBuilder requestData = new StringBuilder();
            requestData.Append("{");
            requestData.AppendFormat("\"method\":{0}", JsonConvert.ToString(Method));
            if (!String.IsNullOrEmpty(Name))
            {
                requestData.AppendFormat(@", ""name"":{0}", JsonConvert.ToString(Name));
            }

            requestData.AppendFormat(@", ""relative_url"":{0}", JsonConvert.ToString(RelativeUrl ?? string.Empty));
            requestData.AppendFormat(@", ""body"":{0}", JsonConvert.ToString(Body ?? string.Empty));
            requestData.Append("}");
            return requestData.ToString();
        }
    }
}
