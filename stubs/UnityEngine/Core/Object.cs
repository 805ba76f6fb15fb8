// Stand-in for UnityEngine.Object, ScriptableObject, Component and Behaviour: fake-null after Destroy, deferred
// destruction, Instantiate cloning a whole hierarchy with references inside the clone remapped, object queries.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public class Object
	{
		static int nextId;
		readonly int id = ++nextId;
		string objName = "";
		internal bool destroyed, destroyPending;

		public string name { get => NameOwner.objName; set => NameOwner.objName = value; }
		internal virtual Object NameOwner => this;
		public int GetInstanceID() => id;
		public override string ToString() => (name ?? "") + " (" + GetType().FullName + ")";

		static bool Dead(Object o) => ReferenceEquals(o, null) || o.destroyed;
		public static bool operator ==(Object a, Object b) => Dead(a) || Dead(b) ? Dead(a) && Dead(b) : ReferenceEquals(a, b);
		public static bool operator !=(Object a, Object b) => !(a == b);
		public static implicit operator bool(Object o) => !Dead(o);
		public override bool Equals(object o) => o is Object other ? this == other : o == null && destroyed;
		public override int GetHashCode() => id;

		/// <summary>Takes effect at the end of the frame (or after t seconds of scaled time).</summary>
		public static void Destroy(Object obj, float t = 0f) { if (!ReferenceEquals(obj, null)) Host.QueueDestroy(obj, t); }
		/// <summary>Keeps the object's whole root hierarchy through scene loads.</summary>
		public static void DontDestroyOnLoad(Object target) => ((GameObject)target).transform.root.gameObject.keepOnLoad = true;

		public static Object FindObjectOfType(Type type) => FindObjectsOfType(type).FirstOrDefault();
		public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
		/// <summary>Components of the type on active objects, in creation order.</summary>
		public static Object[] FindObjectsOfType(Type type) =>
			Host.Objects.Where(g => !g.destroyed && g.activeInHierarchy).SelectMany(g => g.components).Where(c => !c.destroyed && type.IsInstanceOfType(c)).ToArray<Object>();
		public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType(typeof(T)).Cast<T>().ToArray();

		/// <summary>Clones the whole hierarchy of a GameObject or Component under the parent, keeping its local placement.</summary>
		public static T Instantiate<T>(T original, Transform parent) where T : Object
		{
			if (Dead(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			GameObject src = original as GameObject ?? ((Component)(Object)original).gameObject;
			Host.Build(() =>
			{
				GameObject root = CloneTree(src, map);
				foreach (var pair in map.ToArray())
					if (pair.Key is Component from && !(from is Transform)) CopyFields(from, pair.Value, map);
				root.name = src.name + "(Clone)";
				root.transform.SetParent(parent, false);
			});
			return (T)map[original];
		}

		static GameObject CloneTree(GameObject g, Dictionary<object, object> map)
		{
			var c = new GameObject(g.name, g.transform.GetType()) { tag = g.tag, layer = g.layer };
			c.activeSelf = g.activeSelf;
			c.transform.CopyFrom(g.transform);
			map[g] = c;
			map[g.transform] = c.transform;
			foreach (var comp in g.components.Skip(1))
			{
				var n = (Component)New(comp.GetType());
				if (n is Behaviour b) b.isEnabled = ((Behaviour)comp).isEnabled;
				c.Attach(n);
				map[comp] = n;
			}
			foreach (Transform child in g.transform)
				CloneTree(child.gameObject, map).transform.Attach(c.transform);
			return c;
		}

		static bool IsCore(Type t) => t == typeof(object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour);

		/// <summary>Stand-in (engine) types keep all their state; the game's types only their serialized fields.</summary>
		static void CopyFields(object from, object to, Dictionary<object, object> map)
		{
			for (Type t = from.GetType(); !IsCore(t); t = t.BaseType)
			{
				bool all = t.Assembly == typeof(Object).Assembly;
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (all || JsonUtility.IsSerialized(f)) f.SetValue(to, CopyValue(f.GetValue(from), map));
			}
		}

		static object CopyValue(object v, Dictionary<object, object> map)
		{
			// A listener on an object inside the clone is re-bound to its copy, as persistent listeners are.
			if (v is Delegate listener && listener.Target is Object t0 && map.TryGetValue(t0, out var nt)) return Delegate.CreateDelegate(listener.GetType(), nt, listener.Method);
			if (v == null || v is string || v is Delegate || v.GetType().IsValueType) return v;
			if (v is Object o) return map.TryGetValue(o, out var r) ? r : o;
			Type t = v.GetType();
			if (v is Array a)
			{
				var n = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) n.SetValue(CopyValue(a.GetValue(i), map), i);
				return n;
			}
			if (v is IDictionary d)
			{
				var n = (IDictionary)Activator.CreateInstance(t);
				foreach (DictionaryEntry e in d) n[e.Key] = CopyValue(e.Value, map);
				return n;
			}
			if (v is IList l && t.IsGenericType)
			{
				var n = (IList)Activator.CreateInstance(t);
				foreach (var e in l) n.Add(CopyValue(e, map));
				return n;
			}
			if (t.Assembly != typeof(Object).Assembly && !JsonUtility.CanSerialize(t)) return v;
			var copy = New(t);
			CopyFields(v, copy, map);
			return copy;
		}

		internal static object New(Type t) => t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
			? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
	}

	public class ScriptableObject : Object
	{
		/// <summary>
		/// Only the constructor runs in this stub, unlike Unity, whose CreateInstance also calls
		/// the new object's Awake and OnEnable.
		/// </summary>
		public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true);
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;
		internal override Object NameOwner => (Object)gameObject ?? this;
		/// <summary>
		/// A tag that is not defined just compares unequal in this stub, unlike Unity, which
		/// reports it as an error.
		/// </summary>
		public bool CompareTag(string tag) => gameObject.tag == tag;

		public T GetComponent<T>() => gameObject.GetComponent<T>();
		public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
	}

	public class Behaviour : Component
	{
		internal bool isEnabled = true;

		/// <summary>On a MonoBehaviour of an active object, switching calls OnEnable/OnDisable.</summary>
		public bool enabled
		{
			get => isEnabled;
			set
			{
				if (isEnabled == value) return;
				isEnabled = value;
				if (this is MonoBehaviour mb && mb.awoken && gameObject.activeInHierarchy)
				{
					if (value) Host.Activate(mb); else Host.Disable(mb);
				}
			}
		}

		public bool isActiveAndEnabled => isEnabled && gameObject != null && gameObject.activeInHierarchy;
	}
}
