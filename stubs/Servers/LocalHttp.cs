// Shared parts of the local stand-ins for outside servers (namespace Servers): GameHostMap adds a mapping to
// GAME_HOST_MAP in-process; LocalServer, the base of each HTTP stand-in, is a small HttpListener on 127.0.0.1 at a
// free port that records each request (ReceivedRequest) and can make a path answer a chosen HTTP status.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Web;

namespace Servers
{
    /// <summary>Points an outside host at a local stand-in for this process: GAME_HOST_MAP gets host=address.</summary>
    public static class GameHostMap
    {
        public static void Add(string host, string address)
        {
            List<string> entries = Entries(host);
            entries.Add(host + "=" + address);
            Environment.SetEnvironmentVariable("GAME_HOST_MAP", string.Join(";", entries));
        }

        public static void Remove(string host)
        {
            List<string> entries = Entries(host);
            Environment.SetEnvironmentVariable("GAME_HOST_MAP", entries.Count == 0 ? null : string.Join(";", entries));
        }

        private static List<string> Entries(string withoutHost)
        {
            string map = Environment.GetEnvironmentVariable("GAME_HOST_MAP") ?? "";
            return map.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Where(e => !e.StartsWith(withoutHost + "=", StringComparison.OrdinalIgnoreCase)).ToList();
        }
    }

    /// <summary>One HTTP request as a stand-in server received it.</summary>
    public sealed class ReceivedRequest
    {
        public string Method { get; internal set; }

        /// <summary>The path without its leading and trailing '/', e.g. "user/email".</summary>
        public string Path { get; internal set; }

        /// <summary>The query without '?' ("" when none).</summary>
        public string Query { get; internal set; }

        public string ContentType { get; internal set; }

        public string Body { get; internal set; }

        /// <summary>The fields of an application/x-www-form-urlencoded body (empty otherwise).</summary>
        public IReadOnlyDictionary<string, string> Form { get; internal set; }

        public IReadOnlyDictionary<string, string> Headers { get; internal set; }

        public override string ToString() => Method + " /" + Path + (Query.Length > 0 ? "?" + Query : "");
    }

    public abstract class LocalServer : IDisposable
    {
        internal sealed class Reply
        {
            public int status = 200;
            public string type = "application/json";
            public byte[] body;

            internal static Reply Json(string json, int status = 200) => new Reply { status = status, body = Encoding.UTF8.GetBytes(json) };
        }

        private readonly HttpListener listener = new HttpListener();
        private readonly List<ReceivedRequest> received = new List<ReceivedRequest>();
        private readonly Dictionary<string, int> statuses = new Dictionary<string, int>();

        internal LocalServer()
        {
            for (int attempt = 0; ; attempt++)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                Port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                listener.Prefixes.Clear();
                listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
                try
                {
                    listener.Start();
                    break;
                }
                catch (HttpListenerException) when (attempt < 10)
                {
                }
            }
            Task.Run(Loop);
        }

        public int Port { get; }

        /// <summary>"127.0.0.1:port".</summary>
        public string Address => "127.0.0.1:" + Port;

        /// <summary>Every request received, oldest first.</summary>
        public IReadOnlyList<ReceivedRequest> Requests
        {
            get { lock (received) return received.ToArray(); }
        }

        internal static string Normalize(string path) => (path ?? "").Trim('/');

        /// <summary>Every later request to path answers status (200 gives the path its normal answers back).</summary>
        public void SetStatus(string path, int status)
        {
            lock (statuses)
            {
                if (status == 200) statuses.Remove(Normalize(path)); else statuses[Normalize(path)] = status;
            }
        }

        public void Dispose()
        {
            if (listener.IsListening) listener.Stop();
            listener.Close();
        }

        /// <summary>The server's answer to a request (a path made to fail never gets here).</summary>
        internal abstract Reply Answer(ReceivedRequest request);

        private async Task Loop()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync().ConfigureAwait(false);
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => Serve(context));
            }
        }

        private void Serve(HttpListenerContext context)
        {
            HttpListenerResponse response = context.Response;
            try
            {
                HttpListenerRequest request = context.Request;
                string body;
                using (var reader = new StreamReader(request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
                string type = request.ContentType ?? "";
                var form = new Dictionary<string, string>();
                if (type.StartsWith("application/x-www-form-urlencoded", StringComparison.OrdinalIgnoreCase))
                {
                    var fields = HttpUtility.ParseQueryString(body);
                    foreach (string key in fields.AllKeys.Where(k => k != null)) form[key] = fields[key];
                }
                var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (string key in request.Headers.AllKeys) headers[key] = request.Headers[key];
                var item = new ReceivedRequest
                {
                    Method = request.HttpMethod,
                    Path = Normalize(request.Url.AbsolutePath),
                    Query = request.Url.Query.TrimStart('?'),
                    ContentType = type,
                    Body = body,
                    Form = form,
                    Headers = headers
                };
                lock (received) received.Add(item);
                int forced;
                bool failing;
                lock (statuses) failing = statuses.TryGetValue(item.Path, out forced);
                Reply reply = failing ? Reply.Json("{\"error\":\"" + forced + "\"}", forced) : Answer(item);
                Send(response, reply);
            }
            catch (Exception e)
            {
                try
                {
                    Send(response, Reply.Json("{\"error\":" + Newtonsoft.Json.JsonConvert.ToString(e.Message) + "}", 500));
                }
                catch (Exception)
                {
                }
            }
            finally
            {
                response.Close();
            }
        }

        private static void Send(HttpListenerResponse response, Reply reply)
        {
            response.StatusCode = reply.status;
            response.ContentType = reply.type;
            byte[] body = reply.body ?? Array.Empty<byte>();
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
        }
    }
}
