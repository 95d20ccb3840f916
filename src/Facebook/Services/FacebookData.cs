/*
 * Keeps one REST client and, once signed in, one Graph client behind a singleton. It routes each
 * call by the shape of its path and offers Task forms built on the callback forms. StartService
 * must run before use. Login and Reset call it again to switch between signed and unsigned
 * clients. Every request is wrapped by Track, which reports it to the shared call tracker and
 * marks invalid-token errors as handled after raising PasswordChanged. The Task forms finish
 * through Complete, so any error, handled or not, faults the task.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Facebook.Api;
using Facebook.Data;
using Windows.Storage;

namespace Facebook.Services
{
    /// <summary>
    /// The app's one access point to the social network. StartService builds the REST and Graph APIs from the
    /// settings: signed with the user's access token once there is one, otherwise with the application key for
    /// auth.getMachineID and auth.login. A dotted name such as "pages.AddFan" goes to the REST API, any other path to
    /// the Graph API; FQL goes to REST fql.query and fql.multiquery. An invalid access token raises PasswordChanged,
    /// and the callbacks that take a "handled" flag are told that the error has been dealt with.
    /// </summary>
    public class FacebookData : IFacebookData
    {
        /// <summary>
        /// Used, with the login secret, only by the unsigned REST client.
        /// </summary>
        private const string ApplicationKey = "YOUR_APPLICATION_KEY";

        private const string LoginSecret = "YOUR_LOGIN_SECRET";

        /// <summary>
        /// Compared as a string with FacebookRestException.ErrorCode.
        /// </summary>
        private const string InvalidAccessTokenCode = "190";

        /// <summary>
        /// Graph errors whose message starts with this prefix, colon included, count as
        /// invalid-token errors.
        /// </summary>
        private const string GraphAuthErrorType = "OAuthException:";

        /// <summary>
        /// Built once when the type loads; Current returns this instance every time.
        /// </summary>
        private static readonly FacebookData Instance = new FacebookData();

        /// <summary>
        /// Starts as an unsigned client with no machine id, so there is a REST client even before
        /// StartService runs.
        /// </summary>
        private RestApi restApi = new RestApi(ApplicationKey, LoginSecret, null);

        /// <summary>
        /// Null while there is no token and machine id; Graph() throws in that state.
        /// </summary>
        private GraphApi graphApi;

        /// <summary>
        /// May be null; Track and UpdateProgressBar check for that.
        /// </summary>
        private IApiCallTracker callTracker;

        public event EventHandler<LoginEventArgs> LoggedIn;

        public event EventHandler LoggedOut;

        public event EventHandler PasswordChanged;

        public static FacebookData Current
        {
            get { return Instance; }
        }

        /// <summary>
        /// Set by StartService; Login writes CurrentUserId into it, so it must be set before a
        /// login.
        /// </summary>
        public AppSettings AppSettings { get; private set; }

        public void StartService(UserSettings userSettings, AppSettings appSettings, IApiCallTracker callTracker)
        {
            this.AppSettings = appSettings;
            this.callTracker = callTracker;

            // Null settings give null values here, which lead to the unsigned branch below.
            var accessToken = userSettings != null ? userSettings.DecryptedAccessToken : null;
            var machineId = appSettings != null ? appSettings.MachineId : null;
            var facebookInternal = appSettings != null ? appSettings.FacebookInternal : null;
            // Signing needs both a token and a machine id; a token without a machine id still
            // falls back to the application key.
            if (!string.IsNullOrEmpty(accessToken) && !string.IsNullOrEmpty(machineId))
            {
                // The fourth argument picks the access-token constructor over the application-key one.
                this.restApi = new RestApi(accessToken, machineId, facebookInternal, true);
                this.graphApi = new GraphApi(accessToken, machineId, facebookInternal);
            }
            else
            {
                this.restApi = new RestApi(ApplicationKey, LoginSecret, machineId);
                // The unsigned branch sets the base address by a separate call, while the signed
                // branch passes facebookInternal to the constructors.
                this.restApi.UpdateBaseUrl(facebookInternal);
                // With no Graph client, every Graph-routed call throws until a token arrives.
                this.graphApi = null;
            }
        }

        public void Login(string email, string passwordOrCode, bool notifyLoggedIn, Action<Exception> callback)
        {
            this.restApi.Login(email, passwordOrCode, (response, error) =>
            {
                // When the REST layer gives neither a reply nor an error, a new
                // InvalidOperationException is passed instead, so a failed login never reaches the
                // callback as null.
                if (response == null)
                {
                    callback(error ?? new InvalidOperationException("auth.login gave no reply"));
                    return;
                }

                this.AppSettings.CurrentUserId = response.UserId;
                // The reply's token goes into DecryptedAccessToken, the field StartService reads
                // next.
                var userSettings = new UserSettings
                {
                    UserSettingsVersion = UserSettings.UserSettingsVersionConst,
                    SessionKey = response.SessionKey,
                    SessionSecret = response.SessionSecret,
                    DecryptedAccessToken = response.AccessToken
                };
                // Restarting with the new token replaces the unsigned clients, so the LoggedIn
                // handlers and the callback can already make signed calls.
                this.StartService(userSettings, this.AppSettings, this.callTracker);

                if (notifyLoggedIn && this.LoggedIn != null)
                {
                    // The handlers get the same UserSettings object the clients were built from.
                    this.LoggedIn(this, new LoginEventArgs { UserId = response.UserId, UserSettings = userSettings, ApplicationSettings = this.AppSettings });
                }

                // Success is reported as a null exception, after the LoggedIn handlers have run.
                callback(null);
            });
        }

        /// <summary>
        /// Signs the user out: the LoggedOut handlers tear the session down.
        /// </summary>
        public void Logout()
        {
            // Nothing else happens here, so without a handler the session is left as it is.
            if (this.LoggedOut != null)
            {
                this.LoggedOut(this, EventArgs.Empty);
            }
        }

        public void GetMachineId(string uniqueDeviceId, Action<string, Exception> callback)
        {
            // A missing reply gives the callback a null id together with the error.
            this.restApi.GetMachineId(uniqueDeviceId, (response, error) => callback(response != null ? response.UniqueMachineId : null, error));
        }

        /// <summary>
        /// Forgets the session: later calls go out unsigned until StartService is given a token again.
        /// </summary>
        public void Reset()
        {
            // Null user settings send StartService into its unsigned branch while it keeps the app
            // settings and the tracker.
            this.StartService(null, this.AppSettings, this.callTracker);
        }

        public void SetLocale(string locale)
        {
            this.restApi.SetLocale(locale);
            // While signed out there is no Graph client, so only the REST client gets the locale.
            if (this.graphApi != null)
            {
                this.graphApi.SetLocale(locale);
            }
        }

        public void UpdateProgressBar()
        {
            if (this.callTracker != null)
            {
                this.callTracker.UpdateProgressBar();
            }
        }

        public string Serialize(object value)
        {
            return JSONHelper.SerializeObject(value);
        }

        public void Post<T>(string path, Action<T, Exception, bool> callback) where T : class
        {
            this.Post(path, null, callback);
        }

        public void Post<T>(string path, Dictionary<string, string> args, Action<T, Exception, bool> callback) where T : class
        {
            // For example, "pages.AddFan" goes to REST and "me/feed" to Graph.
            if (IsRestMethod(path))
            {
                this.restApi.Post(path, args, this.Track(callback));
            }
            else
            {
                // The receiver is evaluated first, so Graph() throws while signed out before Track
                // reports a started call.
                this.Graph().Post(path, args, this.Track(callback));
            }
        }

        public Task<T> Post<T>(string path, Dictionary<string, string> args) where T : class
        {
            var completion = new TaskCompletionSource<T>();
            // The handled flag is dropped; a handled invalid-token error still faults the task.
            this.Post<T>(path, args, (result, error, handled) => Complete(completion, result, error));
            return completion.Task;
        }

        public void Delete<T>(string path, Action<T, Exception, bool> callback) where T : class
        {
            if (IsRestMethod(path))
            {
                // REST deletes go out with no arguments.
                this.restApi.Delete(path, null, this.Track(callback));
            }
            else
            {
                this.Graph().Delete(path, this.Track(callback));
            }
        }

        public void Get<T>(string path, Action<T, Exception> callback) where T : class
        {
            this.Get(path, null, callback);
        }

        public void Get<T>(string path, Dictionary<string, string> args, Action<T, Exception> callback) where T : class
        {
            // Wrapped once before routing, so both branches report start and completion the same
            // way; this two-argument callback does not see the handled flag.
            var tracked = this.Track<T>((result, error, handled) => callback(result, error));
            if (IsRestMethod(path))
            {
                // The request id the clients give is dropped.
                this.restApi.Get<T>(path, args, (result, requestId, error) => tracked(result, error));
            }
            else
            {
                this.Graph().Get<T>(path, args, (result, requestId, error) => tracked(result, error));
            }
        }

        public void GetWithArgs<T>(string path, Dictionary<string, string> args, Action<T, Dictionary<string, string>, Exception> callback) where T : class
        {
            // Hands the same args dictionary back, so the reply can be matched to the request that
            // produced it.
            this.Get<T>(path, args, (result, error) => callback(result, args, error));
        }

        public void GraphGet<T>(string path, TaskCompletionSource<T> completionSource) where T : class
        {
            // Routed like Get, so a dotted path with no slash or question mark goes to REST
            // despite the method's name.
            this.Get<T>(path, (result, error) => Complete(completionSource, result, error));
        }

        public void Query<T>(string fql, Action<T, Exception> callback) where T : class
        {
            // Callback queries go out with isSocialIntegration false.
            this.RunQuery(fql, false, callback);
        }

        public Task<T> Query<T>(string fql, bool isSocialIntegration = false) where T : class
        {
            var completion = new TaskCompletionSource<T>();
            this.RunQuery<T>(fql, isSocialIntegration, (result, error) => Complete(completion, result, error));
            return completion.Task;
        }

        public void Multiquery(List<FqlMultiQueryInfo> queries, Action<List<object>, Exception> callback, List<KeyValuePair<string, string>> additionalOptions = null)
        {
            var tracked = this.Track<List<object>>((result, error, handled) => callback(result, error));
            // Multiqueries go through the REST client, so they do not need a Graph client.
            this.restApi.RunFqlMultiQuery(queries, (results, requestId, error) => tracked(results, error), additionalOptions, false);
        }

        public Task<List<object>> Multiquery(List<FqlMultiQueryInfo> queries, List<KeyValuePair<string, string>> additionalOptions = null)
        {
            var completion = new TaskCompletionSource<List<object>>();
            this.Multiquery(queries, (results, error) => Complete(completion, results, error), additionalOptions);
            return completion.Task;
        }

        public void UploadFile<T>(string path, Dictionary<string, string> args, Queue<byte[]> files, string contentType, Action<T, Exception, bool> callback) where T : class
        {
            // Null args become an empty dictionary; uploads go to the Graph client, so they need a
            // signed-in user.
            this.Graph().UploadFiles(path, args ?? new Dictionary<string, string>(), files, contentType, this.Track(callback));
        }

        public Task<T> UploadFiles<T>(string path, Dictionary<string, string> args, Queue<byte[]> files, string contentType) where T : class
        {
            var completion = new TaskCompletionSource<T>();
            this.UploadFile<T>(path, args, files, contentType, (result, error, handled) => Complete(completion, result, error));
            return completion.Task;
        }

        public Task<IEnumerable<GraphApiBatchResponse>> BatchQuery(IEnumerable<BatchRequest> requests, Dictionary<string, string> additionalOptions)
        {
            var completion = new TaskCompletionSource<IEnumerable<GraphApiBatchResponse>>();
            // The response array completes the task, typed as IEnumerable.
            this.BatchQuery(requests, additionalOptions, (responses, error, handled) => Complete<IEnumerable<GraphApiBatchResponse>>(completion, responses, error));
            return completion.Task;
        }

        /// <summary>
        /// Sends the requests as one Graph batch; args go along as further form fields.
        /// </summary>
        public void BatchQuery(IEnumerable<BatchRequest> requests, Dictionary<string, string> args, Action<GraphApiBatchResponse[], Exception, bool> callback)
        {
            // The batch form goes out as written (ApiBase.BatchPost), so a request body separates its fields with %26.
            var form = new Dictionary<string, string>(args ?? new Dictionary<string, string>());
            // Two requests give "[d1,d2]" and none gives "[]"; any "batch" key in args is
            // overwritten, and the caller's dictionary is left unchanged because form is a copy.
            form["batch"] = "[" + string.Join(",", requests.Select(request => request.GetRequestData())) + "]";
            this.Graph().Post(form, this.Track(callback));
        }

        /// <summary>
        /// Reads the video and sends it with the post's fields to the REST video.upload method; onComplete gets
        /// (succeeded, error handled).
        /// </summary>
        public async void BackgroundVideoUpload(StorageFile video, Dictionary<string, string> postArgs, string userId, string statusMessage, Action<bool, bool> onComplete)
        {
            // The whole video is copied into memory before the upload starts.
            byte[] data;
            using (var stream = await video.OpenStreamForReadAsync())
            using (var buffer = new MemoryStream())
            {
                await stream.CopyToAsync(buffer);
                data = buffer.ToArray();
            }

            // Works on a copy, so postArgs is left unchanged.
            var parameters = new Dictionary<string, string>(postArgs);
            // These three keys overwrite any the caller passed, while uid is added only when it is
            // missing.
            parameters["method"] = "video.upload";
            parameters["format"] = "JSON";
            parameters["description"] = statusMessage;
            if (!parameters.ContainsKey("uid"))
            {
                parameters["uid"] = userId;
            }

            // onComplete gets whether there was no error and whether an error was handled as an
            // invalid token.
            var callback = this.Track<string>((result, error, handled) => onComplete(error == null, handled));
            // The REST method name travels in the parameters, but the upload goes through the
            // Graph client, so it needs a signed-in user.
            this.Graph().UploadVideoFile(parameters, data, video.ContentType, callback);
        }

        private static bool IsRestMethod(string path)
        {
            // All three tests must pass. "fql.query" goes to REST, while "me/feed",
            // "photo.jpg?x=1" and "me" (no dot) go to Graph.
            return path.Contains(".") && !path.Contains("/") && !path.Contains("?");
        }

        private static void Complete<T>(TaskCompletionSource<T> completion, T result, Exception error)
        {
            // TrySet leaves a task that has already finished as it is, so a second reply is
            // ignored.
            if (error != null)
            {
                completion.TrySetException(error);
            }
            else
            {
                completion.TrySetResult(result);
            }
        }

        private void RunQuery<T>(string fql, bool isSocialIntegration, Action<T, Exception> callback) where T : class
        {
            var tracked = this.Track<T>((result, error, handled) => callback(result, error));
            // The FQL text is sent as the "query" argument of REST fql.query.
            this.restApi.Get<T>("fql.query", new Dictionary<string, string> { { "query", fql } }, (result, requestId, error) => tracked(result, error), isSocialIntegration);
        }

        private GraphApi Graph()
        {
            if (this.graphApi == null)
            {
                throw new InvalidOperationException("The Graph API needs a signed-in user.");
            }
            return this.graphApi;
        }

        /// <summary>
        /// Tells the call tracker that a call starts and, with the reply, that it completed; an invalid access token
        /// raises PasswordChanged and reaches the callback as a handled error.
        /// </summary>
        private Action<T, Exception> Track<T>(Action<T, Exception, bool> callback)
        {
            // The tracker is read once, so start and completion reach the same tracker even if
            // StartService replaces it between the request and the reply.
            var tracker = this.callTracker;
            if (tracker != null)
            {
                // Raised when the wrapper is made, which each caller does just before sending.
                tracker.RaiseCallStarted();
            }

            return (result, error) =>
            {
                if (tracker != null)
                {
                    // Completion is reported before PasswordChanged is raised and before the
                    // callback runs.
                    tracker.RaiseCallCompleted();
                }

                // Only errors are checked; a call without an error is never marked handled.
                var handled = error != null && this.RaisePasswordChangedOnInvalidToken(error);
                // A null callback is allowed, and tracking and PasswordChanged still happen.
                if (callback != null)
                {
                    callback(result, error, handled);
                }
            };
        }

        private bool RaisePasswordChangedOnInvalidToken(Exception error)
        {
            var restError = error as FacebookRestException;
            // A REST error counts when its code equals InvalidAccessTokenCode, and a Graph error
            // counts when its message begins with GraphAuthErrorType, compared ordinally.
            var invalidToken = (restError != null && restError.ErrorCode == InvalidAccessTokenCode)
                               || (error is FacebookGraphException && error.Message.StartsWith(GraphAuthErrorType, StringComparison.Ordinal));
            if (invalidToken && this.PasswordChanged != null)
            {
                this.PasswordChanged(this, EventArgs.Empty);
            }
            // Returns true for an invalid token even when no one listens to PasswordChanged.
            return invalidToken;
        }
    }
}
