// Stands in for the SimpleJSON library: the object node (keys kept in insertion order).
using System;
using System.Collections.Generic;
using System.Linq;

namespace SimpleJSON
{
	public class JSONObject : JSONNode
	{
		private Dictionary<string, JSONNode> m_Dict = new Dictionary<string, JSONNode>();

		public override JSONNode this[string aKey]
		{
			get { JSONNode n; return m_Dict.TryGetValue(aKey, out n) ? n : new JSONLazyCreator(this, aKey); }
		}
		public override int Count { get { return m_Dict.Count; } }
		public override IEnumerable<JSONNode> Children { get { return m_Dict.Values; } }

		/// <summary>An existing key is replaced; a null item is stored as JSON null.</summary>
		public override void Add(string aKey, JSONNode aItem)
		{
			m_Dict[aKey ?? Guid.NewGuid().ToString()] = aItem ?? new JSONNull();
		}

		public override string ToString()
		{
			return "{" + string.Join(",", m_Dict.Select(p => Escape(p.Key) + ":" + p.Value.ToString())) + "}";
		}
	}
}
