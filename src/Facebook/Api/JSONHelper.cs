using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Facebook.Api
{
    /// <summary>
    /// Reads and writes the JSON of the REST and Graph services. A reply that carries an error comes back from
    /// DeserializeResponse and DeserializeFqlMultiquery as a thrown FacebookRestException (REST shape: error_code,
    /// error_msg) or FacebookGraphException (Graph shape: an error object).
    /// </summary>
    public static class JSONHelper
    {
        public static T DeserializeResponse<T>(string json) where T : class
        {
            if (typeof(T) == typeof(string))
            {
                ThrowIfError(ParseOrNull(json));
                return json as T;
            }

            var token = JToken.Parse(json);
            ThrowIfError(token);

            // The REST service answers a boolean, text or number method with the bare value; the response classes
            // hold it under "result".
            if (token is JValue && !typeof(T).IsPrimitive)
            {
                token = new JObject { { "result", token } };
            }

            return token.ToObject<T>();
        }

        /// <summary>
        /// Gives one list per query, in the order of the queries, each of the query's Type.
        /// </summary>
        public static List<object> DeserializeFqlMultiquery(string json, List<FqlMultiQueryInfo> queries)
        {
            var token = JToken.Parse(json);
            ThrowIfError(token);

            var resultSets = token.Children<JObject>().ToDictionary(set => (string)set["name"], set => set["fql_result_set"]);
            return queries.Select(query =>
            {
                JToken rows;
                return resultSets.TryGetValue(query.Key, out rows) && rows.Type == JTokenType.Array
                           ? rows.ToObject(query.Type)
                           : Activator.CreateInstance(query.Type);
            }).ToList();
        }

        public static string ConvertToJSONAssociativeArray(Dictionary<string, string> values)
        {
            return JsonConvert.SerializeObject(values);
        }

        public static string SerializeObject(object value)
        {
            return JsonConvert.SerializeObject(value);
        }

        public static T DeserializeObject<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }

        private static JToken ParseOrNull(string json)
        {
            try
            {
                return JToken.Parse(json);
            }
            catch (JsonException)
            {
                return null;
            }
        }

        private static void ThrowIfError(JToken token)
        {
            var reply = token as JObject;
            if (reply == null)
            {
                return;
            }

            if (reply["error_code"] != null)
            {
                throw new FacebookRestException(reply.ToObject<RestErrorResponse>());
            }

            if (reply["error"] is JObject)
            {
                throw new FacebookGraphException(reply.ToObject<GraphErrorResponse>());
            }
        }
    }
}
