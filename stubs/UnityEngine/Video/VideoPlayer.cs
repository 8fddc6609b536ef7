// Stand-in for Unity's VideoPlayer (UnityEngine.Video), a renderer: plain stand-in. It keeps the playback state
// and raises the events without decoding pictures: Prepare reads the clip's length and size from an MP4 header
// (file:// or http(s), hosts mapped as for UnityWebRequest) or takes GAME_VIDEO_SECONDS (default 3 s) at
// 1280x720; time then advances in game time while playing.
using System;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine.Networking;

namespace UnityEngine.Video
{
    public enum VideoSource { VideoClip = 0, Url = 1 }

    public sealed class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        /// <summary>
        /// Every video is taken at 30 frames a second, so frameCount and frame come from length and
        /// time at that rate (3 s gives 90 frames), where Unity uses the video's own frame rate.
        /// </summary>
        private const float FrameRate = 30f;

        [SerializeField] private string urlField;
        private bool prepared, preparing, playing, playWhenPrepared, seekPending;
        private int prepareToken;
        private Mp4Header.Info pending;
        private int readyFrame;
        private double timeField, lengthField;
        private uint widthField, heightField;

        public event EventHandler loopPointReached;
        public event EventHandler seekCompleted;

        /// <summary>Raised when a preparation finishes (for YoutubePlayer.PrepareAsync).</summary>
        internal event EventHandler prepareCompleted;

        /// <summary>Raised when the url cannot be read.</summary>
        internal event Action<VideoPlayer, string> errorReceived;

        /// <summary>
        /// Stored only: Prepare always reads url, whereas Unity plays the assigned clip when source
        /// is VideoClip.
        /// </summary>
        public VideoSource source { get; set; }

        /// <summary>
        /// Stored only: this stub has no frameReady event and raises nothing for it, whereas Unity
        /// raises frameReady for each new frame while this is true.
        /// </summary>
        public bool sendFrameReadyEvents { get; set; }

        public string url
        {
            get { return urlField; }
            set
            {
                if (urlField == value) return;
                urlField = value;
                Unprepare();
            }
        }

        public bool isPrepared => prepared;

        public double length => lengthField;

        public uint width => widthField;

        public uint height => heightField;

        public ulong frameCount => (ulong)Math.Round(lengthField * FrameRate);

        /// <summary>Setting it seeks; seekCompleted follows in the next frame when the player is prepared.</summary>
        public double time
        {
            get { return timeField; }
            set
            {
                timeField = Math.Max(0, lengthField > 0 ? Math.Min(value, lengthField) : value);
                seekPending = prepared;
            }
        }

        public long frame
        {
            get { return (long)Math.Floor(timeField * FrameRate + 1e-6); }
            set { time = value / (double)FrameRate; }
        }

        public void Prepare()
        {
            if (prepared || preparing || string.IsNullOrEmpty(urlField)) return;
            preparing = true;
            int token = ++prepareToken;
            string target = urlField;
            if (Uri.TryCreate(target, UriKind.Absolute, out Uri uri) && (uri.Scheme == "http" || uri.Scheme == "https"))
            {
                EngineHost.BeginIO();
                Task.Run(() => ReadHttp(uri)).ContinueWith(t =>
                {
                    string problem = t.IsCompletedSuccessfully ? t.Result.problem : "Cannot connect to destination host";
                    Mp4Header.Info info = t.IsCompletedSuccessfully ? t.Result.info : null;
                    EngineHost.Post(() => Prepared(token, info, problem));
                    EngineHost.EndIO();
                }, TaskScheduler.Default);
            }
            else
            {
                string path = uri != null && uri.IsFile ? uri.LocalPath : target;
                if (!File.Exists(path))
                {
                    Prepared(token, null, "file not found");
                    return;
                }
                using FileStream file = File.OpenRead(path);
                var head = new byte[Math.Min(file.Length, Mp4Header.ReadLimit)];
                file.ReadExactly(head, 0, head.Length);
                Prepared(token, Mp4Header.Read(head), null);
            }
        }

        /// <summary>Plays; an unprepared player prepares first and then starts.</summary>
        public void Play()
        {
            if (prepared)
            {
                playing = true;
                return;
            }
            playWhenPrepared = true;
            Prepare();
        }

        public void Pause()
        {
            playing = false;
            playWhenPrepared = false;
        }

        /// <summary>As Unity does: stops, rewinds to 0 and releases the prepared content.</summary>
        public void Stop()
        {
            Unprepare();
            timeField = 0;
        }

        private void Unprepare()
        {
            prepareToken++;
            prepared = preparing = playing = playWhenPrepared = seekPending = false;
            pending = null;
        }

        private static async Task<(Mp4Header.Info info, string problem)> ReadHttp(Uri uri)
        {
            try
            {
                using var response = await HostMap.Client.GetAsync(HostMap.Rewrite(uri), HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false);
                if (!response.IsSuccessStatusCode) return (null, "HTTP/1.1 " + (int)response.StatusCode + " " + response.ReasonPhrase);
                using Stream stream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
                var head = new byte[Mp4Header.ReadLimit];
                int total = 0, read;
                while (total < head.Length && (read = await stream.ReadAsync(head, total, head.Length - total).ConfigureAwait(false)) > 0) total += read;
                Array.Resize(ref head, total);
                return (Mp4Header.Read(head), null);
            }
            catch (HttpRequestException)
            {
                return (null, "Cannot connect to destination host");
            }
        }

