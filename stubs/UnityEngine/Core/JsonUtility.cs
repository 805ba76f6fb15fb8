// Stand-in for UnityEngine.JsonUtility and ISerializationCallbackReceiver, following Unity's serialization rules:
// public and [SerializeField] instance fields of [Serializable] types (base class fields first); no properties,
// statics, readonly, [NonSerialized] fields or .NET types such as Dictionary; enums as numbers; object references as instance ids.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine
{
	public interface ISerializationCallbackReceiver
	{
		void OnBeforeSerialize();
		void OnAfterDeserialize();
	}

	public static class JsonUtility
	{
		const int MaxDepth = 10;

		public static string ToJson(object obj)
		{
			if (obj == null) return "";
			var stream = new MemoryStream();
			var options = new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
			using (var w = new Utf8JsonWriter(stream, options)) WriteObject(w, obj, 0);
			return Encoding.UTF8.GetString(stream.ToArray());
		}

		/// <summary>A type without a parameterless constructor is created without running its field initializers.</summary>
		public static T FromJson<T>(string json)
		{
			if (string.IsNullOrWhiteSpace(json)) return default;
			// Any type is created here, a MonoBehaviour or ScriptableObject included, unlike
			// Unity, whose FromJson rejects types derived from UnityEngine.Object and fills them
			// only through FromJsonOverwrite.
			var target = Object.New(typeof(T));
			Read(Parse(json), target);
			return (T)target;
		}

		static JsonElement Parse(string json)
		{
			try
			{
				using var doc = JsonDocument.Parse(json);
				if (doc.RootElement.ValueKind != JsonValueKind.Object) throw new ArgumentException("JSON must represent an object type.");
				return doc.RootElement.Clone();
			}
			catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
		}

		internal static bool IsSerialized(FieldInfo f) => !f.IsStatic && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false)
			&& (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && CanSerialize(f.FieldType);

		internal static bool CanSerialize(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			Type e = Element(t);
			if (e != null) return Element(e) == null && CanSerialize(e);
			if (t.IsAbstract || t.IsInterface || typeof(Delegate).IsAssignableFrom(t) || IsSystem(t)) return false;
			return t.IsDefined(typeof(SerializableAttribute), false) || (t.IsValueType && t.Namespace == "UnityEngine");
		}

		/// <summary>.NET's own types (Dictionary, DateTime, ...) are not serialized; a [Serializable] class derived from one is, by its own fields.</summary>
		static bool IsSystem(Type t) => t.Namespace != null && (t.Namespace == "System" || t.Namespace.StartsWith("System."));

		/// <summary>The element type of a one-dimensional array or a List&lt;T&gt;, else null.</summary>
		static Type Element(Type t) => t.IsArray ? (t.GetArrayRank() == 1 ? t.GetElementType() : null)
			: t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;

		static IEnumerable<FieldInfo> Fields(Type type)
		{
			var chain = new List<Type>();
			for (Type t = type; t != null && !IsSystem(t) && !(typeof(Object).IsAssignableFrom(t) && t.Assembly == typeof(Object).Assembly); t = t.BaseType)
				chain.Insert(0, t);
			return chain.SelectMany(t => t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)).Where(IsSerialized);
		}

		static void WriteObject(Utf8JsonWriter w, object obj, int depth)
		{
			(obj as ISerializationCallbackReceiver)?.OnBeforeSerialize();
			w.WriteStartObject();
			if (depth <= MaxDepth)
				foreach (var f in Fields(obj.GetType()))
				{
					w.WritePropertyName(f.Name);
					WriteValue(w, f.GetValue(obj), f.FieldType, depth);
				}
			w.WriteEndObject();
		}

		static void WriteValue(Utf8JsonWriter w, object v, Type t, int depth)
		{
			Type e = Element(t);
			if (t == typeof(string)) w.WriteStringValue((string)v ?? "");
			else if (t == typeof(bool)) w.WriteBooleanValue((bool)v);
			else if (t == typeof(float)) w.WriteNumberValue((float)v);
			else if (t.IsPrimitive || t.IsEnum) w.WriteNumberValue(Convert.ToInt64(v));
			else if (e != null)
			{
				w.WriteStartArray();
				if (v != null) foreach (var item in (IEnumerable)v) WriteValue(w, item, e, depth);
				w.WriteEndArray();
			}
			else if (typeof(Object).IsAssignableFrom(t))
			{
				w.WriteStartObject();
				w.WriteNumber("instanceID", v is Object o && o ? o.GetInstanceID() : 0);
				w.WriteEndObject();
			}
			else WriteObject(w, v ?? Object.New(t), depth + 1);
		}

		static void Read(JsonElement json, object target)
		{
			foreach (var f in Fields(target.GetType()))
				if (json.TryGetProperty(f.Name, out var v)) f.SetValue(target, ReadValue(v, f.FieldType, f.GetValue(target)));
			(target as ISerializationCallbackReceiver)?.OnAfterDeserialize();
		}

		/// <summary>A value of the wrong JSON kind leaves the field as it was.</summary>
		static object ReadValue(JsonElement v, Type t, object current)
		{
			Type e = Element(t);
			switch (v.ValueKind)
			{
				case JsonValueKind.String when t == typeof(string): return v.GetString();
				case JsonValueKind.True when t == typeof(bool): return true;
				case JsonValueKind.False when t == typeof(bool): return false;
				case JsonValueKind.Number when t == typeof(float): return (float)v.GetDouble();
				case JsonValueKind.Number when t.IsEnum: return Enum.ToObject(t, v.TryGetInt64(out var n) ? n : (long)v.GetDouble());
				case JsonValueKind.Number when t.IsPrimitive && t != typeof(bool): return Convert.ChangeType(v.TryGetInt64(out var i) ? i : (long)v.GetDouble(), t);
				case JsonValueKind.Array when e != null:
					var items = v.EnumerateArray().Select(x => ReadValue(x, e, e.IsValueType ? Activator.CreateInstance(e) : null)).ToList();
					if (t.IsArray)
					{
						var a = Array.CreateInstance(e, items.Count);
						for (int k = 0; k < items.Count; k++) a.SetValue(items[k], k);
						return a;
					}
					var list = (IList)Activator.CreateInstance(t);
					foreach (var item in items) list.Add(item);
					return list;
				case JsonValueKind.Object when e == null && !t.IsPrimitive && t != typeof(string) && !typeof(Object).IsAssignableFrom(t):
					var obj = current ?? Object.New(t);
					Read(v, obj);
					return obj;
				default: return current;
			}
		}
	}
}
