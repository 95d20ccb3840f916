// Stand-in for the social network's API servers: an HttpListener on 127.0.0.1 that takes the app's requests,
// rewritten as /{original-host}{original-path}, and routes them to the REST, Graph, map, push and time answers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ApiStandIn
{
    // One request: the original host, the path after it, and the arguments from the query string and the body.
    sealed class Req
    {
        public string Method, Host, Path;
        public List<KeyValuePair<string, string>> Query = new List<KeyValuePair<string, string>>();
        public Dictionary<string, string> Args = new Dictionary<string, string>();
        public List<byte[]> Files = new List<byte[]>();

        public string this[string key] => Args.TryGetValue(key, out var v) ? v : null;

        public static IEnumerable<KeyValuePair<string, string>> ParseForm(string text) =>
            (text ?? "").Split('&', StringSplitOptions.RemoveEmptyEntries).Select(part =>
            {
                int eq = part.IndexOf('=');
                return eq < 0 ? new KeyValuePair<string, string>(WebUtility.UrlDecode(part), "")
                              : new KeyValuePair<string, string>(WebUtility.UrlDecode(part.Substring(0, eq)), WebUtility.UrlDecode(part.Substring(eq + 1)));
            });
    }

    public sealed class ApiServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly Store store;
        readonly Rest rest;
        readonly Graph graph;
        readonly List<JObject> pushSubscriptions = new List<JObject>();

        public string BaseUrl { get; }

        /// <summary>The push service's subscription calls received so far (method, path, args).</summary>
        public List<JObject> PushSubscriptions { get { lock (pushSubscriptions) return pushSubscriptions.ToList(); } }

        /// <summary>Requests answered so far; the phone host waits until it stops changing.</summary>
        public int Answered => answered;
        int answered;

        ApiServer(Store store, int port)
        {
            this.store = store;
            rest = new Rest(store);
            graph = new Graph(store, rest);
            BaseUrl = "http://127.0.0.1:" + port;
            listener.Prefixes.Add(BaseUrl + "/");
            listener.Start();
            Task.Run(Loop);
        }

        public static ApiServer Start(string seedPath = null, int port = 0)
        {
            seedPath ??= System.IO.Path.Combine(System.IO.Path.GetDirectoryName(typeof(ApiServer).Assembly.Location), "seed.json");
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            return new ApiServer(Store.Load(seedPath), port);
        }

        public void Dispose() => listener.Close();

        async Task Loop()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); }
                catch (Exception) { return; }
                _ = Task.Run(() => Handle(context));
            }
        }

        void Handle(HttpListenerContext context)
        {
            int status = 200;
            string contentType = "text/javascript; charset=UTF-8";
            byte[] body;
            try
            {
                var req = Parse(context.Request);
                JToken json;
                (status, json, body, contentType) = Dispatch(req, contentType);
                body ??= Encoding.UTF8.GetBytes(json.ToString(Formatting.None));
            }
            catch (Exception e)
            {
                status = 500;
                body = Encoding.UTF8.GetBytes(new JObject { ["error"] = new JObject { ["message"] = e.Message, ["type"] = "ServerError" } }.ToString(Formatting.None));
            }
            try
            {
                var response = context.Response;
                response.StatusCode = status;
                response.ContentType = contentType;
                response.Headers["Date"] = DateTime.UtcNow.ToString("r");
                if ((context.Request.Headers["Accept-Encoding"] ?? "").Contains("gzip"))
                {
                    using (var zipped = new MemoryStream())
                    {
                        using (var gzip = new System.IO.Compression.GZipStream(zipped, System.IO.Compression.CompressionLevel.Fastest)) gzip.Write(body, 0, body.Length);
                        body = zipped.ToArray();
                    }
                    response.Headers["Content-Encoding"] = "gzip";
                }
                response.ContentLength64 = body.Length;
                if (context.Request.HttpMethod != "HEAD") response.OutputStream.Write(body, 0, body.Length);
                response.Close();
            }
            catch (Exception) { }
            Interlocked.Increment(ref answered);
        }

        (int, JToken, byte[], string) Dispatch(Req req, string json)
        {
            switch (req.Host.ToLowerInvariant())
            {
                case "api.facebook.com":
                case "api-video.facebook.com":
                    if (!req.Path.EndsWith("/restserver.php", StringComparison.OrdinalIgnoreCase)) break;
                    string method = req.Host.StartsWith("api-video", StringComparison.OrdinalIgnoreCase) ? "video.upload" : req["method"] ?? "";
                    lock (store)
                    {
                        try { return (200, rest.Call(method, req.Args, req.Files), null, json); }
                        catch (ApiError e) { return (200, Rest.Error(e, req.Args), null, json); }
                    }
                case "graph.facebook.com":
                    var picture = Regex.Match(req.Path, "^/*([^/]+)/picture$");
                    if (picture.Success)
                    {
                        (int w, int h) size;
                        lock (store) size = graph.PictureSize(picture.Groups[1].Value, req["type"]);
                        // The picture is returned directly as a PNG with status 200, whereas
                        // graph.facebook.com answers /{id}/picture with a redirect to the image
                        // unless redirect=false is given.
                        return (200, null, Map.Png(size.w, size.h), "image/png");
                    }
                    lock (store)
                    {
                        try { return (200, graph.Call(req.Method, req.Path, req.Args, req.Files), null, json); }
                        catch (ApiError e) { return (400, Graph.Error(e), null, json); }
                    }
                case "dev.virtualearth.net":
                    var map = Map.Answer(req);
                    return map is byte[] png ? (200, null, png, "image/png") : (200, (JToken)map, null, "application/json; charset=utf-8");
                case "push.example":
                    lock (pushSubscriptions)
                        pushSubscriptions.Add(new JObject { ["method"] = req.Method, ["path"] = req.Path, ["args"] = JObject.FromObject(req.Args) });
                    return (200, new JObject(), null, json);
                case "www.timeserver.example":
                    return (200, null, Array.Empty<byte>(), "text/plain");
            }
            return (404, new JObject { ["error"] = new JObject { ["message"] = "Unknown host or path", ["type"] = "NotFound" } }, null, json);
        }

        static Req Parse(HttpListenerRequest request)
        {
            // RawUrl is /{host}{path}?{query}; the path may hold doubled slashes (graph "//123").
            var raw = request.RawUrl.TrimStart('/');
            int q = raw.IndexOf('?');
            string pathPart = q < 0 ? raw : raw.Substring(0, q), query = q < 0 ? "" : raw.Substring(q + 1);
            int slash = pathPart.IndexOf('/');
            var req = new Req
            {
                Method = request.HttpMethod.ToUpperInvariant(),
                Host = slash < 0 ? pathPart : pathPart.Substring(0, slash),
                Path = slash < 0 ? "" : Uri.UnescapeDataString(pathPart.Substring(slash)),
            };
            req.Query.AddRange(Req.ParseForm(query));
            foreach (var kv in req.Query) req.Args[kv.Key] = kv.Value;
            if (!request.HasEntityBody) return req;

            byte[] body;
            using (var ms = new MemoryStream()) { request.InputStream.CopyTo(ms); body = ms.ToArray(); }
            var type = request.ContentType ?? "";
            var boundary = Regex.Match(type, "boundary=\"?([^\";]+)\"?");
            if (type.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase) && boundary.Success)
                ParseMultipart(body, boundary.Groups[1].Value, req);
            else
                foreach (var kv in Req.ParseForm(Encoding.UTF8.GetString(body))) req.Args[kv.Key] = kv.Value;
            return req;
        }

        // Parts are "--boundary CRLF headers CRLF CRLF data CRLF": every "--boundary" is a cut, and the closing
        // "--boundary--" is skipped.
        static void ParseMultipart(byte[] body, string boundary, Req req)
        {
            var delimiter = Encoding.ASCII.GetBytes("--" + boundary);
            var cuts = new List<int>();
            for (int i = body.AsSpan().IndexOf(delimiter); i >= 0;)
            {
                cuts.Add(i);
                int next = body.AsSpan(i + delimiter.Length).IndexOf(delimiter);
                i = next < 0 ? -1 : i + delimiter.Length + next;
            }
            for (int k = 0; k < cuts.Count; k++)
            {
                int start = cuts[k] + delimiter.Length, end = k + 1 < cuts.Count ? cuts[k + 1] : body.Length;
                if (end - start >= 2 && body[start] == '-' && body[start + 1] == '-') continue;
                if (end - start >= 2 && body[start] == '\r') start += 2;
                int headerEnd = body.AsSpan(start, end - start).IndexOf("\r\n\r\n"u8);
                if (headerEnd < 0) continue;
                var headers = Encoding.UTF8.GetString(body, start, headerEnd);
                int dataStart = start + headerEnd + 4, dataEnd = end;
                if (dataEnd - dataStart >= 2 && body[dataEnd - 2] == '\r' && body[dataEnd - 1] == '\n') dataEnd -= 2;
                var data = body.AsSpan(dataStart, dataEnd - dataStart).ToArray();
                var name = Regex.Match(headers, "(?<![a-z])name=\"([^\"]*)\"");
                if (Regex.IsMatch(headers, "filename=\"")) req.Files.Add(data);
                else if (name.Success) req.Args[name.Groups[1].Value] = Encoding.UTF8.GetString(data);
            }
        }
    }
}
