/*
 * Turns a Rigidbody about z from horizontal input and caps its angular speed; entering any trigger
 * zeroes the input.
 */
using UnityEngine;

public class FixedController : MonoBehaviour {

	public float horizontal = 0.0f;
	public float speedFactor = 50.0f;
	public float maxAngularSpeed = 20.0f;
	void OnTriggerEnter ()
	{
		horizontal = 0.0f;
	}

	// Update is called once per frame
	void Update () {
		var body = GetComponent<Rigidbody> ();
		body.AddTorque (0.0f, 0.0f, -horizontal * speedFactor * Time.deltaTime);
		if (body.angularVelocity.magnitude > maxAngularSpeed) {
			// This rescales the speed to exactly maxAngularSpeed and keeps the direction, e.g. 40
			// becomes 20.
			body.angularVelocity *= maxAngularSpeed / Mathf.Abs (body.angularVelocity.magnitude);
		}
	}
}
