// Stand-in for the game's REST backend https://api.backend.example/ (a game's server: plain stand-in), on
// 127.0.0.1. Per path: GET answers the JSON array held for it; POST/PUT (or any other method) are recorded with
// their form and answer 200 with that array, or "{}" when the path holds none. A path can be made to answer an
// HTTP status, and a file can be served at a path (e.g. media with its content type).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Servers
{
    public sealed class BackendServer : LocalServer
    {
        /// <summary>The outside host this server stands in for (map it with GameHostMap.Add(Host, Address)).</summary>
        public const string Host = "api.backend.example";

        private readonly Dictionary<string, List<string>> items = new Dictionary<string, List<string>>();
        private readonly Dictionary<string, (byte[] body, string type)> files = new Dictionary<string, (byte[], string)>();

        private BackendServer() { }

        public static BackendServer Start() => new BackendServer();

        /// <summary>The items (serialized with Newtonsoft.Json) that GET path answers as a JSON array.</summary>
        public void SetItems(string path, params object[] newItems)
        {
            lock (items) items[Normalize(path)] = newItems.Select(i => JsonConvert.SerializeObject(i)).ToList();
        }

        /// <summary>GET path answers these bytes with this content type.</summary>
        public void ServeFile(string path, byte[] body, string contentType)
        {
            lock (items) files[Normalize(path)] = (body, contentType);
        }

        internal override Reply Answer(ReceivedRequest request)
        {
            lock (items)
            {
                if (request.Method == "GET" && files.TryGetValue(request.Path, out var file)) return new Reply { body = file.body, type = file.type };
                bool held = items.TryGetValue(request.Path, out List<string> list);
                if (request.Method == "GET") return Reply.Json("[" + string.Join(",", list ?? new List<string>()) + "]");
                return Reply.Json(held ? "[" + string.Join(",", list) + "]" : "{}");
            }
        }
    }
}
