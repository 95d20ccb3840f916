/*
 * Declares the app's contract for reaching the social network. It has login, logout and
 * password-change events, a start call that takes the settings and a call tracker, and request
 * methods for posts, gets, FQL queries, batches and uploads. Most requests come in two forms: one
 * reports through a callback and the other returns a Task.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Facebook.Api;
using Facebook.Data;
using Windows.Storage;

namespace Facebook.Services
{
    /// <summary>
    /// The app's access to the social network's services (see FacebookData).
    /// </summary>
    public interface IFacebookData
    {
        event EventHandler<LoginEventArgs> LoggedIn;

        event EventHandler LoggedOut;

        event EventHandler PasswordChanged;

        AppSettings AppSettings { get; }

        /// <summary>
        /// The tracker is told when calls start and complete, and is asked to update the progress
        /// bar.
        /// </summary>
        void StartService(UserSettings userSettings, AppSettings appSettings, IApiCallTracker callTracker);

        void Login(string email, string passwordOrCode, bool notifyLoggedIn, Action<Exception> callback);

        void GetMachineId(string uniqueDeviceId, Action<string, Exception> callback);

        void Reset();

        void SetLocale(string locale);

        void UpdateProgressBar();

        string Serialize(object value);

        /// <summary>
        /// The callback gets the result, an error, and a third bool flag that is the same for every
        /// Post, Delete, UploadFile and callback BatchQuery overload.
        /// </summary>
        void Post<T>(string path, Action<T, Exception, bool> callback) where T : class;

        void Post<T>(string path, Dictionary<string, string> args, Action<T, Exception, bool> callback) where T : class;

        Task<T> Post<T>(string path, Dictionary<string, string> args) where T : class;

        void Delete<T>(string path, Action<T, Exception, bool> callback) where T : class;

        void Get<T>(string path, Action<T, Exception> callback) where T : class;

        void Get<T>(string path, Dictionary<string, string> args, Action<T, Exception> callback) where T : class;

        /// <summary>
        /// Like Get, but the callback also receives a string dictionary next to the result.
        /// </summary>
        void GetWithArgs<T>(string path, Dictionary<string, string> args, Action<T, Dictionary<string, string>, Exception> callback) where T : class;

        /// <summary>
        /// Reports through the given TaskCompletionSource instead of a callback or a returned Task.
        /// </summary>
        void GraphGet<T>(string path, TaskCompletionSource<T> completionSource) where T : class;

        void Query<T>(string fql, Action<T, Exception> callback) where T : class;

        Task<T> Query<T>(string fql, bool isSocialIntegration = false) where T : class;

        /// <summary>
        /// The result list is read by position: FriendListVm casts entry 0 and entry 1 to the types
        /// of its first and second queries.
        /// </summary>
        void Multiquery(List<FqlMultiQueryInfo> queries, Action<List<object>, Exception> callback, List<KeyValuePair<string, string>> additionalOptions = null);

        Task<List<object>> Multiquery(List<FqlMultiQueryInfo> queries, List<KeyValuePair<string, string>> additionalOptions = null);

        void UploadFile<T>(string path, Dictionary<string, string> args, Queue<byte[]> files, string contentType, Action<T, Exception, bool> callback) where T : class;

        Task<T> UploadFiles<T>(string path, Dictionary<string, string> args, Queue<byte[]> files, string contentType) where T : class;

        Task<IEnumerable<GraphApiBatchResponse>> BatchQuery(IEnumerable<BatchRequest> requests, Dictionary<string, string> additionalOptions);

        void BatchQuery(IEnumerable<BatchRequest> requests, Dictionary<string, string> args, Action<GraphApiBatchResponse[], Exception, bool> callback);

        /// <summary>
        /// Unlike the other upload methods, this one takes a StorageFile and reports only two bools
        /// to onComplete.
        /// </summary>
        void BackgroundVideoUpload(StorageFile video, Dictionary<string, string> postArgs, string userId, string statusMessage, Action<bool, bool> onComplete);
    }
}
