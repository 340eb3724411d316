/*
 * Wears down defense each time a trigger touches something with a rigidbody, by both bodies'
 * speeds plus the attacker's attackStrength. Once defense reaches zero or below, it reports itself
 * to the parent EntityController.
 */
using UnityEngine;

public class WeakPoint : MonoBehaviour {

	public float defense;
	
	void OnTriggerEnter2D(Collider2D other) {
		var rb = GetComponentInParent<Rigidbody2D>();
		var otherRb = other.GetComponentInParent<Rigidbody2D>();

		float selfVelocity = (rb != null) ? rb.velocity.magnitude : 0;

		if(otherRb != null) {
			// Adds the speeds whatever their directions: 3 and 4 give 7.
			float totalSpeed = selfVelocity + otherRb.velocity.magnitude;

			EntityController e = other.GetComponentInParent<EntityController>();
			if(e != null) totalSpeed += e.attackStrength;

			defense -= totalSpeed;
			

			// Defense keeps falling, so every later hit reports the break again.
			if(defense <= 0) {
				EntityController self = GetComponentInParent<EntityController>();
				if(self != null) {
					self.OnWeakPointBroken(this);
				}
			}
		}
	}
}
