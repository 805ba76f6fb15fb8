// Stand-in for UnityEngine.GameObject: components, tag, layer, active state and the scene-wide finds.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool keepOnLoad;

		/// <summary>A RectTransform among the types replaces the plain Transform.</summary>
		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			Host.Objects.Add(this);
			Attach(components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform());
			foreach (var t in components) AddComponent(t);
		}

		public Transform transform { get; private set; }
		public string tag { get; set; } = "Untagged";
		public int layer { get; set; }
		public bool activeSelf { get; internal set; } = true;
		public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

		/// <summary>Objects that become active get Awake/OnEnable, those that become inactive OnDisable and lose their coroutines.</summary>
		public void SetActive(bool value)
		{
			if (activeSelf != value) ChangeHierarchy(() => activeSelf = value);
		}

		internal void ChangeHierarchy(Action change)
		{
			var tree = Tree(true).ToList();
			var before = tree.Select(g => g.activeInHierarchy).ToList();
			change();
			for (int i = 0; i < tree.Count; i++)
			{
				if (tree[i].activeInHierarchy == before[i]) continue;
				foreach (var mb in tree[i].components.OfType<MonoBehaviour>().ToArray())
					if (before[i]) Host.Deactivate(mb); else Host.Activate(mb);
			}
		}

		/// <summary>This object and its descendants, depth first; inactive branches are skipped unless asked for.</summary>
		internal IEnumerable<GameObject> Tree(bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy) yield break;
			yield return this;
			foreach (Transform child in transform)
				foreach (var g in child.gameObject.Tree(includeInactive)) yield return g;
		}

		internal void Attach(Component c)
		{
			c.gameObject = this;
			if (c is Transform t) { transform = t; components.Insert(0, t); return; }
			components.Add(c);
			if (c is MonoBehaviour mb) Host.Activate(mb);
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

		/// <summary>Adds the RequireComponent types first. Awake/OnEnable run at once on an active object.</summary>
		public Component AddComponent(Type componentType)
		{
			if (typeof(Transform).IsAssignableFrom(componentType)) return transform;
			foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (var t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
					if (t != null && !t.IsAbstract && GetComponent(t) == null) AddComponent(t);
			// DisallowMultipleComponent is not checked in this stub, so a second copy of such a
			// component is added, where Unity refuses it and adds none.
			var c = (Component)Activator.CreateInstance(componentType, true);
			Attach(c);
			return c;
		}

		public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
		public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
		public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => Tree(includeInactive).SelectMany(g => g.components.OfType<T>()).ToArray();
		public T GetComponentInParent<T>()
		{
			for (Transform t = transform; t != null; t = t.parent)
				if (t.gameObject.activeInHierarchy && t.GetComponent<T>() is T c) return c;
			return default;
		}

		/// <summary>An active object by name, or by path "A/B".</summary>
		public static GameObject Find(string name)
		{
			string[] parts = name.Split('/');
			foreach (var g in Host.Objects.ToArray())
			{
				if (g.destroyed || g.name != parts[0] || !g.activeInHierarchy) continue;
				Transform t = g.transform;
				for (int i = 1; i < parts.Length && t != null; i++)
					t = t.children.Find(c => c.name == parts[i] && c.gameObject.activeInHierarchy);
				if (t != null) return t.gameObject;
			}
			return null;
		}

		/// <summary>
		/// Tags are not checked against a tag list in this stub: an undefined tag gives null here
		/// and an empty array from FindGameObjectsWithTag, unlike Unity, where both throw.
		/// </summary>
		public static GameObject FindWithTag(string tag) => FindGameObjectsWithTag(tag).FirstOrDefault();
		public static GameObject[] FindGameObjectsWithTag(string tag) =>
			Host.Objects.Where(g => !g.destroyed && g.tag == tag && g.activeInHierarchy).ToArray();
	}
}
