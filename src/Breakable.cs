using UnityEngine;

public class Breakable : MonoBehaviour 
{
	public float breakForce = 10f;

	void OnCollisionEnter2D(Collision2D collision)  
	{
		var impact = collision.rigidbody.mass * collision.relativeVelocity.magnitude;
		if (impact >= breakForce) {
			Debug.Log ("TODO: activate broken pieces");
			gameObject.SetActive(false);
		}
	}
}
