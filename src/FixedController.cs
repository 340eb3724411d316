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
		var r2d = GetComponent<Rigidbody> ();
		r2d.AddTorque (0.0f, 0.0f, -horizontal * speedFactor * Time.deltaTime);
		if (r2d.angularVelocity.magnitude > maxAngularSpeed) {
			r2d.angularVelocity *= maxAngularSpeed / Mathf.Abs (r2d.angularVelocity.magnitude);
		}
	}
}
