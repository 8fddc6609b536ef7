// Stand-in for Unity's WWWForm: text fields sent by UnityWebRequest.Post as application/x-www-form-urlencoded.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;

namespace UnityEngine
{
    public class WWWForm
    {
        private readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public WWWForm() { }

        public void AddField(string fieldName, string value) => fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));

        /// <summary>The urlencoded body: name=value pairs joined by '&amp;'.</summary>
        internal byte[] data => Encoding.UTF8.GetBytes(string.Join("&", fields.Select(f => Encode(f.Key) + "=" + Encode(f.Value))));

        /// <summary>Unity's URL encoding: UTF-8, space as '+', reserved characters as %xx.</summary>
        internal static string Encode(string s) => HttpUtility.UrlEncode(s ?? "", Encoding.UTF8);
    }
}
