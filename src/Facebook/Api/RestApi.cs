/*
 * Wraps the older REST service around one ApiBase object, which holds the shared request state:
 * endpoint, machine id, access token and locale. Each call adds the method name and a JSON format
 * flag to its arguments, then passes them to ApiBase with a null path. GetMachineId and Login
 * write their results back into ApiBase. GetMachineId should run first, because Login reads the
 * machine id when it builds its arguments.
 */
#region Arena Imports
using Facebook.Utils;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
#endregion


namespace Facebook.Api
{
    public class RestApi
    {
        #region Private Variables
        /// <summary>
        /// Shared by every call; the methods below change its endpoint, machine id, token and
        /// locale in place.
        /// </summary>
        ApiBase apiBase;
        const string RestBaseUri = "https://api.facebook.com/restserver.php";
        /// <summary>
        /// Template with one placeholder for a host name; the constructor and UpdateBaseUrl both
        /// fill it.
        /// </summary>
        const string RestBaseInternalUri = "https://api.{0}.facebook.com/restserver.php";
        #endregion

        #region Constructors
        /// <summary>
        /// Builds the shared state from an application key, a login secret and a machine id,
        /// against the default endpoint.
        /// </summary>
        public RestApi(string applicationKey, string loginSecret, string machineId)
        {
            apiBase = new ApiBase(RestBaseUri, applicationKey, loginSecret, machineId);
        }

        internal ApiBase ApiBase
        {
            get
            {
                return apiBase;
            }
        }

        /// <summary>
        /// A null or empty facebookInternal keeps the default endpoint; any other value fills the
        /// placeholder of the internal template.
        /// </summary>
        public RestApi(string accessToken, string machineId, string facebookInternal = null, bool ignore = false)
        {
            apiBase = string.IsNullOrEmpty(facebookInternal) ? new ApiBase(RestBaseUri, accessToken, machineId) : new ApiBase(string.Format(RestBaseInternalUri, facebookInternal), accessToken, machineId);
        }

        public RestApi(string accessToken, string machineId)
        {
            apiBase = new ApiBase(RestBaseUri, accessToken, machineId);
        }

        /// <summary>
        /// Points the endpoint at the internal template filled with baseUrl; a null or empty value
        /// leaves the endpoint unchanged, and ResetBaseUrl restores the default.
        /// </summary>
        public void UpdateBaseUrl(string baseUrl)
        {
            if (apiBase != null && !string.IsNullOrEmpty(baseUrl))
            {
                var facebookInternal = string.Format(RestBaseInternalUri, baseUrl);
                apiBase.UpdateBaseUrl(facebookInternal);
            }
        }

        public void ResetBaseUrl()
        {
            if (apiBase != null)
            {
                apiBase.UpdateBaseUrl(RestBaseUri);
            }
        }
        #endregion

        #region Rest API Calls
        public int Get<T>(string method, Dictionary<string, string> args, Action<T, int, Exception> callback) where T : class
        {
            return this.Get(method, args, callback, false);
        }
        /// <summary>
        /// Creates args if it is null, otherwise changes the caller's dictionary in place. That
        /// dictionary must not already hold method or format, since Dictionary.Add throws on a
        /// duplicate key. Post and Delete below follow the same rule.
        /// </summary>
        public int Get<T>(string method, Dictionary<string, string> args, Action<T, int, Exception> callback, bool isSocialIntegration) where T : class
        {
            if (args == null) args = new Dictionary<string, string>();

            args.Add("method", method);
            args.Add("format", "JSON");

            return apiBase.Get<T>(null, args, callback, isSocialIntegration);
        }

        public void Post<T>(string method, Dictionary<string, string> args, Action<T, Exception> callback) where T : class
        {
            if (args == null) args = new Dictionary<string, string>();

            args.Add("method", method);
            args.Add("format", "JSON");

            apiBase.Post<T>(null, args, callback);
        }

