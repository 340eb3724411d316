/*
 * Loads the scene named in SceneToLoad whenever the animator enters a state carrying this
 * behaviour.
 */
using UnityEngine;

//PutThisScriptOnYOurStartSceneWaitWhenEnterIsUsed
public class LoadNewLevel : StateMachineBehaviour {

	public string SceneToLoad;
	
	override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		Application.LoadLevel(SceneToLoad);
	}


}
