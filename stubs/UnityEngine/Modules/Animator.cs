// Stand-in for UnityEngine.Animator and its controller types: parameters kept as plain values, no state machine.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AnimatorControllerParameterType { Trigger = 9 }

    public class AnimatorControllerParameter
    {
        public string name { get; set; }
        public AnimatorControllerParameterType type { get; set; }
    }

    /// <summary>A controller is only the list of parameters it declares (set by whoever builds it).</summary>
    public class RuntimeAnimatorController : Object
    {
        public AnimatorControllerParameter[] parameters { get; set; } = new AnimatorControllerParameter[0];
    }

    public struct AnimatorStateInfo
    {
        /// <summary>The stand-in plays no states.</summary>
        public bool IsName(string name) => false;
    }

    public struct AnimatorTransitionInfo { }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        readonly List<string> triggers = new List<string>();

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        /// <summary>The controller's parameters; none without a controller.</summary>
        public AnimatorControllerParameter[] parameters => runtimeAnimatorController?.parameters ?? new AnimatorControllerParameter[0];

        public void SetTrigger(string name) { if (!triggers.Contains(name)) triggers.Add(name); }
        /// <summary>Host side (the engine has no getter): whether the trigger is set and not yet consumed.</summary>
        public bool IsTriggerSet(string name) => triggers.Contains(name);
        public void SetBool(string name, bool value) { values[name] = value; }
        public void SetInteger(string name, int value) { values[name] = value; }

        /// <summary>Back to defaults: parameter values and pending triggers are dropped.</summary>
        public void Rebind() { values.Clear(); triggers.Clear(); }

        public bool HasState(int layerIndex, int stateID) => false;
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo();
        public AnimatorTransitionInfo GetAnimatorTransitionInfo(int layerIndex) => new AnimatorTransitionInfo();

        /// <summary>A stable hash of the name (FNV-1a).</summary>
        public static int StringToHash(string name)
        {
            uint h = 2166136261;
            foreach (char c in name) h = (h ^ c) * 16777619;
            return (int)h;
        }
    }
}
