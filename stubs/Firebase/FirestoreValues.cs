// Stand-in for Cloud Firestore's value handling (Firebase.Firestore.Timestamp and the SDK's value conversion):
// what is written is kept as the SDK reads it back - integers as long, floating numbers as double, DateTime as
// Timestamp, maps (dictionaries or plain objects by their public fields/properties) as Dictionary<string, object>,
// lists and arrays as List<object>.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Firebase.Firestore
{
    /// <summary>A point in time as Firestore keeps it (UTC, microseconds). ToString gives
    /// "Timestamp: 2023-12-15T18:00:00Z": the text after its 11-character prefix is an ISO time DateTime.Parse reads.</summary>
    public sealed class Timestamp
    {
        internal readonly DateTime utc;

        internal Timestamp(DateTime time)
        {
            DateTime u = time.ToUniversalTime();
            utc = new DateTime(u.Ticks - u.Ticks % 10, DateTimeKind.Utc);
        }

        public override string ToString() =>
            "Timestamp: " + utc.ToString("yyyy-MM-dd'T'HH:mm:ss.FFFFFF'Z'", CultureInfo.InvariantCulture);
    }

    internal static class FirestoreValues
    {
        /// <summary>Converts a written value to its stored (read-back) form.</summary>
        internal static object Encode(object value)
        {
            switch (value)
            {
                case null: return null;
                case string _: case bool _: case Timestamp _: return value;
                case char c: return c.ToString();
                case Enum e: return Convert.ToInt64(e);
                case sbyte _: case byte _: case short _: case ushort _: case int _: case uint _: case long _: case ulong _:
                    return Convert.ToInt64(value);
                case float _: case double _: case decimal _: return Convert.ToDouble(value);
                case DateTime d: return new Timestamp(d);
                case DateTimeOffset o: return new Timestamp(o.UtcDateTime);
                case IDictionary map:
                    var fromMap = new Dictionary<string, object>();
                    foreach (DictionaryEntry entry in map) fromMap[entry.Key.ToString()] = Encode(entry.Value);
                    return fromMap;
                case IEnumerable<KeyValuePair<string, object>> pairs:
                    return pairs.ToDictionary(p => p.Key, p => Encode(p.Value));
                case IEnumerable list: return list.Cast<object>().Select(Encode).ToList();
            }
            var fields = new Dictionary<string, object>();
            foreach (MemberInfo m in value.GetType().GetMembers(BindingFlags.Public | BindingFlags.Instance))
            {
                if (m is FieldInfo f) fields[f.Name] = Encode(f.GetValue(value));
                else if (m is PropertyInfo p && p.CanRead && p.GetIndexParameters().Length == 0) fields[p.Name] = Encode(p.GetValue(value));
            }
            return fields;
        }

        /// <summary>A deep copy of a stored value (maps and lists are new; other stored values are immutable).</summary>
        internal static object Copy(object value)
        {
            switch (value)
            {
                case Dictionary<string, object> map: return map.ToDictionary(e => e.Key, e => Copy(e.Value));
                case List<object> list: return list.Select(Copy).ToList();
                default: return value;
            }
        }

        /// <summary>Firestore equality of stored values: numbers by value across long and double, maps and lists by content.</summary>
        internal static bool AreEqual(object a, object b)
        {
            if (a == null || b == null) return a == b;
            if (a is long la && b is long lb) return la == lb;
            if ((a is long || a is double) && (b is long || b is double)) return Convert.ToDouble(a) == Convert.ToDouble(b);
            if (a is Timestamp ta && b is Timestamp tb) return ta.utc == tb.utc;
            if (a is Dictionary<string, object> ma && b is Dictionary<string, object> mb)
                return ma.Count == mb.Count && ma.All(e => mb.TryGetValue(e.Key, out object v) && AreEqual(e.Value, v));
            if (a is List<object> xa && b is List<object> xb)
                return xa.Count == xb.Count && xa.Zip(xb, AreEqual).All(x => x);
            return a.Equals(b);
        }

        /// <summary>Reads a dotted field path ("students.abc") through nested maps.</summary>
        internal static bool TryGet(Dictionary<string, object> fields, string[] path, out object value)
        {
            value = fields;
            foreach (string part in path)
            {
                if (!(value is Dictionary<string, object> map) || !map.TryGetValue(part, out value)) return false;
            }
            return true;
        }

        /// <summary>Writes a dotted field path, creating (or replacing non-map values by) nested maps on the way.</summary>
        internal static void Set(Dictionary<string, object> fields, string[] path, object value)
        {
            for (int i = 0; i < path.Length - 1; i++)
            {
                if (!(fields.TryGetValue(path[i], out object next) && next is Dictionary<string, object> map))
                    fields[path[i]] = map = new Dictionary<string, object>();
                fields = map;
            }
            fields[path[path.Length - 1]] = value;
        }

        /// <summary>MergeAll: fields of source replace those of target, except that a map merges into a map.</summary>
        internal static void Merge(Dictionary<string, object> target, Dictionary<string, object> source)
        {
            foreach (var entry in source)
            {
                if (entry.Value is Dictionary<string, object> inner && target.TryGetValue(entry.Key, out object old) &&
                    old is Dictionary<string, object> oldMap)
                    Merge(oldMap, inner);
                else
                    target[entry.Key] = entry.Value;
            }
        }
    }
}
