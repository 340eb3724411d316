/*
 * On a UI cancel event, calls ExitGame on the GameController found by tag.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class QuitGame : MonoBehaviour, ICancelHandler
{
    public void OnCancel(BaseEventData eventData)
    {
        GameObject.FindGameObjectWithTag("GameController").GetComponent<GameController>().ExitGame();
    }
}
