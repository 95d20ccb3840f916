namespace Facebook.Api
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;

    #endregion

    /// <summary>
    /// Provides functionality for accessing Facebook Graph API.
    /// </summary>
    public class GraphApi
    {
        #region Constants and Fields

        private const string FacebookGraph = "https://graph.facebook.com/";

        private const string FacebookGraphInternal = "https://graph.{0}.facebook.com/";

        private const string FacebookGraphUrl = "https://graph.facebook.com/{0}";

        private const string FacebookVideoUploadUrl = "https://api-video.facebook.com/restserver.php";

        /// <summary>
        /// An instance of the ApiBase class.
        /// </summary>
        private readonly ApiBase apiBase;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the FacebookGraphApi class. 
        /// </summary>
        /// <param name="accessToken">
        /// account access Token
        ///     </param>
        /// <param name="machineId">
        /// The machine Id
        /// </param>
        /// <exception cref="ArgumentNullException">throws
        /// exceptions if account is <c>null</c>.
        ///     </exception>
        public GraphApi(string accessToken, string machineId, string facebookInternal = null)
        {
            if (string.IsNullOrEmpty(accessToken))
            {
                throw new ArgumentNullException("accessToken");
            }
            
            if (string.IsNullOrEmpty(machineId))
            {
                throw new ArgumentNullException("machineId");
            }

            this.apiBase = string.IsNullOrEmpty(facebookInternal) ?
                            new ApiBase(FacebookGraph, accessToken, machineId) 
                            : new ApiBase(string.Format(FacebookGraphInternal, facebookInternal), accessToken, machineId);
        }
        #endregion

        #region Properties

        internal ApiBase ApiBase
        {
            get
            {
                return this.apiBase;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Execute HTTP POST request for the Facebook API method.
        /// </summary>
        /// <typeparam name="T">
        /// Expecting type of api method response
        /// </typeparam>
        /// <param name="relativePath">
        /// method name excluding service URL
        /// </param>
        /// <param name="callback">
        /// The callback.
        /// </param>
        ///<exception cref="InvalidOperationException">HTTP response status is
        /// not OK.
        /// </exception>
        public void Post<T>(string relativePath, Action<T, Exception> callback) where T : class
        {
            this.Post<T>(relativePath, null, callback);
        }

        /// <summary>
        /// Execute HTTP POST request for the Facebook API method.
        /// </summary>
        /// <typeparam name="T">
        /// Expecting type of api method response
        /// </typeparam>
        /// <param name="relativePath">
        /// method name excluding service URL
        /// </param>
        /// <param name="args">
        /// collection of arguments
        /// </param>
        /// <param name="callback">
        /// The callback.
        /// </param>
        ///<exception cref="InvalidOperationException">HTTP response status is
        /// not OK.
        /// </exception>
        public void Post<T>(string relativePath, Dictionary<string, string> args, Action<T, Exception> callback)
            where T : class
        {
            this.apiBase.Post(relativePath, args, callback);
        }

        /// <summary>
        /// Execute HTTP POST request for the Facebook API method.
        /// </summary>
        /// <typeparam name="T">
        /// Expecting type of api method response
        /// </typeparam>
        /// <param name="args">
        /// collection of arguments
        /// </param>
        /// <param name="callback">
        /// The callback.
        /// </param>
        public void Post<T>(Dictionary<string, string> args, Action<T, Exception> callback) where T : class
        {
            this.apiBase.BatchPost(args, callback);
        }

        /// <summary>
        /// Get implementation of API methods.
        /// </summary>
        /// <typeparam name="T">
        /// Expecting type of api method response.
        /// </typeparam>
        /// <param name="relativePath">
        /// Facebook method name excluding service URL.
        /// </param>
        /// <param name="callback">
        /// Callback method that will handle processing response.
        /// </param>
        public void Get<T>(string relativePath, Action<T, int, Exception> callback) where T : class
        {
            this.Get<T>(relativePath, null, callback);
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
            return this.apiBase.Get(relativePath, args, callback);
        }

        /// <summary>
        /// Used for call DELETE FB API methods
        /// </summary>
        /// <typeparam name="T">
        /// Expecting type of api method response
        /// </typeparam>
        /// <param name="relativePath">
        /// Facebook method name excluding service URL
        /// </param>
        /// <param name="callback">
        /// The callback.
        /// </param>
        public void Delete<T>(string relativePath, Action<T, Exception> callback) where T : class
        {
            this.Delete(relativePath, null, callback);
        }

        /// <summary>
        /// Used to call DELETE FB API methods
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
        public void Delete<T>(string relativePath, Dictionary<string, string> args, Action<T, Exception> callback)
            where T : class
        {
            this.apiBase.Delete(relativePath, args, callback);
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
        /// <param name="callback">
        /// The callback.
        /// </param>
        [SuppressMessage(
            "Microsoft.Maintainability", 
            "CA1502:AvoidExcessiveComplexity", 
            Justification = "there is no rich chose to avoid this problem"
            )]
        public void UploadVideoFile(IDictionary<string, string> parameters, byte[] data, string contentType, Action<string, Exception> callback)
        {
            var files = new Queue<byte[]>();
            files.Enqueue(data);

            this.apiBase.UploadFiles(parameters, files, contentType, new Uri(FacebookVideoUploadUrl), callback);
        }

        /// <summary>
        /// The UploadFile(T) using JSON string.
        /// </summary>
        /// <param name="relativePath">
        /// The relative path.
        /// </param>
        /// <param name="parameters">
        /// The parameters.
        /// </param>
        /// <param name="data">
        /// The data.
        /// </param>
        /// <param name="contentType">
        /// The content type.
        /// </param>
        /// <param name="callback">
        /// The callback.
        /// </param>
        /// <typeparam name="T">
        /// </typeparam>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "it's ok")]
        public void UploadFiles<T>(string relativePath, IDictionary<string, string> parameters, Queue<byte[]> data, string contentType, Action<T, Exception> callback) where T : class
        {
            this.apiBase.UploadFiles(parameters, data, contentType, new Uri(string.Format(FacebookGraphUrl, relativePath)), callback);
        }

        /// <summary>
        /// Generate an digital signature.
        /// </summary>
        /// <param name="parameters">
        /// The parameters.
        /// </param>
        /// <param name="secret">
        /// The secret.
        /// </param>
        /// <returns>
        /// MD5 hash.
        /// </returns>
        public string GenerateSignature(IDictionary<string, string> parameters, string secret)
        {
            return this.apiBase.GenerateSignature(parameters, secret);
        }

        /// <summary>
        /// Generate encoded URI string
        /// </summary>
        /// <param name="args">collection of GET request arguments.</param>
        /// <returns>
        /// GET request arguments.
        /// </returns>
        public string EncodeQueryString(Dictionary<string, string> args)
        {
            return this.apiBase.EncodeQueryString(args);
        }

        /// <summary>
        /// Serialize object into JSON array
        /// </summary>
        /// <param name="objectToSerialize">Object to serialize</param>
        /// <returns> Json array as a string </returns>
        public string Serialize(object objectToSerialize)
        {
            return this.apiBase.Serialize(objectToSerialize);
        }

        #endregion

        public void SetLocale(string locale)
        {
            this.apiBase.Locale = locale;
        }

        public void UpdateBaseUrl(string baseUrl)
        {
	        if (this.apiBase != null && !string.IsNullOrEmpty(baseUrl))
	        {
		        string facebookGraph = string.Format(FacebookGraphInternal, baseUrl);
                this.apiBase.UpdateBaseUrl(facebookGraph);
	        }

        }

        public void ResetBaseUrl()
        {
	        if (this.apiBase != null)
	        {
		        this.apiBase.UpdateBaseUrl(FacebookGraph);
	        }
        }
    }
}
