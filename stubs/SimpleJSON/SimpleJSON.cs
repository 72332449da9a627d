// Stand-in for SimpleJSON: a working JSON tree over System.Text.Json. A missing key or index gives a
// node that compares equal to null, whose AsInt is 0 and whose AsArray/AsObject are empty.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace SimpleJSON
{
    public static class JSON
    {
        public static JSONNode Parse(string aJSON)
        {
            var opts = new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip };
            using (var doc = JsonDocument.Parse(aJSON, opts)) return From(doc.RootElement);
        }

        static JSONNode From(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    var o = new JSONClass();
                    foreach (var p in e.EnumerateObject()) o.Add(p.Name, From(p.Value));
                    return o;
                case JsonValueKind.Array:
                    var a = new JSONArray();
                    foreach (var i in e.EnumerateArray()) a.Add(From(i));
                    return a;
                case JsonValueKind.String: return new JSONData(e.GetString());
                case JsonValueKind.Null: return new JSONData(null, JsonValueKind.Null);
                default: return new JSONData(e.GetRawText(), e.ValueKind);
            }
        }
    }

    public abstract class JSONNode
    {
        internal static readonly JSONNode Missing = new JSONMissing();

        /// <summary>
        /// Missing keys and indexes give one shared node, and no indexer here has a setter; in
        /// SimpleJSON the indexers also store values, and a missing key gives a node that can be
        /// assigned to.
        /// </summary>
        public virtual JSONNode this[string aKey] { get { return Missing; } }
        public virtual JSONNode this[int aIndex] { get { return Missing; } }
        public virtual string Value { get { return ""; } }
        public virtual int Count { get { return 0; } }

        public int AsInt => double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? (int)v : 0;
        public float AsFloat => float.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : 0f;
        public bool AsBool => bool.TryParse(Value, out var v) ? v : !string.IsNullOrEmpty(Value);
        public virtual JSONArray AsArray => new JSONArray();
        public virtual JSONClass AsObject => new JSONClass();

        internal virtual bool IsNull => false;
        internal abstract void Write(Utf8JsonWriter w);

        public override string ToString()
        {
            var ms = new MemoryStream();
            using (var w = new Utf8JsonWriter(ms, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping })) Write(w);
            return Encoding.UTF8.GetString(ms.ToArray());
        }

        public static implicit operator string(JSONNode d) => d == null ? null : d.Value;
        public static implicit operator JSONNode(string s) => new JSONData(s);

        public static bool operator ==(JSONNode a, object b)
        {
            if (b == null) return ReferenceEquals(a, null) || a.IsNull;
            if (ReferenceEquals(a, null)) return b is JSONNode n && n.IsNull;
            return a.Equals(b);
        }

        public static bool operator !=(JSONNode a, object b) => !(a == b);
        public override bool Equals(object obj) => obj == null ? IsNull : ReferenceEquals(this, obj);
        public override int GetHashCode() => base.GetHashCode();
    }

    public class JSONClass : JSONNode
    {
        readonly Dictionary<string, JSONNode> items = new Dictionary<string, JSONNode>();

        public override JSONNode this[string aKey] => items.TryGetValue(aKey, out var n) ? n : Missing;
        public override int Count => items.Count;
        public override JSONClass AsObject => this;

        public void Add(string aKey, JSONNode aItem) => items[aKey] = aItem ?? new JSONData(null, JsonValueKind.Null);

        internal override void Write(Utf8JsonWriter w)
        {
            w.WriteStartObject();
            foreach (var p in items) { w.WritePropertyName(p.Key); p.Value.Write(w); }
            w.WriteEndObject();
        }
    }

    public class JSONArray : JSONNode
    {
        readonly List<JSONNode> items = new List<JSONNode>();

        public override JSONNode this[int aIndex] => aIndex >= 0 && aIndex < items.Count ? items[aIndex] : Missing;
        public override int Count => items.Count;
        public override JSONArray AsArray => this;

        public void Add(JSONNode aItem) => items.Add(aItem ?? new JSONData(null, JsonValueKind.Null));

        internal override void Write(Utf8JsonWriter w)
        {
            w.WriteStartArray();
            foreach (var n in items) n.Write(w);
            w.WriteEndArray();
        }
    }

    public class JSONData : JSONNode
    {
        readonly string value;
        readonly JsonValueKind kind;

        public JSONData(string aData) : this(aData, JsonValueKind.String) { }

        internal JSONData(string aData, JsonValueKind kind)
        {
            value = aData;
            this.kind = aData == null ? JsonValueKind.Null : kind;
        }

        public override string Value => value ?? "";
        internal override bool IsNull => kind == JsonValueKind.Null;

        internal override void Write(Utf8JsonWriter w)
        {
            if (kind == JsonValueKind.String) w.WriteStringValue(value);
            else if (kind == JsonValueKind.Null) w.WriteNullValue();
            else w.WriteRawValue(value);
        }
    }

    sealed class JSONMissing : JSONNode
    {
        internal override bool IsNull => true;
        internal override void Write(Utf8JsonWriter w) => w.WriteNullValue();
    }
}
