// Stand-in for Cloud Firestore (Firebase.Firestore): an in-memory document store doing the real work - collections
// and sub-collections, documents, auto ids, Set (with MergeAll), Update (dotted field paths), Add, Delete, Get,
// WhereEqualTo chains, snapshots ordered by document id. Values are kept as the SDK reads them back (long, double,
// bool, string, Timestamp, Dictionary<string, object>, List<object>); snapshots are copies. Tasks complete at once.
// A test may make every call on a collection fail (DenyForTests), as Firestore answers a call it refuses or can't reach.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Firebase.Firestore
{
    /// <summary>
    /// Only Default exists here; the SDK's Source also has Server and Cache.
    /// </summary>
    public enum Source { Default }

    /// <summary>
    /// Only None exists here; the SDK's ServerTimestampBehavior also has Estimate and Previous.
    /// </summary>
    public enum ServerTimestampBehavior { None }

    /// <summary>
    /// Only MergeAll exists here; the SDK's SetOptions also offers Overwrite and MergeFields.
    /// </summary>
    public sealed class SetOptions
    {
        private SetOptions() { }

        public static SetOptions MergeAll { get; } = new SetOptions();
    }

    public sealed class FirebaseFirestore
    {
        private static readonly FirebaseFirestore instance = new FirebaseFirestore();
        // collection path ("Users", "StudentAnswers/<id>/Answers") -> document id -> fields
        private readonly Dictionary<string, SortedDictionary<string, Dictionary<string, object>>> collections =
            new Dictionary<string, SortedDictionary<string, Dictionary<string, object>>>();

        // collections whose calls fail (DenyForTests)
        private readonly HashSet<string> denied = new HashSet<string>();

        private FirebaseFirestore() { }

        public static FirebaseFirestore DefaultInstance => instance;

        public CollectionReference Collection(string path) => new CollectionReference(this, CheckPath(path, true));

        internal static string CheckPath(string path, bool collection)
        {
            string[] parts = (path ?? "").Split('/');
            if (parts.Any(p => p.Length == 0) || (parts.Length % 2 == 1) != collection)
                throw new ArgumentException("Invalid " + (collection ? "collection" : "document") + " path: '" + path + "'");
            return path;
        }

        /// <summary>Runs f on the documents of a collection (created empty when absent) under the store's lock, in a task
        /// that fails when f throws or a test has denied the collection.</summary>
        internal Task<T> Call<T>(string collection, Func<SortedDictionary<string, Dictionary<string, object>>, T> f)
        {
            lock (collections)
            {
                try
                {
                    // A denied collection gives a plain Exception with this message. The SDK
                    // faults with a FirestoreException whose ErrorCode is PermissionDenied, and
                    // this stub has no such code to read.
                    if (denied.Contains(collection)) throw new Exception("PERMISSION_DENIED: Missing or insufficient permissions.");
                    if (!collections.TryGetValue(collection, out var docs))
                        collections[collection] = docs = new SortedDictionary<string, Dictionary<string, object>>(StringComparer.Ordinal);
                    return Task.FromResult(f(docs));
                }
                catch (Exception e)
                {
                    return Task.FromException<T>(e);
                }
            }
        }

        /// <summary>For tests: every later call on the documents of this collection fails, until the next reset.</summary>
        public static void DenyForTests(string collection)
        {
            lock (instance.collections) instance.denied.Add(collection);
        }

        internal static void ResetForTests()
        {
            lock (instance.collections)
            {
                instance.collections.Clear();
                instance.denied.Clear();
            }
        }
    }

    public class Query
    {
        internal readonly FirebaseFirestore db;
        internal readonly string path;
        private readonly (string[] field, object value)[] filters;

        internal Query(FirebaseFirestore db, string path, (string[], object)[] filters)
        {
            this.db = db;
            this.path = path;
            this.filters = filters;
        }

        public Query WhereEqualTo(string path, object value) =>
            new Query(db, this.path, filters.Append((FieldPath(path), FirestoreValues.Encode(value))).ToArray());

        public Task<QuerySnapshot> GetSnapshotAsync(Source source = Source.Default) =>
            db.Call(path, docs => new QuerySnapshot(docs
                .Where(d => filters.All(f => FirestoreValues.TryGet(d.Value, f.field, out object v) && FirestoreValues.AreEqual(v, f.value)))
                .Select(d => new DocumentSnapshot(d.Key, d.Value)).ToList()));

        internal static string[] FieldPath(string path)
        {
            string[] parts = (path ?? "").Split('.');
            if (parts.Any(p => p.Length == 0)) throw new ArgumentException("Invalid field path: '" + path + "'");
            return parts;
        }
    }

    public sealed class CollectionReference : Query
    {
        internal CollectionReference(FirebaseFirestore db, string path) : base(db, path, Array.Empty<(string[], object)>()) { }

        public DocumentReference Document(string path)
        {
            string full = FirebaseFirestore.CheckPath(this.path + "/" + path, false);
            int cut = full.LastIndexOf('/');
            return new DocumentReference(db, full.Substring(0, cut), full.Substring(cut + 1));
        }

        public Task<DocumentReference> AddAsync(object documentData)
        {
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
            string id = new string(Enumerable.Range(0, 20).Select(_ => chars[Random.Shared.Next(chars.Length)]).ToArray());
            var reference = new DocumentReference(db, path, id);
            Task set = reference.SetAsync(documentData);
            return set.IsFaulted ? Task.FromException<DocumentReference>(set.Exception.InnerException) : Task.FromResult(reference);
        }
    }

    public sealed class DocumentReference
    {
        private readonly FirebaseFirestore db;
        private readonly string collection;

        internal DocumentReference(FirebaseFirestore db, string collection, string id)
        {
            this.db = db;
            this.collection = collection;
            Id = id;
        }

        public string Id { get; }

        public CollectionReference Collection(string path) =>
            new CollectionReference(db, FirebaseFirestore.CheckPath(collection + "/" + Id + "/" + path, true));

        public Task SetAsync(object documentData, SetOptions options = null)
        {
            if (!(FirestoreValues.Encode(documentData) is Dictionary<string, object> data))
                throw new ArgumentException("Document data must be a map of fields, not '" + documentData + "'");
            return db.Call(collection, docs =>
            {
                if (options == SetOptions.MergeAll && docs.TryGetValue(Id, out var old)) FirestoreValues.Merge(old, data);
                else docs[Id] = data;
                return true;
            });
        }

        public Task UpdateAsync(IDictionary<string, object> updates)
        {
            var changes = updates.Select(u => (field: Query.FieldPath(u.Key), value: FirestoreValues.Encode(u.Value))).ToList();
            return db.Call(collection, docs =>
            {
                // The SDK faults an update of a missing document with a FirestoreException of code
                // NotFound. This stub throws a plain Exception instead, which Call turns into a
                // faulted task.
                if (!docs.TryGetValue(Id, out var fields)) throw new Exception("No document to update: " + collection + "/" + Id);
                foreach (var (field, value) in changes) FirestoreValues.Set(fields, field, value);
                return true;
            });
        }

        public Task DeleteAsync() => db.Call(collection, docs => docs.Remove(Id));

        public Task<DocumentSnapshot> GetSnapshotAsync(Source source = Source.Default) =>
            db.Call(collection, docs => new DocumentSnapshot(Id, docs.TryGetValue(Id, out var d) ? d : null));
    }

    public sealed class DocumentSnapshot
    {
        private readonly Dictionary<string, object> data;

        internal DocumentSnapshot(string id, Dictionary<string, object> data)
        {
            Id = id;
            this.data = data == null ? null : (Dictionary<string, object>)FirestoreValues.Copy(data);
        }

        public string Id { get; }

        public bool Exists => data != null;

        /// <summary>A fresh copy of the fields each call; null when the document does not exist.</summary>
        public Dictionary<string, object> ToDictionary(ServerTimestampBehavior serverTimestampBehavior = ServerTimestampBehavior.None) =>
            data == null ? null : (Dictionary<string, object>)FirestoreValues.Copy(data);
    }

    public sealed class QuerySnapshot : IEnumerable<DocumentSnapshot>
    {
        private readonly List<DocumentSnapshot> documents;

        internal QuerySnapshot(List<DocumentSnapshot> documents) => this.documents = documents;

        public int Count => documents.Count;

        public DocumentSnapshot this[int index] => documents[index];

        public IEnumerator<DocumentSnapshot> GetEnumerator() => documents.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
