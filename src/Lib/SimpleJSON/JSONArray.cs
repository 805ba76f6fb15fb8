/*
 * Stores an ordered list of JSONNode children and writes it out as plain text, indented JSON or
 * binary. An index read outside the list returns a JSONLazyCreator bound to this array instead of
 * throwing. An index write outside the list appends. String keys are ignored, so keyed writes and
 * Add also append.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System;

namespace SimpleJSON
{
	public class JSONArray : JSONNode, IEnumerable
	{
		private List<JSONNode> m_List = new List<JSONNode>();

		/// <summary>
		/// On a 2-element list, this[5] = x or this[-1] = x puts x at index 2; only indexes 0 to
		/// Count-1 replace an element.
		/// </summary>
		public override JSONNode this[int aIndex] { 
			get { 
				if (aIndex < 0 || aIndex >= m_List.Count)
					return new JSONLazyCreator(this);
				return m_List[aIndex]; 
			}
			set
			{
				if (aIndex < 0 || aIndex >= m_List.Count)
					m_List.Add(value);
				else
					m_List[aIndex] = value;
			}
		}
		public override JSONNode this[string aKey] { 
			// A keyed read never looks anything up and always returns a new lazy creator.
			get { return new JSONLazyCreator(this); }
			set { m_List.Add(value); }
		}
		public override int Count { get { return m_List.Count; } }

		public override void Add (string aKey, JSONNode aItem)
		{
			m_List.Add (aItem);
		}
		
		/// <summary>
		/// An out-of-range index returns null rather than throwing.
		/// </summary>
		public override JSONNode Remove (int aIndex)
		{
			if (aIndex < 0 || aIndex >= m_List.Count)
				return null;
			JSONNode tmp = m_List[aIndex];
			m_List.RemoveAt(aIndex);
			return tmp;
		}
		
		/// <summary>
		/// The same node comes back whether or not it was in the list.
		/// </summary>
		public override JSONNode Remove (JSONNode aNode)
		{
			m_List.Remove(aNode);
			return aNode;
		}

		public override IEnumerable<JSONNode> Children
		{
			get 
			{
				foreach(JSONNode N in m_List)
					yield return N;
			}
		}
		public IEnumerator GetEnumerator() 
		{ 
			foreach (JSONNode N in m_List) 
				yield return N; 
		}
		
		public override string ToString()
		{
			string tmp = "[ ";
			foreach (JSONNode N in m_List)
			{
				// The opening "[ " has length 2, so a comma is added only once an item has been
				// written, never before the first.
				if (tmp.Length > 2)
					tmp += ", ";
				tmp += N.ToString();
			}
			tmp += " ]";
			return tmp;
		}
		public override string ToString(string aPrefix)
		{
			string tmp = "[ ";
			foreach (JSONNode N in m_List)
			{
				if (tmp.Length > 3)
					tmp += ", ";
				tmp += "\n" + aPrefix + "   ";
				tmp += N.ToString(aPrefix+"   ");
			}
			tmp += "\n" + aPrefix + "]";
			return tmp;
		}
		public override string ToJSON (int prefix)
		{
			// Children are indented by (prefix + 1) * 2 spaces, so prefix 0 gives 2 and prefix 1
			// gives 4. A prefix of -1 gives no indent and is passed unchanged to the children.
			string s = new string(' ', (prefix + 1) * 2);
			string tmp = "[ ";
			foreach (JSONNode N in m_List)
			{
				if (tmp.Length > 3)
					tmp += ",";
				tmp += "\n" + s;
				tmp += N.ToJSON (prefix > -1 ? prefix + 1 : -1);
			}
			tmp +=  "\n" + s + "]";
			return tmp;
		}
		public override void Serialize (System.IO.BinaryWriter aWriter)
		{
			// A tag byte is written first, then the int count, then each child in order, so a
			// reader knows how many children follow.
			aWriter.Write((byte)JSONBinaryTag.Array);
			aWriter.Write(m_List.Count);
			for (int i = 0; i < m_List.Count; i++)
			{
				m_List[i].Serialize(aWriter);
			}
		}
	}
}
