// Stand-in for the YoutubePlayer plug-in: YoutubeDl.ServerUrl names the video relay (a yt-dlp server), and
// VideoPlayer.PrepareAsync asks that relay for the playable URL of a YouTube or relay link, sets it on the player,
// prepares it and completes when it is prepared. Other URLs are prepared as they are.
using System;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Video;

namespace YoutubePlayer
{
    public static class YoutubeDl
    {
        public static string ServerUrl { get; set; }

        /// <summary>The relay's answer for a link on the relay itself (GET it) or on YouTube (GET
        /// ServerUrl/v1/video?url=...): JSON whose "url" is the playable address. Other links are kept.</summary>
        internal static async Task<string> ResolveAsync(string url, CancellationToken token)
        {
            if (string.IsNullOrEmpty(ServerUrl) || !Uri.TryCreate(url, UriKind.Absolute, out Uri uri) || !Uri.TryCreate(ServerUrl, UriKind.Absolute, out Uri relay)) return url;
            string host = uri.Host.ToLowerInvariant();
            bool onRelay = uri.Authority.Equals(relay.Authority, StringComparison.OrdinalIgnoreCase);
            bool youtube = host == "youtu.be" || host == "youtube.com" || host.EndsWith(".youtube.com");
            if (!onRelay && !youtube) return url;
            Uri ask = onRelay ? uri : new Uri(ServerUrl.TrimEnd('/') + "/v1/video?url=" + Uri.EscapeDataString(url));
            EngineHost.BeginIO();
            try
            {
                string answer = await HostMap.Client.GetStringAsync(HostMap.Rewrite(ask), token);
                return (string)JObject.Parse(answer)["url"] ?? throw new InvalidOperationException("The video relay gave no url for " + url);
            }
            finally
            {
                EngineHost.EndIO();
            }
        }
    }

    public static class VideoPlayerExtensions
    {
        public static async Task PrepareAsync(this VideoPlayer videoPlayer, CancellationToken cancellationToken = default(CancellationToken))
        {
            string playable = await YoutubeDl.ResolveAsync(videoPlayer.url, cancellationToken);
            videoPlayer.url = playable;
            if (videoPlayer.isPrepared) return;
            var done = new TaskCompletionSource<bool>();
            VideoPlayer.EventHandler onPrepared = _ => done.TrySetResult(true);
            Action<VideoPlayer, string> onError = (_, problem) => done.TrySetException(new InvalidOperationException("VideoPlayer cannot play url " + playable + ": " + problem));
            videoPlayer.prepareCompleted += onPrepared;
            videoPlayer.errorReceived += onError;
            using (cancellationToken.Register(() => done.TrySetCanceled(cancellationToken)))
            {
                try
                {
                    videoPlayer.Prepare();
                    await done.Task;
                }
                finally
                {
                    videoPlayer.prepareCompleted -= onPrepared;
                    videoPlayer.errorReceived -= onError;
                }
            }
        }
    }
}
