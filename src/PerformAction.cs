/*
 * Forwards each of the five animator state callbacks to its own serialized UnityEvent, passing the
 * animator, state info and layer index through, so listeners assigned in the Inspector run at
 * those moments of the state.
 */
using UnityEngine;
using UnityEngine.Events;

public class PerformAction : StateMachineBehaviour
{	
	/// <summary>
	/// Each event is created here so it exists before any listener is added; the null checks below
	/// guard against a setter assigning null.
	/// </summary>
	[SerializeField] private AnimationStateEvent _stateEnter = new AnimationStateEvent();
	[SerializeField] private AnimationStateEvent _stateUpdate = new AnimationStateEvent();
	[SerializeField] private AnimationStateEvent _stateExit = new AnimationStateEvent();
	[SerializeField] private AnimationStateEvent _stateMove = new AnimationStateEvent();
	[SerializeField] private AnimationStateEvent _stateIK = new AnimationStateEvent();
		
	/// <summary>
	/// Setting a property replaces the whole event, so listeners added to the old one no longer
	/// run.
	/// </summary>
	public AnimationStateEvent onStateEnter { get { return _stateEnter; } set { _stateEnter = value; } }
	public AnimationStateEvent onStateUpdate { get { return _stateUpdate; } set { _stateUpdate = value; } }
	public AnimationStateEvent onStateExit { get { return _stateExit; } set { _stateExit = value; } }
	public AnimationStateEvent onStateMove { get { return _stateMove; } set { _stateMove = value; } }
	public AnimationStateEvent onStateIK { get { return _stateIK; } set { _stateIK = value; } }

	override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		if (onStateEnter != null)
			onStateEnter.Invoke(animator, stateInfo, layerIndex);
	}
	
	override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		if (onStateUpdate != null)
			onStateUpdate.Invoke(animator, stateInfo, layerIndex);
	}
	
	override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		if (onStateExit != null)
			onStateExit.Invoke(animator, stateInfo, layerIndex);
	}
	
	override public void OnStateMove(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		if (onStateMove != null)
			onStateMove.Invoke(animator, stateInfo, layerIndex);
	}
	
	override public void OnStateIK(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		if (onStateIK != null)
			onStateIK.Invoke(animator, stateInfo, layerIndex);
	}
	
	/// <summary>
	/// Subclassing the generic UnityEvent and marking it Serializable lets Unity store these
	/// three-argument events and show them in the Inspector.
	/// </summary>
	[System.Serializable]
	public class AnimationStateEvent : UnityEvent<Animator, AnimatorStateInfo, int> {}
}
