/*
 * Pauses the game through the GameController-tagged object when the menu button is clicked.
 */
using UnityEngine;

public class GameOverlayController : MonoBehaviour
{
    public void OnMenuButtonClick()
    {
        GameObject gameController = GameObject.FindGameObjectWithTag("GameController");
        gameController.GetComponent<GameController>().Pause(true);
    }
}
