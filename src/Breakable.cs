using UnityEngine;

public class Breakable : MonoBehaviour 
{
	public float breakForce = 10f;

	void OnCollisionEnter2D(Collision2D collision)  
	{
		// Against a collider with no body of its own, this object's body takes the impact.
		var body = collision.rigidbody != null ? collision.rigidbody : collision.otherRigidbody;
		var impact = body.mass * collision.relativeVelocity.magnitude;
		if (impact >= breakForce) {
			Debug.Log ("TODO: activate broken pieces");
			gameObject.SetActive(false);
		}
	}
}
