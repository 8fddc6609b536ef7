// Stand-in for Unity's UnityWebRequest (UnityEngine.Networking): http(s) through HttpClient on a background task,
// file:// read from disk (no response headers, but for a Storage stand-in object's Content-Type), finished on the
// game loop thread so coroutines that yield the send resume. An outside host can be mapped to a local stand-in
// server with GAME_HOST_MAP ("host=127.0.0.1:port;host2=...").
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        private readonly string url;
        private readonly Dictionary<string, string> requestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private byte[] body;
        private string bodyType;
        private Dictionary<string, string> responseHeaders;
        private UnityWebRequestAsyncOperation operation;
        private CancellationTokenSource cancel;
        private bool disposed;

        private UnityWebRequest(string url, string method, DownloadHandler handler)
        {
            this.url = url;
            this.method = method;
            downloadHandler = handler;
        }

        public string method { get; set; }

        /// <summary>Seconds; 0 means no timeout.</summary>
        public int timeout { get; set; }

        public DownloadHandler downloadHandler { get; set; }

        public bool isDone { get; private set; }

        public Result result { get; private set; } = Result.InProgress;

        public long responseCode { get; private set; }

        public string error { get; private set; }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET", new DownloadHandler());

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            var request = new UnityWebRequest(uri, "POST", new DownloadHandler());
            request.body = formData.data;
            request.bodyType = "application/x-www-form-urlencoded";
            return request;
        }

        /// <summary>As Unity does, the string is URL-encoded and sent as a form body.</summary>
        public static UnityWebRequest Post(string uri, string postData)
        {
            var request = new UnityWebRequest(uri, "POST", new DownloadHandler());
            if (!string.IsNullOrEmpty(postData))
            {
                request.body = Encoding.UTF8.GetBytes(WWWForm.Encode(postData));
                request.bodyType = "application/x-www-form-urlencoded";
            }
            return request;
        }

        public static UnityWebRequest Put(string uri, string bodyData)
        {
            var request = new UnityWebRequest(uri, "PUT", new DownloadHandler());
            request.body = Encoding.UTF8.GetBytes(bodyData ?? "");
            return request;
        }

        internal static UnityWebRequest Create(string uri, DownloadHandler handler) => new UnityWebRequest(uri, "GET", handler);

        /// <summary>Spaces become "+", other reserved characters %xx (lower-case hex), in UTF-8.</summary>
        public static string EscapeURL(string s) => WWWForm.Encode(s);

        public void SetRequestHeader(string name, string value) => requestHeaders[name] = value;

        /// <summary>Header names compare without case; null when no response headers came (e.g. file://, but for Storage objects).</summary>
        public Dictionary<string, string> GetResponseHeaders() => responseHeaders;

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (disposed) throw new ObjectDisposedException(nameof(UnityWebRequest));
            if (operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent; cannot begin request");
            operation = new UnityWebRequestAsyncOperation();
            cancel = new CancellationTokenSource();
            if (timeout > 0) cancel.CancelAfter(TimeSpan.FromSeconds(timeout));
            Uri uri = ParseUri(url);
            EngineHost.BeginIO();
            Task.Run(() => uri.IsFile ? Task.FromResult(ReadFile(uri)) : Fetch(uri, cancel.Token)).ContinueWith(t =>
            {
                Outcome outcome = t.IsCompletedSuccessfully ? t.Result : new Outcome { result = Result.ConnectionError, error = "Unknown Error" };
                EngineHost.Post(() => Finish(outcome));
                EngineHost.EndIO();
            }, TaskScheduler.Default);
            return operation;
        }

        public void Dispose()
        {
            if (disposed) return;
            disposed = true;
            if (cancel != null && !isDone) cancel.Cancel();
        }

        private sealed class Outcome
        {
            public Result result;
            public long code;
            public string error;
            public byte[] data;
            public Dictionary<string, string> headers;
            public string mediaType;
        }

        private static Uri ParseUri(string text)
        {
            if (Uri.TryCreate(text, UriKind.Absolute, out Uri uri) && (uri.IsFile || uri.Scheme == "http" || uri.Scheme == "https")) return uri;
            if (text != null && text.StartsWith("/")) return new Uri("file://" + text);
            return Uri.TryCreate("http://" + text, UriKind.Absolute, out uri) ? uri : new Uri("http://invalid.invalid/");
        }

        private static Outcome ReadFile(Uri uri)
        {
            string path = uri.LocalPath;
            if (!File.Exists(path)) return new Outcome { result = Result.ConnectionError, error = "Cannot connect to destination host" };
            byte[] data = File.ReadAllBytes(path);
            string type = Firebase.Storage.FirebaseStorage.ServedType(path, data);
            var headers = type == null ? null : new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) { ["Content-Type"] = type };
            return new Outcome { result = Result.Success, code = 200, data = data.Length > 0 ? data : null, headers = headers, mediaType = type };
        }

        private async Task<Outcome> Fetch(Uri uri, CancellationToken token)
        {
            try
            {
                using var message = new HttpRequestMessage(new HttpMethod(method), HostMap.Rewrite(uri));
                if (body != null || method != "GET" && method != "HEAD") message.Content = new ByteArrayContent(body ?? Array.Empty<byte>());
                if (bodyType != null) message.Content.Headers.TryAddWithoutValidation("Content-Type", bodyType);
                foreach (var header in requestHeaders)
                {
                    if (message.Content != null && header.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase))
                    {
                        message.Content.Headers.Remove(header.Key);
                        message.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    }
                    else
                    {
                        message.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    }
                }
                using HttpResponseMessage response = await HostMap.Client.SendAsync(message, token).ConfigureAwait(false);
                byte[] data = await response.Content.ReadAsByteArrayAsync(token).ConfigureAwait(false);
                var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (var h in response.Headers.Concat(response.Content.Headers)) headers[h.Key] = string.Join(", ", h.Value);
                int code = (int)response.StatusCode;
                return new Outcome
                {
                    result = code >= 400 ? Result.ProtocolError : Result.Success,
                    code = code,
                    error = code >= 400 ? "HTTP/1.1 " + code + " " + response.ReasonPhrase : null,
                    data = data.Length > 0 ? data : null,
                    headers = headers,
                    mediaType = response.Content.Headers.ContentType?.MediaType
                };
            }
            catch (OperationCanceledException)
            {
                return new Outcome { result = Result.ConnectionError, error = disposed ? "Request aborted" : "Request timeout" };
            }
            catch (HttpRequestException e)
            {
                bool unresolved = e.InnerException is SocketException s && (s.SocketErrorCode == SocketError.HostNotFound || s.SocketErrorCode == SocketError.TryAgain || s.SocketErrorCode == SocketError.NoData);
                return new Outcome { result = Result.ConnectionError, error = unresolved ? "Cannot resolve destination host" : "Cannot connect to destination host" };
            }
        }

        /// <summary>Runs on the game loop thread: the request's state is only seen there, and all at once.</summary>
        private void Finish(Outcome outcome)
        {
            responseCode = outcome.code;
            responseHeaders = outcome.headers;
            Result finalResult = outcome.result;
            string finalError = outcome.error;
            if (downloadHandler != null && finalResult != Result.ConnectionError)
            {
                string decodeError = downloadHandler.Receive(outcome.data, outcome.mediaType, url);
                if (decodeError != null && finalResult == Result.Success)
                {
                    finalResult = Result.DataProcessingError;
                    finalError = "Data Processing Error, see Download Handler error: " + decodeError;
                }
            }
            result = finalResult;
            error = finalError;
            isDone = true;
            // Progress is set only here, when the request finishes, with no partial values while
            // the body downloads; in Unity the operation's progress follows the download.
            operation.progressField = 1f;
            operation.done = true;
        }
    }

    /// <summary>GAME_HOST_MAP: "host=127.0.0.1:port;..." sends a request for http(s)://host[:any port]/... to
    /// http://127.0.0.1:port/... ; an unmapped host is reached as given.</summary>
    internal static class HostMap
    {
        /// <summary>One client for the stand-ins' outgoing HTTP (no proxy: mapped hosts are on this machine).</summary>
        internal static readonly HttpClient Client = new HttpClient(new SocketsHttpHandler { UseProxy = false })
        {
            Timeout = System.Threading.Timeout.InfiniteTimeSpan
        };

        internal static Uri Rewrite(Uri uri)
        {
            string map = Environment.GetEnvironmentVariable("GAME_HOST_MAP");
            if (string.IsNullOrEmpty(map)) return uri;
            foreach (string entry in map.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                int eq = entry.IndexOf('=');
                if (eq <= 0) continue;
                string host = entry.Substring(0, eq).Trim();
                if (!string.Equals(host, uri.Host, StringComparison.OrdinalIgnoreCase) && !string.Equals(host, uri.Authority, StringComparison.OrdinalIgnoreCase)) continue;
                return new Uri("http://" + entry.Substring(eq + 1).Trim() + uri.PathAndQuery);
            }
            return uri;
        }
    }
}
