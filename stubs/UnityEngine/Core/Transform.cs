// Stand-in for UnityEngine.Transform and RectTransform: the parent/child tree and a simple placement model
// (world position = parent's world position + local position; rotation and scale are not inherited).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		Transform parentT;
		internal readonly List<Transform> children = new List<Transform>();
		Vector3 local, scale = Vector3.one, euler;
		Quaternion rot = Quaternion.identity;

		public bool hasChanged { get; set; } = true;
		public Vector3 localPosition { get => local; set { local = value; hasChanged = true; } }
		public Vector3 position
		{
			get => parentT == null ? local : parentT.position + local;
			set => localPosition = parentT == null ? value : value - parentT.position;
		}
		public Quaternion rotation { get => rot; set { rot = value; euler = value.eulerAngles; hasChanged = true; } }
		public Vector3 eulerAngles { get => euler; set { euler = value; rot = Quaternion.Euler(value); hasChanged = true; } }
		public Vector3 localScale { get => scale; set { scale = value; hasChanged = true; } }
		public Vector3 lossyScale => parentT == null ? scale : Vector3.Scale(parentT.lossyScale, scale);

		public Transform parent { get => parentT; set => SetParent(value); }
		public Transform root => parentT == null ? this : parentT.root;
		public int childCount => children.Count;
		public Transform GetChild(int index) => children[index];
		public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

		public void SetParent(Transform p) => SetParent(p, true);

		/// <summary>Moving under an inactive (or active) parent switches the active state of the branch as Unity does.</summary>
		public void SetParent(Transform p, bool worldPositionStays)
		{
			Vector3 world = position;
			gameObject.ChangeHierarchy(() => Attach(p));
			if (worldPositionStays) position = world;
			hasChanged = true;
		}

		internal void Attach(Transform p)
		{
			parentT?.children.Remove(this);
			parentT = p;
			p?.children.Add(this);
		}

		/// <summary>A direct child by name, or a path of names "a/b" (inactive children included).</summary>
		public Transform Find(string n)
		{
			Transform t = this;
			foreach (var part in n.Split('/'))
				if ((t = t.children.Find(c => c.name == part)) == null) return null;
			return t;
		}

		public void DetachChildren() { foreach (var c in children.ToArray()) c.SetParent(null); }

		internal void CopyFrom(Transform t) { local = t.local; scale = t.scale; euler = t.euler; rot = t.rot; (this as RectTransform)?.CopySize(t as RectTransform); }
	}

	/// <summary>The rect is centred on the position; its size is sizeDelta, set by the host.</summary>
	public class RectTransform : Transform
	{
		public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
		public Rect rect => new Rect(-sizeDelta.x / 2, -sizeDelta.y / 2, sizeDelta.x, sizeDelta.y);
		public Vector2 anchoredPosition { get => localPosition; set => localPosition = new Vector3(value.x, value.y, localPosition.z); }

		internal void CopySize(RectTransform from) { if (from != null) sizeDelta = from.sizeDelta; }

		/// <summary>Corners in the order bottom-left, top-left, top-right, bottom-right.</summary>
		public void GetWorldCorners(Vector3[] fourCornersArray)
		{
			Vector3 p = position, s = lossyScale;
			float hx = sizeDelta.x * s.x / 2, hy = sizeDelta.y * s.y / 2;
			fourCornersArray[0] = new Vector3(p.x - hx, p.y - hy, p.z);
			fourCornersArray[1] = new Vector3(p.x - hx, p.y + hy, p.z);
			fourCornersArray[2] = new Vector3(p.x + hx, p.y + hy, p.z);
			fourCornersArray[3] = new Vector3(p.x + hx, p.y - hy, p.z);
		}
	}
}
