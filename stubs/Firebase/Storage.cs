// Stand-in for Firebase Cloud Storage (Firebase.Storage): a small working replacement keeping each object as a file
// in a local folder (setting GAME_STORAGE_PATH, default <persistentDataPath>/firebase-storage), named by its path
// in the bucket. The bucket named in a gs:// URL is kept in the reference's text only: all buckets share that folder.
// GetDownloadUrlAsync answers the object's file:// URL, or fails with "Object does not exist at location.". Read
// through that URL (UnityWebRequest), an object answers the Content-Type its bytes show (WAV, MP3, PNG, JPEG, PDF,
// else application/octet-stream), as no type is stored with it. A test may make every upload fail (FailUploadsForTests).
using System;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;

namespace Firebase.Storage
{
    public sealed class FirebaseStorage
    {
        internal const string DefaultBucket = "default-bucket";
        private static readonly FirebaseStorage instance = new FirebaseStorage();

        internal static bool failUploads;

        private FirebaseStorage() { }

        public static FirebaseStorage DefaultInstance => instance;

        public StorageReference GetReference(string location) => new StorageReference(DefaultBucket, location);

        public StorageReference GetReferenceFromUrl(string fullUrl)
        {
            if (fullUrl == null || !fullUrl.StartsWith("gs://", StringComparison.Ordinal))
                throw new ArgumentException("The storage Uri could not be parsed: '" + fullUrl + "'");
            string rest = fullUrl.Substring(5);
            int slash = rest.IndexOf('/');
            return slash < 0 ? new StorageReference(rest, "") : new StorageReference(rest.Substring(0, slash), rest.Substring(slash + 1));
        }

        /// <summary>For tests: every later upload fails, as one cut off by the network does, until the next reset.</summary>
        public static void FailUploadsForTests() => failUploads = true;

        internal static void ResetForTests() => failUploads = false;

        internal static string Root
        {
            get
            {
                string root = Environment.GetEnvironmentVariable("GAME_STORAGE_PATH");
                if (string.IsNullOrEmpty(root)) root = Path.Combine(Application.persistentDataPath, "firebase-storage");
                return Path.GetFullPath(root);
            }
        }

        /// <summary>Whether a full path stands inside the storage folder.</summary>
        internal static bool Holds(string file) => file.StartsWith(Root + Path.DirectorySeparatorChar, StringComparison.Ordinal);

        /// <summary>The Content-Type served for a file of the storage folder, from its first bytes; null for any other file.</summary>
        internal static string ServedType(string file, byte[] data)
        {
            if (!Holds(Path.GetFullPath(file))) return null;
            bool Starts(int at, params byte[] bytes) => data.Length >= at + bytes.Length && data.AsSpan(at, bytes.Length).SequenceEqual(bytes);
            if (Starts(0, 0x52, 0x49, 0x46, 0x46) && Starts(8, 0x57, 0x41, 0x56, 0x45)) return "audio/wav";
            if (Starts(0, 0x89, 0x50, 0x4E, 0x47)) return "image/png";
            if (Starts(0, 0xFF, 0xD8, 0xFF)) return "image/jpeg";
            if (Starts(0, 0x25, 0x50, 0x44, 0x46)) return "application/pdf";
            if (Starts(0, 0x49, 0x44, 0x33) || data.Length >= 2 && data[0] == 0xFF && (data[1] & 0xE0) == 0xE0) return "audio/mpeg";
            return "application/octet-stream";
        }
    }

    public sealed class StorageMetadata
    {
        internal readonly string path;
        internal readonly long sizeBytes;

        internal StorageMetadata(string path, long sizeBytes)
        {
            this.path = path;
            this.sizeBytes = sizeBytes;
        }
    }

    public sealed class StorageReference
    {
        private readonly string bucket;
        private readonly string path;

        internal StorageReference(string bucket, string path)
        {
            this.bucket = bucket;
            this.path = (path ?? "").Trim('/');
        }

        /// <summary>The object's file; refuses a path that would leave the storage folder.</summary>
        private string FilePath
        {
            get
            {
                string file = Path.GetFullPath(Path.Combine(FirebaseStorage.Root, path));
                if (path.Length == 0 || !FirebaseStorage.Holds(file))
                    throw new ArgumentException("Invalid storage object path: '" + path + "'");
                return file;
            }
        }

        public Task<StorageMetadata> PutBytesAsync(byte[] bytes)
        {
            string file = FilePath;
            if (FirebaseStorage.failUploads) return Task.FromException<StorageMetadata>(new Exception("The operation retry limit has been exceeded."));
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllBytes(file, bytes);
            return Task.FromResult(new StorageMetadata(path, bytes.Length));
        }

        public Task<Uri> GetDownloadUrlAsync()
        {
            string file = FilePath;
            return File.Exists(file)
                ? Task.FromResult(new Uri(new Uri(file).AbsoluteUri))
                : Task.FromException<Uri>(new Exception("Object does not exist at location."));
        }

        public override string ToString() => "gs://" + bucket + "/" + path;
    }
}
