// Stand-in for UnityEngine.MonoBehaviour, coroutines and the yield instructions, and AsyncOperation.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, enableCalled, started;

		public Coroutine StartCoroutine(IEnumerator routine) => Host.StartCoroutine(this, routine, null);
		public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);

		/// <summary>The method is found by name (any access, most derived declaration) and given the one argument.</summary>
		public Coroutine StartCoroutine(string methodName, object value)
		{
			var m = Host.FindMethod(GetType(), methodName, value == null ? 0 : 1);
			if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
			var routine = (IEnumerator)Host.Invoke(this, m, value);
			return routine == null ? null : Host.StartCoroutine(this, routine, methodName);
		}

		public void StopCoroutine(Coroutine routine) { if (routine != null && routine.owner == this) Host.Stop(c => c == routine); }
		public void StopCoroutine(IEnumerator routine) => Host.Stop(c => c.owner == this && c.root == routine);
		public void StopCoroutine(string methodName) => Host.Stop(c => c.owner == this && c.method == methodName);
		public void StopAllCoroutines() => Host.Stop(c => c.owner == this);

		/// <summary>Calls the method by name after the delay (never at once), with virtual dispatch.</summary>
		public void Invoke(string methodName, float time) => Host.QueueInvoke(this, methodName, time);
		public void CancelInvoke(string methodName) => Host.CancelInvoke(this, methodName);

		public static void print(object message) => Debug.Log(message);
	}

	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator root;
		internal string method;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal object wait;
		internal int waitFrame;
		internal double waitUntil;
		internal bool done;
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	/// <summary>Kept waiting (one frame at a time) while keepWaiting is true.</summary>
	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current => null;
		public bool MoveNext() => keepWaiting;
		public virtual void Reset() { }
	}

	/// <summary>Unscaled time; the instance can be yielded again after it has finished.</summary>
	public class WaitForSecondsRealtime : CustomYieldInstruction
	{
		double until = -1;
		readonly float waitTime;
		public WaitForSecondsRealtime(float time) { waitTime = time; }
		public override bool keepWaiting
		{
			get
			{
				if (until < 0) until = Time.unscaled + waitTime;
				if (Time.unscaled < until - 1e-9) return true;
				until = -1;
				return false;
			}
		}
	}

	public sealed class WaitUntil : CustomYieldInstruction
	{
		readonly Func<bool> predicate;
		public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
		public override bool keepWaiting => !predicate();
	}

	public sealed class WaitWhile : CustomYieldInstruction
	{
		readonly Func<bool> predicate;
		public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
		public override bool keepWaiting => predicate();
	}

	/// <summary>Completed by its owner during a frame (an exception of `completed` is logged); `completed` added after completion is called at once.</summary>
	public class AsyncOperation : YieldInstruction
	{
		Action<AsyncOperation> onCompleted;
		public bool isDone { get; private set; }
		public float progress { get; internal set; }
		public event Action<AsyncOperation> completed
		{
			add { if (isDone) value(this); else onCompleted += value; }
			remove { onCompleted -= value; }
		}

		internal void Complete()
		{
			if (isDone) return;
			isDone = true;
			progress = 1;
			try { onCompleted?.Invoke(this); }
			catch (Exception e) { Debug.LogException(e); }
		}
	}
}