        public void Delete<T>(string method, Dictionary<string, string> args, Action<T, Exception> callback) where T : class
        {
            if (args == null) args = new Dictionary<string, string>();

            args.Add("method", method);
            args.Add("format", "JSON");

            apiBase.Delete<T>(null, args, callback);
        }

        /// <summary>
        /// Sends the device's persistent id. On success, stores the returned machine id in ApiBase
        /// before invoking the callback, so later requests such as Login carry it.
        /// </summary>
        public void GetMachineId(string uniqueDeviceId, Action<GetMachineIdResponse, Exception> callback)
        {
            var args = new Dictionary<string, string>() 
            {
                {"persistent_id", uniqueDeviceId}
            };

            Post<GetMachineIdResponse>("auth.getMachineID", args, (getMachineIdResponse, ex) =>
            {
                if (ex != null && callback != null)
                {
                    callback(null, ex);
                    return;
                }

                if (apiBase != null &&  getMachineIdResponse != null)
                {
                    apiBase.MachineId = getMachineIdResponse.UniqueMachineId;
                }

                if (callback != null)
                {
                    callback(getMachineIdResponse, null);
                }


                return;
            });
        }

        public void Login(string email, string password, Action<LoginResponse, Exception> callback)
        {
            var args = new Dictionary<string, string>() 
            {
                {"email", email},
                {"password", password},
                {"machine_id", apiBase.MachineId}
            };

            Post<LoginResponse>("auth.login", args, (loginResponse, ex) =>
            {
                // A missing reply and an error both reach the callback as a null result, so
                // callback must not be null here.
                if (loginResponse == null || ex != null)
                {
                    callback(null, ex);
                    return;
                }

                // Stored before the callback runs, so calls made from inside the callback already
                // use the new token.
                apiBase.AccessToken = loginResponse.AccessToken;
                 
                callback(loginResponse, null);
                return;
            });
        }

        /// <summary>
        /// Each query's Key names its query text inside one JSON object, which is sent as the
        /// queries argument. Two queries with the same Key throw from Dictionary.Add, as does an
        /// extra option named method, format or queries.
        /// </summary>
        public int RunFqlMultiQuery(List<FqlMultiQueryInfo> queries, Action<List<object>, int, Exception> callback, List<KeyValuePair<string, string>> additionalOptions, bool isSocialIntegration)
        {
            var args = new Dictionary<string, string>();

            var queryArgs = new Dictionary<string, string>();
            foreach (var query in queries)
            {
                queryArgs.Add(query.Key, query.Query);
            }

            args.Add("method", "fql.multiquery");
            args.Add("format", "JSON");

            args.Add("queries", JSONHelper.ConvertToJSONAssociativeArray(queryArgs));

            if (additionalOptions != null)
            {
                additionalOptions.ForEach((option) =>
                {
                    args.Add(option.Key, option.Value);
                });
            }

            return apiBase.Get(null, args, queries, callback, isSocialIntegration);
        }


        /// <summary>
        /// Wraps the single byte array in a queue for ApiBase.UploadFiles, and always sends it to
        /// the default endpoint, whatever UpdateBaseUrl has set.
        /// </summary>
        public void UploadFile<T>(string method, IDictionary<string, string> args, byte[] data, string contentType, Action<T, Exception> callback) where T : class
        {
            if (args == null) args = new Dictionary<string, string>();

            args.Add("method", method);
            args.Add("format", "JSON");

            var uploads = new Queue<byte[]>();
            uploads.Enqueue(data);
            apiBase.UploadFiles<T>(args, uploads, contentType, new Uri(RestBaseUri), callback);
        }

        /// <summary>
        /// Stored in ApiBase for the requests that follow.
        /// </summary>
        public void SetLocale(string locale)
        {
            this.apiBase.Locale = locale;
        }
        #endregion
    }

    /// <summary>
    /// Names one query in a multi-query batch; RunFqlMultiQuery reads Key and Query, then hands the
    /// whole list on to ApiBase.
    /// </summary>
    public class FqlMultiQueryInfo
    {
        public string Key { get; set; }
        public string Query { get; set; }
        public Type Type { get; set; }
    }
}
