// Stand-in for Unity's download handlers and request factories (UnityEngine.Networking): bytes and text, textures
// decoded with Texture2D.LoadImage (StbImageSharp), audio clips from WAV (AudioClip.FromWav) or MP3 (NLayer).
using System;
using System.IO;
using System.Text;
using NLayer;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        private byte[] received;

        internal DownloadHandler() { }

        /// <summary>The body; null when nothing (or an empty body) was received.</summary>
        public byte[] data => received;

        /// <summary>
        /// Always decoded as UTF-8, and the media type passed to Receive is not used; Unity takes
        /// the encoding from the response's Content-Type charset and falls back to UTF-8.
        /// </summary>
        public string text => received == null ? "" : Encoding.UTF8.GetString(received);

        /// <summary>Takes the body on the game loop thread; gives an error text when it cannot be decoded.</summary>
        internal virtual string Receive(byte[] body, string mediaType, string url)
        {
            received = body;
            return null;
        }

        internal static T Checked<T>(UnityWebRequest www) where T : DownloadHandler
        {
            if (www == null) throw new NullReferenceException("Cannot get content from a null UnityWebRequest object");
            if (!www.isDone) throw new InvalidOperationException("Cannot get content from an unfinished UnityWebRequest object");
            if (www.result == UnityWebRequest.Result.ConnectionError) throw new InvalidOperationException(www.error);
            return (T)www.downloadHandler;
        }
    }

    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        internal DownloadHandlerTexture() { }

        public Texture2D texture { get; private set; }

        public static Texture2D GetContent(UnityWebRequest www) => Checked<DownloadHandlerTexture>(www).texture;

        internal override string Receive(byte[] body, string mediaType, string url)
        {
            base.Receive(body, mediaType, url);
            if (body == null) return "no image data";
            var decoded = new Texture2D(2, 2);
            if (!decoded.LoadImage(body)) return "the image could not be decoded";
            texture = decoded;
            return null;
        }
    }

    public sealed class DownloadHandlerAudioClip : DownloadHandler
    {
        private readonly AudioType audioType;

        internal DownloadHandlerAudioClip(AudioType audioType) { this.audioType = audioType; }

        /// <summary>Kept as set; the whole clip is decoded once downloaded either way.</summary>
        public bool streamAudio { get; set; }

        /// <summary>
        /// Internal here, so game code reaches the clip only through GetContent; in Unity this
        /// property is public.
        /// </summary>
        internal AudioClip audioClip { get; private set; }

        public static AudioClip GetContent(UnityWebRequest www) => Checked<DownloadHandlerAudioClip>(www).audioClip;

        internal override string Receive(byte[] body, string mediaType, string url)
        {
            base.Receive(body, mediaType, url);
            if (body == null) return "no audio data";
            string path = url ?? "";
            int end = path.IndexOfAny(new[] { '?', '#' });
            string name = Path.GetFileNameWithoutExtension(end >= 0 ? path.Substring(0, end) : path);
            bool wav = body.Length >= 4 && Encoding.ASCII.GetString(body, 0, 4) == "RIFF";
            AudioType type = audioType == AudioType.UNKNOWN ? (wav ? AudioType.WAV : AudioType.MPEG) : audioType;
            // Only WAV and MP3 are decoded, so any other audio type gives a null clip and an
            // error, as does MPEG when the body starts with RIFF; Unity also decodes other formats
            // such as Ogg Vorbis.
            audioClip = type == AudioType.WAV ? AudioClip.FromWav(name, body) : type == AudioType.MPEG && !wav ? FromMp3(name, body) : null;
            return audioClip == null ? "the audio could not be decoded as " + type : null;
        }

        private static AudioClip FromMp3(string name, byte[] body)
        {
            try
            {
                using var mpeg = new MpegFile(new MemoryStream(body));
                if (mpeg.SampleRate <= 0 || mpeg.Channels <= 0) return null;
                var samples = new System.Collections.Generic.List<float>();
                var buffer = new float[4096 * mpeg.Channels];
                int read;
                while ((read = mpeg.ReadSamples(buffer, 0, buffer.Length)) > 0)
                {
                    for (int i = 0; i < read; i++) samples.Add(buffer[i]);
                }
                if (samples.Count == 0) return null;
                AudioClip clip = AudioClip.Create(name, samples.Count / mpeg.Channels, mpeg.Channels, mpeg.SampleRate, false);
                clip.SetData(samples.ToArray(), 0);
                return clip;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => UnityWebRequest.Create(uri, new DownloadHandlerTexture());
    }

    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) => UnityWebRequest.Create(uri, new DownloadHandlerAudioClip(audioType));
    }
}
