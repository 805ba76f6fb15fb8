// Stands in for the SimpleJSON library: the node given for a missing key or index.
namespace SimpleJSON
{
	/// <summary>
	/// Reads as empty. Writing a number, a key or an item through it adds the value (or a new
	/// object or array holding it) to its parent under its key, or appends it when it has none.
	/// </summary>
	public class JSONLazyCreator : JSONNode
	{
		private JSONNode m_Node;
		private string m_Key;
		private JSONNode m_Made;

		public JSONLazyCreator(JSONNode aNode) { m_Node = aNode; }
		public JSONLazyCreator(JSONNode aNode, string aKey) { m_Node = aNode; m_Key = aKey; }

		private JSONNode Make(JSONNode aVal)
		{
			if (!(m_Node is null))
				m_Node.Add(m_Key, aVal);
			return aVal;
		}

		public override void Add(string aKey, JSONNode aItem)
		{
			if (m_Made is null)
				m_Made = Make(aKey == null ? (JSONNode)new JSONArray() : new JSONObject());
			m_Made.Add(aKey, aItem);
		}

		public override double AsDouble { set { m_Made = Make(new JSONNumber(value)); } }
	}
}
