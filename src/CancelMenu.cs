/*
 * A UI cancel event unpauses the game through the tagged GameController, but only while time is
 * stopped.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class CancelMenu : MonoBehaviour, ICancelHandler  {

	public void OnCancel(BaseEventData eventData)
	{
		if (Time.timeScale <= float.Epsilon) {
			GameObject
				.FindGameObjectWithTag ("GameController")
				.GetComponent<GameController> ()
				.Pause (false);
		}
	}
}
