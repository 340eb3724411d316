/*
 * When an animator state is entered, a named method is called through reflection on a component of
 * a tagged object.
 */
using UnityEngine;
using System;

public class CallMethodOnObjectByName : StateMachineBehaviour {
	public string ObjectTag;
	public string ComponentTypeName;
	public string MethodName;
	/// <summary>
	/// These values are passed as the argument list of the invoked method.
	/// </summary>
	public object[] MethodArgs;
	
	override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		var compType = System.Type.GetType(ComponentTypeName);
		var go = GameObject.FindGameObjectWithTag(ObjectTag);
		var comp = go.GetComponent(compType);
		comp.GetType().GetMethod(MethodName).Invoke(comp, MethodArgs);
	}
}
