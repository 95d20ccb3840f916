using System;
using System.Net;
using System.Threading.Tasks;
using Windows.Storage.Streams;

namespace Facebook.Data.Helpers
{
    /// <summary>
    /// A set of Http helper methods used to request data from the server.
    /// </summary>
    public static class HttpHelper
    {
        /// <summary>
        /// Gets the response stream asynchronously from the given URI.
        /// </summary>
        /// <param name="uri">The URI.</param>
        /// <param name="streamConverter">The stream converter.</param>
        /// <returns>The response stream from the given URI.</returns>
        public static async Task<IInputStream> GetStream(string uri, IStreamConverter streamConverter)
        {
            var request = (HttpWebRequest)WebRequest.Create(uri);
            var response = await Task.Factory.FromAsync<WebResponse>(request.BeginGetResponse, request.EndGetResponse, null);
            return streamConverter.ConvertStreamToInputStream(response.GetResponseStream());
        }
    }
}
