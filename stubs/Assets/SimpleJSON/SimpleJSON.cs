// Stand-in of the SimpleJSON asset: the members the scripts call (JSON.Parse, JSONNode, JSONClass).
// Parsing and escaping are handed to System.Text.Json.
using System.Collections.Generic;
using System.Text.Json;

namespace SimpleJSON
{
	/// <summary>A JSON value: an object (JSONClass) or a plain value kept as its text.</summary>
	public class JSONNode
	{
		string value;
		bool quoted;

		public JSONNode() { }
		JSONNode(string value, bool quoted) { this.value = value; this.quoted = quoted; }

		/// <summary>A missing key reads as an empty value: 0 as a number, null as a string.</summary>
		public virtual JSONNode this[string key]
		{
			get { return new JSONNode(); }
			set { }
		}
		public int AsInt
		{
			get
			{
				double d;
				return double.TryParse(value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out d) ? (int)d : 0;
			}
		}
		public static explicit operator string(JSONNode node) { return node == null ? null : node.value; }
		public static implicit operator JSONNode(string s) { return new JSONNode(s, true); }
		public override string ToString()
		{
			if (value == null) return "null";
			return quoted ? JsonSerializer.Serialize(value) : value;
		}

		internal static JSONNode From(JsonElement e)
		{
			switch (e.ValueKind)
			{
				case JsonValueKind.Object:
					JSONClass c = new JSONClass();
					foreach (JsonProperty p in e.EnumerateObject()) c[p.Name] = From(p.Value);
					return c;
				case JsonValueKind.String: return new JSONNode(e.GetString(), true);
				case JsonValueKind.Null: return new JSONNode();
				default: return new JSONNode(e.GetRawText(), false);
			}
		}
	}

	public class JSONClass : JSONNode
	{
		Dictionary<string, JSONNode> items = new Dictionary<string, JSONNode>();
		public override JSONNode this[string key]
		{
			get { JSONNode n; return items.TryGetValue(key, out n) ? n : new JSONNode(); }
			set { items[key] = value; }
		}
		public override string ToString()
		{
			List<string> parts = new List<string>();
			foreach (KeyValuePair<string, JSONNode> p in items) parts.Add(JsonSerializer.Serialize(p.Key) + ":" + p.Value);
			return "{" + string.Join(",", parts) + "}";
		}
	}

	public static class JSON
	{
		public static JSONNode Parse(string text)
		{
			using (JsonDocument doc = JsonDocument.Parse(text)) return JSONNode.From(doc.RootElement);
		}
	}
}
