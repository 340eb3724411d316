/*
 * Stand-in for Unity: the animator, state machine behaviours, particles, audio and the attributes
 * the scripts carry. Nothing animates or plays: each keeps what it is asked.
 */
using System;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        /// <summary>The state last asked for through Play.</summary>
        public string playing { get; private set; }

        public void Play(string stateName) { playing = stateName; }
    }

    /// <summary>
    /// Empty here, where Unity's AnimatorStateInfo carries the state's hash, length and normalized
    /// time.
    /// </summary>
    public struct AnimatorStateInfo { }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateMove(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateIK(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    public class ParticleSystem : Component
    {
        public float startSpeed = 5;
        public float startLifetime = 5;
    }

    public class AudioSource : Behaviour { }

    public class PropertyAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public readonly Type type;
        public RequireComponent(Type type) { this.type = type; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : PropertyAttribute
    {
        public readonly float min, max;
        public RangeAttribute(float min, float max) { this.min = min; this.max = max; }
    }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class FormerlySerializedAs : Attribute
    {
        public readonly string oldName;
        public FormerlySerializedAs(string oldName) { this.oldName = oldName; }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    /// <summary>
    /// Only listeners added through AddListener are called here; Unity's UnityEvent also calls the
    /// persistent listeners set in the inspector.
    /// </summary>
    [Serializable]
    public class UnityEvent
    {
        event UnityAction calls;
        public void AddListener(UnityAction call) { calls += call; }
        public void RemoveListener(UnityAction call) { calls -= call; }
        public void Invoke() { if (calls != null) calls(); }
    }

    [Serializable]
    public abstract class UnityEvent<T0>
    {
        event UnityAction<T0> calls;
        public void AddListener(UnityAction<T0> call) { calls += call; }
        public void RemoveListener(UnityAction<T0> call) { calls -= call; }
        public void Invoke(T0 arg0) { if (calls != null) calls(arg0); }
    }

    [Serializable]
    public abstract class UnityEvent<T0, T1, T2>
    {
        event UnityAction<T0, T1, T2> calls;
        public void AddListener(UnityAction<T0, T1, T2> call) { calls += call; }
        public void RemoveListener(UnityAction<T0, T1, T2> call) { calls -= call; }
        public void Invoke(T0 arg0, T1 arg1, T2 arg2) { if (calls != null) calls(arg0, arg1, arg2); }
    }
}
