// Stand-ins for YouTube's thumbnail host (img.youtube.com) and for the yt-dlp video relay that YoutubeDl.ServerUrl
// names (plain stand-ins), each on 127.0.0.1. The image host answers /vi/<id>/<name>.jpg with a small PNG (made
// with StbImageWriteSharp) of the size YouTube gives that name. The relay answers /watch?v=<id> and
// /v1/video?url=<link> with JSON whose "url" is a playable video on itself (/videos/<id>.mp4: a header-only MP4 of
// VideoSeconds at 640x360, which the VideoPlayer stand-in reads).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using Newtonsoft.Json;
using StbImageWriteSharp;
using UnityEngine.Video;

namespace Servers
{
    public sealed class YoutubeImageServer : LocalServer
    {
        /// <summary>The outside host this server stands in for (map it with GameHostMap.Add(Host, Address)).</summary>
        public const string Host = "img.youtube.com";

        private YoutubeImageServer() { }

        public static YoutubeImageServer Start() => new YoutubeImageServer();

        internal override Reply Answer(ReceivedRequest request)
        {
            string[] parts = request.Path.Split('/');
            if (parts.Length != 3 || parts[0] != "vi") return Reply.Json("{\"error\":\"Not Found\"}", 404);
            (int w, int h) = Path.GetFileNameWithoutExtension(parts[2]) switch
            {
                "maxresdefault" => (1280, 720),
                "sddefault" => (640, 480),
                "hqdefault" => (480, 360),
                "mqdefault" => (320, 180),
                _ => (120, 90)
            };
            int seed = parts[1].Aggregate(17, (a, c) => a * 31 + c);
            var pixels = new byte[w * h * 3];
            for (int i = 0; i < pixels.Length; i += 3)
            {
                pixels[i] = (byte)seed;
                pixels[i + 1] = (byte)(seed >> 8);
                pixels[i + 2] = (byte)(seed >> 16);
            }
            using var png = new MemoryStream();
            new ImageWriter().WritePng(pixels, w, h, ColorComponents.RedGreenBlue, png);
            return new Reply { body = png.ToArray(), type = "image/png" };
        }
    }

    public sealed class VideoRelayServer : LocalServer
    {
        /// <summary>The outside host this server stands in for (the game's YoutubeDl.ServerUrl host).</summary>
        public const string Host = "video-relay.example";

        private double seconds = 3;

        private VideoRelayServer() { }

        public static VideoRelayServer Start() => new VideoRelayServer();

        /// <summary>The length of the videos it serves (3 s unless set).</summary>
        public double VideoSeconds
        {
            get { return seconds; }
            set { seconds = value; }
        }

        internal override Reply Answer(ReceivedRequest request)
        {
            var query = HttpUtility.ParseQueryString(request.Query);
            if (request.Path.StartsWith("videos/") && request.Path.EndsWith(".mp4"))
            {
                return new Reply { body = Mp4Header.Write(seconds, 640, 360), type = "video/mp4" };
            }
            string id = request.Path == "watch" ? query["v"] : request.Path == "v1/video" ? VideoId(query["url"]) : null;
            if (string.IsNullOrEmpty(id)) return Reply.Json("{\"error\":\"no video id\"}", request.Path == "watch" || request.Path == "v1/video" ? 400 : 404);
            string playable = "http://" + Address + "/videos/" + Uri.EscapeDataString(id) + ".mp4";
            return Reply.Json(JsonConvert.SerializeObject(new { id, title = id, duration = seconds, url = playable }));
        }

        private static string VideoId(string link)
        {
            if (!Uri.TryCreate(link ?? "", UriKind.Absolute, out Uri uri)) return null;
            string v = HttpUtility.ParseQueryString(uri.Query)["v"];
            return !string.IsNullOrEmpty(v) ? v : uri.Segments.Last().Trim('/');
        }
    }
}
