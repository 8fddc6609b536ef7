// Stand-in for the Unity engine's assets: Texture2D (RGBA pixels; PNG/JPG handed on to StbImageSharp and
// StbImageWriteSharp; what needs a GPU gives a blank texture), Sprite, Material, AudioClip (samples in memory),
// TextAsset, RenderTexture, ScriptableObject, and Resources.Load reading Resources/ beside the program.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using StbImageSharp;
using StbImageWriteSharp;
using UnityEngine.Experimental.Rendering;

namespace UnityEngine.Experimental.Rendering
{
    public enum GraphicsFormat { None = 0, R8G8B8A8_UNorm = 8, R8G8B8A8_SRGB = 4 }

    [Flags]
    public enum TextureCreationFlags { None = 0, MipChain = 1 }
}

namespace UnityEngine
{
    public class Texture : Object
    {
        internal int widthField, heightField;

        public virtual int width { get { return widthField; } set { widthField = value; } }
        public virtual int height { get { return heightField; } set { heightField = value; } }

        public GraphicsFormat graphicsFormat { get; internal set; } = GraphicsFormat.R8G8B8A8_SRGB;
    }

    public sealed class Texture2D : Texture
    {
        /// <summary>RGBA32, rows from the top.</summary>
        internal byte[] pixels;

        public Texture2D(int width, int height)
        {
            Resize(width, height);
        }

        public Texture2D(int width, int height, GraphicsFormat format, TextureCreationFlags flags) : this(width, height)
        {
            graphicsFormat = format;
        }

        internal void Resize(int w, int h)
        {
            widthField = w;
            heightField = h;
            pixels = new byte[Math.Max(0, w) * Math.Max(0, h) * 4];
        }

        /// <summary>
        /// Empty in this stub, since the pixels live only in the byte array; Unity copies the
        /// changed pixels to the GPU here.
        /// </summary>
        public void Apply() { }

        /// <summary>Reading the screen needs a renderer: the pixels read are blank.</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            for (int y = 0; y < (int)source.height; y++)
            {
                for (int x = 0; x < (int)source.width; x++)
                {
                    int tx = destX + x, ty = destY + y;
                    if (tx < 0 || ty < 0 || tx >= widthField || ty >= heightField) continue;
                    Array.Clear(pixels, (ty * widthField + tx) * 4, 4);
                }
            }
        }