        /// <summary>On the loop thread: the content becomes prepared in the next frame's Update.</summary>
        private void Prepared(int token, Mp4Header.Info info, string problem)
        {
            if (token != prepareToken) return;
            if (problem != null)
            {
                preparing = playWhenPrepared = false;
                Debug.LogError("VideoPlayer cannot play url " + urlField + ": " + problem);
                errorReceived?.Invoke(this, problem);
                return;
            }
            // Content whose header gives no duration (Read returns null) still becomes prepared,
            // with the GAME_VIDEO_SECONDS length at 1280x720, whereas Unity reports an error for
            // content it cannot read.
            pending = info ?? new Mp4Header.Info { seconds = DefaultSeconds(), width = 1280, height = 720 };
            readyFrame = Time.frameCount + 1;
        }

        private static double DefaultSeconds()
        {
            string text = Environment.GetEnvironmentVariable("GAME_VIDEO_SECONDS");
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double s) && s > 0 ? s : 3.0;
        }

        private void Update()
        {
            if (pending != null && Time.frameCount >= readyFrame)
            {
                lengthField = pending.seconds;
                widthField = pending.width;
                heightField = pending.height;
                pending = null;
                preparing = false;
                prepared = true;
                timeField = Math.Min(timeField, lengthField);
                if (playWhenPrepared) playing = true;
                playWhenPrepared = false;
                prepareCompleted?.Invoke(this);
            }
            if (seekPending && prepared)
            {
                seekPending = false;
                seekCompleted?.Invoke(this);
            }
            if (playing && prepared)
            {
                timeField += Time.deltaTime;
                if (timeField >= lengthField)
                {
                    timeField = lengthField;
                    playing = false;
                    loopPointReached?.Invoke(this);
                }
            }
        }
    }

    /// <summary>Reads (and, for the video relay stand-in, writes) the duration and picture size of an MP4
    /// header: the movie header box (mvhd) and the first track header (tkhd) with a picture size.</summary>
    internal static class Mp4Header
    {
        internal const int ReadLimit = 256 * 1024;

        internal sealed class Info
        {
            public double seconds;
            public uint width, height;
        }

        internal static Info Read(byte[] data)
        {
            var info = new Info();
            Walk(data, 0, data.Length, info);
            if (info.seconds <= 0) return null;
            if (info.width == 0 || info.height == 0) (info.width, info.height) = (1280u, 720u);
            return info;
        }

        private static void Walk(byte[] d, int start, int end, Info info)
        {
            int pos = start;
            while (pos + 8 <= end)
            {
                long size = U32(d, pos);
                string type = System.Text.Encoding.ASCII.GetString(d, pos + 4, 4);
                int header = 8;
                if (size == 1 && pos + 16 <= end) { size = (long)U64(d, pos + 8); header = 16; }
                else if (size == 0) size = end - pos;
                if (size < header) return;
                int boxEnd = (int)Math.Min(end, pos + size);
                int body = pos + header;
                if (type == "moov" || type == "trak") Walk(d, body, boxEnd, info);
                else if (type == "mvhd" && body + 32 <= boxEnd)
                {
                    bool v1 = d[body] == 1;
                    uint scale = U32(d, body + (v1 ? 20 : 12));
                    ulong duration = v1 ? U64(d, body + 24) : U32(d, body + 16);
                    if (scale > 0) info.seconds = duration / (double)scale;
                }
                else if (type == "tkhd" && info.width == 0)
                {
                    int at = body + (d[body] == 1 ? 88 : 76);
                    if (at + 8 <= boxEnd)
                    {
                        info.width = U32(d, at) >> 16;
                        info.height = U32(d, at + 4) >> 16;
                    }
                }
                pos = boxEnd;
            }
        }

        /// <summary>A header-only MP4 (ftyp, moov with mvhd and one video tkhd): enough for Read, no pictures.</summary>
        internal static byte[] Write(double seconds, uint width, uint height)
        {
            const uint scale = 1000;
            uint duration = (uint)Math.Round(seconds * scale);
            var mvhd = new byte[100];
            Put(mvhd, 12, scale);
            Put(mvhd, 16, duration);
            Put(mvhd, 20, 0x00010000);
            mvhd[24] = 1;
            Put(mvhd, 96, 2);
            var tkhd = new byte[84];
            tkhd[3] = 3;
            Put(tkhd, 12, 1);
            Put(tkhd, 20, duration);
            Put(tkhd, 76, width << 16);
            Put(tkhd, 80, height << 16);
            byte[] ftyp = Box("ftyp", System.Text.Encoding.ASCII.GetBytes("isom\0\0\u0002\0isomiso2mp41"));
            byte[] moov = Box("moov", Concat(Box("mvhd", mvhd), Box("trak", Box("tkhd", tkhd))));
            return Concat(ftyp, moov);
        }

        private static byte[] Box(string type, byte[] body)
        {
            var box = new byte[8 + body.Length];
            Put(box, 0, (uint)box.Length);
            System.Text.Encoding.ASCII.GetBytes(type, 0, 4, box, 4);
            body.CopyTo(box, 8);
            return box;
        }

        private static byte[] Concat(byte[] a, byte[] b)
        {
            var all = new byte[a.Length + b.Length];
            a.CopyTo(all, 0);
            b.CopyTo(all, a.Length);
            return all;
        }

        private static void Put(byte[] d, int at, uint v)
        {
            d[at] = (byte)(v >> 24); d[at + 1] = (byte)(v >> 16); d[at + 2] = (byte)(v >> 8); d[at + 3] = (byte)v;
        }

        private static uint U32(byte[] d, int at) => (uint)(d[at] << 24 | d[at + 1] << 16 | d[at + 2] << 8 | d[at + 3]);

        private static ulong U64(byte[] d, int at) => (ulong)U32(d, at) << 32 | U32(d, at + 4);
    }
}
