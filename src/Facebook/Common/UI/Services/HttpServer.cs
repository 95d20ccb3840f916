using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using Facebook.Services;

namespace Facebook.Common.UI.Services
{
    /// <summary>
    /// The in-app listener on the loopback address. Each request is answered with 200, and its
    /// message (the request body, or the path when the body is empty, e.g. GET /msg123 gives
    /// "msg123") is handed to the message action on the UI thread.
    /// </summary>
    public class HttpServer
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly Action<string> onMessage;

        public HttpServer(int port, Action<string> onMessage)
        {
            this.onMessage = onMessage;
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
        }

        public bool IsActive { get; private set; }

        /// <summary>
        /// Starts listening; IsActive stays false when the port cannot be had.
        /// </summary>
        public Task Start()
        {
            try
            {
                listener.Start();
                IsActive = true;
                Task.Factory.StartNew(Listen);
            }
            catch (Exception ex)
            {
                Log.Write("HttpServer failed to start: {0}", ex.Message);
            }

            return Task.FromResult(IsActive);
        }

        public void Stop()
        {
            IsActive = false;
            listener.Close();
        }

        private async Task Listen()
        {
            while (IsActive)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    // Stop closed the listener.
                    return;
                }

                string message;
                using (var reader = new StreamReader(context.Request.InputStream))
                {
                    message = reader.ReadToEnd();
                }

                if (message.Length == 0)
                {
                    message = Uri.UnescapeDataString(context.Request.Url.AbsolutePath.TrimStart('/'));
                }

                context.Response.StatusCode = 200;
                context.Response.Close();

                Deployment.Current.Dispatcher.BeginInvoke(() => onMessage(message));
            }
        }
    }
}
