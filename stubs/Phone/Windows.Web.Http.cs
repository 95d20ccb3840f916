// Stand-in for Windows.Web.Http: hands the request on to System.Net.Http's client (outside addresses go to API_SERVER
// when it is set, as WebRequest's do) and keeps the response body in memory.
using System;
using System.IO;
using System.Threading.Tasks;
using Phone.Stubs;
using Windows.Foundation;
using Windows.Storage.Streams;

namespace Windows.Web.Http
{
    public enum HttpCompletionOption
    {
        ResponseContentRead = 0
    }

    /// <summary>
    /// Only a few codes are named here, unlike WinRT's full enum; Get still casts any other status
    /// through as its number.
    /// </summary>
    public enum HttpStatusCode
    {
        None = 0,
        Ok = 200,
        NotFound = 404,
        ExpectationFailed = 417,
        InternalServerError = 500
    }

    public interface IHttpContent : IDisposable
    {
        IAsyncOperation<IInputStream> ReadAsInputStreamAsync();
    }

    public sealed class HttpBufferContent : IHttpContent
    {
        private readonly byte[] bytes;

        internal HttpBufferContent(byte[] bytes)
        {
            this.bytes = bytes;
        }

        public IAsyncOperation<IInputStream> ReadAsInputStreamAsync()
        {
            return Async.Result(new MemoryStream(bytes, false).AsInputStream());
        }

        public void Dispose()
        {
        }
    }

    public sealed class HttpResponseMessage : IDisposable
    {
        public HttpResponseMessage(HttpStatusCode statusCode)
        {
            StatusCode = statusCode;
            Content = new HttpBufferContent(new byte[0]);
        }

        public HttpStatusCode StatusCode { get; set; }
        public string ReasonPhrase { get; set; }
        public IHttpContent Content { get; set; }

        public bool IsSuccessStatusCode
        {
            get { return (int)StatusCode >= 200 && (int)StatusCode < 300; }
        }

        public void Dispose()
        {
        }
    }

    public sealed class HttpClient : IDisposable
    {
        private static readonly global::System.Net.Http.HttpClient client = new global::System.Net.Http.HttpClient();

        /// <summary>
        /// The completion option is ignored, and the whole body is always read into memory, as
        /// ResponseContentRead also asks of WinRT's client.
        /// </summary>
        public IAsyncOperation<HttpResponseMessage> GetAsync(Uri uri, HttpCompletionOption completionOption)
        {
            return new AsyncOperation<HttpResponseMessage>(Get(uri));
        }

        public void Dispose()
        {
        }

        private static async Task<HttpResponseMessage> Get(Uri uri)
        {
            using (var response = await client.GetAsync(Network.Resolve(uri)))
            {
                return new HttpResponseMessage((HttpStatusCode)(int)response.StatusCode)
                {
                    ReasonPhrase = response.ReasonPhrase,
                    Content = new HttpBufferContent(await response.Content.ReadAsByteArrayAsync())
                };
            }
        }
    }
}
