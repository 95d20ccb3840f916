namespace Facebook.Api
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Text;

    using Facebook.Localization;
    using Facebook.Models;
    using Facebook.Services;
    using Facebook.Utils;
    using Facebook.WebRequestQueue;

    #endregion

    /// <summary>
    /// Generic implementation for Facebook API methods.
    /// </summary>
    internal class ApiBase
    {
        #region Constants and Fields

        private const string NEWLINE = "\r\n";

        private const string PREFIX = "--";

        private static readonly Dictionary<string, Enums.FileType> MimeTypes = new Dictionary
            <string, Enums.FileType>
                                                                                                                    {
                                                                                                                        { "video/x-ms-asf", Enums.FileType.asf },
                                                                                                                        { "video/avi", Enums.FileType.avi },
                                                                                                                        { "video/x-flv", Enums.FileType.flv },
                                                                                                                        { "video/x-matroska", Enums.FileType.mkv },
                                                                                                                        { "video/quicktime", Enums.FileType.mov },
                                                                                                                        { "video/mp4", Enums.FileType.mp4 },
                                                                                                                        { "video/mpeg", Enums.FileType.mpeg },
                                                                                                                        { "application/x-winamp", Enums.FileType.nsv },
                                                                                                                        { "video/ogg", Enums.FileType.ogm },
                                                                                                                        { "video/dvd", Enums.FileType.vob },
                                                                                                                        { "video/x-ms-wmv", Enums.FileType.wmv },
                                                                                                                        { "image/gif", Enums.FileType.gif },
                                                                                                                        { "image/jpeg", Enums.FileType.jpg },
                                                                                                                        { "image/png", Enums.FileType.png },
                                                                                                                        { "image/psd", Enums.FileType.psd },
                                                                                                                        { "image/tiff", Enums.FileType.tiff },
                                                                                                                        { "image/jp2", Enums.FileType.jp2 },
                                                                                                                        { "image/iff", Enums.FileType.iff },
                                                                                                                        { "image/vnd.wap.wbmp", Enums.FileType.wbmp },
                                                                                                                        { "image/x-xbitmap", Enums.FileType.xbm },
                                                                                                                        {
                                                                                                                            "image/bmp",
                                                                                                                            Enums.FileType.bmp
                                                                                                                        }
                                                                                                                    };

        private readonly string applicationKey; // constructor parameter

        private readonly string loginSecret; // constructor parameter

        private string baseUri; // constructor parameter

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the ApiBase class.
        /// </summary>
        /// <param name="baseUri">
        /// base uri. 
        /// </param>
        /// <param name="applicationKey">
        /// application (consumer) key registered on Facebook.
        /// </param>
        /// <param name="loginSecret">
        /// login secret.
        /// </param>
        /// <param name="machineId">
        /// The machine Id
        /// </param>
        public ApiBase(string baseUri, string applicationKey, string loginSecret, string machineId)
        {
            this.baseUri = baseUri;
            this.applicationKey = applicationKey;
            this.loginSecret = loginSecret;

            this.MachineId = machineId;
        }

        /// <summary>
        /// Initializes a new instance of the ApiBase class.
        /// </summary>
        /// <param name="baseUri">
        /// API base URI
        /// </param>
        /// <param name="accessToken">
        /// access Token.
        /// </param>
        /// <param name="machineId">
        /// The machine Id
        /// </param>
        public ApiBase(string baseUri, string accessToken, string machineId)
        {
            if (string.IsNullOrEmpty(accessToken))
            {
                throw new ArgumentNullException("accessToken");
            }
            if (string.IsNullOrEmpty(machineId))
            {
                throw new ArgumentNullException("machineId");
            }
            this.baseUri = baseUri;
            AccessToken = accessToken;
            MachineId = machineId;
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets this account access Token.
        /// </summary>
        public string AccessToken { get; set; }

        /// <summary>
        /// Gets or sets the machine Id.
        /// </summary>
        public string MachineId { get; set; }

        public string Locale { get; set; }

        #endregion

        #region Public Methods

        public void UpdateBaseUrl(string baseUrl)
        {
            this.baseUri = baseUrl;
        }

        /// <summary>
        /// Get implementation of API methods.
        /// </summary>
        /// <param name="relativePath">
        /// Facebook method name excluding service URL
        /// </param>
        /// <param name="args">
        /// collection of arguments for API method.
        /// </param>
        /// <param name="queries"></param>
        /// <param name="callback">
        /// The callback.
        /// </param>
        /// <param name="isSocialIntegration"></param>
        public int Get(string relativePath, Dictionary<string, string> args, List<FqlMultiQueryInfo> queries, Action<List<object>, int, Exception> callback, bool isSocialIntegration)
        {
            var requrl = this.baseUri + relativePath + this.GetQueryStringConcatenator(relativePath)
                         + this.EncodeQueryString(this.CheckArgs(args), isSocialIntegration);
            return WebRequestService.Current.QueueRequest(new Uri(requrl), QueuePriority.Normal, (qr) => ProcessMultiQueryResponse(qr, queries, callback), isSocialIntegration);
        }


        /// <summary>
        /// Used for call FB API methods
        /// </summary>
        /// <typeparam name="T">
        /// Expecting type of api method response
        /// </typeparam>
        /// <param name="relativePath">
        /// Facebook method name excluding service URL
        /// </param>
        /// <param name="args">
        /// collection of method arguments.
        /// </param>
        /// <param name="callback">
        /// The callback.
        /// </param>
        public int Get<T>(string relativePath, Dictionary<string, string> args, Action<T, int, Exception> callback) where T : class
        {
            var requrl = this.baseUri + relativePath + this.GetQueryStringConcatenator(relativePath) + this.EncodeQueryString(this.CheckArgs(args));
            return WebRequestService.Current.QueueRequest(new Uri(requrl), QueuePriority.Normal, (qr) => ProcessResponse(qr, callback));
        }


        /// <summary>
        /// Used the call FB API methods.
        /// </summary>
        /// <typeparam name="T">
        /// Expecting type of api method response
        /// </typeparam>
        /// <param name="relativePath">
        /// Facebook method name excluding service URL
        /// </param>
        /// <param name="args">
        /// collection of method arguments.
        /// </param>
        /// <param name="callback">
        /// The callback.
        /// </param>
        /// <param name="isSocialIntegration"></param>
        public int Get<T>(string relativePath, Dictionary<string, string> args, Action<T, int, Exception> callback, bool isSocialIntegration) where T : class
        {
            var requrl = this.baseUri + relativePath + this.GetQueryStringConcatenator(relativePath) + this.EncodeQueryString(this.CheckArgs(args),isSocialIntegration);
            return WebRequestService.Current.QueueRequest(new Uri(requrl), QueuePriority.Normal, (qr) => ProcessResponse(qr, callback), isSocialIntegration);
        }

        public int Get<T>(string relativePath, List<KeyValuePair<string, string>> args, Action<T, int, Exception> callback) where T : class
        {
            var requrl = this.baseUri + relativePath + this.GetQueryStringConcatenator(relativePath) + this.EncodeQueryString(args);
            return WebRequestService.Current.QueueRequest(new Uri(requrl), QueuePriority.Normal, (qr) => ProcessResponse(qr, callback));
        }

        public void Post<T>(string relativePath, Dictionary<string, string> args, Action<T, Exception> callback)
            where T : class
        {
            var requrl = this.baseUri + relativePath;
            WebRequestService.Current.QueueRequest(
                new Uri(requrl),
                QueuePriority.Normal,
                "POST",
                "application/x-www-form-urlencoded",
                Encoding.UTF8.GetBytes(this.EncodeQueryString(this.CheckArgs(args))),
                (qr) => ProcessResponse(qr, callback));
        }

        public void BatchPost<T>(Dictionary<string, string> args, Action<T, Exception> callback) where T : class
        {
            WebRequestService.Current.QueueRequest(new Uri(this.baseUri), QueuePriority.Normal, "POST", "application/x-www-form-urlencoded", Encoding.UTF8.GetBytes(this.GetArgsAsString(this.CheckArgs(args))), (qr) => ProcessResponse(qr, callback));
        }

        public string ArgsToString(Dictionary<string, string> args)
        {
            return this.EncodeQueryString(this.CheckArgs(args));
        }

        public void Delete<T>(string relativePath, Dictionary<string, string> args, Action<T, Exception> callback)
            where T : class
        {
            var requrl = this.baseUri + relativePath;
            WebRequestService.Current.QueueRequest(
                new Uri(requrl),
                QueuePriority.Normal,
                "DELETE",
                "application/x-www-form-urlencoded",
                Encoding.UTF8.GetBytes(this.EncodeQueryString(this.CheckArgs(args))),
                (qr) => ProcessResponse(qr, callback));
        }

        /// <summary>
        /// Used for upload a video file to API method
        /// </summary>
        /// <typeparam name="T">
        /// Expecting type of api method response
        /// </typeparam>
        /// <param name="parameters">
        /// collection of method arguments.
        /// </param>
        /// <param name="data">
        /// video data.
        /// </param>
        /// <param name="contentType">
        /// content Type of video data.
        /// </param>
        /// <param name="uploadUrl">
        /// Upload destination URI.
        /// </param>
        /// <param name="callback">
        /// The callback.
        /// </param>
        public void UploadFiles<T>(IDictionary<string, string> parameters, Queue<byte[]> data, string contentType, Uri uploadUrl, Action<T, Exception> callback) where T : class
        {
            var boundary = DateTime.Now.Ticks.ToString("x", CultureInfo.InvariantCulture);

            // Write the form values into the request message. 
            var queryString = this.CreateMultipartFormData(parameters, data, contentType, boundary);

            // Create the web request.
            WebRequestService.Current.QueueRequest(
                uploadUrl,
                QueuePriority.Normal,
                "POST",
                "multipart/form-data; boundary=" + boundary,
                queryString,
                300000,
                (qr) => ProcessResponse(qr, callback));
        }

        /// <summary>
        /// Generate an digital signature.
        /// </summary>
        /// <param name="parameters">
        /// The parameters.
        /// </param>
        /// <returns>
        /// MD5 hash.
        /// </returns>
        public string GenerateSignature(IDictionary<string, string> parameters)
        {
            return this.GenerateSignature(parameters, this.loginSecret);
        }

        /// <summary>
        /// Generate an digital signature.
        /// </summary>
        /// <param name="parameters">
        /// The parameters.
        /// </param>
        /// <returns>
        /// MD5 hash.
        /// </returns>
        public string GenerateSignature(IDictionary<string, string> parameters, string secret)
        {
            var hash = new StringBuilder();

            var parameterList = ParameterDictionaryToList(parameters);

            parameterList.Sort();
            foreach (var o in parameterList)
            {
                hash.Append(string.Format(CultureInfo.InvariantCulture, "{0}={1}", o, parameters[o]));
            }

            hash.Append(secret);

            var hashBytes = MD5Core.GetHash(hash.ToString().Trim());

            hash = new StringBuilder();

            foreach (var b in hashBytes)
            {
                hash.Append(b.ToString("x2", CultureInfo.InvariantCulture));
            }

            return hash.ToString();
        }

        /// <summary>
        /// Generate encoded URI string
        /// </summary>
        /// <param name="args">
        /// collection of GET request arguments.
        /// </param>
        /// <returns>
        /// GET request arguments.
        /// </returns>
        public string EncodeQueryString(Dictionary<string, string> args, bool isSocialIntegration = false)
        {
            if (isSocialIntegration)
            {
                var arr = args.Select((kvp) => WebUtility.UrlEncode(kvp.Key) + "=" + WebUtility.UrlEncode(kvp.Value));
                return string.Join("&", arr.ToArray());
            }
            else
            {
                var arr = args.Select((kvp) => HttpUtility.UrlEncode(kvp.Key) + "=" + HttpUtility.UrlEncode(kvp.Value));
                return string.Join("&", arr.ToArray());
            }

        }

        public string GetArgsAsString(Dictionary<string, string> args)
        {
            var arr = args.Select((kvp) => kvp.Key + "=" + kvp.Value);
            return string.Join("&", arr.ToArray());
        }

        public string EncodeQueryString(List<KeyValuePair<string, string>> args)
        {
            var arr = args.Select((kvp) => HttpUtility.UrlEncode(kvp.Key) + "=" + HttpUtility.UrlEncode(kvp.Value));
            return string.Join("&", arr.ToArray());
        }

        /// <summary>
        /// Serialize object into JSON array
        /// </summary>
        /// <param name="objectToSerialize">Object to serialize</param>
        /// <returns> Json array as a string </returns>
        public string Serialize(object objectToSerialize)
        {
            return JSONHelper.SerializeObject(objectToSerialize);
        }

        /// <summary>
        /// Serialize object and prepare it for upload via multipart from
        /// </summary>
        /// <param name="parameters">request parameters</param>
        /// <param name="files">files data</param>
        /// <param name="contentType">content type</param>
        /// <param name="boundary">boundary</param>
        public byte[] CreateMultipartFormData(IDictionary<string, string> parameters, Queue<byte[]> files, string contentType, string boundary)
        {
            // validate input
            if (!MimeTypes.ContainsKey(contentType))
            {
                throw new ArgumentException("unsupported content type");
            }

            if (!parameters.ContainsKey("access_token"))
            {
                parameters.Add("access_token", this.AccessToken);
            }

            if (!parameters.ContainsKey("machine_id"))
            {
                parameters.Add("machine_id", this.MachineId);
            }

            var header = CreateMultipartHeader(parameters, boundary);

            var footer = Encoding.UTF8.GetBytes(NEWLINE + PREFIX + boundary + PREFIX + NEWLINE);

            using (var stream = new MemoryStream())
            {
                stream.Write(header, 0, header.Length);

                var fileNameCount = 0;

                while (files.Count > 0)
                {
                    var file = files.Dequeue();
                    Log.Write("UPLOAD FILE:  SIZE: " + (file != null ? file.Length : 0));
                    var contents = GetMultipartFileHeader(contentType, boundary, fileNameCount.ToString(CultureInfo.InvariantCulture));
                    stream.Write(contents, 0, contents.Length);
                    stream.Write(file, 0, file.Length);
                    file = new byte[0];
                    var tail = files.Count > 0 ? Encoding.UTF8.GetBytes(NEWLINE) : footer;
                    stream.Write(tail, 0, tail.Length);
                    fileNameCount++;
                }

                stream.Flush();
                return stream.ToArray();
            }
        }

        /// <summary>
        /// The parameter dictionary to list.
        /// </summary>
        /// <param name="parameterDictionary">
        /// The parameter dictionary.
        /// </param>
        /// <returns>
        /// The System.Collections.Generic.List`1[T -&gt; System.String].
        /// </returns>
        private static List<string> ParameterDictionaryToList(IEnumerable<KeyValuePair<string, string>> parameterDictionary)
        {
            return parameterDictionary.Select((kvp) => string.Format(CultureInfo.InvariantCulture, "{0}", kvp.Key)).ToList();
        }

        /// <summary>
        /// The process multi query response.
        /// </summary>
        /// <param name="response">
        /// The response.
        /// </param>
        /// <param name="queries">
        /// The queries.
        /// </param>
        /// <param name="callback">
        /// The callback.
        /// </param>
        private static void ProcessMultiQueryResponse(QueueResponse response, List<FqlMultiQueryInfo> queries, Action<List<object>, int, Exception> callback)
        {
            if (callback == null)
            {
                return;
            }

            if (response.Error != null)
            {
                callback(null, response.RequestId, response.Error);
                return;
            }

            List<object> results;
            try
            {
                using (var stream = new StreamReader(response.ResponseStream))
                {
                    var responseString = stream.ReadToEnd();

                    results = JSONHelper.DeserializeFqlMultiquery(responseString, queries);
                }
            }
            catch (Exception ex)
            {
                callback(null, response.RequestId, ex);
                return;
            }

            callback(results, response.RequestId, null);
        }

        /// <summary>
        /// Process web response.
        /// </summary>
        /// <typeparam name="T">
        /// </typeparam>
        /// <param name="response">
        /// The response.
        /// </param>
        /// <param name="callback">
        /// The callback.
        /// </param>
        private static void ProcessResponse<T>(QueueResponse response, Action<T, Exception> callback) where T : class
        {
            ProcessResponse<T>(response, (result, requestId, ex) => callback(result, ex));
        }

        /// <summary>
        /// Process web response.
        /// </summary>
        /// <typeparam name="T">
        /// </typeparam>
        /// <param name="response">
        /// The response.
        /// </param>
        /// <param name="callback">
        /// The callback.
        /// </param>
        private static void ProcessResponse<T>(QueueResponse response, Action<T, int, Exception> callback) where T : class
        {
            if (callback == null)
            {
                return;
            }

            if (response.Error != null)
            {
                callback(null, response.RequestId, response.Error);
                return;
            }

            T obj = null;
            if (response.ResponseStream != null)
            {
                try
                {
                    using (var stream = new StreamReader(response.ResponseStream))
                    {
                        var responseString = stream.ReadToEnd();
                        obj = JSONHelper.DeserializeResponse<T>(responseString);
                    }
                }
                catch (Exception ex)
                {
                    callback(null, response.RequestId, ex);
                    return;
                }
            }

            callback(obj, response.RequestId, null);
        }

        /// <summary>
        /// Generate a multipart file header
        /// </summary>
        /// <param name="contentType">content type</param>
        /// <param name="boundary">boundary</param>
        /// <param name="fileName">file name</param>
        /// <returns>
        /// </returns>
        private static byte[] GetMultipartFileHeader(string contentType, string boundary, string fileName)
        {
            var fileInfo = new StringBuilder();
            fileInfo.Append(PREFIX).Append(boundary).Append(NEWLINE);
            fileInfo.Append("Content-Disposition: form-data; filename=\"").Append(fileName).Append(".").Append(MimeTypes[contentType]).Append("\"").Append(NEWLINE);
            fileInfo.Append("Content-Type: ").Append(contentType).Append(NEWLINE).Append(NEWLINE);
            return Encoding.UTF8.GetBytes(fileInfo.ToString());
        }

        /// <summary>
        /// Generate a multipart request header
        /// </summary>
        /// <param name="parameters">
        /// The parameters.
        /// </param>
        /// <param name="boundary">
        /// The boundary.
        /// </param>
        /// <returns>
        /// The System.Byte[].
        /// </returns>
        private static byte[] CreateMultipartHeader(IEnumerable<KeyValuePair<string, string>> parameters, string boundary)
        {
            var header = new StringBuilder();
            foreach (var parameter in parameters)
            {
                header.Append(PREFIX).Append(boundary).Append(NEWLINE);
                header.Append("Content-Disposition: form-data; name=\"").Append(parameter.Key).Append("\"");
                header.Append(NEWLINE);
                header.Append(NEWLINE);
                header.Append(parameter.Value);
                header.Append(NEWLINE);
            }

            return Encoding.UTF8.GetBytes(header.ToString());
        }

        /// <summary>
        /// Gets the query string concatenator
        /// </summary>
        /// <param name="relativePath">path of API</param>
        /// <returns>if request has parameters return &
        /// else return ?</returns>
        private string GetQueryStringConcatenator(string relativePath)
        {
            if (string.IsNullOrEmpty(relativePath) || !relativePath.Contains("?"))
            {
                return "?";
            }
            else
            {
                return "&";
            }
        }

        /// <summary>
        /// Checks input arguments for FB API methods
        /// and add necessary parameters.
        /// </summary>
        /// <param name="args">
        /// FB API method arguments
        /// </param>
        /// <returns>
        /// FB API method modified arguments
        /// </returns>
        private Dictionary<string, string> CheckArgs(Dictionary<string, string> args)
        {
            if (args == null)
            {
                args = new Dictionary<string, string>();
            }

            if (this.AccessToken == null)
            {
                args.Add("api_key", this.applicationKey);
                args.Add("v", "1.0");
                args.Add("sig", this.GenerateSignature(args));
            }
            else
            {
                args["access_token"] = this.AccessToken;
                args["machine_id"] = this.MachineId;
                args["locale"] = this.Locale;
            }

            return args;
        }

        #endregion
    }
}
