// The host side of the Unity stand-in (not a Unity API): the frame loop, messages, coroutines, invokes,
// deferred destruction and scene loading, plus what the example and the tests drive it with.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace UnityEngine.StandIn
{
	public static class Host
	{
		internal static readonly List<GameObject> Objects = new List<GameObject>();
		static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		static readonly List<MonoBehaviour> pendingAwake = new List<MonoBehaviour>();
		static readonly List<Coroutine> running = new List<Coroutine>();
		static readonly List<(MonoBehaviour target, string method, double at)> invokes = new List<(MonoBehaviour, string, double)>();
		static readonly List<(Object target, double at)> destroys = new List<(Object, double)>();
		static readonly List<(string name, AsyncOperation op)> loads = new List<(string, AsyncOperation)>();
		static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
		static int building;

		/// <summary>Called at the start of each frame (the web request stand-in completes finished requests).</summary>
		internal static Action FrameStart = Networking.UnityWebRequest.PollAll;
		public static readonly List<(LogType type, string text)> Logs = new List<(LogType, string)>();
		/// <summary>The names of the clips played with AudioSource.PlayOneShot, as a listener would hear them.</summary>
		public static readonly List<string> OneShots = new List<string>();
		public static bool QuitRequested { get; set; }
		public static string SceneName { get; private set; } = "";

		public static void RegisterScene(string name, Action builder) => scenes[name] = builder;

		/// <summary>Removes the objects not kept with DontDestroyOnLoad and builds the named scene at once.</summary>
		public static void LoadScene(string name)
		{
			if (!scenes.TryGetValue(name, out var builder)) { Debug.LogError("Scene '" + name + "' couldn't be loaded: no builder is registered for it"); return; }
			foreach (var g in Objects.ToArray())
				if (!g.destroyed && g.transform.parent == null && !g.keepOnLoad) DestroyNow(g);
			SceneName = name;
			Build(builder);
		}

		/// <summary>SceneManager's loads happen at the end of the current (or next) frame.</summary>
		internal static void RequestLoad(string name, AsyncOperation op) => loads.Add((name, op));

		/// <summary>Runs the builder as a scene load does: the Awake/OnEnable of the objects it makes come after it returns.</summary>
		public static void Build(Action builder)
		{
			building++;
			try { builder(); }
			finally { building--; }
			if (building > 0) return;
			var awake = pendingAwake.ToArray();
			pendingAwake.Clear();
			foreach (var mb in awake) Activate(mb);
		}

		public static void Run(float simulatedSeconds) => Step((int)Math.Ceiling(simulatedSeconds / Time.step - 1e-6));

		/// <summary>One frame: fixed steps, Start, Update, invokes, coroutines, LateUpdate, end of frame, destroys, scene loads.</summary>
		public static void Step(int frames = 1)
		{
			for (int f = 0; f < frames; f++)
			{
				Time.frameCount++;
				Time.unscaled += Time.step;
				Time.now += Time.step * Time.timeScale;
				FrameStart?.Invoke();
				RunStarts();
				while (Time.fixedDeltaTime > 0 && Time.fixedNow + Time.fixedDeltaTime <= Time.now + 1e-9)
				{
					Time.fixedNow += Time.fixedDeltaTime;
					Time.inFixedStep = true;
					try { Broadcast("FixedUpdate"); Physics2D.StepTriggers(); }
					finally { Time.inFixedStep = false; }
					RunStarts();
				}
				Broadcast("Update");
				foreach (var inv in invokes.ToArray())
				{
					if (inv.at > Time.now + 1e-9) continue;
					invokes.Remove(inv);
					var m = FindMethod(inv.target.GetType(), inv.method, 0);
					if (m == null) Debug.LogError("Trying to Invoke method: " + inv.target.GetType().Name + "." + inv.method + " couldn't be called.");
					else if (!inv.target.destroyed) Invoke(inv.target, m);
				}
				RunCoroutines(false);
				Broadcast("LateUpdate");
				RunCoroutines(true);
				for (int guard = 0; guard < 100 && destroys.Any(d => d.at <= Time.now + 1e-9); guard++)
					foreach (var d in destroys.ToArray())
						if (d.at <= Time.now + 1e-9) { destroys.Remove(d); DestroyNow(d.target); }
				foreach (var (name, op) in loads.ToArray())
				{
					loads.RemoveAt(0);
					LoadScene(name);
					op?.Complete();
				}
			}
		}

		/// <summary>Destroys everything without messages and resets time, logs, prefs cache and the random seed.</summary>
		public static void Reset()
		{
			foreach (var g in Objects) { g.destroyed = true; foreach (var c in g.components) c.destroyed = true; }
			Objects.Clear(); pendingAwake.Clear(); running.Clear(); invokes.Clear(); destroys.Clear(); loads.Clear(); Logs.Clear(); OneShots.Clear(); FrameStart = Networking.UnityWebRequest.PollAll;
			building = 0; Time.inFixedStep = false; QuitRequested = false; SceneName = "";
			Time.now = Time.unscaled = Time.fixedNow = 0; Time.frameCount = 0; Time.step = 1 / 60f; Time.timeScale = 1; Time.fixedDeltaTime = 0.02f;
			Random.InitState(0);
			PlayerPrefs.Forget();
		}

		/// <summary>As a button's persistent listener: the named object's first component with that public method; arg converted.</summary>
		public static object CallMethod(string objectName, string method, string arg = null)
		{
			var g = GameObject.Find(objectName) ?? Objects.FirstOrDefault(o => !o.destroyed && o.name == objectName)
				?? throw new ArgumentException("No object named " + objectName);
			foreach (var c in g.components.ToArray())
			{
				var m = c.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
					.Where(x => x.Name == method && x.GetParameters().Length <= 1).OrderBy(x => x.GetParameters().Length == (arg == null ? 0 : 1) ? 0 : 1).FirstOrDefault();
				if (m == null) continue;
				var ps = m.GetParameters();
				return Invoke(c, m, ps.Length == 0 ? null : new[] { Convert(arg, ps[0].ParameterType) });
			}
			throw new ArgumentException("No component of " + objectName + " has a public method " + method);
		}

		static object Convert(string arg, Type t) => arg == null ? (t.IsValueType ? Activator.CreateInstance(t) : null)
			: t.IsEnum ? Enum.Parse(t, arg, true) : System.Convert.ChangeType(arg, t, CultureInfo.InvariantCulture);

		/// <summary>"name=text" of each enabled UI Text on active objects under the root (or everywhere), depth first.</summary>
		public static List<string> ActiveTexts(GameObject root = null) =>
			(root != null ? new[] { root } : Objects.Where(g => !g.destroyed && g.transform.parent == null).ToArray())
			.SelectMany(r => r.Tree(false)).SelectMany(g => g.components.OfType<UI.Text>())
			.Where(t => t.enabled).Select(t => t.name + "=" + t.text).ToList();

		internal static void Write(LogType type, object message)
		{
			string text = message?.ToString() ?? "Null";
			Logs.Add((type, text));
			Console.WriteLine(type == LogType.Log ? text : type + ": " + text);
		}

		// ---- messages ----

		/// <summary>The first type from the runtime type up that declares a method of that name (any access); the overload with argc parameters if there is one.</summary>
		internal static MethodInfo FindMethod(Type type, string name, int argc)
		{
			if (methods.TryGetValue((type, name, argc), out var found)) return found;
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				var ms = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Where(m => m.Name == name).ToArray();
				if (ms.Length == 0) continue;
				found = ms.FirstOrDefault(m => m.GetParameters().Length == argc) ?? ms[0];
				break;
			}
			return methods[(type, name, argc)] = found;
		}

		/// <summary>Calls the method with as many of the arguments as it takes; an exception is logged, as Unity does.</summary>
		internal static object Invoke(Component c, MethodInfo m, params object[] args)
		{
			int n = m.GetParameters().Length;
			try { return m.Invoke(c, n == 0 ? null : args.Length >= n ? args.Take(n).ToArray() : null); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
		}

		internal static object Message(MonoBehaviour mb, string name)
		{
			var m = FindMethod(mb.GetType(), name, 0);
			return m == null ? null : Invoke(mb, m);
		}

		/// <summary>Sends a message (e.g. a trigger message) to every MonoBehaviour of the object.</summary>
		internal static void Send(GameObject g, string name, object arg)
		{
			foreach (var mb in g.components.OfType<MonoBehaviour>().ToArray())
				if (!mb.destroyed && FindMethod(mb.GetType(), name, 1) is MethodInfo m) Invoke(mb, m, arg);
		}

		static IEnumerable<MonoBehaviour> Behaviours() =>
			Objects.ToArray().SelectMany(g => g.components.OfType<MonoBehaviour>().ToArray());

		static void Broadcast(string name)
		{
			foreach (var mb in Behaviours())
				if (mb.started && !mb.destroyed && mb.isActiveAndEnabled) Message(mb, name);
		}

		static void RunStarts()
		{
			foreach (var mb in Behaviours())
			{
				if (mb.started || !mb.awoken || mb.destroyed || mb.destroyPending || mb.gameObject.destroyPending || !mb.isActiveAndEnabled) continue;
				mb.started = true;
				if (Message(mb, "Start") is IEnumerator routine) StartCoroutine(mb, routine, null);
			}
		}

		/// <summary>Awake once the object is active, then OnEnable if enabled. Inside Build both wait until the builder returns.</summary>
		internal static void Activate(MonoBehaviour mb)
		{
			if (building > 0) { pendingAwake.Add(mb); return; }
			if (mb.destroyed || !mb.gameObject.activeInHierarchy) return;
			if (!mb.awoken)
			{
				mb.awoken = true;
				Message(mb, "Awake");
				if (mb.destroyed || !mb.gameObject.activeInHierarchy) return;
			}
			if (mb.isEnabled && !mb.enableCalled) { mb.enableCalled = true; Message(mb, "OnEnable"); }
		}

		internal static void Disable(MonoBehaviour mb)
		{
			if (!mb.enableCalled) return;
			mb.enableCalled = false;
			Message(mb, "OnDisable");
		}

		internal static void Deactivate(MonoBehaviour mb)
		{
			Disable(mb);
			Stop(c => c.owner == mb);
		}

		// ---- destruction ----

		/// <summary>An object due at the end of this frame gets no Start.</summary>
		internal static void QueueDestroy(Object obj, float delay)
		{
			obj.destroyPending |= delay <= 0;
			destroys.Add((obj, Time.now + delay));
		}

		static void DestroyNow(Object obj)
		{
			if (obj.destroyed) return;
			if (obj is Transform) { Debug.LogError("Destroying the transform component is not allowed."); return; }
			if (obj is GameObject g)
			{
				foreach (var x in g.Tree(true).ToArray())
				{
					foreach (var c in x.components.ToArray()) DestroyComponent(c);
					x.destroyed = true;
					Objects.Remove(x);
				}
				g.transform.Attach(null);
			}
			else if (obj is Component c) { DestroyComponent(c); c.gameObject.components.Remove(c); }
			else obj.destroyed = true;
		}

		static void DestroyComponent(Component c)
		{
			if (c is MonoBehaviour mb)
			{
				Disable(mb);
				if (mb.awoken) Message(mb, "OnDestroy");
				Stop(r => r.owner == mb);
				invokes.RemoveAll(i => i.target == mb);
			}
			c.destroyed = true;
		}

		// ---- coroutines and invokes ----

		internal static void QueueInvoke(MonoBehaviour mb, string method, float delay) => invokes.Add((mb, method, Time.now + delay));
		internal static void CancelInvoke(MonoBehaviour mb, string method) => invokes.RemoveAll(i => i.target == mb && i.method == method);

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string method)
		{
			if (routine == null) throw new NullReferenceException("routine is null");
			if (!owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			var c = new Coroutine { owner = owner, root = routine, method = method };
			c.stack.Push(routine);
			running.Add(c);
			Advance(c);
			return c;
		}

		internal static void Stop(Predicate<Coroutine> which)
		{
			foreach (var c in running.Where(x => which(x)).ToArray()) { c.done = true; running.Remove(c); }
		}

		/// <summary>Runs the routine to its next yield; a yielded IEnumerator runs nested to its end first.</summary>
		static void Advance(Coroutine c)
		{
			while (!c.done)
			{
				if (c.stack.Count == 0) { Stop(x => x == c); return; }
				var top = c.stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e) { Debug.LogException(e); Stop(x => x == c); return; }
				if (c.done) return;
				if (!more) { c.stack.Pop(); continue; }
				object y = top.Current;
				if (y is IEnumerator nested) { c.stack.Push(nested); continue; }
				c.wait = y;
				c.waitFrame = Time.frameCount;
				if (y is WaitForSeconds w) c.waitUntil = Time.now + w.seconds;
				return;
			}
		}

		static bool Ready(Coroutine c, bool endOfFrame)
		{
			if (c.wait is WaitForEndOfFrame) return endOfFrame;
			if (endOfFrame || Time.frameCount <= c.waitFrame) return false;
			switch (c.wait)
			{
				case WaitForSeconds _: return Time.now >= c.waitUntil - 1e-9;
				case Coroutine other: return other.done;
				case AsyncOperation op: return op.isDone;
				default: return true;
			}
		}

		static void RunCoroutines(bool endOfFrame)
		{
			foreach (var c in running.ToArray())
				if (!c.done && Ready(c, endOfFrame)) Advance(c);
		}
	}
}