        internal Texture2D Crop(int x, int y, int w, int h)
        {
            var result = new Texture2D(w, h);
            for (int row = 0; row < h; row++)
            {
                for (int col = 0; col < w; col++)
                {
                    int sx = x + col, sy = y + row;
                    if (sx < 0 || sy < 0 || sx >= widthField || sy >= heightField) continue;
                    Array.Copy(pixels, (sy * widthField + sx) * 4, result.pixels, (row * w + col) * 4, 4);
                }
            }
            return result;
        }
    }

    public static class ImageConversion
    {
        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            try
            {
                ImageResult image = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
                tex.widthField = image.Width;
                tex.heightField = image.Height;
                tex.pixels = image.Data;
                return true;
            }
            catch (Exception)
            {
                // On bad data this stub leaves an 8x8 texture of blank pixels; Unity also returns
                // false but shows a question-mark image in the texture.
                tex.Resize(8, 8);
                return false;
            }
        }

        public static byte[] EncodeToPNG(this Texture2D tex)
        {
            using var stream = new MemoryStream();
            new ImageWriter().WritePng(tex.pixels, tex.width, tex.height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
            return stream.ToArray();
        }

        public static byte[] EncodeToJPG(this Texture2D tex)
        {
            using var stream = new MemoryStream();
            new ImageWriter().WriteJpg(tex.pixels, tex.width, tex.height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream, 75);
            return stream.ToArray();
        }
    }

    public sealed class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }
    }

    public sealed class Sprite : Object
    {
        private Texture2D textureField;
        private Rect rectField;
        private float pixelsPerUnitField;

        public Texture2D texture => textureField;
        public Rect textureRect => rectField;
        public float pixelsPerUnit => pixelsPerUnitField;

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return new Sprite { textureField = texture, rectField = rect, pixelsPerUnitField = pixelsPerUnit, name = texture?.name };
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, float> floats = new Dictionary<string, float>();

        public float GetFloat(string name) => floats.TryGetValue(name, out float v) ? v : 0f;

        public void SetFloat(string name, float value) => floats[name] = value;
    }

    public sealed class TextAsset : Object
    {
        private readonly string content;

        internal TextAsset(string content) { this.content = content; }

        public string text => content;
    }

    public class ScriptableObject : Object { }

    public enum AudioType { UNKNOWN = 0, ACC = 1, AIFF = 2, MPEG = 13, OGGVORBIS = 14, WAV = 20 }

    public sealed class AudioClip : Object
    {
        private float[] data;
        private int samplesField, channelsField, frequencyField;

        public int samples => samplesField;
        public int channels => channelsField;
        internal int frequency => frequencyField;
        public float length => frequencyField == 0 ? 0f : (float)samplesField / frequencyField;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip
            {
                name = name,
                samplesField = lengthSamples,
                channelsField = channels,
                frequencyField = frequency,
                data = new float[(long)lengthSamples * channels]
            };
        }

        public bool GetData(float[] data, int offsetSamples)
        {
            int start = offsetSamples * channelsField;
            for (int i = 0; i < data.Length; i++)
            {
                int j = start + i;
                // Past the end of the clip this stub reads zeros, where Unity wraps the read
                // around to the start of the clip.
                data[i] = j < this.data.Length ? this.data[j] : 0f;
            }
            return true;
        }

        public bool SetData(float[] data, int offsetSamples)
        {
            int start = offsetSamples * channelsField;
            // Samples past the end of the clip are dropped here, where Unity wraps the write
            // around to the start of the clip.
            for (int i = 0; i < data.Length && start + i < this.data.Length; i++) this.data[start + i] = data[i];
            return true;
        }

        /// <summary>A clip from WAV bytes (PCM 8/16 bit); null when the bytes are not a WAV file.</summary>
        internal static AudioClip FromWav(string name, byte[] bytes)
        {
            if (bytes == null || bytes.Length < 44 || System.Text.Encoding.ASCII.GetString(bytes, 0, 4) != "RIFF") return null;
            int channels = 1, rate = 44100, bits = 16, pos = 12;
            while (pos + 8 <= bytes.Length)
            {
                string id = System.Text.Encoding.ASCII.GetString(bytes, pos, 4);
                int size = BitConverter.ToInt32(bytes, pos + 4);
                if (id == "fmt ")
                {
                    channels = BitConverter.ToInt16(bytes, pos + 10);
                    rate = BitConverter.ToInt32(bytes, pos + 12);
                    bits = BitConverter.ToInt16(bytes, pos + 22);
                }
                else if (id == "data")
                {
                    int bytesPerSample = Math.Max(1, bits / 8);
                    int count = Math.Min(size, bytes.Length - pos - 8) / bytesPerSample;
                    AudioClip clip = Create(name, count / Math.Max(1, channels), channels, rate, false);
                    for (int i = 0; i < count && i < clip.data.Length; i++)
                    {
                        int at = pos + 8 + i * bytesPerSample;
                        clip.data[i] = bits == 8 ? (bytes[at] - 128) / 128f : BitConverter.ToInt16(bytes, at) / 32768f;
                    }
                    return clip;
                }
                pos += 8 + size + (size & 1);
            }
            return null;
        }
    }

    public static class Resources
    {
        private static readonly string[] TextExtensions = { ".json", ".txt", ".html", ".bytes", ".csv", ".xml" };

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

        internal static Object Load(string path, Type type)
        {
            string folder = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path) ?? "");
            string stem = Path.GetFileName(path);
            if (!Directory.Exists(folder)) return null;
            string[] files = Directory.GetFiles(folder).Where(f => Path.GetFileNameWithoutExtension(f) == stem).ToArray();
            string Find(params string[] exts) => files.FirstOrDefault(f => exts.Contains(Path.GetExtension(f).ToLowerInvariant()));

            Object result = null;
            if (type == typeof(TextAsset))
            {
                string file = Find(TextExtensions);
                if (file != null) result = new TextAsset(File.ReadAllText(file));
            }
            else if (type == typeof(Texture2D) || type == typeof(Sprite))
            {
                string file = Find(".png", ".jpg", ".jpeg");
                if (file != null)
                {
                    var tex = new Texture2D(2, 2) { name = stem };
                    tex.LoadImage(File.ReadAllBytes(file));
                    result = type == typeof(Sprite) ? Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f)) : (Object)tex;
                }
            }
            else if (type == typeof(AudioClip))
            {
                string file = Find(".wav");
                if (file != null) result = AudioClip.FromWav(stem, File.ReadAllBytes(file));
            }
            else if (files.Length > 0)
            {
                // Any other type gets a fresh instance with nothing read from the file, once a
                // file of that name exists; Unity gives the stored asset itself.
                result = (Object)Activator.CreateInstance(type, true);
            }
            if (result != null) result.name = stem;
            return result;
        }

        /// <summary>
        /// Empty in this stub; Unity frees the asset's memory.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload) { }

        /// <summary>
        /// Returns an operation that is already done with progress 1, where Unity unloads the
        /// assets over later frames.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation { done = true, progressField = 1f };
    }
}
