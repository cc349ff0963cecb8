// Stand-in for the SimpleJSON library (the app keeps only its JSONBinaryTag): JSON.Parse and the
// JSONNode / JSONArray members the app calls, handing the parsing on to Newtonsoft.Json.
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SimpleJSON
{
    public static class JSON
    {
        public static JSONNode Parse(string text)
        {
            if (string.IsNullOrEmpty(text))
                return null;

            using (var reader = new JsonTextReader(new StringReader(text)) { DateParseHandling = DateParseHandling.None })
                return JSONNode.From(JToken.ReadFrom(reader));
        }
    }

    public class JSONNode
    {
        protected readonly JToken _token;

        protected JSONNode(JToken token)
        {
            _token = token;
        }

        internal static JSONNode From(JToken token) => token is JArray ? new JSONArray(token) : new JSONNode(token);

        /// <summary>A missing key gives an empty node, as in SimpleJSON.</summary>
        public JSONNode this[string key] => From((_token as JObject)?[key]);

        public JSONNode this[int index] => From(_token is JArray a && index >= 0 && index < a.Count ? a[index] : null);

        /// <summary>
        /// A JSON object reports 0 here as well, where SimpleJSON's JSONObject counts its members.
        /// </summary>
        public virtual int Count => 0;

        public string Value
        {
            get
            {
                if (_token is JValue v && v.Value != null)
                    return v.Type == JTokenType.Boolean ? ((bool)v.Value ? "true" : "false") : v.ToString(CultureInfo.InvariantCulture);
                // A JSON null gives an empty string here, where SimpleJSON's JSONNull gives
                // "null".
                return string.Empty;
            }
        }

        public bool AsBool => bool.TryParse(Value, out var b) ? b : !string.IsNullOrEmpty(Value);

        public double AsDouble => double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : 0.0;

        public JSONArray AsArray => this as JSONArray;

        public static implicit operator string(JSONNode node) => node?.Value;
    }

    public class JSONArray : JSONNode
    {
        internal JSONArray(JToken token) : base(token)
        {
        }

        public override int Count => ((JArray)_token).Count;
    }
}
