// Stand-in for UnityEngine's Animator, RuntimeAnimatorController, AnimationEvent, AnimatorStateInfo and StateMachineBehaviour
// (the engine cannot be had here): the animator keeps its parameters (triggers and bools) and runs its
// controller's state machine in the frame (right after the scripts' Update): transitions on a bool or a trigger, the
// state scripts told of entry and exit, the events of the state's clip sent to the animator's object as the state is entered
// and, for a looping clip, at each loop. No clip moves anything.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>What an animator state script is told of the state.</summary>
    public struct AnimatorStateInfo { }

    /// <summary>An event of a clip: the method called on the animator's object, with its string parameter.</summary>
    [Serializable]
    public sealed class AnimationEvent
    {
        public string functionName;
        public string stringParameter;
    }

    /// <summary>A state of a controller: its scripts, its transitions (the first that holds is taken), its clip's events,
    /// the clip's length in seconds and whether it loops.</summary>
    [Serializable]
    public class AnimatorState
    {
        public string name;
        public float length;
        public bool loop;
        public List<StateMachineBehaviour> behaviours = new List<StateMachineBehaviour>();
        public List<AnimatorStateTransition> transitions = new List<AnimatorStateTransition>();
        public List<AnimationEvent> events = new List<AnimationEvent>();
    }

    /// <summary>Taken when the bool parameter has the value, or (value true) when the trigger is set, which it consumes.</summary>
    [Serializable]
    public class AnimatorStateTransition
    {
        public string parameter;
        public bool value = true;
        public string destinationState;
    }

    /// <summary>One layer's state machine; the first state is the default one. The animator's copies (as the engine
    /// makes per animator) hold their own state scripts.</summary>
    [Serializable]
    public class RuntimeAnimatorController
    {
        public List<AnimatorState> states = new List<AnimatorState>();
    }

    public class Animator : Behaviour
    {
        static readonly List<Animator> animators = new List<Animator>();
        [NonSerialized] readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        [NonSerialized] readonly HashSet<string> triggers = new HashSet<string>();
        [NonSerialized] AnimatorState current;
        [NonSerialized] float stateTime;

        static Animator()
        {
            Engine.AfterUpdate += () =>
            {
                animators.RemoveAll(a => a == null);
                foreach (Animator a in animators.ToArray())
                {
                    try { a.Evaluate(); }
                    catch (Exception e) { Debug.LogException(e, a); }
                }
            };
            Engine.Resetting += animators.Clear;
        }

        public Animator() => animators.Add(this);

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public bool keepAnimatorControllerStateOnDisable { get; set; }

        /// <summary>Sets the trigger; it stays set until a transition consumes it.</summary>
        public void SetTrigger(string name) => triggers.Add(name);
        public void SetBool(string name, bool value) => parameters[name] = value;

        /// <summary>One step: enters the default state, or takes the first transition of the current state that holds.
        /// A disabled animator starts over (state and parameters) unless it keeps its state on disable.</summary>
        void Evaluate()
        {
            if (runtimeAnimatorController == null || runtimeAnimatorController.states.Count == 0) return;
            if (!isActiveAndEnabled)
            {
                if (current != null && !keepAnimatorControllerStateOnDisable)
                {
                    current = null;
                    parameters.Clear();
                    triggers.Clear();
                }
                return;
            }
            if (current == null)
            {
                Enter(runtimeAnimatorController.states[0]);
                return;
            }
            foreach (AnimatorStateTransition t in current.transitions)
            {
                bool set = triggers.Contains(t.parameter) || (parameters.TryGetValue(t.parameter, out object v) && v is bool b && b);
                if (set != t.value) continue;
                triggers.Remove(t.parameter);
                foreach (StateMachineBehaviour behaviour in current.behaviours) behaviour.OnStateExit(this, default, 0);
                Enter(runtimeAnimatorController.states.Find(s => s.name == t.destinationState));
                return;
            }
            // A looping clip starts over, and sends its events again.
            stateTime += Time.deltaTime;
            if (current.loop && current.length > 0f && stateTime >= current.length)
            {
                stateTime -= current.length;
                SendEvents(current);
            }
        }

        void Enter(AnimatorState state)
        {
            current = state;
            stateTime = 0f;
            foreach (StateMachineBehaviour behaviour in state.behaviours) behaviour.OnStateEnter(this, default, 0);
            SendEvents(state);
        }

        void SendEvents(AnimatorState state)
        {
            foreach (AnimationEvent e in state.events)
            {
                // As the engine sends an event: to each script on the animator's object with a method of that name.
                foreach (MonoBehaviour receiver in GetComponents<MonoBehaviour>())
                {
                    MethodInfo method = receiver.GetType().GetMethod(e.functionName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    if (method == null) continue;
                    try { method.Invoke(receiver, method.GetParameters().Length == 1 ? new object[] { e.stringParameter } : null); }
                    catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException, receiver); }
                }
            }
        }
    }

    /// <summary>A script on an animator state; the engine calls it as the state is entered and left.</summary>
    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }
}
