// Stand-in for UnityEngine.Events: UnityAction delegates and UnityEvent listener lists.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>Runtime listeners, called in the order they were added; removal matches by delegate equality.
    /// A listener's exception is logged and the remaining listeners still run, as in Unity.</summary>
    public abstract class UnityEventBase<TAction> where TAction : System.Delegate
    {
        protected readonly List<TAction> listeners = new List<TAction>();

        protected static void Call(System.Action call)
        {
            try { call(); }
            catch (System.Exception e) { Debug.LogException(e); }
        }

        public void AddListener(TAction call) { listeners.Add(call); }
        public void RemoveListener(TAction call) { listeners.RemoveAll(l => l.Equals(call)); }
        public void RemoveAllListeners() { listeners.Clear(); }
    }

    [System.Serializable]
    public class UnityEvent : UnityEventBase<UnityAction>
    {
        public void Invoke() { foreach (var l in listeners.ToArray()) Call(() => l()); }
    }

    [System.Serializable]
    public class UnityEvent<T0> : UnityEventBase<UnityAction<T0>>
    {
        public void Invoke(T0 arg0) { foreach (var l in listeners.ToArray()) Call(() => l(arg0)); }
    }
}
