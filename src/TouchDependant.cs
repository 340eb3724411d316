/*
 * Deactivates its object at start, depending on whether the device supports touch with multi-touch
 * enabled.
 */
using UnityEngine;

public class TouchDependant : MonoBehaviour
{
    public bool DisableIfTouch = false;
    public bool DisableIfNonTouch = true;

	void Start () {
        if (Input.touchSupported && Input.multiTouchEnabled ? DisableIfTouch : DisableIfNonTouch)
        {
            gameObject.SetActive(false);
        }
	}
}
