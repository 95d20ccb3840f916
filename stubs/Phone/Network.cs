// Stand-in for the phone's network: the setting API_SERVER (an environment variable, or Network.Server) points every
// outside address the app calls at a server on this machine. Each http(s) request made through WebRequest then goes
// there with its original host as the first path segment (https://graph.facebook.com/me becomes
// {API_SERVER}/graph.facebook.com/me). Unset, requests go to the addresses in the code.
using System;
using System.Net;
using System.Runtime.CompilerServices;

namespace Phone.Stubs
{
    public static class Network
    {
        private static string server;

        public static string Server
        {
            get { return server ?? Environment.GetEnvironmentVariable("API_SERVER"); }
            set { server = value; }
        }

        public static Uri Resolve(Uri uri)
        {
            var target = Server;
            if (string.IsNullOrEmpty(target) || uri.IsLoopback)
            {
                return uri;
            }
            return new Uri(target.TrimEnd('/') + "/" + uri.Host + uri.PathAndQuery);
        }

        [ModuleInitializer]
        internal static void RegisterPrefixes()
        {
            WebRequest.RegisterPrefix("http://", new RequestCreator());
            WebRequest.RegisterPrefix("https://", new RequestCreator());
        }

        private sealed class RequestCreator : IWebRequestCreate
        {
            public WebRequest Create(Uri uri)
            {
                return WebRequest.CreateHttp(Resolve(uri));
            }
        }
    }
}
