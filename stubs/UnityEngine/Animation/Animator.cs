// Stand-in for UnityEngine's Animator, AnimatorStateInfo and StateMachineBehaviour (the engine cannot be had here):
// the animator keeps its parameters (triggers, bools, floats, integers) and the state last played; no animation runs.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>What an animator state script is told of the state.</summary>
    public struct AnimatorStateInfo { }

    public class Animator : Behaviour
    {
        [NonSerialized] readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        [NonSerialized] readonly HashSet<string> triggers = new HashSet<string>();
        [NonSerialized] string state;

        public bool keepAnimatorControllerStateOnDisable { get; set; }

        /// <summary>Sets the trigger; it stays set until a transition would consume it.</summary>
        public void SetTrigger(string name) => triggers.Add(name);
        public void SetBool(string name, bool value) => parameters[name] = value;
        public void SetFloat(string name, float value) => parameters[name] = value;
        public void SetInteger(string name, int value) => parameters[name] = value;

        /// <summary>Makes the named state the current one.</summary>
        public void Play(string stateName) => state = stateName;
    }

    /// <summary>A script on an animator state; the engine calls it as the state is entered and left.</summary>
    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }
}
