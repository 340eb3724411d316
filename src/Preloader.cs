/*
 * Waits three seconds after the scene starts, then loads MainMenu.
 */
using System.Collections;
using UnityEngine;

public class Preloader : MonoBehaviour
{
    private IEnumerator Start()
    {
        yield return new WaitForSeconds(3);
        Application.LoadLevel("MainMenu");
    }
}
