/*
 * By default a broken weak point is unparented and destroyed, and a returned mob part does
 * nothing.
 */
using UnityEngine;

public abstract class EntityController : MonoBehaviour {

	public float attackStrength;

	public virtual void OnWeakPointBroken(WeakPoint weakPoint) {
		weakPoint.transform.SetParent (null);
		Destroy (weakPoint.gameObject);
	}

	public virtual void OnMobPartReturned(MobPart mobPart) {}
}
