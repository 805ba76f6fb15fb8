// Stands in for the SimpleJSON library: the node base with its conversions and operators, and the parser.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace SimpleJSON
{
	public enum JSONBinaryTag { Array = 1, Value = 3 }

	public static class JSON
	{
		public static JSONNode Parse(string aJSON) { return JSONNode.Parse(aJSON); }
	}

	/// <summary>
	/// A JSON value. Reading a missing key or index gives a JSONLazyCreator, which reads as empty
	/// (Value "", numbers 0, no children), compares equal to null and is false; writing through it
	/// creates the key in its parent.
	/// </summary>
	public abstract class JSONNode
	{
		public virtual JSONNode this[int aIndex] { get { return new JSONLazyCreator(this); } set { Add(null, value); } }
		public virtual JSONNode this[string aKey] { get { return new JSONLazyCreator(this, aKey); } set { Add(aKey, value); } }
		public virtual string Value { get { return ""; } set { } }
		public virtual int Count { get { return 0; } }
		public virtual IEnumerable<JSONNode> Children { get { yield break; } }

		/// <summary>A null key appends to an array; objects give such an item a unique key.</summary>
		public virtual void Add(string aKey, JSONNode aItem) { }
		public void Add(JSONNode aItem) { Add(null, aItem); }
		public virtual JSONNode Remove(int aIndex) { return null; }
		public virtual JSONNode Remove(JSONNode aNode) { return aNode; }

		/// <summary>Compact JSON text; a missing node gives "".</summary>
		public override string ToString() { return ""; }
		public virtual string ToString(string aPrefix) { return ToString(); }
		public virtual string ToJSON(int prefix) { return ToString(); }
		public virtual void Serialize(BinaryWriter aWriter)
		{
			aWriter.Write((byte)JSONBinaryTag.Value);
			aWriter.Write(ToString());
		}

		public virtual double AsDouble
		{
			get { double v; return double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : 0; }
			set { Value = JSONNumber.Format(value); }
		}
		public int AsInt { get { return (int)AsDouble; } set { AsDouble = value; } }

		public static implicit operator JSONNode(string s) { return s == null ? (JSONNode)new JSONNull() : new JSONString(s); }
		public static implicit operator string(JSONNode d) { return d is null ? null : d.Value; }
		/// <summary>True for any present value, even 0 or ""; false for a missing node or JSON null.</summary>
		public static implicit operator bool(JSONNode d) { return !IsNull(d); }

		static bool IsNull(object o) { return o is null || o is JSONLazyCreator || o is JSONNull; }
		public static bool operator ==(JSONNode a, object b) { return ReferenceEquals(a, b) || (a is null ? IsNull(b) : b is null && IsNull(a)); }
		public static bool operator !=(JSONNode a, object b) { return !(a == b); }
		public override bool Equals(object obj) { return this == obj; }
		public override int GetHashCode() { return base.GetHashCode(); }

		internal static string Escape(string s)
		{
			var sb = new StringBuilder("\"");
			foreach (char c in s)
			{
				if (c == '"' || c == '\\') sb.Append('\\').Append(c);
				else if (c == '\n') sb.Append("\\n");
				else if (c == '\r') sb.Append("\\r");
				else if (c == '\t') sb.Append("\\t");
				else if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
				else sb.Append(c);
			}
			return sb.Append('"').ToString();
		}

		/// <summary>
		/// Parses JSON text into JSONObject, JSONArray, JSONString, JSONNumber, JSONBool and JSONNull
		/// nodes. Empty or malformed text gives a missing node (equal to null, reads as empty).
		/// </summary>
		public static JSONNode Parse(string aJSON)
		{
			try
			{
				int i = 0;
				JSONNode node = ParseValue(aJSON, ref i);
				SkipWhite(aJSON, ref i);
				if (i == aJSON.Length)
					return node;
			}
			catch (Exception) { }
			return new JSONLazyCreator(null);
		}

		static void SkipWhite(string s, ref int i)
		{
			while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
		}

		static bool Word(string s, ref int i, string word)
		{
			if (string.CompareOrdinal(s, i, word, 0, word.Length) != 0) return false;
			i += word.Length;
			return true;
		}

		static JSONNode ParseValue(string s, ref int i)
		{
			SkipWhite(s, ref i);
			char c = s[i];
			if (c == '{' || c == '[')
			{
				JSONNode node = c == '{' ? (JSONNode)new JSONObject() : new JSONArray();
				char end = c == '{' ? '}' : ']';
				i++;
				SkipWhite(s, ref i);
				if (s[i] == end) { i++; return node; }
				while (true)
				{
					string key = null;
					if (c == '{')
					{
						SkipWhite(s, ref i);
						key = ParseString(s, ref i);
						SkipWhite(s, ref i);
						if (s[i++] != ':') throw new FormatException();
					}
					node.Add(key, ParseValue(s, ref i));
					SkipWhite(s, ref i);
					char next = s[i++];
					if (next == end) return node;
					if (next != ',') throw new FormatException();
				}
			}
			if (c == '"') return new JSONString(ParseString(s, ref i));
			if (Word(s, ref i, "true")) return new JSONBool(true);
			if (Word(s, ref i, "false")) return new JSONBool(false);
			if (Word(s, ref i, "null")) return new JSONNull();
			int start = i;
			while (i < s.Length && "+-.eE0123456789".IndexOf(s[i]) >= 0) i++;
			return new JSONNumber(double.Parse(s.Substring(start, i - start), NumberStyles.Float, CultureInfo.InvariantCulture));
		}

		static string ParseString(string s, ref int i)
		{
			if (s[i++] != '"') throw new FormatException();
			var sb = new StringBuilder();
			for (char c = s[i++]; c != '"'; c = s[i++])
			{
				if (c == '\\')
				{
					c = s[i++];
					if (c == 'n') c = '\n';
					else if (c == 'r') c = '\r';
					else if (c == 't') c = '\t';
					else if (c == 'b') c = '\b';
					else if (c == 'f') c = '\f';
					else if (c == 'u') { c = (char)int.Parse(s.Substring(i, 4), NumberStyles.HexNumber); i += 4; }
				}
				sb.Append(c);
			}
			return sb.ToString();
		}
	}
}
